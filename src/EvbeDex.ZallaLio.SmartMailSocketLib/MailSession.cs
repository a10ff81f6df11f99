using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvbeDex.ZallaLio.MailStore;

namespace EvbeDex.ZallaLio.SmartMailSocketLib
{
	/// <summary>
	/// One client connection, run on its own thread: the access and session-limit checks, then the
	/// protocol's dialogue. Lines are read as bytes (CRLF or a bare LF ends a line) with an idle
	/// timeout per read; replies are written in Encoding.Default.
	/// </summary>
	public abstract class MailSession
	{
		protected MailServer server;
		protected Socket socket;
		protected Mailman mailman = Mailman.Get();
		private string clientIP;
		private string id = Guid.NewGuid().ToString();
		private DateTime startTime = DateTime.Now;
		private byte[] buffer = new byte[4096];
		private int bufferPos = 0;
		private int bufferLength = 0;
		private int badCommands = 0;

		protected MailSession(MailServer server, Socket socket)
		{
			this.server = server;
			this.socket = socket;
			clientIP = ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
		}

		public string ClientIP { get { return clientIP; } }
		/// <summary>
		/// Unique per session, e.g. for the mailbox access locks.
		/// </summary>
		public string ID { get { return id; } }
		public DateTime StartTime { get { return startTime; } }

		/// <summary>
		/// Writes the refusal line for a client that the access lists block, or, with busy, for
		/// one over the session limit; the connection is then closed.
		/// </summary>
		protected abstract void Refuse(bool busy);
		/// <summary>
		/// The greeting and command loop; the connection is closed when it returns.
		/// </summary>
		protected abstract void Session();

		public void Run()
		{
			try
			{
				if (!server.IsAllowed(clientIP))
					Refuse(false);
				else if (server.SessionCount > server.MaxSessions)
					Refuse(true);
				else
					Session();
			}
			catch (Exception ex)
			{
				server.Log.Add(string.Format("{0} session from {1} failed: {2}\r\n{3}", server.Type, clientIP, ex.Message, ex.StackTrace), LogLevels.Exception);
			}
			finally
			{
				Close();
				server.Remove(this);
			}
		}

		public void Close()
		{
			try
			{
				socket.Shutdown(SocketShutdown.Both);
			}
			catch {}
			socket.Close();
		}

		/// <summary>
		/// One line without its line end; null when the client closes the connection or sends
		/// nothing for timeoutSeconds (0 waits forever).
		/// </summary>
		protected byte[] ReadLineBytes(int timeoutSeconds)
		{
			MemoryStream line = new MemoryStream();
			while (true)
			{
				if (bufferPos == bufferLength)
				{
					bufferPos = bufferLength = 0;
					try
					{
						socket.ReceiveTimeout = timeoutSeconds * 1000;
						bufferLength = socket.Receive(buffer);
					}
					catch (SocketException) { return null; }
					catch (ObjectDisposedException) { return null; }
					if (bufferLength <= 0)
						return null;
				}
				byte b = buffer[bufferPos++];
				if (b == '\n')
				{
					if (line.Length > 0 && line.GetBuffer()[line.Length - 1] == '\r')
						line.SetLength(line.Length - 1);
					return line.ToArray();
				}
				line.WriteByte(b);
			}
		}

		/// <summary>
		/// Exactly count bytes (e.g. an IMAP literal); null when the client closes the connection
		/// or sends nothing for timeoutSeconds.
		/// </summary>
		protected byte[] ReadBytes(int count, int timeoutSeconds)
		{
			byte[] bytes = new byte[count];
			int read = Math.Min(count, bufferLength - bufferPos);
			Array.Copy(buffer, bufferPos, bytes, 0, read);
			bufferPos += read;
			while (read < count)
			{
				int received;
				try
				{
					socket.ReceiveTimeout = timeoutSeconds * 1000;
					received = socket.Receive(bytes, read, count - read, SocketFlags.None);
				}
				catch (SocketException) { return null; }
				catch (ObjectDisposedException) { return null; }
				if (received <= 0)
					return null;
				read += received;
			}
			return bytes;
		}

		protected string ReadLine(int timeoutSeconds)
		{
			byte[] line = ReadLineBytes(timeoutSeconds);
			return line == null ? null : Encoding.Default.GetString(line);
		}

		/// <summary>
		/// Write errors are ignored: a client that went away shows up at the next read.
		/// </summary>
		protected void Send(byte[] bytes)
		{
			try
			{
				socket.Send(bytes);
			}
			catch (SocketException) {}
			catch (ObjectDisposedException) {}
		}

		protected void WriteLine(string line)
		{
			Send(Encoding.Default.GetBytes(line + "\r\n"));
		}

		/// <summary>
		/// Counts a bad command; true once maxBadCommands (when above zero) is reached, after which
		/// the session should end.
		/// </summary>
		protected bool BadCommand(int maxBadCommands)
		{
			return ++badCommands >= maxBadCommands && maxBadCommands > 0;
		}
	}
}
