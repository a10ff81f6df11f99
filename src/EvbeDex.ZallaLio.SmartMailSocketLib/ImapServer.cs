/*
 * Serves IMAP4rev1 on each domain's configured port. ImapServer supplies the port, access list and
 * session factory to the shared MailServer frame, and each accepted socket gets an ImapSession
 * that runs the tagged command loop. Session reads a command and its literals through ReadCommand,
 * peels off any UID prefix and passes tag, command and arguments to Dispatch, which checks the
 * login and selection state before calling one handler. That state lives in mailboxManager (set by
 * LOGIN) and in selected and readOnly (set by SELECT or EXAMINE), while reportedCount lets Ok
 * announce newly arrived messages. On exit the selected mailbox, the ping handler and the
 * manager's access are released.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using ServerType = EvbeDex.ZallaLio.Remoting.ServerType;

namespace EvbeDex.ZallaLio.SmartMailSocketLib
{
	/// <summary>
	/// The IMAP server: listens on each domain's imapPort and serves the users' folders.
	/// </summary>
	public class ImapServer : MailServer
	{
		public ImapServer() : base(ServerType.Imap, "imap.log", Mailman.Get().settings.imapLogLevel) {}

		/// <summary>
		/// One port per domain; the base class skips a zero port and merges domains that share an
		/// endpoint.
		/// </summary>
		protected override int[] GetPorts(DomainSettings settings) { return new int[] { settings.imapPort }; }
		/// <summary>
		/// The settings have no IMAP session limit.
		/// </summary>
		protected internal override int MaxSessions { get { return int.MaxValue; } }
		protected internal override AccessManager AccessManager { get { return mailman.settings.imapAccessManager; } }
		protected override MailSession CreateSession(Socket socket) { return new ImapSession(this, socket); }
	}

	/// <summary>
	/// One IMAP4rev1 dialogue (RFC 3501): CAPABILITY, NOOP, LOGOUT, LOGIN, SELECT, EXAMINE,
	/// CREATE, DELETE, RENAME, SUBSCRIBE, UNSUBSCRIBE, LIST, LSUB, STATUS, APPEND, CHECK, CLOSE,
	/// EXPUNGE, SEARCH, FETCH, STORE, COPY and UID FETCH/STORE/COPY/SEARCH. The hierarchy
	/// delimiter is "/", which the mailbox store turns into its "\".
	/// </summary>
	public class ImapSession : MailSession
	{
		/// <summary>
		/// Sent both in the FLAGS reply of SELECT and as PERMANENTFLAGS of a read-write selection;
		/// \Recent is not in it because STORE never sets it.
		/// </summary>
		private const string FlagList = @"\Answered \Flagged \Deleted \Seen \Draft";
		/// <summary>
		/// Both lists are padded with spaces and searched for " " + command + " ", so only whole
		/// command names match.
		/// </summary>
		private const string AuthenticatedCommands = " SELECT EXAMINE CREATE DELETE RENAME SUBSCRIBE UNSUBSCRIBE LIST LSUB STATUS APPEND ";
		private const string SelectedCommands = " CHECK CLOSE EXPUNGE SEARCH FETCH STORE COPY ";
		private GlobalSettings settings;
		/// <summary>
		/// Null until LOGIN succeeds; Dispatch treats a non-null value as the authenticated state.
		/// </summary>
		private MailboxManager mailboxManager = null;
		/// <summary>
		/// Null unless a SELECT or EXAMINE succeeded; Dispatch treats a non-null value as the
		/// selected state.
		/// </summary>
		private Mailbox selected = null;
		/// <summary>
		/// True after EXAMINE; EXPUNGE and STORE then answer NO, CLOSE skips its expunge, and FETCH
		/// restores \Seen and \Recent.
		/// </summary>
		private bool readOnly = false;
		/// <summary>
		/// The message count the client was last told (EXISTS).
		/// </summary>
		private int reportedCount = 0;
		private bool quit = false;
		/// <summary>
		/// The message of an APPEND, read as a literal by ReadCommand.
		/// </summary>
		private byte[] literal = null;
		/// <summary>
		/// One FETCH response as ImapMessageWrapper feeds it.
		/// </summary>
		private MemoryStream response = null;

		public ImapSession(MailServer server, Socket socket) : base(server, socket)
		{
			settings = mailman.settings;
		}

		protected override void Refuse(bool busy)
		{
			WriteLine(busy ? "* BYE Too many connections, try again later" : "* BYE Access denied");
		}

		protected override void Session()
		{
			WriteLine("* OK " + settings.hostName + " " + (settings.imapHelloMessage.Length > 0 ? settings.imapHelloMessage : "ZallaLio IMAP4rev1 ready"));
			try
			{
				while (!quit)
				{
					// Null covers both an idle timeout and a vanished client; either ends the loop
					// with a BYE.
					string line = ReadCommand();
					if (line == null)
					{
						WriteLine("* BYE Autologout; idle for too long");
						return;
					}
					// At most three parts: tag, command name and the unparsed rest, so "a1 LOGIN
					// bob pw" gives args "bob pw".
					string[] parts = line.Split(new char[] { ' ' }, 3);
					string tag = parts[0];
					if (parts.Length < 2 || tag.Length == 0)
					{
						// An empty tag cannot be echoed back, so the reply uses "*" instead.
						Bad(tag.Length == 0 ? "*" : tag, "Missing command");
						continue;
					}
					string command = parts[1].ToUpper();
					string args = parts.Length > 2 ? parts[2] : "";
					bool byUid = command == "UID";
					if (byUid)
					{
						parts = args.Split(new char[] { ' ' }, 2);
						// Only FETCH, STORE, COPY and SEARCH may follow UID; anything else becomes
						// "UID X", which no case in Dispatch matches, so "a2 UID EXPUNGE" gets
						// "Command unrecognized".
						command = " FETCH STORE COPY SEARCH ".IndexOf(" " + parts[0].ToUpper() + " ") != -1 ? parts[0].ToUpper() : "UID " + parts[0];
						args = parts.Length > 1 ? parts[1] : "";
					}
					// A handler that throws, such as on an unparsable APPEND date, is logged and
					// answered BAD, which also counts toward the bad-command limit; the session
					// keeps running.
					try
					{
						Dispatch(tag, command, args, byUid);
					}
					catch (Exception ex)
					{
						server.Log.Add(string.Format("{0} from {1}: {2}", command, ClientIP, ex.Message), LogLevels.Detailed);
						Bad(tag, "Invalid arguments");
					}
				}
			}
			finally
			{
				// Runs on LOGOUT, timeout, too many bad commands or an exception out of
				// ReadCommand, so mailbox locks are never kept by a dead session.
				Unselect();
				if (mailboxManager != null)
				{
					mailboxManager.sessionPingEvent -= new SessionPingDelegate(Ping);
					mailboxManager.ReleaseAccess(ID);
				}
			}
		}

		/// <summary>
		/// A command line with its literals: a line ending "{n}" gets a continuation request (not
		/// for "{n+}"), then n bytes are read within imapCommandIdleTimeout and go into the line as
		/// a quoted string, except the literal that ends an APPEND, which is kept in literal. Null
		/// on a timeout or when the client has gone.
		/// </summary>
		private string ReadCommand()
		{
			StringBuilder command = new StringBuilder();
			string line = ReadLine(settings.imapSessionIdleTimeout);
			literal = null;
			while (line != null)
			{
				// Only a literal marker at the very end of the line counts; "{5+}" is the
				// non-synchronizing form and gets no continuation request.
				Match match = Regex.Match(line, @"\{(\d+)(\+?)\}$");
				if (!match.Success)
					return command.Append(line).ToString();
				command.Append(line.Substring(0, match.Index));
				if (match.Groups[2].Value.Length == 0)
					WriteLine("+ Ready for literal data");
				// The literal gets the shorter command timeout rather than the session idle
				// timeout, because the client is in the middle of sending a command.
				byte[] bytes = ReadBytes(int.Parse(match.Groups[1].Value), settings.imapCommandIdleTimeout);
				// After the literal the rest of the line is read; it may itself end in another
				// marker, so the loop handles several literals in one command. For example "a1
				// LOGIN {5}", then the bytes "alice" and the line " pw", give "a1 LOGIN " plus the
				// quoted alice plus " pw".
				line = bytes == null ? null : ReadLine(settings.imapCommandIdleTimeout);
				string[] words = command.ToString().Split(' ');
				// An APPEND literal is the message itself and may be large, so when nothing
				// follows it on the line it is kept as bytes for Append instead of being quoted
				// into the command text.
				if (line == "" && words.Length > 1 && words[1].ToUpper() == "APPEND")
					literal = bytes;
				else if (bytes != null)
					command.Append(RFC2822Helper.EnQuote(Encoding.Default.GetString(bytes)));
			}
			return null;
		}

		private void Dispatch(string tag, string command, string args, bool byUid)
		{
			// The && conditions bind before the ||, so there are three refusals: any authenticated
			// or selected command before LOGIN, a selected command with no mailbox selected, and a
			// second LOGIN.
			if ((AuthenticatedCommands + SelectedCommands).IndexOf(" " + command + " ") != -1 && mailboxManager == null ||
				SelectedCommands.IndexOf(" " + command + " ") != -1 && selected == null ||
				command == "LOGIN" && mailboxManager != null)
			{
				Bad(tag, command + " not valid in this state");
				return;
			}
			// FETCH, STORE and COPY keep their item lists raw for their own parsing; STORE "1:3
			// +FLAGS (\Seen \Deleted)" splits into "1:3", "+FLAGS" and "(\Seen \Deleted)".
			string[] arguments = command == "FETCH" || command == "STORE" || command == "COPY" ? args.Split(new char[] { ' ' }, command == "STORE" ? 3 : 2) : ImapParser.ParseArgumentLine(args);
			switch (command)
			{
				case "CAPABILITY": WriteLine("* CAPABILITY IMAP4rev1"); Ok(tag, command); break;
				case "NOOP": Ok(tag, command); break;
				// Setting quit ends the loop in Session after this reply, and the finally block
				// there does the cleanup.
				case "LOGOUT": WriteLine("* BYE " + settings.hostName + " logging out"); Ok(tag, command); quit = true; break;
				case "LOGIN": Login(tag, arguments); break;
				case "SELECT": Select(tag, arguments, false); break;
				case "EXAMINE": Select(tag, arguments, true); break;
				case "CREATE":
					// A trailing "/" is trimmed, so "CREATE Work/" creates "Work".
					if (arguments.Length != 1) Bad(tag, "Syntax: CREATE mailbox");
					else if (mailboxManager.CreateMailbox(Name(arguments[0]).TrimEnd('/'))) Ok(tag, command);
					else No(tag, "CREATE failed");
					break;
				case "DELETE": Change(tag, arguments, 1, command); break;
				case "RENAME": Change(tag, arguments, 2, command); break;
				case "SUBSCRIBE": Change(tag, arguments, 1, command); break;
				case "UNSUBSCRIBE": Change(tag, arguments, 1, command); break;
				case "LIST": List(tag, arguments, false); break;
				case "LSUB": List(tag, arguments, true); break;
				case "STATUS": Status(tag, arguments); break;
				case "APPEND": Append(tag, arguments); break;
				case "CHECK": selected.SaveState(); Ok(tag, command); break;
				case "CLOSE":
					// CLOSE removes \Deleted messages silently, with no EXPUNGE responses, and
					// only when the mailbox was selected read-write.
					if (!readOnly)
						selected.Expunge();
					// Unselecting before Ok keeps Ok from sending EXISTS for a mailbox that is no
					// longer selected.
					Unselect();
					Ok(tag, command);
					break;
				case "EXPUNGE": Expunge(tag); break;
				case "SEARCH": Search(tag, arguments, byUid); break;
				case "FETCH": Fetch(tag, arguments, byUid); break;
				case "STORE": Store(tag, arguments, byUid); break;
				case "COPY": Copy(tag, arguments, byUid); break;
				default: Bad(tag, "Command unrecognized"); break;
			}
		}

		/// <summary>
		/// The tagged OK, after an EXISTS (and RECENT) for messages added to the selected mailbox
		/// since the client was last told.
		/// </summary>
		private void Ok(string tag, string command)
		{
			// Any reply, even NOOP, reports growth. With reportedCount 10 and a delivery bringing
			// the count to 11, the client gets "* 11 EXISTS" and a RECENT line before the tagged
			// OK.
			if (selected != null && selected.MessageArr.Count != reportedCount)
			{
				reportedCount = selected.MessageArr.Count;
				WriteLine(string.Format("* {0} EXISTS", reportedCount));
				WriteLine(string.Format("* {0} RECENT", selected.GetRecentCount()));
			}
			WriteLine(tag + " OK " + command + " completed");
		}

		private void No(string tag, string text)
		{
			WriteLine(tag + " NO " + text);
		}

		/// <summary>
		/// A reply to a bad command; at imapMaxBadCommands the session ends.
		/// </summary>
		private void Bad(string tag, string text)
		{
			// Bad and a failed LOGIN both go through Fail, so both count toward
			// imapMaxBadCommands.
			Fail(tag + " BAD " + text);
		}

		private void Fail(string reply)
		{
			WriteLine(reply);
			// When the base class reports the limit reached, the BYE is sent and quit ends the
			// loop after the current command.
			if (BadCommand(settings.imapMaxBadCommands))
			{
				WriteLine("* BYE Too many bad commands");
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

		/// <summary>
		/// An astring argument without its quotes.
		/// </summary>
		private static string Name(string arg)
		{
			return RFC2822Helper.DeQuote(arg);
		}

		/// <summary>
		/// A store name as the client sees it: "/" between levels, INBOX upper-cased, quoted.
		/// </summary>
		private static string Quote(string name)
		{
			// Store names use "\" between levels, so "Work\Projects" is shown as "Work/Projects";
			// any casing of inbox is shown as "INBOX".
			return RFC2822Helper.EnQuote(name.ToUpper() == "INBOX" ? "INBOX" : name.Replace("\\", "/"));
		}

		private void Login(string tag, string[] arguments)
		{
			MailboxManager mm;
			if (arguments.Length != 2)
			{
				Bad(tag, "Syntax: LOGIN user password");
				return;
			}
			string address = Name(arguments[0]);
			if (!mailman.Login(address, Name(arguments[1])))
			{
				server.Log.Add(string.Format("Login of {0} from {1} failed", address, ClientIP), LogLevels.Normal);
				// A wrong password is counted as a bad command, so repeated guessing ends the
				// session at imapMaxBadCommands.
				Fail(tag + " NO LOGIN failed");
				return;
			}
			// Correct credentials are not enough: the mailbox manager must also grant this session
			// access, otherwise the session stays unauthenticated.
			if (mailman.RequestMailbox(address, ID, false, out mm) != MailboxAccessReplyType.OK)
			{
				No(tag, "Mailbox is not available");
				return;
			}
			mailboxManager = mm;
			// Subscribed only after access is granted; Session's finally block unsubscribes it
			// before releasing access.
			mm.sessionPingEvent += new SessionPingDelegate(Ping);
			server.Log.Add(string.Format("{0} logged in from {1}", address, ClientIP), LogLevels.Normal);
			Ok(tag, "LOGIN");
		}

		private void Unselect()
		{
			if (selected != null)
				selected.ReleaseAccess();
			selected = null;
		}

		private void Select(string tag, string[] arguments, bool examine)
		{
			// The old selection is released first, so a failed SELECT leaves no mailbox selected.
			Unselect();
			Mailbox mailbox = arguments.Length == 1 ? mailboxManager.GetMailbox(Name(arguments[0])) : null;
			if (mailbox == null || mailbox.NoSelect)
			{
				No(tag, "Mailbox does not exist");
				return;
			}
			if (mailbox.RequestAccess(false) != MailboxAccessReplyType.OK)
			{
				No(tag, "Mailbox is in use");
				return;
			}
			selected = mailbox;
			readOnly = examine;
			// Counting starts from the size announced here, so Ok only reports messages that
			// arrive later.
			reportedCount = mailbox.MessageArr.Count;
			int unseen = mailbox.GetFirstUnseenPosition();
			WriteLine("* FLAGS (" + FlagList + ")");
			WriteLine(string.Format("* {0} EXISTS", reportedCount));
			WriteLine(string.Format("* {0} RECENT", mailbox.GetRecentCount()));
			// The UNSEEN line is sent only when the first-unseen position is above zero.
			if (unseen > 0)
				WriteLine(string.Format("* OK [UNSEEN {0}] First unseen", unseen));
			WriteLine(string.Format("* OK [UIDVALIDITY {0}] UIDs valid", mailbox.UidValidityValue));
			WriteLine(string.Format("* OK [UIDNEXT {0}] Predicted next UID", mailbox.NextUid));
			// EXAMINE advertises an empty PERMANENTFLAGS list, matching the NO that STORE gives on
			// a read-only selection.
			WriteLine(string.Format("* OK [PERMANENTFLAGS ({0})] Limited", examine ? "" : FlagList));
			// The tagged reply is built here rather than by Ok, because it carries the READ-ONLY
			// or READ-WRITE code and must not repeat EXISTS.
			WriteLine(string.Format("{0} OK [{1}] {2} completed", tag, examine ? "READ-ONLY" : "READ-WRITE", examine ? "EXAMINE" : "SELECT"));
		}

		/// <summary>
		/// DELETE, RENAME, SUBSCRIBE and UNSUBSCRIBE: the store's method of the same name.
		/// </summary>
		private void Change(string tag, string[] arguments, int argCount, string command)
		{
			string reason;
			bool done;
			if (arguments.Length != argCount)
			{
				Bad(tag, "Invalid arguments");
				return;
			}
			if (command == "DELETE")
				done = mailboxManager.DeleteMailbox(Name(arguments[0]), out reason);
			else if (command == "RENAME")
				done = mailboxManager.RenameMailbox(Name(arguments[0]), Name(arguments[1]), out reason);
			else if (command == "SUBSCRIBE")
				done = mailboxManager.Subscribe(Name(arguments[0]), out reason);
			else
				done = mailboxManager.Unsubscribe(Name(arguments[0]), out reason);
			if (done)
				Ok(tag, command);
			else
				No(tag, command + " failed: " + reason);
		}

		/// <summary>
		/// LIST or LSUB reference pattern: "*" matches anything, "%" anything but "/".
		/// </summary>
		private void List(string tag, string[] arguments, bool subscribed)
		{
			string command = subscribed ? "LSUB" : "LIST";
			if (arguments.Length != 2)
			{
				Bad(tag, "Syntax: " + command + " reference mailbox");
				return;
			}
			// The reference and the mailbox pattern are joined, so reference "Work/" with pattern
			// "%" becomes "Work/%".
			string pattern = Name(arguments[0]) + Name(arguments[1]);
			// An empty LIST pattern asks for the hierarchy delimiter, answered with one \Noselect
			// line naming "/"; LSUB gets no such line.
			if (pattern.Length == 0 && !subscribed)
				WriteLine("* LIST (\\Noselect) \"/\" \"\"");
			// Regex.Escape turns "*" into "\*", which becomes ".*", and leaves "%" alone, which
			// becomes "[^/]*". So "Work/%" matches "Work/Projects" but not "Work/Projects/Old",
			// and matching ignores case.
			Regex regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace("%", "[^/]*") + "$", RegexOptions.IgnoreCase);
			ArrayList names = new ArrayList();
			if (subscribed)
				names = mailboxManager.SubscribedList;
			else
				foreach (MailboxInfo info in mailboxManager.MailboxNames)
					names.Add(info.name);
			foreach (string name in names)
			{
				// Store names are matched in their client form, with "\" turned into "/".
				if (!regex.IsMatch(name.Replace("\\", "/")))
					continue;
				Mailbox mailbox = mailboxManager.GetMailbox(name);
				// A missing or unselectable mailbox is \Noselect; otherwise LSUB sends no
				// attributes and LIST sends \Marked or \Unmarked.
				string attributes = mailbox == null || mailbox.NoSelect ? "\\Noselect" : subscribed ? "" : mailbox.IsMarked ? "\\Marked" : "\\Unmarked";
				WriteLine(string.Format("* {0} ({1}) \"/\" {2}", command, attributes, Quote(name)));
			}
			Ok(tag, command);
		}

		private void Status(string tag, string[] arguments)
		{
			// Exactly two arguments are required: the mailbox and the parenthesized item list.
			Mailbox mailbox = arguments.Length == 2 ? mailboxManager.GetMailbox(Name(arguments[0])) : null;
			if (mailbox == null || mailbox.NoSelect)
			{
				No(tag, "Mailbox does not exist");
				return;
			}
			StringBuilder items = new StringBuilder();
			foreach (string item in ImapParser.StripParenthesis(arguments[1]).ToUpper().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				switch (item)
				{
					case "MESSAGES": items.AppendFormat(" MESSAGES {0}", mailbox.MessageArr.Count); break;
					case "RECENT": items.AppendFormat(" RECENT {0}", mailbox.GetRecentCount()); break;
					case "UIDNEXT": items.AppendFormat(" UIDNEXT {0}", mailbox.NextUid); break;
					case "UIDVALIDITY": items.AppendFormat(" UIDVALIDITY {0}", mailbox.UidValidityValue); break;
					case "UNSEEN": items.AppendFormat(" UNSEEN {0}", mailbox.GetUnseenCount()); break;
					// An unknown item aborts with BAD before any STATUS line is written, so
					// partial results are never sent.
					default: Bad(tag, "Unknown status item " + item); return;
				}
			}
			// The Trim drops the leading space that every AppendFormat above adds.
			WriteLine(string.Format("* STATUS {0} ({1})", Quote(Name(arguments[0])), items.ToString().Trim()));
			Ok(tag, "STATUS");
		}

		/// <summary>
		/// APPEND mailbox [(flags)] ["date-time"] literal.
		/// </summary>
		private void Append(string tag, string[] arguments)
		{
			string flags = "";
			DateTime date = DateTime.Now;
			// The message must have arrived as the literal that ended the command line; without
			// it, or with no mailbox or more than three arguments, the command is BAD.
			if (literal == null || arguments.Length < 1 || arguments.Length > 3)
			{
				Bad(tag, "Syntax: APPEND mailbox [(flags)] [date-time] literal");
				return;
			}
			Mailbox mailbox = mailboxManager.GetMailbox(Name(arguments[0]));
			if (mailbox == null || mailbox.NoSelect)
			{
				// TRYCREATE tells the client it may CREATE the mailbox and retry.
				No(tag, "[TRYCREATE] Mailbox does not exist");
				return;
			}
			for (int i = 1; i < arguments.Length; i++)
			{
				// Optional arguments are told apart by form: a parenthesized one is the flag list,
				// anything else is the date.
				if (arguments[i].StartsWith("("))
					flags = ImapParser.StripParenthesis(arguments[i]);
				else
				{
					// "dd-MMM-yyyy HH:mm:ss +hhmm"; the offset gets a colon for DateTimeOffset.
					string text = Name(arguments[i]).Trim();
					// "17-Jul-1996 02:44:25 -0700" becomes "... -07:00", which the zzz specifier
					// accepts; the time is then converted to server local time. A date in any
					// other form throws, which Session answers with BAD.
					date = DateTimeOffset.ParseExact(text.Insert(text.Length - 2, ":"), "d-MMM-yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture).LocalDateTime;
				}
			}
			mailbox.AppendMessage(flags, date, Encoding.Default.GetString(literal));
			Ok(tag, "APPEND");
		}

		private void Expunge(string tag)
		{
			ArrayList expunged = new ArrayList();
			if (readOnly)
			{
				No(tag, "Mailbox is read-only");
				return;
			}
			// The list is filled with the sequence numbers to report, and one EXPUNGE line is sent
			// for each.
			selected.Expunge(expunged);
			foreach (int n in expunged)
				WriteLine(string.Format("* {0} EXPUNGE", n));
			// Lowering reportedCount by the number removed keeps Ok from sending an EXISTS just
			// because the mailbox shrank.
			reportedCount -= expunged.Count;
			Ok(tag, "EXPUNGE");
		}

		private void Search(string tag, string[] arguments, bool byUid)
		{
			ArrayList matches;
			string reason;
			if (!new MailboxAnalyzer().DoSearch(selected, arguments, out matches, out reason))
			{
				No(tag, "SEARCH failed: " + reason);
				return;
			}
			StringBuilder line = new StringBuilder("* SEARCH");
			foreach (MessageID id in matches)
				line.AppendFormat(" {0}", byUid ? id.Uid : (uint)id.Position);
			WriteLine(line.ToString());
			Ok(tag, "SEARCH");
		}

		private void Fetch(string tag, string[] arguments, bool byUid)
		{
			string[] items = arguments.Length == 2 ? ImapParser.ParseFetchItems(arguments[1]) : null;
			if (items == null)
			{
				Bad(tag, "Syntax: FETCH set items");
				return;
			}
			// A UID FETCH response must carry each message's UID, so UID is put first when the
			// client did not ask for it.
			if (byUid && Array.IndexOf(items, ImapKeywords.UID) == -1)
			{
				ArrayList withUid = new ArrayList(items);
				withUid.Insert(0, ImapKeywords.UID);
				items = (string[])withUid.ToArray(typeof(string));
			}
			// The set is read as UIDs or as positions depending on the UID prefix.
			foreach (MessageID id in selected.GetMessageSet(arguments[0], byUid))
				FetchMessage(id, items);
			// GetPart changes \Seen and \Recent in memory only.
			if (!readOnly)
				selected.SaveState();
			Ok(tag, "FETCH");
		}

		/// <summary>
		/// "* n FETCH (items)" for one message, sent in one piece.
		/// </summary>
		private void FetchMessage(MessageID id, string[] items)
		{
			// A position with no message is skipped without any response line.
			MailMessage message = selected.GetMessage(id.Position);
			if (message == null)
				return;
			// Each message gets a fresh buffer, which Feed and the wrapper both write into, so the
			// whole response goes out in one Send.
			response = new MemoryStream();
			Feed(Encoding.Default.GetBytes(string.Format("* {0} FETCH (", id.Position)));
			ImapMessageWrapper wrapper = new ImapMessageWrapper(message, new MessageByteFeederDelegate(Feed));
			// Saved before any item is rendered, so the restore below can undo changes made by
			// GetPart.
			bool seen = message.Flags.isSeen, recent = message.Flags.isRecent;
			for (int i = 0; i < items.Length; i++)
			{
				if (i > 0)
					Feed(new byte[] { (byte)' ' });
				wrapper.GetPart(items[i]);
				// EXAMINE is read-only: fetching neither sets \Seen nor clears \Recent.
				if (readOnly)
				{
					message.Flags.isSeen = seen;
					message.Flags.isRecent = recent;
				}
			}
			Feed(new byte[] { (byte)')', (byte)'\r', (byte)'\n' });
			Send(response.ToArray());
		}

		private void Feed(byte[] bytes)
		{
			response.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// STORE set FLAGS|+FLAGS|-FLAGS[.SILENT] (flags); keywords and \Recent are ignored.
		/// </summary>
		private void Store(string tag, string[] arguments, bool byUid)
		{
			string mode = arguments.Length == 3 ? arguments[1].ToUpper() : "";
			bool silent = mode.EndsWith(".SILENT");
			if (silent)
				mode = mode.Substring(0, mode.Length - 7);
			if (mode != "FLAGS" && mode != "+FLAGS" && mode != "-FLAGS")
			{
				Bad(tag, "Syntax: STORE set FLAGS|+FLAGS|-FLAGS[.SILENT] (flags)");
				return;
			}
			if (readOnly)
			{
				No(tag, "Mailbox is read-only");
				return;
			}
			string[] flags = ImapParser.StripParenthesis(arguments[2]).ToUpper().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// True for FLAGS and +FLAGS, false for -FLAGS.
			bool value = mode != "-FLAGS";
			foreach (MessageID id in selected.GetMessageSet(arguments[0], byUid))
			{
				MailMessage message = selected.GetMessage(id.Position);
				if (message == null)
					continue;
				MessageFlags messageFlags = message.Flags;
				// FLAGS replaces the whole set, so "FLAGS (\Seen)" on a flagged message leaves
				// only \Seen; \Recent is never touched.
				if (mode == "FLAGS")
					messageFlags.isSeen = messageFlags.isAnswered = messageFlags.isFlagged = messageFlags.isDeleted = messageFlags.isDraft = false;
				foreach (string flag in flags)
				{
					switch (flag)
					{
						case "\\SEEN": messageFlags.isSeen = value; break;
						case "\\ANSWERED": messageFlags.isAnswered = value; break;
						case "\\FLAGGED": messageFlags.isFlagged = value; break;
						case "\\DELETED": messageFlags.isDeleted = value; break;
						case "\\DRAFT": messageFlags.isDraft = value; break;
					}
				}
				if (!silent)
					FetchMessage(id, byUid ? new string[] { ImapKeywords.FLAGS, ImapKeywords.UID } : new string[] { ImapKeywords.FLAGS });
			}
			// State is saved once after all messages are changed rather than once per message.
			selected.SaveState();
			Ok(tag, "STORE");
		}

		private void Copy(string tag, string[] arguments, bool byUid)
		{
			// The lookup happens only with exactly two arguments, so a wrong argument count gets
			// BAD, not TRYCREATE.
			Mailbox target = arguments.Length == 2 ? mailboxManager.GetMailbox(Name(arguments[1])) : null;
			if (arguments.Length != 2)
			{
				Bad(tag, "Syntax: COPY set mailbox");
				return;
			}
			if (target == null || target.NoSelect)
			{
				No(tag, "[TRYCREATE] Mailbox does not exist");
				return;
			}
			foreach (MessageID id in selected.GetMessageSet(arguments[0], byUid))
			{
				MailMessage message = selected.GetMessage(id.Position);
				// Positions with no message are skipped, so a partly invalid set still copies the
				// messages that exist and answers OK.
				if (message != null)
					target.AddMessageCopy(message);
			}
			Ok(tag, "COPY");
		}
	}
}
