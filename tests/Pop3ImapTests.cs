/*
 * Runs the POP3 and IMAP servers over loopback sockets. xunit builds one PopImapSetup for the test
 * class: it starts the service, configures the domain and users, spools three messages and waits
 * for delivery before starting both servers, and Dispose stops them. The tests send raw protocol
 * text through Client and compare the replies with what Mailbox reports. Where the server writes
 * to the store, they check the store directly too. POP3 sessions lock the Inbox, so PopLogin waits
 * until an earlier session has released it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.RelayServer;
using EvbeDex.ZallaLio.Remoting;
using EvbeDex.ZallaLio.Service;
using EvbeDex.ZallaLio.SmartMailSocketLib;

namespace EvbeDex.ZallaLio.Tests
{
	/// <summary>
	/// Hosts popimap.local (users pop and imap, password "secret") with POP3 on 127.0.0.1:21110
	/// and IMAP on 127.0.0.1:21143, started directly behind the licence check. The delivery
	/// engine delivers a plain message to both users, a second plain one to pop and a multipart
	/// one (a text part, an attachment and a message/rfc822 part) to imap.
	/// </summary>
	public class PopImapSetup : IDisposable
	{
		public const string DomainName = "popimap.local", Pop = "pop@popimap.local", Imap = "imap@popimap.local";
		public const int PopPort = 21110, ImapPort = 21143;
		/// <summary>
		/// GUID markers let Find locate each message by content, independent of messages left in
		/// the Inbox by earlier runs.
		/// </summary>
		public string Plain = "plain" + Guid.NewGuid().ToString("N"), Doomed = "doomed" + Guid.NewGuid().ToString("N"), Multi = "multi" + Guid.NewGuid().ToString("N");

		public PopImapSetup()
		{
			MailService.Start();
			Mailman mailman = Mailman.Get();
			Domain domain;
			if (!mailman.GetDomain(DomainName, out domain))
			{
				Assert.True(mailman.AddDomain(DomainName, Path.Combine(mailman.settings.rootMailPath, "Domains", DomainName)));
				mailman.GetDomain(DomainName, out domain);
			}
			// Ports and address are set before either server starts, which happens only at the end
			// of the constructor.
			domain.settings.serverIP = "127.0.0.1";
			domain.settings.popPort = PopPort;
			domain.settings.imapPort = ImapPort;
			domain.settings.smtpPort = domain.settings.altSmtpPort = 0;
			foreach (string user in new string[] { "pop", "imap" })
				Assert.True(mailman.Exists(user + "@" + DomainName) || mailman.AddUser(DomainName, user, "secret", "", "", SecurityFlags.BasicUser, false));

			string spool = mailman.settings.spoolPath;
			// The body line starting with '.' lets the RETR test check dot-stuffing.
			SpoolMessage.AddMessageToSpool(spool, "sender@outside.example", new string[] { Pop, Imap }, Plain, new string[0], "first line\r\n.hidden dot line\r\nlast line");
			SpoolMessage.AddMessageToSpool(spool, "sender@outside.example", new string[] { Pop }, Doomed, new string[0], "to be deleted");
			// The multipart message bypasses AddMessageToSpool: the .eml body and the .hdr
			// envelope, built from headerFormatStr with sender and recipient, are written to the
			// spool under one unique name.
			string name = mailman.GetUniqueSpoolFileName();
			string eml = "From: Sender <sender@outside.example>\r\nTo: imap@popimap.local\r\nSubject: " + Multi + "\r\n" +
				"In-Reply-To: <parent@outside.example>\r\nMessage-ID: <m1@outside.example>\r\nMIME-Version: 1.0\r\n" +
				"Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain; charset=\"iso-8859-1\"\r\n\r\nfirst part\r\n" +
				"--b1\r\nContent-Type: application/octet-stream; name=\"a.bin\"\r\nContent-Disposition: attachment; filename=\"a.bin\"\r\n" +
				"Content-Transfer-Encoding: base64\r\n\r\nAAEC\r\n--b1\r\nContent-Type: message/rfc822\r\n\r\nSubject: inner\r\n\r\ninner body\r\n--b1--\r\n";
			string hdr = string.Format(SpoolMessage.headerFormatStr, "sender@outside.example", Imap);
			SpoolMessage.WriteToSpool(Path.Combine(spool, name + ".eml"), ref eml);
			SpoolMessage.WriteToSpool(Path.Combine(spool, name + ".hdr"), ref hdr);
			// Polls at most 300 times at 100 ms, about 30 s in all, until each marker has reached
			// its Inbox.
			for (int wait = 0; wait < 300 && (Find(Pop, Plain) == 0 || Find(Pop, Doomed) == 0 || Find(Imap, Plain) == 0 || Find(Imap, Multi) == 0); wait++)
				Thread.Sleep(100);
			Assert.True(Find(Imap, Multi) > 0 && Find(Pop, Doomed) > 0, "not delivered");
			Assert.True(ServerControl.GetServer(ServerType.Pop).Start());
			Assert.True(ServerControl.GetServer(ServerType.Imap).Start());
		}

		public static Mailbox Inbox(string address)
		{
			MailboxManager mm;
			Assert.True(Mailman.Get().GetMailboxManager(address, out mm));
			return mm.Inbox;
		}

		/// <summary>
		/// The Inbox position of the message of address containing marker, or 0.
		/// </summary>
		public static int Find(string address, string marker)
		{
			Mailbox inbox = Inbox(address);
			for (int i = 1; i <= inbox.MessageArr.Count; i++)
				if (File.ReadAllText(inbox.GetMessage(i).FilePath, Encoding.Default).Contains(marker))
					return i;
			return 0;
		}

		public void Dispose()
		{
			ServerControl.GetServer(ServerType.Pop).Stop();
			ServerControl.GetServer(ServerType.Imap).Stop();
		}
	}

	[Collection("program")]
	public class Pop3ImapTests : IClassFixture<PopImapSetup>
	{
		private PopImapSetup setup;
		/// <summary>
		/// This global settings object is changed by one test and restored in its finally block.
		/// </summary>
		private GlobalSettings settings = Mailman.Get().settings;

		public Pop3ImapTests(PopImapSetup setup)
		{
			this.setup = setup;
		}

		/// <summary>
		/// A client with 10 s reads; a line ending in an IMAP literal "{n}" comes with its n bytes
		/// and the rest of the line.
		/// </summary>
		private class Client : IDisposable
		{
			/// <summary>
			/// The 10 s receive timeout makes a missing reply fail the read instead of hanging the
			/// test.
			/// </summary>
			private TcpClient client = new TcpClient();
			private NetworkStream stream;
			private int tags = 0;

			public Client(int port)
			{
				client.Connect(IPAddress.Loopback, port);
				client.ReceiveTimeout = 10000;
				stream = client.GetStream();
			}

			public void Write(string text)
			{
				byte[] bytes = Encoding.Default.GetBytes(text);
				stream.Write(bytes, 0, bytes.Length);
			}

			/// <summary>
			/// Reads byte by byte up to LF. If the text so far ends with "{n}" and CRLF, it reads n
			/// more bytes and goes on to the next LF, so "* 1 FETCH (BODY[1] {10}", the ten bytes
			/// and the closing ")" come back as one string.
			/// </summary>
			public string ReadLine()
			{
				MemoryStream line = new MemoryStream();
				int b;
				while ((b = stream.ReadByte()) != -1)
				{
					line.WriteByte((byte)b);
					if (b != '\n')
						continue;
					Match literal = Regex.Match(Encoding.Default.GetString(line.ToArray()), @"\{(\d+)\}\r\n$");
					if (!literal.Success)
						break;
					for (int i = int.Parse(literal.Groups[1].Value); i > 0; i--)
						line.WriteByte((byte)stream.ReadByte());
				}
				// Gives "(closed)" only when the stream ends before any byte of the line is read.
				return line.Length == 0 ? "(closed)" : Encoding.Default.GetString(line.ToArray());
			}

			/// <summary>
			/// The POP3 reply to line; with multiline, an +OK reply runs to its "." line.
			/// </summary>
			public string Pop(string line, bool multiline = false)
			{
				Write(line + "\r\n");
				string reply = ReadLine();
				// Only an +OK reply is read on to the terminating dot line; an -ERR reply stays
				// one line.
				while (multiline && reply.StartsWith("+OK") && !reply.EndsWith("\r\n.\r\n"))
					reply += ReadLine();
				return reply;
			}

			/// <summary>
			/// The untagged lines and the tagged reply to an IMAP command.
			/// </summary>
			public string Imap(string command)
			{
				// Tags run t1, t2 and so on, so each reply can be matched to its command.
				string tag = "t" + ++tags;
				Write(tag + " " + command + "\r\n");
				return ReadTagged(tag);
			}

			public string ReadTagged(string tag)
			{
				string reply = "", line;
				// Collects untagged lines until the line carrying the tag, or until the connection
				// closes.
				do
					reply += line = ReadLine();
				while (!line.StartsWith(tag + " ") && line != "(closed)");
				return reply;
			}

			public string Append(string mailbox, string options, string message)
			{
				string tag = "t" + ++tags;
				// The literal's length is the message's character count, which equals its byte
				// count for the ASCII messages used here.
				Write(string.Format("{0} APPEND {1} {2} {{{3}}}\r\n", tag, mailbox, options, message.Length));
				// The message is sent only after the server's "+ " continuation. The CRLF written
				// after it ends the command line.
				Assert.StartsWith("+ ", ReadLine());
				Write(message + "\r\n");
				return ReadTagged(tag);
			}

			public void Dispose()
			{
				client.Close();
			}
		}

		/// <summary>
		/// A POP3 session after USER and PASS, once an earlier session has let go of the Inbox.
		/// </summary>
		private static Client PopLogin(string password)
		{
			Mailbox inbox = PopImapSetup.Inbox(PopImapSetup.Pop);
			// Waits up to 5 s (50 × 100 ms) for an earlier session to release the Inbox lock.
			for (int wait = 0; wait < 50 && !inbox.IsFree; wait++)
				Thread.Sleep(100);
			Client client = new Client(PopImapSetup.PopPort);
			Assert.StartsWith("+OK ", client.ReadLine());
			Assert.StartsWith("+OK", client.Pop("USER " + PopImapSetup.Pop));
			// Any password other than "secret" must be refused.
			Assert.StartsWith(password == "secret" ? "+OK" : "-ERR", client.Pop("PASS " + password));
			return client;
		}

		private static Client ImapLogin()
		{
			Client client = new Client(PopImapSetup.ImapPort);
			Assert.StartsWith("* OK ", client.ReadLine());
			Assert.Contains(" OK ", client.Imap("LOGIN \"imap@popimap.local\" secret"));
			return client;
		}

		private static string Text(Mailbox inbox, int position)
		{
			return File.ReadAllText(inbox.GetMessage(position).FilePath, Encoding.Default);
		}

		[Fact]
		public void Pop3ListsAndRetrievesTheInbox()
		{
			// A failed login is tried first; the using block closes it at once.
			using (PopLogin("wrong")) {}
			Mailbox inbox = PopImapSetup.Inbox(PopImapSetup.Pop);
			int n = PopImapSetup.Find(PopImapSetup.Pop, setup.Plain);
			string text = Text(inbox, n);
			using (Client client = PopLogin("secret"))
			{
				// STAT's size is the sum of the file lengths of every Inbox message.
				long size = Enumerable.Range(1, inbox.MessageArr.Count).Sum(i => new FileInfo(inbox.GetMessage(i).FilePath).Length);
				Assert.Equal(string.Format("+OK {0} {1}\r\n", inbox.MessageArr.Count, size), client.Pop("STAT"));
				Assert.Contains(string.Format("\r\n{0} {1}\r\n", n, text.Length), client.Pop("LIST", true));
				Assert.Equal(string.Format("+OK {0} {1}\r\n", n, text.Length), client.Pop("LIST " + n));
				// UIDL reports validity and uid joined by a dot.
				Assert.Contains(string.Format("\r\n{0} {1}.{2}\r\n", n, inbox.UidValidityValue, inbox.GetMessage(n).Uid), client.Pop("UIDL", true));

				string reply = client.Pop("RETR " + n, true);
				Assert.StartsWith(string.Format("+OK {0} octets\r\n", text.Length), reply);
				Assert.Contains("\r\n..hidden dot line\r\n", reply);
				// Drops the status line and the closing ".\r\n" but keeps the CRLF before it,
				// which is the file's own final line ending.
				string sent = reply.Substring(reply.IndexOf("\r\n") + 2, reply.Length - reply.IndexOf("\r\n") - 5);
				// Undoing the dot-stuffing must give back the file exactly.
				Assert.Equal(text, Regex.Replace(sent, @"(?m)^\.\.", "."));

				string header = text.Substring(0, text.IndexOf("\r\n\r\n") + 4);
				// TOP with 1 sends the full header, the blank line, and the first body line only.
				Assert.Equal("+OK\r\n" + header + "first line\r\n.\r\n", client.Pop("TOP " + n + " 1", true));
				Assert.Equal("+OK\r\n" + header + ".\r\n", client.Pop("TOP " + n + " 0", true));
				Assert.StartsWith("-ERR", client.Pop("RETR 99"));
				Assert.StartsWith("+OK", client.Pop("QUIT"));
			}
		}

		[Fact]
		public void Pop3DeleteTakesEffectAtQuitOnly()
		{
			Mailbox inbox = PopImapSetup.Inbox(PopImapSetup.Pop);
			int n = PopImapSetup.Find(PopImapSetup.Pop, setup.Doomed);
			using (Client client = PopLogin("secret"))
			{
				// The Inbox is locked for other sessions.
				using (Client second = new Client(PopImapSetup.PopPort))
				{
					second.ReadLine();
					second.Pop("USER " + PopImapSetup.Pop);
					Assert.StartsWith("-ERR Mailbox is in use", second.Pop("PASS secret"));
				}
				Assert.StartsWith("+OK", client.Pop("DELE " + n));
				// A message marked for deletion can be neither retrieved nor deleted again until
				// RSET clears the mark.
				Assert.StartsWith("-ERR", client.Pop("RETR " + n));
				Assert.StartsWith("-ERR", client.Pop("DELE " + n));
				Assert.StartsWith("+OK", client.Pop("RSET"));
				Assert.StartsWith("+OK", client.Pop("DELE " + n));
			}
			// A session that ends without QUIT deletes nothing.
			Assert.Equal(n, PopImapSetup.Find(PopImapSetup.Pop, setup.Doomed));
			int count = inbox.MessageArr.Count;
			using (Client client = PopLogin("secret"))
			{
				Assert.StartsWith("+OK", client.Pop("DELE " + n));
				Assert.StartsWith("+OK", client.Pop("QUIT"));
			}
			Assert.Equal(0, PopImapSetup.Find(PopImapSetup.Pop, setup.Doomed));
			// QUIT removed exactly one message from the shared Inbox object.
			Assert.Equal(count - 1, inbox.MessageArr.Count);
		}

		[Fact]
		public void ImapLoginListAndSelect()
		{
			using (Client client = new Client(PopImapSetup.ImapPort))
			{
				client.ReadLine();
				// SELECT before login is a protocol error, so BAD rather than NO.
				Assert.Contains(" BAD ", client.Imap("SELECT INBOX"));
				Assert.Contains(" NO ", client.Imap("LOGIN imap@popimap.local wrong"));
				Assert.Contains(" OK ", client.Imap("LOGIN imap@popimap.local secret"));
				// Only INBOX exists for this user at this point, listed with "/" as delimiter.
				Assert.Matches(@"\* LIST \(\\(Marked|Unmarked)\) ""/"" ""INBOX""\r\n", client.Imap("LIST \"\" \"*\""));
				Mailbox inbox = PopImapSetup.Inbox(PopImapSetup.Imap);
				// EXISTS and RECENT have to match the store's own counts.
				string expected = string.Format("* {0} EXISTS\r\n* {1} RECENT\r\n", inbox.MessageArr.Count, inbox.GetRecentCount());
				string reply = client.Imap("SELECT INBOX");
				Assert.Contains(expected, reply);
				Assert.Contains(string.Format("* OK [UIDVALIDITY {0}]", inbox.UidValidityValue), reply);
				Assert.Contains(string.Format("* OK [UIDNEXT {0}]", inbox.NextUid), reply);
				Assert.Contains(" OK [READ-WRITE] SELECT completed", reply);
				Assert.Contains("* BYE", client.Imap("LOGOUT"));
			}
		}

		[Fact]
		public void ImapFetchesStructureAndParts()
		{
			Mailbox inbox = PopImapSetup.Inbox(PopImapSetup.Imap);
			int n = PopImapSetup.Find(PopImapSetup.Imap, setup.Multi);
			string text = Text(inbox, n);
			using (Client client = ImapLogin())
			{
				client.Imap("EXAMINE INBOX");
				string reply = client.Imap("FETCH " + n + " (FLAGS ENVELOPE BODYSTRUCTURE INTERNALDATE BODY)");
				Assert.Matches(@"FLAGS \([^)]*\)", reply);
				Assert.Contains("ENVELOPE (\"", reply);
				Assert.Contains("\"" + setup.Multi + "\" ((\"Sender\" NIL \"sender\" \"outside.example\"))", reply);
				Assert.Contains(" \"<parent@outside.example>\" \"<m1@outside.example>\")", reply);
				// The text part is 10 bytes on 1 line, because the CRLF before the next boundary
				// is not part of the body. The trailing NILs are the extension fields.
				Assert.Contains("BODYSTRUCTURE ((\"text\" \"plain\" (\"charset\" \"iso-8859-1\") NIL NIL \"7bit\" 10 1 NIL NIL NIL)" +
					"(\"application\" \"octet-stream\" (\"name\" \"a.bin\") NIL NIL \"base64\" 4 NIL NIL NIL)", reply);
				Assert.Contains(" \"mixed\" (\"boundary\" \"b1\") NIL NIL)", reply);
				// BODY is the form without the extension fields.
				Assert.Contains(" BODY ((\"text\" \"plain\" (\"charset\" \"iso-8859-1\") NIL NIL \"7bit\" 10 1)" +
					"(\"application\" \"octet-stream\" (\"name\" \"a.bin\") NIL NIL \"base64\" 4)(", reply);
				Assert.Matches(@"INTERNALDATE ""\d{2}-[A-Z][a-z]{2}-\d{4} \d{2}:\d{2}:\d{2} [+-]\d{4}""", reply);

				// BODY.PEEK[] returns the whole file as one literal.
				Assert.Contains(string.Format("BODY[] {{{0}}}\r\n{1})", text.Length, text), client.Imap("UID FETCH " + inbox.GetMessage(n).Uid + " BODY.PEEK[]"));
				string body = text.Substring(text.IndexOf("\r\n\r\n") + 4);
				reply = client.Imap("FETCH " + n + " (BODY[1] BODY[TEXT] RFC822.TEXT BODY[3.HEADER] BODY[3.TEXT])");
				// BODY[TEXT] and RFC822.TEXT carry the same body. The inner header is 18 bytes
				// because it includes its blank line.
				Assert.Contains("BODY[1] {10}\r\nfirst part BODY[TEXT] {" + body.Length + "}\r\n" + body + " RFC822.TEXT {" + body.Length + "}\r\n" + body +
					" BODY[3.HEADER] {18}\r\nSubject: inner\r\n\r\n BODY[3.TEXT] {10}\r\ninner body)", reply);
				reply = client.Imap("FETCH " + n + " (BODY[TEXT]<2.8> BODY[HEADER]<0.5> BODY[3.TEXT]<6.9>)");
				// The label gives only the origin, and the length is cut to the data: from offset
				// 6 of the 10-byte "inner body", 9 bytes are asked for but only 4 remain.
				Assert.Contains("BODY[TEXT]<2> {8}\r\n" + body.Substring(2, 8) + " BODY[HEADER]<0> {5}\r\n" + text.Substring(0, 5) +
					" BODY[3.TEXT]<6> {4}\r\nbody)", reply);
			}
		}

		[Fact]
		public void ImapExamineFetchLeavesSeenUnset()
		{
			int n = PopImapSetup.Find(PopImapSetup.Imap, setup.Multi);
			using (Client client = ImapLogin())
			{
				client.Imap("SELECT INBOX");
				// Seen is cleared first through a read-write SELECT, so the check below starts
				// from a known state.
				client.Imap("STORE " + n + " -FLAGS.SILENT (\\Seen)");
				client.Imap("EXAMINE INBOX");
				// EXAMINE opens the folder read-only, so fetching BODY[] and RFC822 must not set
				// Seen.
				client.Imap("FETCH " + n + " (BODY[] RFC822)");
				Assert.DoesNotContain("\\SEEN", client.Imap("FETCH " + n + " (FLAGS)"));
			}
			// The stored flag is checked as well as the FETCH reply.
			Assert.False(PopImapSetup.Inbox(PopImapSetup.Imap).GetMessage(n).Flags.isSeen);
		}

		[Fact]
		public void ImapStoresSearchesAndCopies()
		{
			Mailbox inbox = PopImapSetup.Inbox(PopImapSetup.Imap);
			int n = PopImapSetup.Find(PopImapSetup.Imap, setup.Plain);
			MailMessage message = inbox.GetMessage(n);
			using (Client client = ImapLogin())
			{
				client.Imap("SELECT INBOX");
				// A STORE that is not silent answers with an untagged FETCH, and the flag name
				// comes back in capitals.
				Assert.Matches(@"\* " + n + @" FETCH \(FLAGS \([^)]*\\FLAGGED[^)]*\)\)\r\n", client.Imap("STORE " + n + " +FLAGS (\\Flagged)"));
				// The server changes the same MailMessage object that the store hands out, so the
				// change shows here at once.
				Assert.True(message.Flags.isFlagged);
				Assert.DoesNotContain("FETCH", client.Imap("UID STORE " + message.Uid + " -FLAGS.SILENT (\\Flagged)"));
				Assert.False(message.Flags.isFlagged);

				// The subject is given quoted here and as a bare atom in the next command.
				Assert.Contains("* SEARCH " + n + "\r\n", client.Imap("SEARCH SUBJECT \"" + setup.Plain + "\""));
				Assert.Contains("* SEARCH " + message.Uid + "\r\n", client.Imap("UID SEARCH SUBJECT " + setup.Plain));
				Assert.Contains("* SEARCH " + string.Join(" ", Enumerable.Range(1, inbox.MessageArr.Count)) + "\r\n", client.Imap("SEARCH ALL"));
				// SEARCH UID answers with the position, unlike UID SEARCH, which answers with the
				// uid.
				Assert.Contains("* SEARCH " + n + "\r\n", client.Imap("SEARCH UID " + message.Uid));
				// A parenthesised group, nested or not, stays one argument.
				Assert.Equal(new[] { "((A) B)", "C" }, ImapParser.ParseArgumentLine("((A) B) C"));
				Assert.True(new OrKey(new HeaderKey("SUBJECT", "no such"), new HeaderKey("SUBJECT", setup.Plain)).Match(message));
				Assert.False(new NotKey(new HeaderKey("SUBJECT", setup.Plain)).Match(message));

				// COPY to a folder that does not exist is refused with TRYCREATE.
				Assert.Contains(" NO [TRYCREATE]", client.Imap("COPY " + n + " Copies"));
				Assert.Contains(" OK ", client.Imap("CREATE Copies"));
				Assert.Contains(" OK ", client.Imap("COPY " + n + " Copies"));
				Assert.Contains("* STATUS \"Copies\" (MESSAGES 1)", client.Imap("STATUS Copies (MESSAGES)"));
				Assert.Contains(" OK ", client.Imap("DELETE Copies"));
			}
		}

		[Fact]
		public void ImapAppendsExpungesAndManagesFolders()
		{
			string first = "Subject: first\r\n\r\nfirst body\r\n", second = "Subject: second\r\nTo: a@x.example, B <b@x.example>\r\n\r\nsecond body\r\n";
			using (Client client = ImapLogin())
			{
				Assert.Contains(" OK ", client.Imap("CREATE Work/Drafts"));
				// The first message is appended as Seen and with an explicit internal date.
				Assert.Contains(" OK ", client.Append("Work/Drafts", "(\\Seen) \"05-Jan-2024 10:20:30 +0000\"", first));
				Assert.Contains(" OK ", client.Append("\"Work/Drafts\"", "", second));
				// Only the first message carries Seen, so one is unseen.
				Assert.Contains("(MESSAGES 2 UNSEEN 1)", client.Imap("STATUS Work/Drafts (MESSAGES UNSEEN)"));
				client.Imap("SELECT Work/Drafts");
				// The date comes back in the server's zone, so the day may shift by one and the
				// minutes change with the offset; the regex allows for both.
				Assert.Matches(@"INTERNALDATE ""0[456]-Jan-2024 \d{2}:[0-5]0:30 [+-]\d{4}""", client.Imap("FETCH 1 INTERNALDATE"));
				client.Imap("STORE 1 +FLAGS.SILENT (\\Deleted)");
				// After the expunge the second message moves to position 1.
				Assert.Contains("* 1 EXPUNGE\r\n", client.Imap("EXPUNGE"));
				Assert.Contains("BODY[] {" + second.Length + "}\r\n" + second + ")", client.Imap("FETCH 1 BODY[]"));
				Assert.Contains(" ((NIL NIL \"a\" \"x.example\")(\"B\" NIL \"b\" \"x.example\")) ", client.Imap("FETCH 1 ENVELOPE"));
				client.Imap("CLOSE");

				Assert.Contains(" OK ", client.Imap("RENAME Work/Drafts Work/Old"));
				// "%" matches one level below Work only.
				string list = client.Imap("LIST \"\" Work/%");
				Assert.Contains("\"Work/Old\"", list);
				Assert.DoesNotContain("Drafts", list);
				Assert.Contains(" OK ", client.Imap("DELETE Work/Old"));
				Assert.DoesNotContain("Work/Old", client.Imap("LIST \"\" *"));
			}
		}

		[Fact]
		public void AccessListsAndBadCommandsEndSessions()
		{
			// The managers are global, so they are saved here and put back in the finally block.
			AccessManager pop = settings.popAccessManager, imap = settings.imapAccessManager;
			try
			{
				settings.popAccessManager = new AccessManager();
				settings.popAccessManager.AddToBlackList("127.0.0.1");
				using (Client client = new Client(PopImapSetup.PopPort))
					Assert.StartsWith("-ERR Access denied", client.ReadLine());
				settings.imapAccessManager = new AccessManager();
				// With these arguments the first connection within the minute is greeted and the
				// second is refused.
				settings.imapAccessManager.SetTempBlocking(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1), 2);
				using (Client client = new Client(PopImapSetup.ImapPort))
					Assert.StartsWith("* OK ", client.ReadLine());
				using (Client client = new Client(PopImapSetup.ImapPort))
					Assert.StartsWith("* BYE Access denied", client.ReadLine());
			}
			finally
			{
				settings.popAccessManager = pop;
				settings.imapAccessManager = imap;
			}
			using (Client client = new Client(PopImapSetup.ImapPort))
			{
				client.ReadLine();
				// One fewer than the limit of unknown commands, then FETCH in an unselected state
				// makes the last one. The server then sends BYE and closes.
				for (int i = 1; i < settings.imapMaxBadCommands; i++)
					Assert.Contains(" BAD ", client.Imap("BOGUS"));
				Assert.Contains(" BAD ", client.Imap("FETCH 1 FLAGS"));
				Assert.StartsWith("* BYE Too many bad commands", client.ReadLine());
				Assert.Equal("(closed)", client.ReadLine());
			}
			using (Client client = new Client(PopImapSetup.PopPort))
			{
				client.ReadLine();
				// STAT before login counts as a bad command. With a limit of 3, two STATs and the
				// BOGUS reach it, and the session is closed.
				for (int i = 1; i < settings.popMaxBadCommands; i++)
					Assert.StartsWith("-ERR", client.Pop("STAT"));
				Assert.StartsWith("-ERR", client.Pop("BOGUS"));
				Assert.StartsWith("-ERR Too many bad commands", client.ReadLine());
				Assert.Equal("(closed)", client.ReadLine());
			}
		}

		[Fact]
		public void RemoteServersShowPopAndImap()
		{
			User user;
			string session = Sessions.Login("", settings.sysAdminUserName, settings.sysAdminPassword, out user).sessionStr;
			RemoteServers.Connect("127.0.0.1");
			using (Client pop = new Client(PopImapSetup.PopPort))
			using (Client imap = new Client(PopImapSetup.ImapPort))
			{
				pop.ReadLine();
				imap.ReadLine();
				Assert.True(RemoteServers.IsPOPRunning);
				Assert.True(RemoteServers.IsIMAPRunning);
				// Both clients are still connected here, so each server reports at least one
				// connection from loopback.
				Assert.Contains(RemoteServers.GetConnectionInfoByIP(session, ServerType.Pop), c => c.connectedName == "127.0.0.1" && c.count >= 1);
				Assert.Contains(RemoteServers.GetConnectionInfoByIP(session, ServerType.Imap), c => c.connectedName == "127.0.0.1" && c.count >= 1);
				ServerStatInfo stats = RemoteServers.GetStats(session).CurrentStats;
				Assert.True(stats.PopThreadCount >= 1 && stats.ImapThreadCount >= 1);
			}
			try
			{
				RemoteServers.StopPOPServer();
				RemoteServers.StopIMAPServer();
				Assert.False(RemoteServers.IsPOPRunning || RemoteServers.IsIMAPRunning);
				// The licence stand-in refuses, so neither starts again.
				RemoteServers.StartPOPServer();
				RemoteServers.StartIMAPServer();
				Assert.False(RemoteServers.IsPOPRunning || RemoteServers.IsIMAPRunning);
			}
			finally
			{
				// Restarted through ServerControl as in the fixture constructor, so that later
				// tests find both servers running.
				ServerControl.GetServer(ServerType.Pop).Start();
				ServerControl.GetServer(ServerType.Imap).Start();
			}
		}
	}
}
