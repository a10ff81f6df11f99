using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using EvbeDex.ZallaLio.SmtpClient;

namespace EvbeDex.ZallaLio.Tests
{
	public class SmtpClientTests
	{
		private const string Helo = "smtptest.local";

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
			using(SmtpListener server = new SmtpListener())
			{
				Dictionary<string, SmtpRecipientResult> results = Send(new string[] { "one@smtptest.local", "two@smtptest.local" },
					"Return-Path: <sender@smtptest.local>\r\nFrom: sender@smtptest.local\r\nSubject: hi\r\n\r\nbody\r\n.dot line\r\nlast\r\n");

				string data = "From: sender@smtptest.local\r\nSubject: hi\r\n\r\nbody\r\n..dot line\r\nlast\r\n.\r\n";
				Assert.Equal(new string[] {
					"EHLO smtptest.local\r\nMAIL FROM: <sender@smtptest.local>\r\nRCPT TO: <one@smtptest.local>\r\nDATA\r\n" + data + "QUIT\r\n",
					"EHLO smtptest.local\r\nMAIL FROM: <sender@smtptest.local>\r\nRCPT TO: <two@smtptest.local>\r\nDATA\r\n" + data + "QUIT\r\n" },
					server.Sessions.ToArray());
				Assert.True(results["one@smtptest.local"].succeeded);
				Assert.True(results["two@smtptest.local"].succeeded);
			}
		}

		[Fact]
		public void VerifiesAfterGreeting()
		{
			using(SmtpListener server = new SmtpListener())
			{
				SmtpVerify verify = new SmtpVerify("", "", Helo, 10000);
				Assert.True(verify.Verify("known@127.0.0.1"));
				Assert.False(verify.Verify("nobody@127.0.0.1"));
			}
		}

		[Fact]
		public void FiveHundredReplies()
		{
			using(SmtpListener server = new SmtpListener())
			{
				// EHLO refused: the client falls back to HELO; RCPT refused: that recipient fails.
				server.RejectEhlo = true;
				Dictionary<string, SmtpRecipientResult> results = Send(new string[] { "reject@smtptest.local", "ok@smtptest.local" }, "Subject: x\r\n\r\nx\r\n");

				Assert.False(results["reject@smtptest.local"].succeeded);
				Assert.Equal(550, results["reject@smtptest.local"].errorCode);
				Assert.True(results["ok@smtptest.local"].succeeded);
				Assert.StartsWith("EHLO smtptest.local\r\nHELO smtptest.local\r\nMAIL FROM:", server.Sessions[1]);
			}
		}

		/// <summary>
		/// SMTP server on 127.0.0.1:25 (the client's fixed port) that wants HELO or EHLO first and
		/// records the text of each session that ends with QUIT.
		/// </summary>
		private class SmtpListener : IDisposable
		{
			public List<string> Sessions = new List<string>();
			public bool RejectEhlo = false;
			private TcpListener listener = new TcpListener(IPAddress.Loopback, 25);

			public SmtpListener()
			{
				listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Start();
				Thread thread = new Thread(delegate()
				{
					try
					{
						while(true)
							using(TcpClient client = listener.AcceptTcpClient())
								Serve(client);
					}
					catch {}
				});
				thread.IsBackground = true;
				thread.Start();
			}

			private void Serve(TcpClient client)
			{
				client.ReceiveTimeout = 10000;
				NetworkStream stream = client.GetStream();
				StringBuilder text = new StringBuilder();
				bool greeted = false, inData = false;
				string line;
				try
				{
					Reply(stream, "220 test");
					while((line = ReadLine(stream)) != null)
					{
						text.Append(line);
						string cmd = line.ToUpper();
						if(inData)
						{
							if(line == ".\r\n") { inData = false; Reply(stream, "250 queued"); }
						}
						else if(cmd.StartsWith("EHLO")) { greeted = !RejectEhlo; Reply(stream, RejectEhlo ? "502 no EHLO" : "250-test\r\n250 SIZE 100000"); }
						else if(cmd.StartsWith("HELO")) { greeted = true; Reply(stream, "250 test"); }
						else if(cmd.StartsWith("QUIT"))
						{
							lock(Sessions) Sessions.Add(text.ToString());
							Reply(stream, "221 bye");
							return;
						}
						else if(!greeted) Reply(stream, "503 send HELO first");
						else if(cmd.StartsWith("RCPT") && cmd.Contains("REJECT")) Reply(stream, "550 no such user");
						else if(cmd.StartsWith("VRFY")) Reply(stream, cmd.Contains("KNOWN") ? "250 known" : "550 unknown");
						else if(cmd.StartsWith("DATA")) { inData = true; Reply(stream, "354 go on"); }
						else Reply(stream, "250 ok");
					}
				}
				catch(IOException) {}
			}

			private static void Reply(NetworkStream stream, string reply)
			{
				byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
				stream.Write(bytes, 0, bytes.Length);
			}

			private static string ReadLine(NetworkStream stream)
			{
				StringBuilder sb = new StringBuilder();
				int b;
				while((b = stream.ReadByte()) != -1)
				{
					sb.Append((char)b);
					if(b == '\n')
						break;
				}
				return sb.Length > 0 ? sb.ToString() : null;
			}

			public void Dispose()
			{
				listener.Stop();
			}
		}
	}
}
