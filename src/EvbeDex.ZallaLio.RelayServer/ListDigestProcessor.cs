/*
 * Builds and sends mailing-list digests: Run walks every domain and each of its lists, and for
 * each list whose digest trigger fires on the size of its Digest mailbox it packs that mailbox's
 * messages into one spooled digest for the digest subscribers. A failure in one domain or list is
 * logged and the walk goes on with the next. Mailbox access is requested under a fixed access id
 * and released in a finally block, so ProcessDigest always runs while that access is held.
 */
using EvbeDex.ZallaLio.MailStore;

namespace EvbeDex.ZallaLio.RelayServer
{
	public class ListDigestProcessor
	{
		private Mailman mailman = Mailman.Get();
		/// <summary>
		/// Set for the length of a ProcessLists pass, so a Run call made while a pass is underway
		/// does nothing.
		/// </summary>
		private bool isRunning = false;
		public bool IsRunning
		{
			get { return isRunning; }
		}
		private Log log = null;

		public ListDigestProcessor(Log log)
		{
			this.log = log;
		}

		public void Run()
		{
			if (!isRunning)
				ProcessLists();
		}

		/// <summary>
		/// Only clears the flag; ProcessLists does not read it while looping, so a pass already
		/// started runs to its end.
		/// </summary>
		public void Stop()
		{
			isRunning = false;
		}

		private void ProcessLists()
		{
			isRunning = true;

			System.Collections.ArrayList doms = mailman.DomainsArr;

			foreach (Domain domain in doms)
			{
				try
				{
					ProcessDomain(domain);
				}
				catch (System.Exception ex)
				{
					if (log != null)
						log.Add(System.String.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
				}
			}

			isRunning = false;
		}

		private void ProcessDomain(Domain domain)
		{
			System.Collections.ArrayList mLists = domain.MailingListArr;
			string listName = "";

			foreach (List list in mLists)
			{
				try
				{
					listName = System.String.Format("{0}@{1}", list.name, domain.name);
					ProcessListItem(listName, list);
				}
				catch (System.Exception ex)
				{
					if (log != null)
						log.Add(System.String.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
				}
			}
		}

		private void ProcessListItem(string listAddress, List list)
		{
			long digestSize = GetDigestSize(listAddress);
			MailboxManager mm = null;
			string accessId = "automatic list digest processing";


			try
			{
				// The size passed in is read before mailbox access is requested.
				if (list.CheckDigestTrigger(digestSize))
				{
					if (mailman.RequestMailbox(listAddress, accessId, false, out mm) == MailboxAccessReplyType.OK)
						ProcessDigest(listAddress, list, mm);
				}
			}
			finally
			{
				if (mm != null)
					mm.ReleaseAccess(accessId);
			}
		}

		public void ProcessDigest(string listAddress, List list, MailboxManager mm)
		{
			Mailbox mb = mm.GetMailbox("digest");

			MailMessage mimeMessage = null;
			string filename = mailman.GetUniqueSpoolFileName();
			string msgPath = System.IO.Path.Combine(mailman.settings.spoolPath, filename + ".eml");
			DigestBuilder digestBuilder = null;
			Mime.RFC2822Header hdr = null;
			System.Collections.ArrayList msgList = null;

			// With no lowercase "digest" mailbox a "Digest" mailbox is created and nothing is sent
			// on this pass.
			if (mb == null)
			{
				mm.CreateMailbox("Digest");
				mb = mm.GetMailbox("Digest");
			}
			else
			{
				// Expunge drops messages flagged deleted by an earlier run, so only pending
				// messages are counted and copied.
				mb.Expunge();

				if (mb.MessageArr.Count == 0)
					return;

				try
				{
					digestBuilder = new DigestBuilder(list.digestSettings.stripNonTextAttachments);
					digestBuilder.HeaderText = list.GetFileText(ListFileType.DigestHeader);
					digestBuilder.FooterText = list.GetFileText(ListFileType.DigestFooter);
					digestBuilder.Separator = list.GetFileText(ListFileType.DigestSeparator);

					//--The Inbox message list will get modified, creates a deadlock, so lets work with a copy
					msgList = (System.Collections.ArrayList)mb.MessageArr.Clone();

					for (int i = 0; i < msgList.Count; i++)
					{
						mimeMessage = (MailMessage)msgList[i];
						digestBuilder.AddMessage(mimeMessage);
						// Each message is flagged deleted as it is added, so the Expunge after
						// spooling removes exactly the messages that went into the digest.
						mimeMessage.Flags.isDeleted = true;
					}

					hdr = new Mime.RFC2822Header(System.String.Format("From: <{0}>\r\nTo: <{0}>\r\nSubject: {1}\r\n\r\n", listAddress, System.String.Format("digest for {0}", listAddress)));
					digestBuilder.Write(msgPath, hdr);
				}
				catch (System.Exception ex)
				{
					try
					{
						System.IO.File.Delete(msgPath);
					}
					catch { }

					//--Messages not sent stay in the digest mailbox for the next run.
					for (int i = 0; msgList != null && i < msgList.Count; i++)
						((MailMessage)msgList[i]).Flags.isDeleted = false;

					if (log != null)
						log.Add(System.String.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);

					return;
				}

				try
				{
					try
					{
						MessageCopier messageCopier = new MessageCopier(new Mime.MimeReader(msgPath), listAddress);
						list.FeedDigestSubscribers(new ListSubcriberFeederDelegate(messageCopier.AddCopyToSpool), list.settings.recipientsPerMessage);
						//--Remove all messages from the digest mailbox since we've queued the digest for the list members.
						mb.Expunge();
						// The next send date is moved on and saved only when the subscriber copies
						// were queued without an exception.
						list.UpdateNextSendDate();
						list.Save();
					}
					catch (System.Exception ex)
					{
						for (int i = 0; i < msgList.Count; i++)
							((MailMessage)msgList[i]).Flags.isDeleted = false;

						if (log != null)
							log.Add(System.String.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
					}
				}
				finally
				{
					try
					{
						// The built digest file is deleted once subscriber copies have been
						// written to their own spool files.
						System.IO.File.Delete(msgPath);
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Returns the Digest mailbox size, or 0 when the address has no mailbox manager or the
		/// mailbox is missing, in which case it is created.
		/// </summary>
		public long GetDigestSize(string listAddress)
		{
			MailboxManager mm = null;
			Mailbox mb = null;

			if (mailman.GetMailboxManager(listAddress, out mm))
			{
				mb = mm.GetMailbox("Digest");
				if (mb != null)
					return mb.Size;
				else
					mm.CreateMailbox("Digest");
			}

			return 0;
		}
	}
}
