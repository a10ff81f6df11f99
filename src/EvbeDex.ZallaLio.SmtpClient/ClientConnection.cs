/*
 * Keeps one TCP connection to a given address and port, writes command text to it, and raises
 * events for each reply line, for errors and for disconnection. Connect starts an asynchronous
 * read loop. TcpDataReceive handles each received chunk, splits it into lines for serverReplyEvent
 * and queues the next read into the same buffer. The isConnected flag is set by Connect and
 * cleared by Close, by a failed connect or by a zero-byte read; it gates both SendCommand and the
 * read loop.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace EvbeDex.ZallaLio.SmtpClient
{
	public class ClientConnection
	{
		public event ServerReplyHandler serverReplyEvent;
		public event ClientCommandHandler clientCommandEvent;
		public event ErrorHandler errorEvent;
		public event ServerDisconnectionHandler disconnectionEvent;

		private TcpClient tcpClient = null;
		private NetworkStream networkStream = null;
		private IPAddress ipAddress = null;
		private int port = 0;
		private byte[] bytes = null;
		private bool isConnected = false;
		public bool IsConnected
		{
			get { return isConnected; }
		}

		public ClientConnection(string ipStr, int port)
		{	
			this.ipAddress = IPAddress.Parse(ipStr);
			this.port = port;
			tcpClient = new TcpClient();
			// One read can deliver at most this many bytes, and every read reuses this buffer.
			bytes = new byte[tcpClient.ReceiveBufferSize];
		}

		public void Connect()
		{
			try
			{
				tcpClient.Connect(ipAddress, port);
				// Set before the first read is queued, so the callback finds the connection marked
				// live.
				isConnected = true;
				networkStream = tcpClient.GetStream();
				networkStream.BeginRead(bytes, 0, tcpClient.ReceiveBufferSize, new AsyncCallback(TcpDataReceive), tcpClient);
			}
			catch(Exception exc)
			{
				tcpClient.Close();
				isConnected = false;
				if(errorEvent != null)
					errorEvent(exc.Message);
				// The error event fires before the rethrow, so both the event handler and the
				// caller learn of the failure.
				throw;
			}
		}

		public void SendCommand(string command)
		{
			if(isConnected == false)
				throw new Exception("TCP client not connected to a server.");
			// The byte count written is the string's character count, so commands are expected to
			// encode at one byte per character under Encoding.Default.
			networkStream.Write(Encoding.Default.GetBytes(command), 0, command.Length);
			if(clientCommandEvent != null)
			{
				clientCommandEvent(command);
			}
		}

		public void Close()
		{
			tcpClient.Close();
			isConnected = false;
		}

		private void TcpDataReceive(IAsyncResult ar)
		{
			string[] replies = null;
			string reply;
			int bytesCount = 0;
			bool hasTrailingCRLF = false;

			try
			{
				// If EndRead throws, bytesCount stays 0, and the chunk is handled as a
				// disconnection.
				bytesCount = networkStream.EndRead(ar);
			}
			catch{}

			try
			{
				if(bytesCount == 0)
				{
					isConnected = false;
					if(disconnectionEvent != null)
						disconnectionEvent();
				}

				if(isConnected == false)
					return;

				reply = Encoding.Default.GetString(bytes).Substring(0, bytesCount);
				hasTrailingCRLF = reply.EndsWith(StringLib.CRLF);
				if(hasTrailingCRLF == true)
				{
					// Dropping the final CRLF keeps Split from producing an empty last element;
					// for example, "250-A\r\n250 B\r\n" becomes the two lines "250-A" and "250 B",
					// and each is raised with CRLF added back.
					reply = reply.Substring(0, reply.Length - 2);
				}

				replies = reply.Replace(StringLib.CRLF, "\n").Split(new char[] {'\n'});

				if(serverReplyEvent != null)
				{
					for(int i =0; i < replies.Length; i++)
					{
						// Only the last piece can lack a CRLF, when the chunk ended mid-line; it
						// is raised without one.
						if(i < replies.Length - 1)
							serverReplyEvent(replies[i] + StringLib.CRLF);
						else if(hasTrailingCRLF == true)
							serverReplyEvent(replies[i] + StringLib.CRLF);
						else
							serverReplyEvent(replies[i]);
					}
				}
				// Re-arms the read with the same state object, so each chunk schedules the next
				// one until disconnection or an exception ends the loop.
				networkStream.BeginRead(bytes, 0, tcpClient.ReceiveBufferSize, new AsyncCallback(TcpDataReceive), ar.AsyncState);
			}
			catch
			{
				return;
			}
		}
	}
}
