using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EvbeDex.ZallaLio.Tests
{
	/// <summary>
	/// SMTP server on 127.0.0.1:25 (the outbound client's fixed port) that wants HELO or EHLO first
	/// (EHLO refused while RejectEhlo is set), refuses recipients containing "reject" with 550 and those
	/// containing "later" with 451, knows VRFY of names containing "known", and keeps the text of every
	/// session with its line ends (a session ending with QUIT is kept before the reply to QUIT).
	/// </summary>
	public class FakeSmtp : IDisposable
	{
		public List<string> Sessions = new List<string>();
		public bool RejectEhlo = false;
		private TcpListener listener = new TcpListener(IPAddress.Loopback, 25);

		public FakeSmtp()
		{
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			Thread thread = new Thread(delegate()
			{
				try
				{
					while (true)
						using (TcpClient client = listener.AcceptTcpClient())
							Serve(client);
				}
				catch { }
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>The sessions whose text contains text.</summary>
		public string[] With(string text)
		{
			lock (Sessions)
				return Sessions.FindAll(s => s.Contains(text)).ToArray();
		}

		private void Serve(TcpClient client)
		{
			client.ReceiveTimeout = 10000;
			NetworkStream stream = client.GetStream();
			StringBuilder text = new StringBuilder();
			bool greeted = false, inData = false;
			string line = null;
			try
			{
				Reply(stream, "220 test");
				while ((line = ReadLine(stream)) != null)
				{
					text.Append(line);
					string cmd = line.ToUpper();
					if (inData)
					{
						if (line == ".\r\n") { inData = false; Reply(stream, "250 queued"); }
					}
					else if (cmd.StartsWith("QUIT")) break;
					else if (cmd.StartsWith("EHLO")) { greeted = !RejectEhlo; Reply(stream, RejectEhlo ? "502 no EHLO" : "250-test\r\n250 SIZE 100000"); }
					else if (cmd.StartsWith("HELO")) { greeted = true; Reply(stream, "250 test"); }
					else if (!greeted) Reply(stream, "503 send HELO first");
					else if (cmd.StartsWith("RCPT") && cmd.Contains("REJECT")) Reply(stream, "550 no such user");
					else if (cmd.StartsWith("RCPT") && cmd.Contains("LATER")) Reply(stream, "451 try later");
					else if (cmd.StartsWith("VRFY")) Reply(stream, cmd.Contains("KNOWN") ? "250 known" : "550 unknown");
					else if (cmd.StartsWith("DATA")) { inData = true; Reply(stream, "354 go on"); }
					else Reply(stream, "250 ok");
				}
			}
			catch (IOException) { line = null; }
			lock (Sessions)
				Sessions.Add(text.ToString());
			try
			{
				if (line != null)
					Reply(stream, "221 bye");
			}
			catch (IOException) { }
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
			while ((b = stream.ReadByte()) != -1)
			{
				sb.Append((char)b);
				if (b == '\n')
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
