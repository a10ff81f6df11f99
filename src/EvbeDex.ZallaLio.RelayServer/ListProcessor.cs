/*
 * Handles mail sent to a list or to a list server's command address. An instance looks up its list
 * in the constructor and, in Process, handles unsubscribe-by-subject, the posting password and
 * posting permission, then spools one rewritten copy of the post per recipient batch and
 * optionally stores the post in the list's Digest mailbox. The static ProcessCommand finds the
 * first command line in a message body and answers subscribe, unsubscribe, list, help and set mode
 * requests with spooled replies. Each spooled copy is written as an .eml file followed by an .hdr
 * file listing "Finished", the sender and the comma-separated recipients.
 */
using EvbeDex.ZallaLio.Utilities;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.MailStore;

namespace EvbeDex.ZallaLio.RelayServer
{
	/// <summary>
	/// This class is used to process mailing lists and commands
	/// </summary>
	/// <remarks>
	/// The ListProcessor parses RFC-2822 compliant spool messages to insure that
	/// they are posted to the proper mailing list, with a proper recipient list,
	/// and with the subscribers' RfpSender is equal to the listname
	/// for proper bounce handling.
	/// </remarks>
	public class ListProcessor
	{
		/// <summary>
		/// Static so both the per-post instance code and the static command handling use the same
		/// Mailman.
		/// </summary>
		private static Mailman mailman = Mailman.Get();

		private Mime.MimeReader message = null;
		private string listAddress = "";
		private string returnPath = "";
		private List list = null;

		/// <summary>
		/// Throws when the list address is not found, so Process always has a list to work with.
		/// </summary>
		public ListProcessor(MimeReader message, string returnPath, string listAddress)
		{
			this.message = message;
			this.listAddress = listAddress;
			this.returnPath = returnPath;

			if (!mailman.GetList(listAddress, out list))
				throw new System.Exception(System.String.Format("Failed to retrieve the list '{0}'", listAddress));
		}


		public void Process()
		{
			// The sender is taken from the first address in the From header; it stays empty when
			// the header holds none.
			RFC2822AddressLine line = new RFC2822AddressLine(message.Header["from"]);
			string fromAddress = "";

			if (line.Addresses.Length > 0)
				fromAddress = System.String.Format("{0}@{1}", line.Addresses[0].localPart, line.Addresses[0].domain);

			// The subject must be exactly "unsubscribe" after trimming, in any case; the sender is
			// then removed from both standard and digest subscribers and sent a confirmation
			// instead of the post.
			if (list.settings.allowUnsubscribeViaSubject
				&& message.Header["subject"].Trim().ToLower() == "unsubscribe")
			{
				list.RemoveSubscribers(new string[] { fromAddress });
				list.RemoveDigestSubscribers(new string[] { fromAddress });

				//--Let's go ahead and invoke the spooler to send a message.
				SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, listAddress, new string[] { fromAddress }, System.String.Format("You have unsubscribed from {0}", listAddress), new string[0], System.String.Format("You have unsubscribed from {0}\r\n", listAddress));
			}
			else
			{
				//--Let's check if the list requires the password
				if (list.settings.requirePassword)
				{
					// The password is read from the "[:" ... ":]" part of the subject; on a
					// mismatch the sender gets a failure notice and the post is not distributed.
					string password = ExtractPassword(message.Header["subject"]);

					if (password != list.settings.password)
					{
						SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", listAddress, new string[] { fromAddress }, System.String.Format("Failed to post to the {0} list", listAddress), new string[0], System.String.Format("The password you provided to post to the {0} mailing list was incorrect.\r\n", listAddress));
						return;
					}
				}

				// When posting is allowed, WriteMessageToSpool is handed to FeedSubscribers
				// together with the recipientsPerMessage setting, and the digest copy is made only
				// after that.
				if (list.CanPost(fromAddress))
				{
					//Feed all standard subs spool files
					list.FeedSubscribers(new ListSubcriberFeederDelegate(this.WriteMessageToSpool), list.settings.recipientsPerMessage);
					//--Let's copy the message into the digest mailbox if the list is digest enabled.
					if (list.settings.enableDigest)
						CopyMessageToDigestBox();
				}
				else
				{
					SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", listAddress, new string[] { fromAddress }, System.String.Format("You do not have permission to post to the {0} list", listAddress), new string[0], System.String.Format("Sorry, you do not have permission to post to the {0} mailing list.\r\n", listAddress));
				}
			}
		}

		/// <summary>
		/// Writes one spooled copy of the post for a group of recipients: the .eml is written first
		/// and the .hdr after it, so an .eml with no .hdr marks an incomplete entry.
		/// </summary>
		private void WriteMessageToSpool(string[] recipients)
		{
			string uniqueFilename = mailman.GetUniqueSpoolFileName();
			string spoolFile = System.IO.Path.Combine(mailman.settings.spoolPath, uniqueFilename);
			string msgFile = spoolFile + ".eml";
			string hdrFile = spoolFile + ".hdr";
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			// An empty recipient array creates no files.
			if ( recipients.Length == 0 )
				return;

			sb.Append(recipients[0]);

			for (int i = 1; i < recipients.Length; i++)
			{
				sb.AppendFormat(",{0}", recipients[i]);
			}

			//--Create new MessageID for new message so that old MessageID doesn't need to be preserved as references.
			try
			{
				MessageCloner cloner = new MessageCloner(message.FilePath);
				// Each copy gets its own Message-ID built from the tick count, the unique spool
				// name and the host name, e.g. "<12345_name@host>".
				cloner.header["message-id"] = System.String.Format("<{0}_{1}@{2}>", System.Environment.TickCount, uniqueFilename, mailman.settings.hostName);
				// The password part is removed from every copy's subject, whether or not the list
				// requires a password.
				cloner.header["subject"] = StripPassword(cloner.header["subject"]);

				// The subject tag is added only if it does not already appear anywhere in the
				// subject, so replies that keep "[news] Hello" are not tagged twice.
				if (list.settings.prependSubject && cloner.header["subject"].IndexOf(list.settings.subject) == -1)
					cloner.header["subject"] = list.settings.subject + " " + cloner.header["subject"];

				if (list.settings.replyToList)
					cloner.header["reply-to"] = listAddress;
				else
					cloner.header["reply-to"] = returnPath;

				// The moderator is set as Sender and is also written as the sender line of the
				// .hdr file.
				cloner.header["sender"] = list.moderator;

				if (list.settings.useHeader)
					cloner.PrependBodyText(list.GetFileText(ListFileType.Header));

				if (list.settings.useTrailer)
					cloner.AppendBodyText(list.GetFileText(ListFileType.Footer));

				cloner.Write(msgFile);

				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(hdrFile, false, System.Text.Encoding.Default))
				{
					sw.WriteLine("Finished");
					sw.WriteLine(list.moderator);
					sw.WriteLine(sb.ToString());
				}
			}
			catch
			{
				// The exception is swallowed; an .eml left without its .hdr is deleted so no
				// half-written entry stays in the spool.
				if (!System.IO.File.Exists(hdrFile) && System.IO.File.Exists(msgFile))
					System.IO.File.Delete(msgFile);
			}
		}

		/// <summary>
		/// Stores the post in the list's Digest mailbox, using the spool file name as the access
		/// id.
		/// </summary>
		private void CopyMessageToDigestBox()
		{
			MailboxManager mm = null;
			string accessId = System.IO.Path.GetFileName(message.FilePath);
			try
			{
				// If access is refused but a mailbox manager exists, the post is not copied; if no
				// manager exists, one is built in the list directory with Inbox and Digest
				// mailboxes.
				if (mailman.RequestMailbox(listAddress, accessId, false, out mm) != MailboxAccessReplyType.OK)
				{
					if (!mailman.GetMailboxManager(listAddress, out mm))
					{
						mm = new MailboxManager(listAddress, list.directory);
						mm.Rebuild();
						mm.CreateMailbox("Inbox");
						mm.CreateMailbox("Digest");
						mm.Save();
					}
					else
						return;
				}

				mm.AddMessage(message, "Digest", new MessageFlags(false, false, false, false, false, true), true);
			}
			finally
			{
				if (mm != null)
					mm.ReleaseAccess(accessId);
			}
		}


		/// <summary>
		/// For "[: pw :] Hi" (start 0, end 6) the text between the markers is trimmed to "pw"; with
		/// no ":]" the end index is -1 and the result is empty.
		/// </summary>
		private string ExtractPassword(string subjectLine)
		{
			int start = subjectLine.IndexOf("[:");
			int end = subjectLine.IndexOf(":]");
			if (end > start + 1)
				return subjectLine.Substring(start + 2, end - start - 2).Trim();
			else
				return "";
		}

		/// <summary>
		/// Returns the trimmed text after the first ":]", e.g. "[:pw:] Hi" gives "Hi"; a subject
		/// without ":]" is returned unchanged.
		/// </summary>
		private string StripPassword(string subjectLine)
		{
			int end = subjectLine.IndexOf(":]");

			if (end != -1)
				return subjectLine.Substring(end + 2).Trim();
			else
				return subjectLine;
		}

		/// <summary>
		/// This function interprets a command for a list server
		/// </summary>
		/// <remarks>Commands supported:
		///  * subscribe
		///  * unsubscribe
		///  * list
		///  * help
		///  * set mode
		/// </remarks>
		public static void ProcessCommand(MimeReader message, string commandAddress)
		{
			// The domain comes from the command address; an unknown domain or a From header with
			// no address ends processing with no reply.
			string mailDomain = Parser.StripDomain(commandAddress);
			Domain domain = null;
			List mailingList = null;
			string fromAddress = "";
			string mailListName = "";
			string commandLine = "";

			if (!mailman.GetDomain(mailDomain, out domain))
				return;

			RFC2822AddressLine line = new RFC2822AddressLine(message.Header["from"]);
			if (line.Addresses.Length > 0)
				fromAddress = System.String.Format("{0}@{1}", line.Addresses[0].localPart, line.Addresses[0].domain);
			if (fromAddress.Length == 0)
				return;

			// An empty command line means no body line began with a command word, and the sender
			// gets the general help text.
			commandLine = ExtractCommandLine(message);

			if (commandLine.Length == 0)
			{
				SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, commandAddress, new string[] { fromAddress }, System.String.Format("Commands for ZallaLio List Server", mailListName), new string[0], commandHelpText);
			}
			else
			{
				string[] cmdArray = commandLine.Split(' ');
				switch (cmdArray[0])
				{
					case "subscribe":
						mailListName = (cmdArray.Length > 1) ? Parser.StripUserName(cmdArray[1]) : "";
						if (cmdArray.Length > 1 && domain.GetList(mailListName, out mailingList))
						{
							// The reply address is rebuilt from the stored list and domain names
							// rather than from the words the sender typed.
							mailListName = System.String.Format("{0}@{1}", mailingList.name, domain.name);
							// Private lists refuse the request with a notice instead of adding the
							// sender.
							if (!mailingList.settings.disableSubscriptions)
							{
								mailingList.AddSubscribers(new string[] { fromAddress });
								SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, mailListName, new string[] { fromAddress }, System.String.Format("You have subscribed to {0}", mailListName), new string[0], mailingList.GetFileText(ListFileType.SubscribeResponse));
							}
							else
							{
								SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", mailListName, new string[] { fromAddress }, System.String.Format("The list {0} is a private list", mailListName), new string[0], System.String.Format("Sorry, the mailing list {0} does not allow subscriptions.", mailListName));
							}
						}
						else
						{
							SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Commands for ZallaLio List Server", mailListName), new string[0], commandHelpText);
						}
						break;
					case "unsubscribe":
						mailListName = (cmdArray.Length > 1) ? Parser.StripUserName(cmdArray[1]) : "";
						if (cmdArray.Length > 1 && domain.GetList(mailListName, out mailingList))
						{
							mailListName = System.String.Format("{0}@{1}", mailingList.name, domain.name);
							if (mailingList.moderator == fromAddress.Trim().ToLower()
								&& cmdArray.Length > 2)
							{				//--Allow moderators to remove subscribers
								mailingList.RemoveSubscribers(new string[] { cmdArray[2] });
								mailingList.RemoveDigestSubscribers(new string[] { cmdArray[2] });
							}
							else
							{
								mailingList.RemoveSubscribers(new string[] { fromAddress });
								mailingList.RemoveDigestSubscribers(new string[] { fromAddress });

								SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, mailListName, new string[] { fromAddress }, System.String.Format("You have unsubscribed from {0}", mailListName), new string[0], System.String.Format("You have unsubscribed from {0}\r\n", mailListName));
							}
						}
						else
						{
							SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Commands for ZallaLio List Server", mailListName), new string[0], commandHelpText);
						}
						break;
					case "list":
						mailListName = (cmdArray.Length > 1) ? Parser.StripUserName(cmdArray[1]) : "";
						if (cmdArray.Length > 1 && domain.GetList(mailListName, out mailingList))
						{
							mailListName = System.String.Format("{0}@{1}", mailingList.name, domain.name);
							System.Text.StringBuilder response = new System.Text.StringBuilder();

							// The subscriber list is sent only when the list command is not
							// disabled for that list.
							if (!mailingList.settings.disableListCommand)
							{
								string[] subscriberList = mailingList.GetSubscribers();

								response.AppendFormat("The following email addresses are subscribed to {0}:\r\n\r\n", mailListName);
								foreach (string s in subscriberList)
									response.AppendFormat("{0}\r\n", s);

								SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, commandAddress, new string[] { fromAddress }, System.String.Format("Subscribers to {0}", mailListName), new string[0], response.ToString());
							}
							else
							{
								SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", mailListName, new string[] { fromAddress }, System.String.Format("The list {0} will not give out subscribers", mailListName), new string[0], System.String.Format("Sorry, the mailing list {0} will not give out it's list of subscribers.", mailListName));
							}
						}
						else
						{
							// Without a known list name the reply names every list in the domain.
							System.Text.StringBuilder response = new System.Text.StringBuilder();

							response.AppendFormat("The following lists are available for {0}:\r\n\r\n", domain.name);
							foreach (List domainList in domain.MailingListArr)
								response.AppendFormat("{0}\r\n", domainList.name);

							SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Mailing lists for {0}", domain.name), new string[0], response.ToString());
						}
						break;
					case "help":
						mailListName = (cmdArray.Length > 1) ? Parser.StripUserName(cmdArray[1]) : "";
						if (cmdArray.Length > 1 && domain.GetList(mailListName, out mailingList))
						{
							mailListName = System.String.Format("{0}@{1}", mailingList.name, domain.name);
							SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, mailListName, new string[] { fromAddress }, System.String.Format("Help response for {0}", mailListName), new string[0], mailingList.GetFileText(ListFileType.HelpResponse));
						}
						else
						{
							SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Commands for ZallaLio List Server", mailListName), new string[0], commandHelpText);
						}
						break;
					case "set":		//Set mode digest listname@domainname
						// Requires exactly four words with "mode" second; any other shape gets the
						// help text.
						if (cmdArray.Length == 4
							&& cmdArray[1] == "mode")
						{
							if (cmdArray[2] == "digest")
							{
								mailListName = Parser.StripUserName(cmdArray[3]);
								if (domain.GetList(mailListName, out mailingList))
								{
									mailListName = System.String.Format("{0}@{1}", mailingList.name, domain.name);
									// Digest mode needs digest enabled on the list and the sender
									// already subscribed.
									if (!mailingList.settings.enableDigest)
									{
										SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Failed to set digest mode for {0}", mailListName), new string[0], System.String.Format("Digest mode is not enabled for {0}\r\n", mailListName));
									}
									else if (!mailingList.IsSubscriber(fromAddress))
									{
										SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Failed to set digest mode for {0}", mailListName), new string[0], "You must first subscribe to the list before you can change your mode\r\n");
									}
									else
									{
										mailingList.AddDigestSubscribers(new string[] { fromAddress });
										SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, mailListName, new string[] { fromAddress }, System.String.Format("Digest mode has been set for {0}", mailListName), new string[0], System.String.Format("Digest mode has been set for {0}", mailListName));
									}
								}
							}
							else if (cmdArray[2] == "standard")
							{
								mailListName = Parser.StripUserName(cmdArray[3]);
								if (domain.GetList(mailListName, out mailingList))
								{
									mailListName = System.String.Format("{0}@{1}", mailingList.name, domain.name);
									if (!mailingList.IsSubscriber(fromAddress))
									{
										SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Failed to set standard mode for {0}", mailListName), new string[0], "You must first subscribe to the list before you can change your mode\r\n");
									}
									else
									{
										// Standard mode also requires an existing subscription
										// before the sender is added as a standard subscriber.
										mailingList.AddSubscribers(new string[] { fromAddress });
										SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, mailListName, new string[] { fromAddress }, System.String.Format("Standard mode has been set for {0}", mailListName), new string[0], System.String.Format("Standard mode has been set for {0}", mailListName));
									}
								}
							}
							else
							{
								SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Commands for ZallaLio List Server", mailListName), new string[0], commandHelpText);
							}
						}
						else
						{
							SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Commands for ZallaLio List Server", mailListName), new string[0], commandHelpText);
						}
						break;
					default:
						// Reached when the first word only begins with a command, e.g. "subscribed
						// news" or "listing".
						SpoolMessage.AddMessageToSpool(mailman.settings.spoolPath, "", commandAddress, new string[] { fromAddress }, System.String.Format("Commands for ZallaLio List Server", mailListName), new string[0], commandHelpText);
						break;
				}
			}
		}

		/// <summary>
		/// Skips the header up to the first empty line, then returns the first body line, trimmed
		/// and lowercased, that starts with a command word, or "" if none does.
		/// </summary>
		private static string ExtractCommandLine(MimeReader message)
		{
			string commandLine = "";
			System.IO.StreamReader sr = null;
			try
			{

				sr = new System.IO.StreamReader(message.FilePath, System.Text.Encoding.Default);

				string line = sr.ReadLine();
				// The first header line is compared untrimmed, later ones trimmed, so a blank line
				// ends the header.
				while (line != "" && line != null)
				{
					line = sr.ReadLine();
					if (line != null)
						line = line.Trim();
				}

				line = sr.ReadLine();

				while (line != null)
				{
					line = line.Trim().ToLower();
					if (line.StartsWith("subscribe") || line.StartsWith("unsubscribe") || line.StartsWith("set ") || line.StartsWith("help") || line.StartsWith("list"))
					{
						commandLine = line;
						break;
					}
					line = sr.ReadLine();
				}
			}
			finally
			{
				// The reader is disposed in the finally block even when reading throws.
				if (sr != null)
					sr.Dispose();
			}

			return commandLine;
		}

		/// <summary>
		/// Sent whenever no command is found, the command word is not recognised or no usable list
		/// name is given.
		/// </summary>
		private static string commandHelpText = @"Commands:

Any references to ""listname"" should be replaced with the list you are trying to use.

Help
Help listname
List
List listname
Subscribe listname
Unsubscribe listname
Set mode digest listname
Set mode standard listname

Command descriptions:

Using the ""Help"" command without a list name will reply with this email.

Using the ""Help listname"" command will reply with help associated to that list name

Using the ""List"" command without a list name will show all lists available.

Using the ""List listname"" command will return all subscribers for that list. This could be disabled by the moderator.

Using the ""Subscribe listname"" command will subscribe you to the list. This could be disabled if it is a private list.

Using the ""Unsubscribe listname"" command will unsubscribe you from the list you provided.

Using the ""Set mode digest listname"" command will send all messages from lists within one file based on an interval by the moderator.

Using the ""Set mode standard listname"" command will send all messages individually and is the standard option.
";
	}
}
