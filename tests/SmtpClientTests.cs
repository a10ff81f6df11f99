using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using EvbeDex.ZallaLio.SmtpClient;

namespace EvbeDex.ZallaLio.Tests
{
	public class SmtpClientTests
	{
		private const string Helo = "smtptest.local";

		/// <summary>
		/// Writes message to a temporary file, sends it with SendFromFile and returns the results
		/// by recipient address. The file is deleted in finally even when sending throws. If a
		/// recipient is reported twice, the later result replaces the earlier one.
		/// </summary>
		private static Dictionary<string, SmtpRecipientResult> Send(string[] recipients, string message)
		{
			Dictionary<string, SmtpRecipientResult> results = new Dictionary<string, SmtpRecipientResult>();
			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, message, Encoding.Default);
				SmtpSend send = new SmtpSend("", "", Helo, 10000);
				send.recipientCompletionEvent += delegate(string rcpt, SmtpRecipientResult result) { results[rcpt] = result; };
				send.UseGateway("127.0.0.1");
				send.SendFromFile("<sender@smtptest.local>", recipients, file);
			}
			finally
			{
				File.Delete(file);
			}
			return results;
		}

		[Fact]
		public void SendsToTwoRecipientsThroughGateway()
		{
			using(FakeSmtp server = new FakeSmtp())
			{
				Dictionary<string, SmtpRecipientResult> results = Send(new string[] { "one@smtptest.local", "two@smtptest.local" },
					"Return-Path: <sender@smtptest.local>\r\nFrom: sender@smtptest.local\r\nSubject: hi\r\n\r\nbody\r\n.dot line\r\nlast\r\n");

				// The expected DATA body has the Return-Path line dropped, the leading dot of
				// ".dot line" doubled, and a final ".\r\n" terminator. Each recipient gets its own
				// session, so the two transcripts differ only in their RCPT line.
				string data = "From: sender@smtptest.local\r\nSubject: hi\r\n\r\nbody\r\n..dot line\r\nlast\r\n.\r\n";
				Assert.Equal(new string[] {
					"EHLO smtptest.local\r\nMAIL FROM: <sender@smtptest.local>\r\nRCPT TO: <one@smtptest.local>\r\nDATA\r\n" + data + "QUIT\r\n",
					"EHLO smtptest.local\r\nMAIL FROM: <sender@smtptest.local>\r\nRCPT TO: <two@smtptest.local>\r\nDATA\r\n" + data + "QUIT\r\n" },
					server.Sessions.ToArray());
				Assert.True(results["one@smtptest.local"].succeeded);
				Assert.True(results["two@smtptest.local"].succeeded);

				// Text given with LF line ends goes out line by line too.
				SmtpSend send = new SmtpSend("", "", Helo, 10000);
				send.UseGateway("127.0.0.1");
				send.Send("<sender@smtptest.local>", new string[] { "one@smtptest.local" }, "From: sender@smtptest.local\nSubject: hi\n\nbody\n");
				// Sessions[2] is the third session on this server, following the two from the
				// file-based send above.
				Assert.Contains("DATA\r\nFrom: sender@smtptest.local\r\nSubject: hi\r\n\r\nbody\r\n", server.Sessions[2]);
			}
		}

		[Fact]
		public void UnreachableServerFailsWithoutWaitingForTheTimeout()
		{
			// Nothing listens on port 25 of this address, so the connection is refused.
			SmtpRecipientResult result = null;
			// The 20000 passed here is larger than the 10 s bound asserted below, so passing shows
			// the failure was reported without running out that value.
			SmtpSend send = new SmtpSend("", "", Helo, 20000);
			send.recipientCompletionEvent += delegate(string rcpt, SmtpRecipientResult r) { result = r; };
			send.UseGateway("127.0.0.9");
			DateTime start = DateTime.Now;
			send.Send("<sender@smtptest.local>", new string[] { "one@smtptest.local" }, "Subject: x\r\n\r\nx\r\n");
			Assert.True((DateTime.Now - start).TotalSeconds < 10);
			Assert.False(result.succeeded);
		}

		[Fact]
		public void VerifiesAfterGreeting()
		{
			using(FakeSmtp server = new FakeSmtp())
			{
				SmtpVerify verify = new SmtpVerify("", "", Helo, 10000);
				// The domain part is the literal loopback address FakeSmtp listens on. Whether a
				// user counts as known is decided by the fake server's replies.
				Assert.True(verify.Verify("known@127.0.0.1"));
				Assert.False(verify.Verify("nobody@127.0.0.1"));
			}
		}

		[Fact]
		public void FiveHundredReplies()
		{
			using(FakeSmtp server = new FakeSmtp())
			{
				// EHLO refused: the client falls back to HELO; RCPT refused: that recipient fails.
				server.RejectEhlo = true;
				Dictionary<string, SmtpRecipientResult> results = Send(new string[] { "reject@smtptest.local", "ok@smtptest.local" }, "Subject: x\r\n\r\nx\r\n");

				Assert.False(results["reject@smtptest.local"].succeeded);
				// 550 is the code the fake server returns for the rejected RCPT, passed through
				// unchanged in errorCode.
				Assert.Equal(550, results["reject@smtptest.local"].errorCode);
				Assert.True(results["ok@smtptest.local"].succeeded);
				// Sessions[1] is the session for the accepted recipient. It shows HELO sent
				// straight after the refused EHLO.
				Assert.StartsWith("EHLO smtptest.local\r\nHELO smtptest.local\r\nMAIL FROM:", server.Sessions[1]);
			}
		}
	}
}
