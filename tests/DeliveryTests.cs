/*
 * Tests the delivery engine through the running server: local inboxes, aliases, forwards, domain
 * content filters, auto-responses, mailing lists and digests, relaying to a FakeSmtp listener,
 * retries, the spool executable and bounces. Each test spools a message marked with a unique
 * string and polls mailbox folders or the spool directory for it, because delivery runs on the
 * engine's own timer. One shared domain and its users are created once, under a lock, and each
 * test uses its own users so their messages do not mix. Tests that change global settings or
 * domain filters set them back in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.RelayServer;
using EvbeDex.ZallaLio.Service;

namespace EvbeDex.ZallaLio.Tests
{
	/// <summary>
	/// The delivery engine as the running program drives it: messages go into the spool with
	/// SpoolMessage.AddMessageToSpool and the test waits for what DeliveryManager makes of them.
	/// A message takes three 5 s passes (load, delay, preprocess) before it is delivered.
	/// </summary>
	[Collection("program")]
	public class DeliveryTests
	{
		/// <summary>
		/// The one domain every test delivers into; each test has separate users in it so its
		/// checks never see another test's mail.
		/// </summary>
		private const string D = "deliverytest.local";
		private const string Remote = "remote.deliverytest.example";
		/// <summary>
		/// Each test gets a new instance, so the lock and the GetDomain check together make the
		/// domain and its users be created only once.
		/// </summary>
		private static readonly object setupLock = new object();
		/// <summary>
		/// Read on every use rather than cached, so it always returns the server's current Mailman.
		/// </summary>
		private static Mailman mailman { get { return Mailman.Get(); } }

		public DeliveryTests()
		{
			lock (setupLock)
			{
				Domain domain;
				if (mailman.GetDomain(D, out domain))
					return;
				Assert.True(mailman.AddDomain(D, "Default"));
				// Every user gets the password "pw" and SecurityFlags.BasicUser.
				foreach (string user in "ann bob carol dave fwdcopy fwdonly sender away asker moderator member member2 digester full pm".Split(' '))
					Assert.True(mailman.AddUser(D, user, "pw", "", "", SecurityFlags.BasicUser, false));
			}
		}

		private static string A(string user) { return user + "@" + D; }

		private static User GetUser(string user)
		{
			User u;
			Assert.True(mailman.GetUser(A(user), out u));
			return u;
		}

		/// <summary>Spools a plain message whose subject is a new marker, and returns the marker.</summary>
		private static string Spool(string returnPath, params string[] to)
		{
			// "dt" plus the first 10 hex digits of a new Guid, for example dt3f2a9c0b1d, which is
			// unique enough that searches match only this test's message.
			string marker = "dt" + Guid.NewGuid().ToString("N").Substring(0, 10);
			SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, returnPath, to, marker, new string[0], "Text of " + marker);
			return marker;
		}

		/// <summary>The texts of the messages in a folder that contain text.</summary>
		private static string[] Messages(string address, string folder, string text)
		{
			List<string> found = new List<string>();
			MailboxManager mm;
			// A missing user or folder gives an empty array instead of failing, so the method can
			// be polled before delivery has happened.
			Mailbox mailbox = mailman.GetMailboxManager(address, out mm) ? mm.GetMailbox(folder) : null;
			if (mailbox == null)
				return found.ToArray();
			ArrayList messages;
			// The list is copied under its SyncRoot because the delivery thread may add to it
			// meanwhile; the files are then read outside the lock.
			lock (mailbox.MessageArr.SyncRoot)
				messages = (ArrayList)mailbox.MessageArr.Clone();
			foreach (MailMessage message in messages)
			{
				string content = File.ReadAllText(message.FilePath, Encoding.Default);
				if (content.Contains(text))
					found.Add(content);
			}
			return found.ToArray();
		}

		/// <summary>Each spooled message containing text, as its .hdr followed by its .eml, or as its name.</summary>
		private static string[] Spooled(string text, bool names = false)
		{
			List<string> found = new List<string>();
			foreach (string eml in Directory.GetFiles(mailman.settings.spoolPath, "*.eml"))
			{
				try
				{
					// Each .eml is read together with the .hdr of the same name, so a search can
					// match header lines such as the return path and recipients.
					string content = File.ReadAllText(Path.ChangeExtension(eml, "hdr"), Encoding.Default) + File.ReadAllText(eml, Encoding.Default);
					if (content.Contains(text))
						found.Add(names ? Path.GetFileNameWithoutExtension(eml) : content);
				}
				catch (IOException) { }
			}
			return found.ToArray();
		}

		/// <summary>Polls until done is true, for at most 40 s (a message takes 10-15 s a hop).</summary>
		private static bool WaitUntil(Func<bool> done)
		{
			// Polls every 200 ms; the call after the deadline gives the condition one last check.
			for (DateTime end = DateTime.Now.AddSeconds(40); DateTime.Now < end; Thread.Sleep(200))
				if (done())
					return true;
			return done();
		}

		private static string WaitFor(string address, string folder, string text)
		{
			string[] found = new string[0];
			// found is assigned inside the lambda so the matching texts outlive the wait, and the
			// first match is returned.
			WaitUntil(() => (found = Messages(address, folder, text)).Length > 0);
			Assert.True(found.Length > 0, string.Format("no message with {0} in {1}/{2}", text, address, folder));
			return found[0];
		}

		private static void WaitUnspooled(string text)
		{
			Assert.True(WaitUntil(() => Spooled(text).Length == 0), text + " stays in the spool");
		}

		/// <summary>Sends remote mail to the listener, either through the gateway or by MX (gateway off).</summary>
		private static void WithRelay(bool gateway, Action<FakeSmtp> test)
		{
			// The gateway mode points relayGateway at loopback with relayToGatewayOnRetry 0, and
			// the MX mode clears the gateway and sets -1; the old values are restored even when
			// the test throws.
			GlobalSettings s = mailman.settings;
			string oldGateway = s.relayGateway;
			int oldRetry = s.relayToGatewayOnRetry;
			s.relayGateway = gateway ? "127.0.0.1" : "";
			s.relayToGatewayOnRetry = gateway ? 0 : -1;
			try
			{
				using (FakeSmtp smtp = new FakeSmtp())
					test(smtp);
			}
			finally
			{
				s.relayGateway = oldGateway;
				s.relayToGatewayOnRetry = oldRetry;
			}
		}

		[Fact]
		public void DeliversToTwoLocalInboxes()
		{
			string marker = Spool(A("sender"), A("ann"), A("bob"));
			Assert.Contains("Text of " + marker, WaitFor(A("ann"), "Inbox", marker));
			WaitFor(A("bob"), "Inbox", marker);
			// The spool entry is expected to disappear once both recipients have their copy.
			WaitUnspooled(marker);
		}

		[Fact]
		public void SpoolHeaderTakesRecipientWithoutRecipientsLine()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hdr");
			try
			{
				// A file not there yet, then a file with no recipients line.
				new SpoolHeader(path).AddRecipient(A("ann"), true);
				// A new header file starts with "Writing", then an empty return-path line, then
				// the recipient.
				Assert.Equal("Writing\r\n\r\n" + A("ann") + "\r\n", File.ReadAllText(path));
				File.WriteAllText(path, "Written\r\n" + A("sender") + "\r\n");
				// With no recipients line present, the recipient is appended after the existing
				// lines and no line is added.
				new SpoolHeader(path).AddRecipient(A("bob"), true);
				Assert.Equal("Written\r\n" + A("sender") + "\r\n" + A("bob") + "\r\n", File.ReadAllText(path));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ExpandsAlias()
		{
			Alias alias;
			// The alias survives between tests in the same process, so it is created only when it
			// is missing.
			if (!mailman.GetAlias(A("team"), out alias))
				Assert.True(mailman.AddAlias(D, "team", new ArrayList(new string[] { A("carol"), A("dave") })));
			string marker = Spool(A("sender"), A("team"));
			WaitFor(A("carol"), "Inbox", marker);
			WaitFor(A("dave"), "Inbox", marker);
		}

		[Fact]
		public void ForwardsWithAndWithoutCopy()
		{
			// fwdcopy forwards and keeps a copy (deleteMailOnForward false), while fwdonly
			// forwards without keeping one.
			User copy = GetUser("fwdcopy"), only = GetUser("fwdonly");
			copy.ForwardList = new ArrayList(new string[] { A("carol") });
			copy.Settings.deleteMailOnForward = false;
			only.ForwardList = new ArrayList(new string[] { A("dave") });
			only.Settings.deleteMailOnForward = true;
			Assert.True(copy.Save());
			Assert.True(only.Save());

			string marker = Spool(A("sender"), A("fwdcopy"), A("fwdonly"));
			WaitFor(A("carol"), "Inbox", marker);
			WaitFor(A("dave"), "Inbox", marker);
			WaitFor(A("fwdcopy"), "Inbox", marker);
			WaitUnspooled(marker);
			// This is checked only after the message has left the spool, so the missing copy is
			// not just late.
			Assert.Empty(Messages(A("fwdonly"), "Inbox", marker));
		}

		[Fact]
		public void DomainFilterMovesAndDeletes()
		{
			Domain domain;
			Assert.True(mailman.GetDomain(D, out domain));
			MailboxManager mm;
			Assert.True(mailman.GetMailboxManager(A("ann"), out mm));
			mm.CreateMailbox("Filtered");
			// "mv" or "rm" plus 8 hex digits of a new Guid, so each run's subjects are unique.
			string move = "mv" + Guid.NewGuid().ToString("N").Substring(0, 8), drop = "rm" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// Both filters match on the subject: one moves a matching message to the Filtered
			// folder, the other deletes it.
			domain.settings.contentFilters = new ContentFilter[] {
				new ContentFilter(move, 0, ContentFilterFieldType.Subject, ContentFilterType.Contains, ContentFilterActionType.MoveToFolder, "Filtered"),
				new ContentFilter(drop, 0, ContentFilterFieldType.Subject, ContentFilterType.Contains, ContentFilterActionType.DeleteMessage, "") };
			try
			{
				// nobody has no mailbox: the moved copy cannot be stored, so it bounces.
				SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, A("sender"), new string[] { A("ann"), A("nobody") }, "please " + move, new string[0], "x");
				SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, A("sender"), new string[] { A("ann") }, "please " + drop, new string[0], "x");
				WaitFor(A("ann"), "Filtered", move);
				WaitUnspooled(drop);
				// The bounce for nobody is expected to reach the spool with a Failed Recipient
				// line naming that address.
				Assert.True(WaitUntil(() => Array.Exists(Spooled(move), t => t.Contains("Failed Recipient: " + A("nobody")))));
				Assert.Empty(Messages(A("ann"), "Inbox", move));
				Assert.Empty(Messages(A("ann"), "Inbox", drop));
				Assert.Empty(Messages(A("ann"), "Filtered", drop));
			}
			finally
			{
				// Clears the filters so later tests deliver to the domain unfiltered.
				domain.settings.contentFilters = new ContentFilter[0];
			}
		}

		[Fact]
		public void AutoResponderAnswersOncePerSender()
		{
			User away = GetUser("away");
			string reply = "Away" + Guid.NewGuid().ToString("N").Substring(0, 8);
			away.Settings.useAutoResponse = true;
			away.Settings.autoResponder.subject = reply;
			away.Settings.autoResponder.body = "Back on Monday";
			// Two messages from the same sender within a day should get only one reply.
			away.Settings.autoResponder.restriction = AutoResponseRestrictionOptions.OncePerDayPerSender;
			Assert.True(away.Save());

			string first = Spool(A("asker"), A("away")), second = Spool(A("asker"), A("away"));
			Assert.Contains("Back on Monday", WaitFor(A("asker"), "Inbox", reply));
			WaitFor(A("away"), "Inbox", first);
			WaitFor(A("away"), "Inbox", second);
			WaitUnspooled(reply);
			// Checked after the reply has left the spool, so a second reply would already have
			// been delivered.
			Assert.Single(Messages(A("asker"), "Inbox", reply));
		}

		private static List NewList(string name)
		{
			List list;
			if (!mailman.GetList(A(name), out list))
			{
				Assert.True(mailman.AddList(D, name, A("moderator"), name));
				Assert.True(mailman.GetList(A(name), out list));
			}
			return list;
		}

		[Fact]
		public void ListPostReachesSubscribersWithTagAndFooter()
		{
			List list = NewList("news");
			// With prependSubject the subject becomes "[news] " followed by the original subject,
			// which the copy is checked for.
			list.settings.prependSubject = true;
			list.settings.subject = "[news]";
			list.settings.useTrailer = true;
			list.SetFileText(ListFileType.Footer, "-- the news footer --");
			list.AddSubscribers(new string[] { A("member"), A("member2") });
			list.Save();

			string marker = Spool(A("member"), A("news"));
			string copy = WaitFor(A("member2"), "Inbox", marker);
			Assert.Contains("[news] " + marker, copy);
			Assert.Contains("-- the news footer --", copy);
			// Every line feed must follow a carriage return, so adding the tag and footer must not
			// leave bare LF line endings.
			Assert.DoesNotMatch("[^\r]\n", copy);
			Assert.Contains("Text of " + marker, copy);
			WaitFor(A("member"), "Inbox", marker);
		}

		[Fact]
		public void SendsListDigest()
		{
			// weekly has a digest subscriber; quiet has none, so its digest feeds only an empty batch.
			List weekly = NewList("weekly"), quiet = NewList("quiet");
			foreach (List list in new List[] { weekly, quiet })
			{
				list.settings.enableDigest = true;
				list.Save();
			}
			weekly.AddDigestSubscribers(new string[] { A("digester") });

			string marker = Spool(A("moderator"), A("weekly"), A("quiet"));
			// List posts are kept in each list's Digest folder until a digest is sent.
			WaitFor(A("weekly"), "Digest", marker);
			WaitFor(A("quiet"), "Digest", marker);
			User admin;
			// An admin session is needed for the remoting call that reports digest settings.
			string session = Sessions.Login("", mailman.settings.sysAdminUserName, mailman.settings.sysAdminPassword, out admin).sessionStr;
			MailboxManager mm;
			Assert.True(mailman.GetMailboxManager(A("weekly"), out mm));
			Assert.True(mm.GetMailbox("Digest").Size > 0);
			// The reported digestSize is expected to equal the Digest folder's size.
			Assert.Equal(mm.GetMailbox("Digest").Size, Remoting.RemoteMail.GetMailListDigestSettings(session, A("weekly")).digestSize);
			// After sending, quiet's nextSendDate is expected to be moved back to within 8 days of
			// now.
			quiet.digestSettings.nextSendDate = DateTime.MaxValue;
			DeliveryManager.Get().SendMailListDigest(A("weekly"));
			DeliveryManager.Get().SendMailListDigest(A("quiet"));

			Assert.Empty(Messages(A("quiet"), "Digest", marker));
			Assert.True(quiet.digestSettings.nextSendDate < DateTime.Now.AddDays(8));
			string digest = WaitFor(A("digester"), "Inbox", marker);
			Assert.Contains("digest for " + A("weekly"), digest);
			Assert.DoesNotMatch("[^\r]\n", digest);
			// Sending a digest is expected to empty the list's Digest folder.
			Assert.Empty(Messages(A("weekly"), "Digest", marker));
		}

		[Fact]
		public void FailedDigestKeepsItsMessages()
		{
			NewList("stuck");
			MailboxManager mm;
			Assert.True(mailman.GetMailboxManager(A("stuck"), out mm));
			if (mm.GetMailbox("Digest") == null)
				mm.CreateMailbox("Digest");
			Mailbox digest = mm.GetMailbox("Digest");
			string marker = "dg" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string kept = "Subject: " + marker + "\r\n\r\nkept\r\n", gone = "Subject: gone\r\n\r\ngone\r\n";
			digest.AddMessage(ref kept, new MessageFlags(false, false, false, false, false, true));
			digest.AddMessage(ref gone, new MessageFlags(false, false, false, false, false, true));
			// The second file is gone, so building the digest fails after the first message.
			MailMessage lost = (MailMessage)digest.MessageArr[digest.MessageArr.Count - 1];
			File.Delete(lost.FilePath);
			DeliveryManager.Get().SendMailListDigest(A("stuck"));
			// Marking the lost message deleted and expunging removes it, so only the first message
			// is left to be counted.
			lost.Flags.isDeleted = true;
			digest.Expunge();
			Assert.Single(Messages(A("stuck"), "Digest", marker));
		}

		[Fact]
		public void SendsRemoteMailThroughGateway()
		{
			WithRelay(true, delegate(FakeSmtp smtp)
			{
				string marker = Spool(A("sender"), "friend@" + Remote);
				Assert.True(WaitUntil(() => smtp.With(marker).Length > 0));
				// The listener is expected to see MAIL FROM, RCPT TO and DATA on consecutive
				// lines.
				Assert.Contains("MAIL FROM: <" + A("sender") + ">\r\nRCPT TO: <friend@" + Remote + ">\r\nDATA\r\n", smtp.With(marker)[0]);
				WaitUnspooled(marker);
			});
		}

		[Fact]
		public void SendsRemoteMailByMX()
		{
			string zone = Path.GetTempFileName();
			// The old value of the variable is saved so the finally block can restore it, or
			// remove it when it was unset.
			string oldZone = Environment.GetEnvironmentVariable("ZALLALIO_DNS_ZONE");
			try
			{
				// The exchange's own name goes to System.Net.Dns, so it is given as an address.
				File.WriteAllText(zone, "mx.deliverytest.example MX 10 127.0.0.1\n");
				Environment.SetEnvironmentVariable("ZALLALIO_DNS_ZONE", zone);
				WithRelay(false, delegate(FakeSmtp smtp)
				{
					string marker = Spool(A("sender"), "friend@mx.deliverytest.example");
					Assert.True(WaitUntil(() => smtp.With(marker).Length > 0));
					Assert.Contains("RCPT TO: <friend@mx.deliverytest.example>", smtp.With(marker)[0]);
					WaitUnspooled(marker);
				});
			}
			finally
			{
				Environment.SetEnvironmentVariable("ZALLALIO_DNS_ZONE", oldZone);
				File.Delete(zone);
			}
		}

		[Fact]
		public void TemporaryFailureWaitsFirstRetryWaitUntilPushed()
		{
			GlobalSettings s = mailman.settings;
			int oldWait1 = s.relayRetryWait1, oldWait2 = s.relayRetryWait2;
			// Both waits are in minutes; the values are far apart so the wait actually used can be
			// told from the timestamp.
			s.relayRetryWait1 = 1;
			s.relayRetryWait2 = 50;
			try
			{
				WithRelay(true, delegate(FakeSmtp smtp)
				{
					// A recipient unique to this run, so smtp.With(rcpt) counts only this
					// message's delivery attempts.
					string rcpt = "later" + Guid.NewGuid().ToString("N");
					string marker = Spool(A("sender"), rcpt + "@" + Remote);
					SpoolMessage sm = null;
					string name = Spooled(marker, true)[0];
					// Waits until the first attempt has failed and the next one is scheduled more
					// than 30 s ahead, so the message was not retried at once.
					Assert.True(WaitUntil(() => DeliveryManager.Get().GetSpoolMessage(name, out sm) && sm.RelayAttempts == 1 && sm.NextRelayAttempt > DateTime.Now.AddSeconds(30)));
					// The first retry waits relayRetryWait1 (1 minute), not relayRetryWait2.
					Assert.True(sm.NextRelayAttempt <= DateTime.Now.AddMinutes(1));

					// PushDelivery makes the engine retry before the scheduled time, which the
					// second attempt seen by the listener shows.
					DeliveryManager.Get().PushDelivery(name);
					Assert.True(WaitUntil(() => smtp.With(rcpt).Length == 2 && sm.RelayAttempts == 2));
					// Kill removes the message from the spool so it does not keep retrying after
					// the test.
					DeliveryManager.Get().Kill(name);
					WaitUnspooled(marker);
				});
			}
			finally
			{
				s.relayRetryWait1 = oldWait1;
				s.relayRetryWait2 = oldWait2;
			}
		}

		[Fact]
		public void RunsSpoolExecutableWithArguments()
		{
			GlobalSettings s = mailman.settings;
			bool oldRun = s.runExecutableOnSpoolMessages;
			string oldCmd = s.spoolExecutableCmdLine;
			string dir = Path.Combine(Path.GetTempPath(), "DeliveryTest Copies");
			Directory.CreateDirectory(dir);
			// The program is quoted apart from its arguments, and the spool path keeps its case.
			s.spoolExecutableCmdLine = "\"/bin/cp\" %FilePath \"" + dir + "\"";
			s.runExecutableOnSpoolMessages = true;
			try
			{
				string marker = Spool(A("sender"), A("ann"));
				Assert.True(WaitUntil(() => Array.Exists(Directory.GetFiles(dir), f => File.ReadAllText(f).Contains(marker))));
			}
			finally
			{
				s.runExecutableOnSpoolMessages = oldRun;
				s.spoolExecutableCmdLine = oldCmd;
				// Removes the copies so a later run starts from an empty folder.
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void FiveHundredReplyBouncesToSenderWithReason()
		{
			WithRelay(true, delegate(FakeSmtp smtp)
			{
				string marker = Spool(A("sender"), "reject@" + Remote);
				string[] ndr = new string[0];
				Assert.True(WaitUntil(() => (ndr = Array.FindAll(Spooled(marker), t => t.Contains("Subject: Delivery Failure"))).Length > 0));
				// The bounce has an empty return path and goes to the sender.
				Assert.StartsWith("Written\r\n\r\n" + A("sender") + "\r\n", ndr[0]);
				// The bounce quotes the listener's 550 reply as the reason.
				Assert.Contains("Failed Recipient: reject@" + Remote + "\r\nReason: Remote host said: 550 no such user", ndr[0]);
				Assert.Contains("Subject: " + marker, ndr[0]);
			});
		}

		[Theory]
		[InlineData(DoubleBounceOption.SendToPostmaster)]
		[InlineData(DoubleBounceOption.Delete)]
		public void DoubleBounceFollowsOption(DoubleBounceOption option)
		{
			GlobalSettings s = mailman.settings;
			DoubleBounceOption oldOption = s.doubleBounceOption;
			string oldPostmaster = s.postMasterMailbox;
			s.doubleBounceOption = option;
			// Points the postmaster at a test user so a double bounce can be found in that user's
			// inbox.
			s.postMasterMailbox = A("pm");
			string marker = null;
			try
			{
				// An empty return path marks a bounce, which is never bounced again.
				WithRelay(true, delegate(FakeSmtp smtp)
				{
					string rcpt = "reject" + Guid.NewGuid().ToString("N");
					marker = Spool("", rcpt + "@" + Remote);
					Assert.True(WaitUntil(() => smtp.With(rcpt).Length > 0));
					WaitUnspooled(marker);
				});
				// SendToPostmaster should leave exactly one copy with the marker as subject in the
				// postmaster inbox, and Delete none.
				Assert.Equal(option == DoubleBounceOption.SendToPostmaster ? 1 : 0, Messages(A("pm"), "Inbox", "Subject: " + marker).Length);
			}
			finally
			{
				s.doubleBounceOption = oldOption;
				s.postMasterMailbox = oldPostmaster;
			}
		}

		[Fact]
		public void FullMailboxRefusesAndNotifies()
		{
			User full = GetUser("full");
			// A limit of 1, reported as 1 MB in the notice checked below.
			full.maxMailboxSize = 1;
			Assert.True(full.Save());
			MailboxManager mm;
			Assert.True(mailman.GetMailboxManager(A("full"), out mm));
			// 2,200,000 bytes of padding is over 2 MB (2,097,152 bytes), so the mailbox is past
			// its 1 MB limit; later runs reuse the padding that is already stored.
			if (mm.Size < 2 * 1024 * 1024)
			{
				string padding = "Subject: padding\r\n\r\n" + new string('x', 2200000) + "\r\n";
				mm.Inbox.AddMessage(ref padding, new MessageFlags(false, false, false, false, false, true));
			}

			string marker = Spool(A("sender"), A("full"));
			string[] ndr = new string[0];
			Assert.True(WaitUntil(() => (ndr = Array.FindAll(Spooled(marker), t => t.Contains("Subject: Delivery Failure"))).Length > 0));
			Assert.StartsWith("Written\r\n\r\n" + A("sender") + "\r\n", ndr[0]);
			Assert.Contains("Failed Recipient: " + A("full") + "\r\nReason: The mailbox is full", ndr[0]);
			// Exactly one size-limit notice with the marking header is expected in the spool, next
			// to the bounce to the sender.
			string[] notice = Spooled("The size limit of 1 MB for mailbox '" + A("full") + "' has been exceeded");
			Assert.Single(notice);
			Assert.Contains("X-ZallaLio-SizeLimitExceeded: true", notice[0]);
			Assert.Empty(Messages(A("full"), "Inbox", marker));
		}
	}
}
