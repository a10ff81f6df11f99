/*
 * Receives mail over SMTP and writes each accepted message into the spool. SmtpServer gives the
 * MailServer base its two ports, its session limit and its access manager, and wraps every
 * accepted socket in an SmtpSession. The session's commands build an envelope step by step: HELO
 * or EHLO sets helo, AUTH may set authUser, MAIL sets reversePath and RCPT fills recipients and
 * domains. DATA then spools the message. The order is enforced: HELO before AUTH and MAIL, MAIL
 * before RCPT, and RCPT before DATA. Reset clears the envelope after HELO, RSET and every DATA,
 * but keeps helo and authUser.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.RelayServer;
using EvbeDex.ZallaLio.SmartMailSocketLib.Commands;
using ServerType = EvbeDex.ZallaLio.Remoting.ServerType;

namespace EvbeDex.ZallaLio.SmartMailSocketLib
{
	/// <summary>
	/// The SMTP receiver: listens on each domain's smtpPort and altSmtpPort and puts accepted
	/// messages into the spool for the delivery engine.
	/// </summary>
	public class SmtpServer : MailServer
	{
		public SmtpServer() : base(ServerType.Smtp, "smtp.log", Mailman.Get().settings.smtpLogLevel) {}

		protected override int[] GetPorts(DomainSettings settings) { return new int[] { settings.smtpPort, settings.altSmtpPort }; }
		/// <summary>
		/// MailSession.Run refuses a client only when SessionCount is greater than this value, not
		/// when it merely equals it.
		/// </summary>
		protected internal override int MaxSessions { get { return mailman.settings.maxSmtpThreads; } }
		protected internal override AccessManager AccessManager { get { return mailman.settings.smtpAccessManager; } }
		protected override MailSession CreateSession(Socket socket) { return new SmtpSession(this, socket); }
	}

	/// <summary>
	/// One SMTP dialogue (RFC 2821): HELO/EHLO, AUTH LOGIN, MAIL, RCPT, DATA, RSET, NOOP, VRFY,
	/// EXPN, QUIT.
	/// </summary>
	public class SmtpSession : MailSession
	{
		private GlobalSettings settings;
		/// <summary>
		/// Stays null until HELO or EHLO succeeds; it gates AUTH and MAIL and is written into the
		/// Received line.
		/// </summary>
		private string helo = null;
		/// <summary>
		/// Reset does not clear this, so one login covers every later transaction on the
		/// connection. Relaying in Rcpt and the authentication check in Mail both test it.
		/// </summary>
		private string authUser = null;
		/// <summary>
		/// Null means no MAIL yet. An empty string is a valid value: "FROM:&lt;&gt;" parses to "".
		/// </summary>
		private string reversePath = null;
		/// <summary>
		/// Recipients are kept in the order given. A repeated address, compared case-insensitively,
		/// is answered but not added again.
		/// </summary>
		private ArrayList recipients = new ArrayList();
		/// <summary>
		/// Hosted domains of the sender and the recipients; the smallest of their maxRecipients and
		/// maxMessageSize (KB) applies.
		/// </summary>
		private ArrayList domains = new ArrayList();
		/// <summary>
		/// Set by Bad at the limit and by Data after a cut-off message. QUIT returns straight from
		/// the loop instead.
		/// </summary>
		private bool quit = false;

		public SmtpSession(MailServer server, Socket socket) : base(server, socket)
		{
			settings = mailman.settings;
		}

		protected override void Refuse(bool busy)
		{
			if (busy)
				Reply(SmtpStatusCode.ServiceNotAvailable, settings.hostName + " Too many connections, try again later");
			else
				Reply(SmtpStatusCode.TransactionFailed, settings.hostName + " Access denied");
		}

		protected override void Session()
		{
			Reply(SmtpStatusCode.ServiceReady, settings.hostName + " " + (settings.smtpHelloMessage.Length > 0 ? settings.smtpHelloMessage : "ZallaLio ESMTP ready"));
			while (!quit)
			{
				string line = ReadLine(settings.smtpSessionIdleTimeout);
				if (line == null)
				{
					Reply(SmtpStatusCode.ServiceNotAvailable, settings.hostName + " Timeout, closing transmission channel");
					return;
				}
				// Splits the line at the first space. For example, "mail FROM:<a@b>" becomes
				// command "MAIL" and arg "FROM:<a@b>".
				string arg = "";
				int space = line.IndexOf(' ');
				if (space != -1)
				{
					arg = line.Substring(space + 1).Trim();
					line = line.Substring(0, space);
				}
				switch (line.ToUpper())
				{
					case "HELO": Helo(arg, false); break;
					case "EHLO": Helo(arg, true); break;
					case "AUTH": Auth(arg); break;
					case "MAIL": Mail(arg); break;
					case "RCPT": Rcpt(arg); break;
					case "DATA": Data(); break;
					case "RSET": Reset(); Reply(SmtpStatusCode.Ok, "Ok"); break;
					case "NOOP": Reply(SmtpStatusCode.Ok, "Ok"); break;
					case "VRFY": Vrfy(arg); break;
					case "EXPN": Expn(arg); break;
					// Returning ends Session, and MailSession.Run then closes the socket.
					case "QUIT": Reply(SmtpStatusCode.ServiceClosingTransmissionChannel, settings.hostName + " Closing transmission channel"); return;
					default: Bad(SmtpStatusCode.CommandUnrecognized, "Command unrecognized"); break;
				}
			}
		}

		private void Reply(SmtpStatusCode code, string text)
		{
			WriteLine(string.Format("{0} {1}", (int)code, text));
		}

		/// <summary>
		/// A reply to a bad command; at smtpMaxBadCommands the session ends.
		/// </summary>
		private void Bad(SmtpStatusCode code, string text)
		{
			// Only rejections routed through Bad count toward smtpMaxBadCommands. Refusals sent
			// with Reply, such as a failed login or denied relaying, do not count.
			Reply(code, text);
			if (BadCommand(settings.smtpMaxBadCommands))
			{
				Reply(SmtpStatusCode.ServiceNotAvailable, settings.hostName + " Too many bad commands, closing transmission channel");
				quit = true;
			}
		}

		private void Reset()
		{
			reversePath = null;
			recipients.Clear();
			domains.Clear();
		}

		private void Helo(string arg, bool extended)
		{
			if (arg.Length == 0)
			{
				Bad(SmtpStatusCode.SyntaxError, "Syntax: HELO hostname");
				return;
			}
			helo = arg;
			// A second HELO in the middle of a transaction drops its sender and recipients.
			Reset();
			string text = string.Format("{0} Hello {1} [{2}]", settings.hostName, arg, ClientIP);
			if (extended)
			{
				// For EHLO, the hyphen after the code marks a continued reply, and the last line
				// advertises AUTH LOGIN.
				WriteLine(string.Format("{0}-{1}", (int)SmtpStatusCode.Ok, text));
				Reply(SmtpStatusCode.Ok, "AUTH LOGIN");
			}
			else
				Reply(SmtpStatusCode.Ok, text);
		}

		private void Auth(string arg)
		{
			string[] args = arg.Split(' ');
			if (helo == null || authUser != null)
			{
				Bad(SmtpStatusCode.BadCommandSequence, helo == null ? "Send HELO or EHLO first" : "Already authenticated");
				return;
			}
			// An empty arg splits to one empty string, so a bare AUTH gets this reply.
			if (args[0].ToUpper() != "LOGIN")
			{
				Bad(SmtpStatusCode.CommandParameterNotImplemented, "Unrecognized authentication type");
				return;
			}
			// 334 prompts are "Username:" and "Password:" in base64; "*" or bad base64 cancels.
			string user = args.Length > 1 ? FromBase64(args[1]) : Ask("VXNlcm5hbWU6");
			// A null user means bad base64 or a timeout. In that case the password prompt is
			// skipped, and the attempt counts as cancelled.
			string password = user == null ? null : Ask("UGFzc3dvcmQ6");
			if (password == null)
				Bad(SmtpStatusCode.SyntaxError, "Authentication cancelled");
			else if (!mailman.Login(user, password))
				Reply(SmtpStatusCode.AuthenticationFailed, "Authentication failed");
			else
			{
				authUser = user;
				Reply(SmtpStatusCode.AuthenticationSuccessful, "Authentication successful");
			}
		}

		private string Ask(string prompt)
		{
			WriteLine(string.Format("{0} {1}", (int)SmtpStatusCode.AuthenticationContinue, prompt));
			// Waits only smtpCommandIdleTimeout. A timeout returns null, which cancels the login.
			string line = ReadLine(settings.smtpCommandIdleTimeout);
			return line == null ? null : FromBase64(line);
		}

		private static string FromBase64(string text)
		{
			try
			{
				// Any decode failure, including "*", returns null.
				return Encoding.Default.GetString(Convert.FromBase64String(text.Trim()));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The address in "FROM:&lt;a@b&gt; params" or "TO: a@b"; false when the keyword is missing.
		/// </summary>
		private static bool ParsePath(string arg, string keyword, out string path)
		{
			// The keyword match ignores case. "FROM:<a@b> SIZE=10" yields "a@b" (the text between
			// '<' and '>'), and "TO: a@b x" yields "a@b". A '<' with no '>' yields null, so the
			// method returns false.
			path = null;
			if (!arg.ToUpper().StartsWith(keyword + ":"))
				return false;
			path = arg.Substring(keyword.Length + 1).Trim();
			int end = path.StartsWith("<") ? path.IndexOf('>') : path.IndexOf(' ');
			if (path.StartsWith("<"))
				path = end == -1 ? null : path.Substring(1, end - 1).Trim();
			else if (end != -1)
				path = path.Substring(0, end);
			return path != null;
		}

		private void Mail(string arg)
		{
			string path;
			Domain domain;
			if (helo == null || reversePath != null)
			{
				Bad(SmtpStatusCode.BadCommandSequence, helo == null ? "Send HELO or EHLO first" : "Sender already specified");
				return;
			}
			if (!ParsePath(arg, "FROM", out path))
			{
				Bad(SmtpStatusCode.SyntaxError, "Syntax: MAIL FROM:<address>");
				return;
			}
			// The null sender skips the kill-list check.
			if (path.Length > 0 && settings.killListManager.IsInList(path))
			{
				Reply(SmtpStatusCode.MailboxUnavailable, "Sender refused");
				return;
			}
			bool isHosted = mailman.GetDomain(DeliveryManager.StripDomain(path), out domain);
			// A domain requiring SMTP authentication makes its senders log in first, unless the
			// client's IP is on the bypass list.
			if (isHosted && domain.settings.isSmtpAuthRequired && authUser == null && !settings.smtpAuthBypassManager.Check(ClientIP))
			{
				Reply(SmtpStatusCode.AuthenticationRequired, "Authentication required");
				return;
			}
			reversePath = path;
			// Only a hosted sender domain joins domains, so only its limits apply.
			if (isHosted)
				domains.Add(domain);
			Reply(SmtpStatusCode.Ok, "Sender ok");
		}

		private void Rcpt(string arg)
		{
			string path;
			Domain domain = null;
			if (reversePath == null)
			{
				Bad(SmtpStatusCode.BadCommandSequence, "Send MAIL first");
				return;
			}
			if (!ParsePath(arg, "TO", out path) || path.Length == 0)
			{
				Bad(SmtpStatusCode.SyntaxError, "Syntax: RCPT TO:<address>");
				return;
			}
			// Local recipients are accepted if the address exists, or passes ValidateRecipient, or
			// is the postmaster. They must also pass their domain's IP access check and size
			// limits. IsOverSizeLimit sends its own reply.
			if (mailman.IsLocalAddress(path))
			{
				if (!mailman.Exists(path) && !mailman.ValidateRecipient(path, mailman.IsLocalAddress(reversePath)) && !mailman.IsLocalPostmasterAddress(path))
				{
					Reply(SmtpStatusCode.MailboxUnavailable, "No such user here");
					return;
				}
				if (mailman.GetDomain(DeliveryManager.StripDomain(path), out domain) && !domain.settings.accessManager.Check(ClientIP))
				{
					Reply(SmtpStatusCode.MailboxUnavailable, "Access denied");
					return;
				}
				if (IsOverSizeLimit(path, domain))
					return;
			}
			// Relaying: an authenticated user by the relay option, anyone else only with a sender
			// the server accepts and the relay option allows.
			else if (authUser != null ? !mailman.IsRelayAllowed(authUser) : !mailman.ValidateSender(reversePath) || !mailman.IsRelayAllowed(reversePath))
			{
				Reply(SmtpStatusCode.MailboxUnavailable, "Relaying denied");
				return;
			}
			// domain is still null for a relayed recipient, so only the session's domains limit
			// it. A local recipient's domain counts before it is added. With a limit of 2, a third
			// RCPT finds Count 2 and is refused.
			int maxRecipients = GetLimit(domain, false);
			if (maxRecipients > 0 && recipients.Count >= maxRecipients)
			{
				Reply(SmtpStatusCode.InsufficientStorage, "Too many recipients");
				return;
			}
			foreach (string recipient in recipients)
			{
				if (recipient.ToUpper() == path.ToUpper())
				{
					Reply(SmtpStatusCode.Ok, "Recipient ok");
					return;
				}
			}
			recipients.Add(path);
			if (domain != null && !domains.Contains(domain))
				domains.Add(domain);
			Reply(SmtpStatusCode.Ok, "Recipient ok");
		}

		/// <summary>
		/// A mailbox or domain over its size limit refuses mail, with the same limits as the
		/// delivery engine, and the owners get the weekly notice.
		/// </summary>
		private bool IsOverSizeLimit(string path, Domain domain)
		{
			User user;
			MailboxManager mailboxManager;
			if (domain == null || !mailman.GetUser(path, out user))
				return false;
			// Size is divided by 1024 * 1024 with integer division before the comparison. With a
			// limit of 10, anything under 11 MiB still passes.
			if (user.maxMailboxSize > 0 && mailman.GetMailboxManager(path, out mailboxManager) && mailboxManager.Size / (1024 * 1024) > user.maxMailboxSize)
			{
				DeliveryManager.Get().UserSizeLimitExceeded(path);
				Reply(SmtpStatusCode.ExceededStorageAllocation, "Mailbox size limit exceeded");
				return true;
			}
			// This also uses integer division. With maxSize 100, a Size of 103,423 gives 100 and
			// passes, while 103,424 gives 101 and is refused.
			if (domain.settings.maxSize > 0 && domain.Size / 1024 > domain.settings.maxSize)
			{
				DeliveryManager.Get().DomainSizeLimitExceeded(domain.name);
				Reply(SmtpStatusCode.ExceededStorageAllocation, "Domain size limit exceeded");
				return true;
			}
			return false;
		}

		/// <summary>
		/// The smallest limit above zero among the session's domains and extra; 0 = none.
		/// </summary>
		private int GetLimit(Domain extra, bool messageSize)
		{
			int limit = 0;
			// The list is cloned so that extra is never added to the session's own list. For
			// example, limits of 50, 0 and 20 give 20.
			ArrayList all = (ArrayList)domains.Clone();
			if (extra != null)
				all.Add(extra);
			foreach (Domain domain in all)
			{
				int value = messageSize ? domain.settings.maxMessageSize : domain.settings.maxRecipients;
				if (value > 0 && (limit == 0 || value < limit))
					limit = value;
			}
			return limit;
		}

		/// <summary>
		/// Spools the message: the .eml (starting with the Return-Path and this server's Received
		/// line) is created first, then the .hdr as Writing; when the data is complete the .hdr
		/// becomes Written, else Failed, which the delivery engine removes.
		/// </summary>
		private void Data()
		{
			if (reversePath == null || recipients.Count == 0)
			{
				Bad(SmtpStatusCode.BadCommandSequence, "Send MAIL and RCPT first");
				return;
			}
			string fileName = mailman.GetUniqueSpoolFileName();
			string headerFilePath = Path.Combine(settings.spoolPath, fileName + ".hdr");
			string recipientLine = string.Join(",", (string[])recipients.ToArray(typeof(string)));
			// The .hdr first holds Writing, then the reverse path, then the recipients joined by
			// commas.
			string header = string.Format("Writing\r\n{0}\r\n{1}\r\n", reversePath, recipientLine);
			long maxSize = GetLimit(null, true);
			long size = 0;
			bool complete = false;
			using (FileStream message = new FileStream(Path.Combine(settings.spoolPath, fileName + ".eml"), FileMode.Create, FileAccess.Write))
			{
				// Return-Path and Received are written before the client is told to start sending
				// data.
				byte[] received = Encoding.Default.GetBytes(string.Format("Return-Path: <{4}>\r\nReceived: from {0} ([{1}]) by {2} with SMTP; {3}\r\n", helo, ClientIP, settings.hostName, RFC2822Formatter.FormatDate(DateTime.Now), reversePath));
				message.Write(received, 0, received.Length);
				SpoolMessage.WriteToSpool(headerFilePath, ref header);
				Reply(SmtpStatusCode.StartMailInput, "Start mail input; end with <CRLF>.<CRLF>");
				byte[] line;
				// A null line means a timeout or a closed connection. The loop then ends with
				// complete still false.
				while ((line = ReadLineBytes(settings.smtpCommandIdleTimeout)) != null)
				{
					if (line.Length == 1 && line[0] == '.')
					{
						complete = true;
						break;
					}
					// A leading dot was doubled by the client (dot-stuffing).
					int start = line.Length > 0 && line[0] == '.' ? 1 : 0;
					// size counts the unstuffed line plus its CRLF. For example, "..x" adds 4.
					size += line.Length - start + 2;
					// Once over the limit, lines are still read but dropped. This drains the data
					// up to the final dot so the next reply stays in step. With maxSize 10, a size
					// of 11,263 is still written and 11,264 is not.
					if (maxSize > 0 && size / 1024 > maxSize)
						continue;
					message.Write(line, start, line.Length - start);
					message.Write(new byte[] { (byte)'\r', (byte)'\n' }, 0, 2);
				}
			}
			bool accepted = complete && (maxSize == 0 || size / 1024 <= maxSize);
			header = string.Format(accepted ? SpoolMessage.headerFormatStr : "Failed\r\n{0}\r\n{1}\r\n", reversePath, recipientLine);
			SpoolMessage.WriteToSpool(headerFilePath, ref header);
			server.Log.Add(string.Format("{0} from {1} [{2}] to {3}: {4} bytes, {5}", fileName, reversePath, ClientIP, recipientLine, size, accepted ? "spooled" : "refused"), LogLevels.Normal);
			// With no final dot, the connection is gone or idle, so the session ends.
			if (!complete)
			{
				Reply(SmtpStatusCode.ServiceNotAvailable, settings.hostName + " Timeout, closing transmission channel");
				quit = true;
			}
			else if (!accepted)
				Reply(SmtpStatusCode.ExceededStorageAllocation, "Message exceeds the size limit");
			else
				Reply(SmtpStatusCode.Ok, "Ok, queued as " + fileName);
			// Every outcome clears the envelope; helo and authUser survive.
			Reset();
		}

		private void Vrfy(string arg)
		{
			// Brackets and spaces are trimmed from both ends only.
			string path = arg.Trim('<', '>', ' ');
			if (!settings.smtpEnableVrfy)
				Reply(SmtpStatusCode.CommandNotImplemented, "VRFY is disabled");
			else if (mailman.Exists(path))
				Reply(SmtpStatusCode.Ok, "<" + path + ">");
			else
				Reply(SmtpStatusCode.MailboxUnavailable, "No such user here");
		}

		private void Expn(string arg)
		{
			string path = arg.Trim('<', '>', ' ');
			List list;
			Alias alias;
			string[] members = new string[0];
			if (!settings.smtpEnableExpn)
			{
				Reply(SmtpStatusCode.CommandNotImplemented, "EXPN is disabled");
				return;
			}
			// A list is tried first, then an alias. An empty member list gets the same reply as an
			// unknown name.
			if (mailman.GetList(path, out list))
				members = list.GetSubscribers();
			else if (mailman.GetAlias(path, out alias))
				members = (string[])alias.AliasList.ToArray(typeof(string));
			if (members.Length == 0)
			{
				Reply(SmtpStatusCode.MailboxUnavailable, "No such list here");
				return;
			}
			// Every member but the last goes on a hyphen-continued line.
			for (int i = 0; i < members.Length - 1; i++)
				WriteLine(string.Format("{0}-<{1}>", (int)SmtpStatusCode.Ok, members[i]));
			Reply(SmtpStatusCode.Ok, "<" + members[members.Length - 1] + ">");
		}
	}
}
