using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using ServerType = EvbeDex.ZallaLio.Remoting.ServerType;

namespace EvbeDex.ZallaLio.SmartMailSocketLib
{
	/// <summary>
	/// The POP3 server: listens on each domain's popPort and serves the users' Inboxes.
	/// </summary>
	public class Pop3Server : MailServer
	{
		public Pop3Server() : base(ServerType.Pop, "pop.log", Mailman.Get().settings.popLogLevel) {}

		protected override int[] GetPorts(DomainSettings settings) { return new int[] { settings.popPort }; }
		protected internal override int MaxSessions { get { return mailman.settings.maxPopThreads; } }
		protected internal override AccessManager AccessManager { get { return mailman.settings.popAccessManager; } }
		protected override MailSession CreateSession(Socket socket) { return new Pop3Session(this, socket); }
	}

	/// <summary>
	/// One POP3 dialogue (RFC 1939): USER, PASS, STAT, LIST, UIDL, RETR, TOP, DELE, RSET, NOOP,
	/// QUIT. From PASS on the session holds the Inbox with its exclusive lock; the messages DELE
	/// marks are expunged at QUIT and kept when the session ends any other way. Octet counts are
	/// the bytes RETR sends before dot-stuffing: the file, plus a line end if it has none.
	/// </summary>
	public class Pop3Session : MailSession
	{
		private GlobalSettings settings;
		private string user = null;
		private MailboxManager mailboxManager = null;
		private Mailbox inbox = null;
		/// <summary>
		/// The Inbox's message count at login; messages delivered later wait for the next session.
		/// </summary>
		private int count = 0;
		private ArrayList deleted = new ArrayList();
		private bool quit = false;
		// State of Retr's byte feeder.
		private MemoryStream output;
		private bool lineStart, inBody;
		private int lineLength, bodyLinesLeft;
		private byte lastByte;

		public Pop3Session(MailServer server, Socket socket) : base(server, socket)
		{
			settings = mailman.settings;
		}

		protected override void Refuse(bool busy)
		{
			WriteLine(busy ? "-ERR Too many connections, try again later" : "-ERR Access denied");
		}

		protected override void Session()
		{
			WriteLine("+OK " + settings.hostName + " " + (settings.popHelloMessage.Length > 0 ? settings.popHelloMessage : "ZallaLio POP3 ready"));
			try
			{
				while (!quit)
				{
					// PASS must follow USER within popCommandIdleTimeout.
					string line = ReadLine(user != null ? settings.popCommandIdleTimeout : settings.popSessionIdleTimeout);
					if (line == null)
					{
						WriteLine("-ERR Timeout, closing connection");
						return;
					}
					string arg = "";
					int space = line.IndexOf(' ');
					if (space != -1)
					{
						arg = line.Substring(space + 1).Trim();
						line = line.Substring(0, space);
					}
					string command = line.ToUpper();
					if (command == "QUIT")
						Quit();
					else if (command == "NOOP")
						WriteLine("+OK");
					else if (inbox == null && command == "USER")
						User(arg);
					else if (inbox == null && command == "PASS")
						Pass(arg);
					else if (inbox == null)
						Bad(" STAT LIST UIDL RETR TOP DELE RSET ".IndexOf(" " + command + " ") != -1 ? "-ERR Log in first" : "-ERR Command unrecognized");
					else
					{
						switch (command)
						{
							case "STAT": Stat(); break;
							case "LIST": List(arg, false); break;
							case "UIDL": List(arg, true); break;
							case "RETR": Retr(arg, -1); break;
							case "TOP": Top(arg); break;
							case "DELE": Dele(arg); break;
							case "RSET": deleted.Clear(); WriteLine(string.Format("+OK {0} messages", count)); break;
							default: Bad("-ERR Command unrecognized"); break;
						}
					}
				}
			}
			finally
			{
				if (inbox != null)
				{
					inbox.ReleaseAccess();
					mailboxManager.sessionPingEvent -= new SessionPingDelegate(Ping);
					mailboxManager.ReleaseAccess(ID);
				}
			}
		}

		/// <summary>
		/// A reply to a bad command; at popMaxBadCommands the session ends.
		/// </summary>
		private void Bad(string reply)
		{
			WriteLine(reply);
			if (BadCommand(settings.popMaxBadCommands))
			{
				WriteLine("-ERR Too many bad commands, closing connection");
				quit = true;
			}
		}

		/// <summary>
		/// Answers the mailbox manager's ping for live sessions.
		/// </summary>
		private void Ping(object sender, SessionPingEventArgs e)
		{
			((MailboxManager)sender).SessionCheckIn(ID);
		}

		private void User(string arg)
		{
			if (arg.Length == 0)
			{
				Bad("-ERR Syntax: USER address");
				return;
			}
			user = arg;
			WriteLine("+OK Send PASS");
		}

		private void Pass(string arg)
		{
			MailboxManager mm;
			string address = user;
			user = null;
			if (address == null)
			{
				Bad("-ERR Send USER first");
				return;
			}
			if (!mailman.Login(address, arg))
			{
				server.Log.Add(string.Format("Login of {0} from {1} failed", address, ClientIP), LogLevels.Normal);
				Bad("-ERR Invalid user name or password");
				return;
			}
			if (mailman.RequestMailbox(address, ID, true, out mm) != MailboxAccessReplyType.OK || mm.Inbox == null || mm.Inbox.RequestAccess(true) != MailboxAccessReplyType.OK)
			{
				if (mm != null)
					mm.ReleaseAccess(ID);
				WriteLine("-ERR Mailbox is in use");
				return;
			}
			mailboxManager = mm;
			inbox = mm.Inbox;
			mm.sessionPingEvent += new SessionPingDelegate(Ping);
			count = inbox.MessageArr.Count;
			server.Log.Add(string.Format("{0} logged in from {1}", address, ClientIP), LogLevels.Normal);
			WriteLine(string.Format("+OK {0} has {1} messages", address, count));
		}

		/// <summary>
		/// Message n of the session, or null (with the -ERR sent) when there is none or it is
		/// marked deleted.
		/// </summary>
		private MailMessage GetMessage(string arg)
		{
			int n;
			MailMessage message = null;
			if (int.TryParse(arg, out n) && n >= 1 && n <= count && !deleted.Contains(n))
				message = inbox.GetMessage(n);
			if (message == null)
				WriteLine("-ERR No such message");
			return message;
		}

		private static long OctetCount(MailMessage message)
		{
			using (FileStream file = File.OpenRead(message.FilePath))
			{
				if (file.Length == 0)
					return 0;
				file.Seek(-1, SeekOrigin.End);
				return file.Length + (file.ReadByte() == '\n' ? 0 : 2);
			}
		}

		private void Stat()
		{
			int messages = 0;
			long size = 0;
			for (int n = 1; n <= count; n++)
			{
				if (deleted.Contains(n))
					continue;
				messages++;
				size += OctetCount(inbox.GetMessage(n));
			}
			WriteLine(string.Format("+OK {0} {1}", messages, size));
		}

		/// <summary>
		/// LIST (octet counts) or UIDL (uidValidity.uid), of one message or of all.
		/// </summary>
		private void List(string arg, bool uidl)
		{
			MailMessage message;
			if (arg.Length > 0)
			{
				if ((message = GetMessage(arg)) != null)
					WriteLine(string.Format("+OK {0} {1}", arg, uidl ? inbox.UidValidityValue + "." + message.Uid : OctetCount(message).ToString()));
				return;
			}
			StringBuilder lines = new StringBuilder("+OK\r\n");
			for (int n = 1; n <= count; n++)
			{
				if (deleted.Contains(n))
					continue;
				message = inbox.GetMessage(n);
				lines.AppendFormat("{0} {1}\r\n", n, uidl ? inbox.UidValidityValue + "." + message.Uid : OctetCount(message).ToString());
			}
			lines.Append(".");
			WriteLine(lines.ToString());
		}

		private void Top(string arg)
		{
			string[] args = arg.Split(' ');
			int lines;
			if (args.Length != 2 || !int.TryParse(args[1], out lines) || lines < 0)
				Bad("-ERR Syntax: TOP message lines");
			else
				Retr(args[0], lines);
		}

		/// <summary>
		/// RETR, or with bodyLines of zero or more TOP: the header, the blank line and at most
		/// bodyLines lines of the body.
		/// </summary>
		private void Retr(string arg, int bodyLines)
		{
			MailMessage message = GetMessage(arg);
			if (message == null)
				return;
			WriteLine(bodyLines < 0 ? string.Format("+OK {0} octets", OctetCount(message)) : "+OK");
			output = new MemoryStream();
			lineStart = true;
			inBody = false;
			lineLength = 0;
			bodyLinesLeft = bodyLines;
			lastByte = (byte)'\n';
			message.FeedMessage(new MessageByteFeederDelegate(Feed));
			if (lastByte != '\n')
				output.Write(new byte[] { (byte)'\r', (byte)'\n' }, 0, 2);
			output.Write(new byte[] { (byte)'.', (byte)'\r', (byte)'\n' }, 0, 3);
			Send(output.ToArray());
		}

		/// <summary>
		/// Copies the message bytes as they are, doubling a dot at a line start and stopping once
		/// bodyLinesLeft body lines are out (never, for a negative count).
		/// </summary>
		private void Feed(byte[] buffer)
		{
			foreach (byte b in buffer)
			{
				if (inBody && bodyLinesLeft == 0)
					return;
				if (lineStart && b == '.')
					output.WriteByte((byte)'.');
				output.WriteByte(b);
				lastByte = b;
				lineStart = b == '\n';
				if (b == '\r')
					continue;
				if (b != '\n')
					lineLength++;
				else
				{
					if (inBody)
						bodyLinesLeft--;
					else if (lineLength == 0)
						inBody = true;
					lineLength = 0;
				}
			}
		}

		private void Dele(string arg)
		{
			if (GetMessage(arg) == null)
				return;
			deleted.Add(int.Parse(arg));
			WriteLine(string.Format("+OK Message {0} deleted", arg));
		}

		/// <summary>
		/// After a login, the messages marked by DELE are flagged deleted and expunged.
		/// </summary>
		private void Quit()
		{
			if (inbox != null && deleted.Count > 0)
			{
				foreach (int n in deleted)
					inbox.GetMessage(n).Flags.isDeleted = true;
				inbox.Expunge();
			}
			WriteLine(string.Format("+OK {0} closing connection", settings.hostName));
			quit = true;
		}
	}
}
