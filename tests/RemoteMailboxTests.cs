/*
 * Drives the mailbox and message calls of RemoteMail against the running program. xUnit builds a
 * new instance for each test, so the constructor guards a one-time setup with a static lock and
 * flag. The setup creates the domain and its users, keeps three session strings in static fields
 * and waits for delivery. Each test then reads or changes the mailbox through RemoteMail, and some
 * tests check the result on disk through Mailman and MailboxManager. Tests that change flags,
 * folders or expunge state do so in new folders, so the Inbox count of three holds for every later
 * test.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.Tests
{
	/// <summary>
	/// The mailbox and message half of IMail through RemoteMail against the started program. Once
	/// per run bob sends ann three messages with RemoteMail.SendMessage and the delivery engine
	/// puts them in her Inbox: Alpha (sent 3 Jan, from Carol), Bravo (1 Jan) and Charlie (2 Jan,
	/// multipart with a base64 attachment). Tests that change messages work on copies.
	/// </summary>
	[Collection("program")]
	public class RemoteMailboxTests
	{
		/// <summary>
		/// Every account these tests use lives in this domain; A builds their addresses from it.
		/// </summary>
		private const string D = "mailboxremote.local";
		/// <summary>
		/// The lock and the delivered flag run the sending and waiting once. The flag is set only
		/// after all three messages have been seen in the Inbox.
		/// </summary>
		private static readonly object setupLock = new object();
		private static bool delivered = false;
		/// <summary>
		/// Session strings from Login, shared by every test once setup has run; dave is logged in
		/// only by the test that mails him.
		/// </summary>
		private static string ann, bob, eve;
		/// <summary>
		/// The 256 bytes 0 to 255, each byte value once, so the base64 round trip in
		/// MessageIsReadWholeAndByPart covers every byte.
		/// </summary>
		private static readonly byte[] attachment = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
		/// <summary>
		/// Reads Mailman.Get() on each use instead of caching it in a field.
		/// </summary>
		private static Mailman mailman { get { return Mailman.Get(); } }

		public RemoteMailboxTests()
		{
			lock (setupLock)
			{
				if (delivered)
					return;
				RemoteMail.Connect("127.0.0.1");
				Domain domain;
				// The domain and its users are added only when the domain is not there yet, so
				// setup does not fail with a name already in use.
				if (!mailman.GetDomain(D, out domain))
				{
					// The domain folder is rootMailPath/Domains/<domain>, made absolute before it
					// is handed to AddDomain.
					Assert.True(mailman.AddDomain(D, Path.GetFullPath(Path.Combine(mailman.settings.rootMailPath, "Domains", D))));
					foreach (string user in "ann bob eve dave".Split(' '))
						Assert.True(mailman.AddUser(D, user, "pw", "", "", SecurityFlags.BasicUser, false));
				}
				ann = Login("ann");
				bob = Login("bob");
				eve = Login("eve");
				// InsertLineBreaks wraps the base64 text at 76 characters a line, as MIME bodies
				// expect.
				string base64 = Convert.ToBase64String(attachment, Base64FormattingOptions.InsertLineBreaks);
				// The dates order the messages Bravo, Charlie, Alpha, which differs from subject
				// order. Alpha's sender is outside the domain, so the From search can single it
				// out.
				Send("Alpha", "Fri, 3 Jan 2020 10:00:00 +0000", "From: Carol <carol@elsewhere.example>", "Alpha body");
				Send("Bravo", "Wed, 1 Jan 2020 10:00:00 +0000", "From: Bob <" + A("bob") + ">", "Bravo body");
				// Charlie is multipart/mixed with boundary XYZ: a plain text part, then data.bin
				// as a base64 attachment. The closing --XYZ-- ends the body.
				Send("Charlie", "Thu, 2 Jan 2020 10:00:00 +0000", "From: " + A("bob") + "\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"XYZ\"",
					"--XYZ\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nSee the attachment.\r\n--XYZ\r\nContent-Type: application/octet-stream; name=\"data.bin\"\r\n" +
					"Content-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=\"data.bin\"\r\n\r\n" + base64 + "\r\n--XYZ--");
				// Delivery runs asynchronously in the program, so the count is polled rather than
				// read once.
				Assert.True(WaitUntil(() => Inbox().Length == 3), "the three messages do not reach ann's Inbox");
				delivered = true;
			}
		}

		private static string A(string user) { return user + "@" + D; }

		private static string Login(string user)
		{
			// An empty first argument means no earlier session. The address and password go over
			// as bytes in Encoding.Default.
			return RemoteMail.Login("", Encoding.Default.GetBytes(A(user)), Encoding.Default.GetBytes("pw")).sessionStr;
		}

		/// <summary>Bob sends ann a message.</summary>
		private static void Send(string subject, string date, string headers, string body)
		{
			// The raw message is the caller's headers first, then To, Subject and Date, a blank
			// line and the body, all with CRLF line ends. The envelope is bob to ann alone.
			RemoteMail.SendMessage(bob, A("bob"), new string[] { A("ann") }, headers + "\r\nTo: Ann <" + A("ann") + ">\r\nSubject: " + subject + "\r\nDate: " + date + "\r\n\r\n" + body + "\r\n");
		}

		/// <summary>Ann's Inbox sorted by subject.</summary>
		private static MessageInfo[] Inbox()
		{
			// Subject ascending, so the Inbox reads Alpha, Bravo, Charlie.
			return RemoteMail.GetMessageList(ann, A("ann"), "Inbox", MessageSortType.Subject, true).MessageInfoList;
		}

		private static uint Uid(string subject)
		{
			// Single throws when the subject is missing or appears twice, so a lost or doubled
			// message fails the test here.
			return Inbox().Single(m => m.Subject == subject).Uid;
		}

		private static string Subjects(MessageInfo[] messages)
		{
			return string.Join(",", messages.Select(m => m.Subject));
		}

		/// <summary>Polls until done is true, for at most 40 s (a message takes 10-15 s to deliver).</summary>
		private static bool WaitUntil(Func<bool> done)
		{
			// Checks every 200 ms until the deadline. The call after the loop gives done one last
			// chance once time is up.
			for (DateTime end = DateTime.Now.AddSeconds(40); DateTime.Now < end; Thread.Sleep(200))
				if (done())
					return true;
			return done();
		}

		/// <summary>
		/// Builds a flag update in which each flag is set True, set False or left as it is with
		/// Leave.
		/// </summary>
		private static MessageFlagsUpdateData Flags(MessageFlagUpdateType flagged, MessageFlagUpdateType deleted)
		{
			MessageFlagsUpdateData update = new MessageFlagsUpdateData();
			update.IsFlagged = flagged;
			update.IsDeleted = deleted;
			return update;
		}

		[Fact]
		public void FoldersAreAddedRenamedListedAndDeleted()
		{
			RemoteMail.AddFolder(ann, A("ann"), "Projects");
			RemoteMail.RenameFolder(ann, A("ann"), "Projects", "Archive");
			Folder[] folders = RemoteMail.ListFolders(ann, A("ann"));
			// A newly added and renamed folder appears under its new name only, and it is empty.
			Assert.Contains(folders, f => f.Name == "Archive" && f.TotalMessages == 0);
			Assert.DoesNotContain(folders, f => f.Name == "Projects");
			Folder inbox = folders.Single(f => f.Name == "Inbox");
			Assert.Equal(3, inbox.TotalMessages);
			Assert.True(inbox.Size > 0);

			var info = RemoteMail.GetFolderInfo(ann, A("ann"), "Inbox");
			Assert.Equal(3, info.TotalMessages);
			Assert.Equal(0, info.DeletedMessages);

			RemoteMail.DeleteFolder(ann, A("ann"), "Archive");
			Assert.DoesNotContain(RemoteMail.ListFolders(ann, A("ann")), f => f.Name == "Archive");

			MailboxManager mm;
			Assert.True(mailman.GetMailboxManager(A("ann"), out mm));
			// A folder made straight on disk under the mailbox path appears in the list only after
			// AttachMailboxFolders picks it up.
			Directory.CreateDirectory(Path.Combine(mm.Path, "Imported"));
			RemoteMail.AttachMailboxFolders(ann, A("ann"));
			Assert.Contains(RemoteMail.ListFolders(ann, A("ann")), f => f.Name == "Imported");
			// Deleting the Inbox is refused with an exception.
			Assert.ThrowsAny<Exception>(() => RemoteMail.DeleteFolder(ann, A("ann"), "Inbox"));
		}

		[Fact]
		public void ListingsAreSortedPagedAndCentred()
		{
			// Date ascending gives 1, 2, 3 January: Bravo, Charlie, Alpha. The next two lines
			// reverse date order and subject order.
			Assert.Equal("Bravo,Charlie,Alpha", Subjects(RemoteMail.GetMessageList(ann, A("ann"), "Inbox", MessageSortType.Date, true).MessageInfoList));
			Assert.Equal("Alpha,Charlie,Bravo", Subjects(RemoteMail.GetMessageList(ann, A("ann"), "Inbox", MessageSortType.Date, false).MessageInfoList));
			Assert.Equal("Charlie,Bravo,Alpha", Subjects(RemoteMail.GetMessageList(ann, A("ann"), "Inbox", MessageSortType.Subject, false).MessageInfoList));

			// With 1 and 5 the page holds the two messages after the first in subject order, while
			// MailboxMessageCount still counts all three.
			MessageListing page = RemoteMail.GetMessageList(ann, A("ann"), "Inbox", 1, 5, MessageSortType.Subject, true);
			Assert.Equal("Bravo,Charlie", Subjects(page.MessageInfoList));
			Assert.Equal(3, page.MailboxMessageCount);

			// Centred on Bravo with 1 and 5, the listing holds all three, with Bravo at index 1.
			// With 0 and 0 it holds Bravo alone at index 0.
			CenteredMessageListing centred = RemoteMail.GetMessageList(ann, A("ann"), "Inbox", Uid("Bravo"), 1, 5, MessageSortType.Subject, true);
			Assert.Equal("Alpha,Bravo,Charlie", Subjects(centred.Messages));
			Assert.Equal(1, centred.SeedMessageIndex);
			centred = RemoteMail.GetMessageList(ann, A("ann"), "Inbox", Uid("Bravo"), 0, 0, MessageSortType.Date, true);
			Assert.Equal("Bravo", Subjects(centred.Messages));
			Assert.Equal(0, centred.SeedMessageIndex);

			Assert.Equal(3, RemoteMail.GetMessageList(ann, A("ann"), "Inbox").MessageInfoList.Length);
			Assert.Equal(3, RemoteMail.GetRecentMessageList(ann, A("ann"), "Inbox").Length);

			MessageInfo alpha = RemoteMail.GetMessageInfo(ann, A("ann"), "Inbox", Uid("Alpha"));
			Assert.Equal("Carol <carol@elsewhere.example>", alpha.From);
			Assert.Equal(new[] { "Ann <" + A("ann") + ">" }, alpha.Recipients);
			// The Date header is +0000, so the sent date is compared in UTC.
			Assert.Equal(new DateTime(2020, 1, 3, 10, 0, 0, DateTimeKind.Utc), alpha.DateSent.ToUniversalTime());
			Assert.True(alpha.Size > 0);
			Assert.False(alpha.HasAttachments);
		}

		[Fact]
		public void MessageIsReadWholeAndByPart()
		{
			uint uid = Uid("Charlie");
			MessageData message = RemoteMail.GetMessage(ann, A("ann"), "Inbox", uid);
			Assert.Equal("Charlie", message.subject);
			Assert.Equal(uid, message.uid);
			Assert.Equal("mixed", message.mainPart.subType.ToLower());
			Assert.Equal(2, message.mainPart.MessageParts.Count);
			// The text part comes back with the CRLF that comes before the next boundary.
			Assert.Equal("See the attachment.\r\n", message.GetPlainText());
			MessagePartData file = (MessagePartData)message.mainPart.MessageParts[1];
			Assert.Equal("data.bin", file.fileName);
			// The attachment's text is empty in the whole-message view; its content is fetched on
			// its own through GetMessagePart.
			Assert.Equal("", file.text);

			MessagePartData part = RemoteMail.GetMessagePart(ann, A("ann"), "Inbox", uid, file.partID);
			Assert.Equal("base64", part.encoding.ToLower());
			Assert.Equal(attachment, part.GetBytes());

			string text = RemoteMail.GetFullMessageText(ann, A("ann"), "Inbox", uid);
			Assert.Contains("Subject: Charlie\r\n", text);
			Assert.Contains("filename=\"data.bin\"", text);
			// Charlie has two parts, so part ID 9 does not exist and the call throws.
			Assert.Throws<Exception>(() => RemoteMail.GetMessagePart(ann, A("ann"), "Inbox", uid, 9));
		}

		[Fact]
		public void FlagsAreStoredAndSaved()
		{
			RemoteMail.AddFolder(ann, A("ann"), "Flagging");
			RemoteMail.CopyMessage(ann, A("ann"), "Flagging", "Inbox", Uid("Bravo"));
			// The copy gets its own uid in the target folder, so it is read back from the folder's
			// listing.
			uint uid = RemoteMail.GetMessageList(ann, A("ann"), "Flagging", MessageSortType.Date, true).MessageInfoList.Single().Uid;

			RemoteMail.StoreMessageFlags(ann, A("ann"), "Flagging", uid, Flags(MessageFlagUpdateType.True, MessageFlagUpdateType.True));
			// The first update sets flagged and deleted. The second leaves flagged and clears
			// deleted, so only flagged stays set, and seen was never touched.
			RemoteMail.StoreMessageFlags(ann, A("ann"), "Flagging", uid, Flags(MessageFlagUpdateType.Leave, MessageFlagUpdateType.False));
			var flags = RemoteMail.GetMessageInfo(ann, A("ann"), "Flagging", uid).MessageFlags;
			Assert.True(flags.IsFlagged);
			Assert.False(flags.IsDeleted);
			Assert.False(flags.IsSeen);

			MailboxManager mm;
			Assert.True(mailman.GetMailboxManager(A("ann"), out mm));
			// Reads mailbox.cfg straight from disk to show the flag was saved, not only held in
			// memory.
			var saved = Mailbox.Deserialize(Path.Combine(mm.GetMailbox("Flagging").RootDirectory, "mailbox.cfg"));
			Assert.True(saved.messages.Single(m => m.uid == uid).flags.isFlagged);
		}

		[Fact]
		public void CopiedMessagesAreExpungedAndMovedToDeletedItems()
		{
			RemoteMail.AddFolder(ann, A("ann"), "Work");
			RemoteMail.CopyMessage(ann, A("ann"), "Work", "Inbox", Uid("Alpha"));
			RemoteMail.CopyMessage(ann, A("ann"), "Work", "Inbox", Uid("Bravo"));
			RemoteMail.CopyMessage(ann, A("ann"), "Work", "Inbox", Uid("Charlie"));
			MessageInfo[] work = RemoteMail.GetMessageList(ann, A("ann"), "Work", MessageSortType.Subject, true).MessageInfoList;
			Assert.Equal("Alpha,Bravo,Charlie", Subjects(work));

			// work[0] is Alpha, since the list is sorted by subject.
			RemoteMail.StoreMessageFlags(ann, A("ann"), "Work", work[0].Uid, Flags(MessageFlagUpdateType.Leave, MessageFlagUpdateType.True));
			Assert.Equal(1, RemoteMail.GetFolderInfo(ann, A("ann"), "Work").DeletedMessages);
			// Only the message flagged as deleted leaves Work. In Deleted Items it arrives with
			// its deleted flag cleared.
			RemoteMail.MoveMessagesToDeletedItems(ann, A("ann"), "Work");
			Assert.Equal("Bravo,Charlie", Subjects(RemoteMail.GetMessageList(ann, A("ann"), "Work", MessageSortType.Subject, true).MessageInfoList));
			MessageInfo moved = RemoteMail.GetMessageList(ann, A("ann"), "Deleted Items", MessageSortType.Subject, true).MessageInfoList.Single();
			Assert.Equal("Alpha", moved.Subject);
			Assert.False(moved.MessageFlags.IsDeleted);

			RemoteMail.StoreMessageFlags(ann, A("ann"), "Work", work[1].Uid, Flags(MessageFlagUpdateType.Leave, MessageFlagUpdateType.True));
			// ExpungeMessages drops Bravo outright: Deleted Items still holds Alpha alone, and the
			// Inbox keeps its three.
			RemoteMail.ExpungeMessages(ann, A("ann"), "Work");
			Assert.Equal("Charlie", Subjects(RemoteMail.GetMessageList(ann, A("ann"), "Work", MessageSortType.Subject, true).MessageInfoList));
			Assert.Single(RemoteMail.GetMessageList(ann, A("ann"), "Deleted Items", MessageSortType.Subject, true).MessageInfoList);
			Assert.Equal(3, Inbox().Length);

			RemoteMail.ClearFolder(ann, A("ann"), "Work");
			Assert.Equal(0, RemoteMail.GetFolderInfo(ann, A("ann"), "Work").TotalMessages);
		}

		[Fact]
		public void SearchFindsBySubjectSenderAndSize()
		{
			// The subject search ignores case; the From search finds carol in Alpha's sender.
			Assert.Equal("Bravo", Subjects(RemoteMail.SearchMailbox(ann, A("ann"), "Inbox", MailboxSearchType.Subject, "bRaVo")));
			Assert.Equal("Alpha", Subjects(RemoteMail.SearchMailbox(ann, A("ann"), "Inbox", MailboxSearchType.From, "carol")));
			Assert.Empty(RemoteMail.SearchMailbox(ann, A("ann"), "Inbox", MailboxSearchType.Subject, "Delta"));

			// LARGER and SMALLER are strict: the message of exactly that size matches neither.
			MessageInfo charlie = Inbox().Single(m => m.Subject == "Charlie");
			Assert.Empty(RemoteMail.SearchMailbox(ann, A("ann"), "Inbox", MailboxSearchType.GreaterThanSize, charlie.Size.ToString()));
			Assert.DoesNotContain("Charlie", Subjects(RemoteMail.SearchMailbox(ann, A("ann"), "Inbox", MailboxSearchType.LessThanSize, charlie.Size.ToString())));
			// One byte below Charlie's size, the greater-than search does find it.
			Assert.Equal("Charlie", Subjects(RemoteMail.SearchMailbox(ann, A("ann"), "Inbox", MailboxSearchType.GreaterThanSize, (charlie.Size - 1).ToString())));
		}

		[Fact]
		public void SearchAllMatchesEveryMessageAndUidRestricts()
		{
			MailboxManager mm;
			ArrayList matched;
			string rejection;
			Assert.True(mailman.GetMailboxManager(A("ann"), out mm));
			Mailbox inbox = mm.GetMailbox("Inbox");
			// DoSearch takes criteria as tokens, here ALL, and returns the matches as MessageID
			// objects in an ArrayList.
			Assert.True(new MailboxAnalyzer().DoSearch(inbox, new[] { "ALL" }, out matched, out rejection));
			Assert.Equal(3, matched.Count);
			uint uid = Uid("Bravo");
			// The set n:n names exactly one uid, so only Bravo matches.
			Assert.True(new MailboxAnalyzer().DoSearch(inbox, new[] { "UID", uid + ":" + uid }, out matched, out rejection));
			Assert.Equal(uid, ((MessageID)matched.Cast<object>().Single()).Uid);
			// x is not a uid set, so the search is refused and DoSearch returns false.
			Assert.False(new MailboxAnalyzer().DoSearch(inbox, new[] { "UID", "x" }, out matched, out rejection));
		}

		[Fact]
		public void SentMessageReachesLocalInboxAndGateway()
		{
			GlobalSettings settings = mailman.settings;
			// The gateway settings live on the shared Mailman settings object, so they are saved
			// here and put back in finally.
			string oldGateway = settings.relayGateway;
			int oldRetry = settings.relayToGatewayOnRetry;
			FakeSmtp smtp = new FakeSmtp();
			try
			{
				settings.relayGateway = "127.0.0.1";
				settings.relayToGatewayOnRetry = 0;
				// A unique subject lets the Inbox search and the captured SMTP session pick out
				// this one message.
				string marker = "rm" + Guid.NewGuid().ToString("N").Substring(0, 10);
				RemoteMail.SendMessage(bob, A("bob"), new[] { A("dave"), "carl@remote.mailboxremote.example" }, "From: " + A("bob") + "\r\nSubject: " + marker + "\r\n\r\nHello\r\n");
				string dave = Login("dave");
				Assert.True(WaitUntil(() => RemoteMail.SearchMailbox(dave, A("dave"), "Inbox", MailboxSearchType.Subject, marker).Length == 1), "not in dave's Inbox");
				Assert.True(WaitUntil(() => smtp.With(marker).Length > 0), "not at the gateway");
				// Case-insensitive, with an optional space after the colon in MAIL FROM and RCPT
				// TO.
				Assert.Matches(@"(?i)MAIL FROM: ?<bob@mailboxremote\.local>", smtp.With(marker)[0]);
				Assert.Matches(@"(?i)RCPT TO: ?<carl@remote\.mailboxremote\.example>", smtp.With(marker)[0]);
			}
			finally
			{
				smtp.Dispose();
				settings.relayGateway = oldGateway;
				settings.relayToGatewayOnRetry = oldRetry;
			}
		}

		[Fact]
		public void UserIsRefusedOnAnotherUsersMailbox()
		{
			// eve holds a valid session but names ann's mailbox, so every call is refused, sending
			// in ann's name included. An unknown session string gives SessionTimeOutException
			// instead.
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.ListFolders(eve, A("ann")));
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.GetMessageList(eve, A("ann"), "Inbox", MessageSortType.Date, true));
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.GetMessage(eve, A("ann"), "Inbox", Uid("Alpha")));
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.SendMessage(eve, A("ann"), new[] { A("bob") }, "Subject: forged\r\n\r\nx\r\n"));
			Assert.Throws<SessionTimeOutException>(() => RemoteMail.ListFolders("no such session", A("ann")));
		}
	}
}
