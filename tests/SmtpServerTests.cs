/*
 * Integration tests for the mail server's SMTP listener. The SmtpServerSetup fixture starts the
 * mail service, ensures the test domain and its two users exist, and starts the SMTP server. The
 * test class then drives the server over raw TCP with the nested Client. Results are checked by
 * polling mailbox folders with WaitForMessage, or by polling the fixture's FakeSmtp gateway with
 * With. The fixture is shared by every test in the class, so tests that change global or domain
 * settings save the old values first and restore them in finally. The Collection attribute keeps
 * these tests from running in parallel with other tests in the "program" collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Remoting;
using EvbeDex.ZallaLio.Service;
using EvbeDex.ZallaLio.SmartMailSocketLib;

namespace EvbeDex.ZallaLio.Tests
{
	/// <summary>
	/// Hosts smtpserver.local (users alice and bob, password "secret") with its SMTP endpoint on
	/// 127.0.0.1:2525 and starts ServerControl's SMTP server object directly, behind the licence
	/// check. The gateway stand-in on 127.0.0.1:25 is bound first, so the server cannot take port
	/// 25 for another test's domain.
	/// </summary>
	public class SmtpServerSetup : IDisposable
	{
		public const string DomainName = "smtpserver.local";
		public const int Port = 2525;
		/// <summary>
		/// Field initializers run before the constructor body, so this listener is bound before the
		/// SMTP server starts.
		/// </summary>
		public FakeSmtp Gateway = new FakeSmtp();
		public Domain Domain;

		public SmtpServerSetup()
		{
			MailService.Start();
			Mailman mailman = Mailman.Get();
			// GetDomain fails when the domain is missing. The domain is then added and fetched
			// again so that Domain is set in both cases.
			if (!mailman.GetDomain(DomainName, out Domain))
			{
				Assert.True(mailman.AddDomain(DomainName, "Default"));
				mailman.GetDomain(DomainName, out Domain);
			}
			Domain.settings.serverIP = "127.0.0.1";
			Domain.settings.smtpPort = Port;
			// The alternate SMTP, POP and IMAP ports are zeroed, which leaves Port as the only
			// port configured for this domain.
			Domain.settings.altSmtpPort = Domain.settings.popPort = Domain.settings.imapPort = 0;
			// Unlike AddDomain, the AddUser results are not asserted.
			mailman.AddUser(DomainName, "alice", "secret", "Alice", "A", SecurityFlags.BasicUser, false);
			mailman.AddUser(DomainName, "bob", "secret", "Bob", "B", SecurityFlags.BasicUser, false);
			Assert.True(ServerControl.GetServer(ServerType.Smtp).Start());
		}

		public void Dispose()
		{
			ServerControl.GetServer(ServerType.Smtp).Stop();
			Gateway.Dispose();
		}
	}

	[Collection("program")]
	public class SmtpServerTests : IClassFixture<SmtpServerSetup>
	{
		private SmtpServerSetup setup;
		/// <summary>
		/// This is the process-wide settings object, and the tests below change it in place.
		/// </summary>
		private GlobalSettings settings = Mailman.Get().settings;

		public SmtpServerTests(SmtpServerSetup setup)
		{
			this.setup = setup;
		}

		/// <summary>
		/// A client with 10 s reads; Send returns the whole (multi-line) reply.
		/// </summary>
		private class Client : IDisposable
		{
			private TcpClient client = new TcpClient();
			private StreamReader reader;
			private Stream stream;

			public Client(IPAddress local = null)
			{
				if (local != null)
					client = new TcpClient(new IPEndPoint(local, 0));
				client.Connect(IPAddress.Loopback, SmtpServerSetup.Port);
				client.ReceiveTimeout = 10000;
				stream = client.GetStream();
				reader = new StreamReader(stream, Encoding.Default);
			}

			/// <summary>
			/// Reads one reply, following SMTP continuation lines whose fourth character is '-'.
			/// For example, "250-AUTH LOGIN" followed by "250 OK" returns both lines, each ending
			/// in "\n". If the server closes the connection, "(closed)" is appended to whatever had
			/// been read.
			/// </summary>
			public string Read()
			{
				string reply = "", line;
				do
				{
					line = reader.ReadLine();
					if (line == null)
						return reply + "(closed)";
					reply += line + "\n";
				}
				while (line.Length > 3 && line[3] == '-');
				return reply;
			}

			public string Send(string line)
			{
				// Only a trailing CRLF is added. A DATA body passed with embedded CRLFs and a
				// final "." is therefore sent as the whole message plus its terminator line.
				byte[] bytes = Encoding.Default.GetBytes(line + "\r\n");
				stream.Write(bytes, 0, bytes.Length);
				return Read();
			}

			public void Dispose()
			{
				client.Close();
			}
		}

		private static string Base64(string text)
		{
			return Convert.ToBase64String(Encoding.Default.GetBytes(text));
		}

		/// <summary>
		/// The text of the message in folder of address whose text contains marker, waiting up to
		/// 28 s for the delivery engine.
		/// </summary>
		private static string WaitForMessage(string address, string marker, string folder = "Inbox")
		{
			// Polls every 100 ms until the deadline and returns null if nothing matches. Message
			// indexes start at 1, and a folder that does not exist yet is tolerated until it
			// appears.
			MailboxManager mailboxManager;
			Assert.True(Mailman.Get().GetMailboxManager(address, out mailboxManager));
			for (DateTime end = DateTime.Now.AddSeconds(28); DateTime.Now < end; Thread.Sleep(100))
			{
				Mailbox inbox = mailboxManager.GetMailbox(folder);
				for (int i = 1; inbox != null && i <= inbox.MessageArr.Count; i++)
				{
					MailMessage message = inbox.GetMessage(i);
					string text = message == null ? "" : File.ReadAllText(message.FilePath, Encoding.Default);
					if (text.Contains(marker))
						return text;
				}
			}
			return null;
		}

		[Fact]
		public void MessageReachesTwoLocalMailboxes()
		{
			// The GUID makes the subject unique, so messages left in the mailboxes by earlier runs
			// cannot match.
			string subject = "two mailboxes " + Guid.NewGuid().ToString("N");
			using (Client client = new Client())
			{
				Assert.StartsWith("220 ", client.Read());
				Assert.StartsWith("250 ", client.Send("HELO client.example"));
				Assert.StartsWith("250 ", client.Send("MAIL FROM:<sender@outside.example>"));
				Assert.StartsWith("250 ", client.Send("RCPT TO:<alice@smtpserver.local>"));
				// The space after the colon and the capitalised local part must still be accepted
				// for user bob.
				Assert.StartsWith("250 ", client.Send("RCPT TO: <Bob@smtpserver.local>"));
				Assert.StartsWith("354 ", client.Send("DATA"));
				// The client dot-stuffs the line, and the stored text is expected to show a single
				// leading dot.
				Assert.StartsWith("250 ", client.Send("Subject: " + subject + "\r\n\r\n..a line with a leading dot\r\n."));
				Assert.StartsWith("221 ", client.Send("QUIT"));
			}
			foreach (string address in new string[] { "alice@smtpserver.local", "bob@smtpserver.local" })
			{
				string text = WaitForMessage(address, subject);
				Assert.NotNull(text);
				// The Received header must name the HELO argument and the client address, followed
				// by a date that starts with a weekday, day, month and year.
				Assert.Matches(@"(?m)^Received: from client\.example \(\[127\.0\.0\.1\]\) by \S+ with SMTP; \w{3}, \d{1,2} \w{3} \d{4} ", text);
				Assert.Contains("\r\n\r\n.a line with a leading dot\r\n", text);
			}
		}

		/// <summary>
		/// Sends one message from sender to alice@smtpserver.local, from the local address given.
		/// </summary>
		private static void Send(string sender, string data, IPAddress local = null)
		{
			using (Client client = new Client(local))
			{
				client.Read();
				client.Send("HELO client.example");
				client.Send("MAIL FROM:<" + sender + ">");
				client.Send("RCPT TO:<alice@smtpserver.local>");
				client.Send("DATA");
				// Appending "\r\n." ends the DATA phase. The 250 reply confirms the message was
				// accepted for delivery.
				Assert.StartsWith("250 ", client.Send(data + "\r\n."));
			}
		}

		[Fact]
		public void SenderFilterMatchesTheReturnPath()
		{
			string subject = "filtered " + Guid.NewGuid().ToString("N");
			MailboxManager mailboxManager;
			Assert.True(Mailman.Get().GetMailboxManager("alice@smtpserver.local", out mailboxManager));
			// The filter's target folder must exist before delivery moves the message into it.
			mailboxManager.CreateMailbox("Filtered");
			ContentFilter[] filters = setup.Domain.settings.contentFilters;
			setup.Domain.settings.contentFilters = new ContentFilter[] {
				new ContentFilter("sendertest", 0, ContentFilterFieldType.Sender, ContentFilterType.Contains, ContentFilterActionType.MoveToFolder, "Filtered") };
			try
			{
				Send("sendertest@remote.test", "Subject: " + subject + "\r\n\r\nbody");
				// The stored message must begin with a Return-Path taken from MAIL FROM, directly
				// followed by the server's Received header.
				Assert.StartsWith("Return-Path: <sendertest@remote.test>\r\nReceived: ", WaitForMessage("alice@smtpserver.local", subject, "Filtered"));
			}
			finally
			{
				setup.Domain.settings.contentFilters = filters;
			}
		}

		/// <summary>
		/// 127.0.0.2 has no reverse name, so the check marks the message and rewrites it.
		/// </summary>
		[Fact]
		public void SpamHeaderRewriteKeepsCrlf()
		{
			string subject = "spam " + Guid.NewGuid().ToString("N");
			SpamFilter[] filters = setup.Domain.settings.spamFilters;
			// Only the check named "Reverse Dns Lookup" is enabled.
			setup.Domain.settings.spamFilters = new SpamFilter[] { new SpamFilter(settings.SpamChecks.First(c => c.name == "Reverse Dns Lookup"), 1) };
			try
			{
				Send("sender@outside.example", "Subject: " + subject + "\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
					"--b1\r\nContent-Type: text/plain\r\n\r\ntext\r\n--b1\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: base64\r\n\r\nAAEC\r\n--b1--", IPAddress.Parse("127.0.0.2"));
				string text = WaitForMessage("alice@smtpserver.local", subject);
				Assert.Contains("x-zallalio-spam: REVERSE DNS LOOKUP\r\n", text);
				// Fails if any line feed in the stored text lacks a preceding carriage return,
				// including inside the MIME parts after the header rewrite.
				Assert.DoesNotMatch("[^\r]\n", text);
			}
			finally
			{
				setup.Domain.settings.spamFilters = filters;
			}
		}

		[Fact]
		public void RelayNeedsAuthAndGoesThroughTheGateway()
		{
			// The four relay settings are saved here and restored in finally because they belong
			// to the shared global settings.
			string gateway = settings.relayGateway, subject = "relayed " + Guid.NewGuid().ToString("N");
			int retry = settings.relayToGatewayOnRetry;
			RelayOption relayOption = settings.relayOption;
			bool relay = settings.relay;
			settings.relayGateway = "127.0.0.1";
			settings.relayToGatewayOnRetry = 0;
			settings.relayOption = RelayOption.LocalUsers;
			settings.relay = false;
			try
			{
				using (Client client = new Client())
				{
					client.Read();
					// The multi-line EHLO reply must advertise AUTH LOGIN.
					Assert.Contains("250 AUTH LOGIN", client.Send("EHLO client.example"));
					Assert.StartsWith("250 ", client.Send("MAIL FROM:<someone@outside.example>"));
					// Before authentication, a recipient outside the local domain is refused with
					// 550.
					Assert.StartsWith("550 ", client.Send("RCPT TO:<carol@remote.example>"));
					Assert.StartsWith("334 VXNlcm5hbWU6", client.Send("AUTH LOGIN"));
					Assert.StartsWith("334 UGFzc3dvcmQ6", client.Send(Base64("alice@smtpserver.local")));
					// A wrong password ends this exchange with 535. The session stays open for a
					// fresh AUTH LOGIN.
					Assert.StartsWith("535 ", client.Send(Base64("wrong")));
					// This form carries the username on the AUTH line itself, so only the password
					// prompt follows.
					Assert.StartsWith("334 ", client.Send("AUTH LOGIN " + Base64("alice@smtpserver.local")));
					Assert.StartsWith("235 ", client.Send(Base64("secret")));
					Assert.StartsWith("250 ", client.Send("RCPT TO:<carol@remote.example>"));
					Assert.StartsWith("354 ", client.Send("DATA"));
					Assert.StartsWith("250 ", client.Send("Subject: " + subject + "\r\n\r\nbody\r\n."));
					client.Send("QUIT");
				}

				// Up to 28 s for the gateway session that carries the message.
				string[] sessions = new string[0];
				// Polls every 100 ms until some gateway session contains the unique subject or 28
				// s pass.
				for (DateTime deadline = DateTime.Now.AddSeconds(28); sessions.Length == 0 && DateTime.Now < deadline; Thread.Sleep(100))
					sessions = setup.Gateway.With(subject);
				string text = string.Concat(sessions);
				Assert.Contains("RCPT TO: <carol@remote.example>", text);
				Assert.Contains("Subject: " + subject, text);
				Assert.Contains("Received: from client.example ([127.0.0.1])", text);
				// The relayed copy must carry no Return-Path line, unlike the locally delivered
				// copies above.
				Assert.DoesNotContain("Return-Path", text);
			}
			finally
			{
				settings.relayGateway = gateway;
				settings.relayToGatewayOnRetry = retry;
				settings.relayOption = relayOption;
				settings.relay = relay;
			}
		}

		[Fact]
		public void BlockedClientsAndSendersAreRefused()
		{
			AccessManager accessManager = settings.smtpAccessManager;
			KillListManager killListManager = settings.killListManager;
			int maxSmtpThreads = settings.maxSmtpThreads;
			try
			{
				settings.smtpAccessManager = new AccessManager();
				// A black-listed client address gets 554 in place of the 220 greeting.
				settings.smtpAccessManager.AddToBlackList("127.0.0.1");
				using (Client client = new Client())
					Assert.StartsWith("554 ", client.Read());

				// Temporary blocking: the second connection within the watch period is the threshold.
				settings.smtpAccessManager = new AccessManager();
				// The third argument, 2, is the threshold: the first connection within the period
				// is greeted and the second is refused.
				settings.smtpAccessManager.SetTempBlocking(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1), 2);
				using (Client client = new Client())
					Assert.StartsWith("220 ", client.Read());
				using (Client client = new Client())
					Assert.StartsWith("554 ", client.Read());
				settings.smtpAccessManager = accessManager;

				// The refused sessions end on the server's own threads; the limit counts them until then.
				for (int i = 0; i < 50 && ServerControl.GetServer(ServerType.Smtp).SessionCount > 0; i++)
					System.Threading.Thread.Sleep(100);
				// With a limit of 1, a second connection made while the first is still open gets
				// 421.
				settings.maxSmtpThreads = 1;
				using (Client client = new Client())
				{
					Assert.StartsWith("220 ", client.Read());
					using (Client second = new Client())
						Assert.StartsWith("421 ", second.Read());
				}
				settings.maxSmtpThreads = maxSmtpThreads;

				settings.killListManager = new KillListManager();
				// The "spam" entry uses BeginsWith, and "Spammer" is still refused, so the
				// comparison ignores case.
				settings.killListManager.Add(new KillListItem("spam", KillListComparisonType.BeginsWith));
				using (Client client = new Client())
				{
					client.Read();
					client.Send("HELO client.example");
					Assert.StartsWith("550 ", client.Send("MAIL FROM:<Spammer@outside.example>"));
					Assert.StartsWith("250 ", client.Send("MAIL FROM:<friend@outside.example>"));
					// An unknown user in the local domain is refused with 550.
					Assert.StartsWith("550 ", client.Send("RCPT TO:<nobody@smtpserver.local>"));
				}
			}
			finally
			{
				settings.smtpAccessManager = accessManager;
				settings.killListManager = killListManager;
				settings.maxSmtpThreads = maxSmtpThreads;
			}
		}

		[Fact]
		public void DomainLimitsRefuseMessages()
		{
			int maxMessageSize = setup.Domain.settings.maxMessageSize, maxRecipients = setup.Domain.settings.maxRecipients;
			// A size limit of 1 is exceeded by the roughly 3000-byte body sent below. With
			// maxRecipients of 1, a second RCPT gets 452.
			setup.Domain.settings.maxMessageSize = 1;
			setup.Domain.settings.maxRecipients = 1;
			try
			{
				using (Client client = new Client())
				{
					client.Read();
					client.Send("HELO client.example");
					client.Send("MAIL FROM:<sender@outside.example>");
					Assert.StartsWith("250 ", client.Send("RCPT TO:<alice@smtpserver.local>"));
					Assert.StartsWith("452 ", client.Send("RCPT TO:<bob@smtpserver.local>"));
					client.Send("DATA");
					Assert.StartsWith("552 ", client.Send("Subject: too big\r\n\r\n" + new string('x', 3000) + "\r\n."));
					// The session goes on.
					client.Send("MAIL FROM:<sender@outside.example>");
					client.Send("RCPT TO:<alice@smtpserver.local>");
					client.Send("DATA");
					Assert.StartsWith("250 ", client.Send("Subject: small\r\n\r\nsmall\r\n."));
				}
			}
			finally
			{
				setup.Domain.settings.maxMessageSize = maxMessageSize;
				setup.Domain.settings.maxRecipients = maxRecipients;
			}
		}

		[Fact]
		public void BadCommandsEndTheSession()
		{
			using (Client client = new Client())
			{
				client.Read();
				// Four bad replies come before the loop: three 503s for commands sent out of order
				// and one 501 for syntax. These four count toward smtpMaxBadCommands.
				Assert.StartsWith("503 ", client.Send("MAIL FROM:<sender@outside.example>"));
				client.Send("HELO client.example");
				Assert.StartsWith("503 ", client.Send("RCPT TO:<alice@smtpserver.local>"));
				Assert.StartsWith("503 ", client.Send("DATA"));
				Assert.StartsWith("501 ", client.Send("MAIL <sender@outside.example>"));
				// The loop brings the count to smtpMaxBadCommands − 1. For example, with a limit
				// of 10, i runs from 4 to 8, sending five BOGUS commands for a total of nine.
				for (int i = 4; i < settings.smtpMaxBadCommands - 1; i++)
					Assert.StartsWith("500 ", client.Send("BOGUS"));
				// The command that reaches the limit still gets its 500. The server then sends an
				// unsolicited 421 and closes the connection.
				Assert.StartsWith("500 ", client.Send("BOGUS"));
				Assert.StartsWith("421 ", client.Read());
				Assert.Equal("(closed)", client.Read());
			}
		}

		[Fact]
		public void RemoteServersShowsTheServerAndTheLicence()
		{
			User user;
			// Logs in as the system administrator to get a session string for the remote calls
			// below.
			string session = Sessions.Login("", settings.sysAdminUserName, settings.sysAdminPassword, out user).sessionStr;
			RemoteServers.Connect("127.0.0.1");
			// An unknown session string is rejected with SessionTimeOutException.
			Assert.Throws<SessionTimeOutException>(() => RemoteServers.GetStats("no session"));
			using (Client client = new Client())
			{
				client.Read();
				Assert.True(RemoteServers.IsSMTPRunning);
				// The connected client must show up both in the thread statistics and in the
				// connection list for 127.0.0.1.
				Assert.True(RemoteServers.GetStats(session).CurrentStats.SmtpThreadCount >= 1);
				ServerConnection connection = RemoteServers.GetConnectionInfoByIP(session, ServerType.Smtp).First();
				Assert.Equal("127.0.0.1", connection.connectedName);
				Assert.True(connection.count >= 1);
			}
			Assert.Equal(settings.LocalIpList.Select(a => a.ToString()), RemoteServers.GetIpList().Select(a => a.ToString()));
			Assert.False(RemoteServers.GetLicenseInfo().isActivated);
			try
			{
				RemoteServers.StopSMTPServer();
				Assert.False(RemoteServers.IsSMTPRunning);
				RemoteServers.StartSMTPServer();
				// With no activated licence, StartSMTPServer does not bring the server back.
				// Because of this, finally restarts it directly through ServerControl, as the
				// fixture does, so later tests still find it running.
				Assert.False(RemoteServers.IsSMTPRunning);
			}
			finally
			{
				ServerControl.GetServer(ServerType.Smtp).Start();
			}
		}
	}
}
