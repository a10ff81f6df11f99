using System;
using System.IO;
using System.Collections;
using EvbeDex.ZallaLio.MailStore;

namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	/// <summary>
	/// A converter class for users migrating from a MailMax 4.8 SE installation.
	/// </summary>
	public class UserConverter
	{
		/// <summary>
		/// Converts one MailMax user: writes the user config, copies IMAP folders and inbox
		/// messages, and collects folder sizes and subscriptions.
		/// </summary>
		private User user;
		private string userDestPath;
		private string srcDomainDirectory;

		public event ErrorDelegate errorEvent = null;

		/// <summary>
		/// Running byte total of all converted IMAP folders. It does not include inbox messages.
		/// </summary>
		long size = 0;
		ArrayList subMailboxList = new ArrayList();
		ArrayList subscribedList = new ArrayList();
		string[] subscribers = null;
		MailboxInfo[] subMailboxes = null;

		/// <summary>
		/// Gets the size in bytes of the account.
		/// </summary>
		public long Size
		{
			get { return size; } 
		}

		/// <summary>
		/// Gets the list of mailboxes that the user is subscribed to.
		/// </summary>
		public string[] Subscribers
		{
			get 
			{ 
				// The array is built once on first read. Entries added to subscribedList after
				// that are not reflected.
				if ( subscribers == null )
					subscribers = (string[])subscribedList.ToArray(typeof(string));

				return subscribers; 
			} 
		}

		/// <summary>
		/// Gets the list of user's IMAP mailboxes.
		/// </summary>
		public MailboxInfo[] SubMailboxes
		{
			get 
			{
				// The array is built once on first read. This getter must therefore not be read
				// before every folder, including the inbox, has been added.
				if ( subMailboxes == null )
					subMailboxes = (MailboxInfo[])subMailboxList.ToArray(typeof(MailboxInfo));

				return subMailboxes;
			} 
		}

		/// <summary>
		/// Initializes a new UserConverter.
		/// </summary>
		/// <param name="user">The Mail Max user account to be imported.</param>
		/// <param name="userDestPath">The destination path to save the users data.</param>
		/// <param name="srcDomainDirectory">The source directory of the users domain.</param>
		public UserConverter(User user, string userDestPath, string srcDomainDirectory)
		{
			this.user = user;
			this.userDestPath = userDestPath;
			this.srcDomainDirectory = srcDomainDirectory;
		}

		/// <summary>
		/// Converts and imports the user's data.
		/// </summary>
		public void Convert()
		{
			// Any exception is reported through errorEvent with the user name and is not rethrown,
			// so one failed user does not stop the caller.
			try
			{
				string userSrcPath = Path.Combine(srcDomainDirectory, user.userName);

				WriteUserConfig();
				TransferUserEmailMessages(userSrcPath);
			}
			catch(Exception ex)
			{
				if ( errorEvent != null )
					errorEvent(user.userName, ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// Imports the user's config.
		/// </summary>
		private void WriteUserConfig()
		{
			string[] forwards = MailMaxDBAccess.GetForwards(user.id);
			string forwardAddress = "";
			// Only the first forward is carried over, and only when forwarding is enabled.
			// Otherwise an empty string is passed, which means no forwarding.
			if ( user.useForward && forwards.Length > 0  )
				forwardAddress = forwards[0];

			ZallaLioXmlWriter.WriteUserConfigXml(userDestPath, user.userName, user.password, user.firstName, 
				user.lastName, "domainAdmin", false, forwardAddress, user.useAutoResponse, user.autoResponderSubject,
				user.autoResponderBody, user.sizeLimit);
		}

		private void TransferUserEmailMessages(string userSrcPath)
		{
			//Transfer subMailboxes
			Mailbox[] mailboxes = MailMaxDBAccess.GetMailboxes(user.id, 0);
			if ( mailboxes.Length > 0 )
				TransferImapMessages(mailboxes, Path.Combine(userSrcPath, "imap"), userDestPath, "");

			//Transfer Inbox
			try
			{
				TransferRootMessagesToInbox(userSrcPath, Path.Combine(userDestPath, "inbox"));
			}
			catch(Exception ex)
			{
				if ( errorEvent != null )
					errorEvent(user.userName, ex.Message, ex.StackTrace);
			}
			// This must run last, after every folder and the inbox have been added to the lists,
			// because the SubMailboxes and Subscribers getters cache their arrays.
			MailboxManager.Serialize(userDestPath, SubMailboxes, Subscribers);
		}



		/// <summary>
		/// Converts and imports a user's IMAP messages.
		/// </summary>
		/// <param name="mailboxes">An array of mailboxes for a user.</param>
		/// <param name="parentSrcPath">The parent source path that holds the mailboxes.</param>
		/// <param name="parentDestPath">The parent destination path that holds the mailboxes.</param>
		/// <param name="pathFromMailboxRoot">The path from the mailbox root to this collection of mailboxes.</param>
		private void TransferImapMessages(Mailbox[] mailboxes, string parentSrcPath, string parentDestPath, string pathFromMailboxRoot)
		{
			Mailbox[] subMailboxes = null;
			foreach ( Mailbox mailbox in mailboxes )
			{
				try
				{
					string srcPath = Path.Combine(parentSrcPath, mailbox.name);
					string mailboxPathFromRoot = "";
					if ( pathFromMailboxRoot.Length == 0 )
						mailboxPathFromRoot = mailbox.name;
					else
						mailboxPathFromRoot = pathFromMailboxRoot + "/" + mailbox.name;
					// Each folder is one directory under the user directory named as root.cfg lists
					// it, '\\' between levels, as MailboxManager opens it.
					string destPath = Path.Combine(userDestPath, mailboxPathFromRoot.Replace("/", "\\"));

					// Folders that exist in the database but have no source directory are skipped
					// silently and are not recorded.
					if ( !Directory.Exists(srcPath) )
						continue;
					if (!Directory.Exists(destPath))
						Directory.CreateDirectory(destPath);

					MailboxConverter mailboxConverter = new MailboxConverter(mailbox, srcPath, destPath);
					mailboxConverter.errorEvent+=new ErrorDelegate(mailboxConverter_errorEvent);
					mailboxConverter.Convert();
					// The folder is recorded before its children, so each parent is listed ahead
					// of its subfolders.
					subMailboxList.Add(new MailboxInfo(mailboxPathFromRoot, mailboxConverter.Size));
					if ( mailbox.subscribed )
						subscribedList.Add(mailboxPathFromRoot);

					// The children are looked up by this folder's uidvv, which acts as their
					// parent id.
					subMailboxes = MailMaxDBAccess.GetMailboxes(user.id, mailbox.uidvv);
					if ( subMailboxes.Length > 0 )
						TransferImapMessages(subMailboxes, srcPath, destPath, mailboxPathFromRoot);

					size += mailboxConverter.Size;
				}
				catch(Exception ex)
				{
					if ( errorEvent != null )
						errorEvent(user.userName, ex.Message, ex.StackTrace);
				}
			}
		}


		/// <summary>
		/// Transfer messages from the root of the MailMax user's mail directory into the root of the ZallaLio user's mail directory.
		/// </summary>
		/// <param name="srcPath">The MailMax users mail directory</param>
		/// <param name="destPath">The ZallaLio users inbox directory</param>
		private void TransferRootMessagesToInbox(string srcPath, string destPath)
		{
			FolderInfo inbox;

			//Create destination base path
			string destCfgPath = Path.Combine(destPath, "mailbox.cfg");
			if ( !Directory.Exists(destPath) )
				Directory.CreateDirectory(destPath);
			// The inbox is created and registered only when no mailbox.cfg exists yet. On a rerun
			// the inbox is not added to the lists again.
			if ( !File.Exists(destCfgPath) )
			{
				inbox = new FolderInfo();
				inbox.lastUid = 0;
				inbox.messages = new MailMessageInfo[0];
				inbox.noSelect = false;
				inbox.size = 0;
				inbox.uidValidityValue = 1;

				subMailboxList.Add(new MailboxInfo("inbox", 0));
				subscribedList.Add("inbox");
				EvbeDex.ZallaLio.MailStore.Mailbox.Serialize(destPath, inbox);
			}


			//Hash link uids
			//THIS SECTION USES MailMax FILE STORE FORMAT
			if ( !Directory.Exists(srcPath) )
				return;

			// Collects the ids of .lnk files. A .msg file whose id has a matching .lnk is not
			// copied. File names that are not numeric are ignored.
			Hashtable linkedUids = new Hashtable();
			string[] files = Directory.GetFiles(srcPath, "*.lnk");
			string name, destFilePath;
			uint uid;
			foreach ( string file in files )
			{
				try
				{
					name = Path.GetFileNameWithoutExtension(file);
					uid = System.Convert.ToUInt32(name);
					if ( !linkedUids.Contains(uid) )
						linkedUids.Add(uid, uid);
				}
				catch
				{
				}
			}


			//Copy mail messages
			//THIS SECTION USES ZALLALIO FILE STORE FORMAT
			files = Directory.GetFiles(srcPath, "*.msg");
			if ( files.Length > 0 )
			{
				inbox = EvbeDex.ZallaLio.MailStore.Mailbox.Deserialize(destCfgPath);

				// New ids continue after the existing lastUid, so messages already in the inbox
				// keep their ids. For example, with lastUid 5, three new files get ids 6, 7 and 8.
				uint newUid = inbox.lastUid + 1;
				ArrayList inboxMessages = new ArrayList();
				foreach ( MailMessageInfo message in inbox.messages )
					inboxMessages.Add(message);

				foreach ( string file in files )
				{
					try
					{
						name = Path.GetFileNameWithoutExtension(file);
						uid = System.Convert.ToUInt32(name);
						if ( !linkedUids.Contains(uid) )
						{
							uid = newUid++;
							// The destination file name combines the inbox uidValidityValue and
							// the new id, for example message_1_6.eml.
							destFilePath = Path.Combine(destPath, string.Format("message_{0}_{1}.eml", inbox.uidValidityValue, uid));
							File.Copy(file, destFilePath);

							FileInfo fi = new FileInfo(file);
							MailMessageInfo message = new MailMessageInfo();

							// Every imported message gets the same flag set. The creation time of
							// the source file becomes its internal date.
							message.flags = new MessageFlags(false, false, false, false, false, true);
							message.internalDate = fi.CreationTime;
							message.size = (int)fi.Length;
							message.uid = uid;

							inboxMessages.Add(message);
							inbox.size += message.size;
						}
					}
					catch(Exception ex)
					{
						if ( errorEvent != null )
							errorEvent(user.userName, ex.Message, ex.StackTrace);
					}
				}

				// newUid has already been incremented past the last assigned id. With ids 6 to 8
				// assigned, lastUid is stored as 8.
				inbox.lastUid = newUid - 1;
				inbox.messages = (MailMessageInfo[])inboxMessages.ToArray(typeof(MailMessageInfo));
				EvbeDex.ZallaLio.MailStore.Mailbox.Serialize(destPath, inbox);
			}
		}

		private void mailboxConverter_errorEvent(string name, string errorMessage, string errorDetails)
		{
			// Prefixes the user name, so a folder error reads as "user - folder".
			if ( errorEvent != null )
				errorEvent(user.userName + " - " + name, errorMessage, errorDetails);
		}
	}
}
