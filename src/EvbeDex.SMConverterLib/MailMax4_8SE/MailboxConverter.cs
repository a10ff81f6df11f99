/*
 * Copies one MailMax folder into the destination store. Each valid *.msg file becomes
 * message_<uidvv>_<uid>.eml, and its flags and uid are parsed from the file name. A FolderInfo
 * holding the message list, total size and last uid is then serialized with the mail store's
 * Mailbox. For the inbox, a message's date is taken from the original file its link points to when
 * that file can be found, and from the message's own creation time otherwise.
 */
using System;
using System.Collections;
using System.IO;
using EvbeDex.ZallaLio.MailStore;

namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	public class MailboxConverter
	{
		public event ErrorDelegate errorEvent = null;

		private Mailbox mailbox;
		private string srcDir;
		private string destDir;
		/// <summary>
		/// Grows by each Convert call's message bytes.
		/// </summary>
		private long size = 0;
		private bool isSubscribed = false;
		private bool isInbox = false;

		private string userRootDir = "";

		public long Size
		{
			get {return size;}
		}
		public bool IsSubscribed
		{
			get {return isSubscribed;}
		}

		/// <summary>
		/// Applied to the two-digit decimal prefix of a file name: a prefix of 33 is 32 + 1, which
		/// means flagged and seen.
		/// </summary>
		private const byte seenMask = 1;
		private const byte answeredMask = 2;
		private const byte draftMask = 4;
		private const byte deletedMask = 8;
		private const byte recentMask = 16;
		private const byte flaggedMask = 32;

		public MailboxConverter(Mailbox mailbox, string srcDir, string destDir)
		{
			this.mailbox = mailbox;
			// The paths keep their case, which a case-sensitive file system needs; the inbox suffix
			// test below ignores case.
			this.srcDir = srcDir;
			this.destDir = destDir;

			try
			{
				// The joined suffix is 10 characters, such as "imap\inbox", so the Substring keeps
				// the user root with its trailing separator. For example, ...\bob\imap\inbox gives
				// ...\bob\. A srcDir that ends with a separator is not treated as the inbox.
				if (this.srcDir.ToLower().EndsWith(Path.Combine("imap", "inbox")))
				{
					userRootDir = this.srcDir.Substring(0, this.srcDir.Length-10);
					isInbox = true;
				}
			}
			catch
			{
				userRootDir = "";
				isInbox = false;
			}
		}

		/// <summary>
		/// converts the given mailbox
		/// </summary>
		public void Convert()
		{
			// Only files at the top level of the folder are read; subfolders are converted
			// separately.
			string[] messages = Directory.GetFiles(srcDir, "*.msg");
			ArrayList msgInfoList = new ArrayList();
			MailMessageInfo msgInfo = null;
			long messagesSize = 0;
			uint lastMessageUid = 0;
			foreach (string message in messages)
			{
				msgInfo = GetMessage(message);
				if (msgInfo != null)
				{
					string destMessagePath = Path.Combine(destDir, String.Format("message_{0}_{1}.eml", mailbox.uidvv, msgInfo.uid));
					// Overwrites any earlier copy. A failed copy throws out of Convert, so no
					// FolderInfo is written for this folder.
					File.Copy(message, destMessagePath, true);
					msgInfoList.Add(msgInfo);
					messagesSize += msgInfo.size;
					lastMessageUid = System.Math.Max(lastMessageUid, msgInfo.uid);
				}
			}

			FolderInfo folderInfo= new FolderInfo();
			folderInfo.messages = (MailMessageInfo[])msgInfoList.ToArray(typeof(MailMessageInfo));
			folderInfo.uidValidityValue = mailbox.uidvv;
			folderInfo.size = messagesSize;
			folderInfo.noSelect = false;
			// lastUid is never lower than the first line of uidl.txt, even when newer messages are
			// missing.
			folderInfo.lastUid = System.Math.Max(lastMessageUid, GetLastUid());

			EvbeDex.ZallaLio.MailStore.Mailbox.Serialize(destDir, folderInfo);

			size += messagesSize;
		}

		private uint GetLastUid()
		{
			uint uid = 0;
			try
			{
				string uidlFilePath = Path.Combine(srcDir, "uidl.txt");
				if (File.Exists(uidlFilePath))
				{
					using (StreamReader reader = new StreamReader(uidlFilePath))
					{
						string lastUidStr = reader.ReadLine();
						// A missing file, an empty first line or a non-numeric line leaves the
						// result at 0.
						uid = System.Convert.ToUInt32(lastUidStr);
					}
				}
			}
			catch
			{
			}
			return uid;
		}

		private MailMessageInfo GetMessage(string messagePath)
		{
			MailMessageInfo message = new MailMessageInfo();
			try
			{
				string fileName = Path.GetFileNameWithoutExtension(messagePath);

				// The name must be exactly 2 flag digits followed by 7 uid digits, such as
				// 330000123, which gives flags 33 and uid 123.
				if (fileName.Length != 9)
				{
					// invalid message file
					return null;
				}

				FileInfo info = new FileInfo(messagePath);

				message.size = (int)info.Length;
				
				if (isInbox && userRootDir.Length > 0)
				{
					message.internalDate = GetInboxMessageInternalDate(messagePath);
				}
				else
				{
					message.internalDate = info.CreationTime;
				}

				string uidStr = fileName.Substring(2);
				message.uid = System.Convert.ToUInt32(uidStr);

				string flagsStr = fileName.Substring(0, 2);
				int flags = System.Convert.ToInt32(flagsStr);
				message.flags.isAnswered	= ((flags & answeredMask) == answeredMask);
				message.flags.isDeleted		= ((flags & deletedMask) == deletedMask);
				message.flags.isDraft		= ((flags & draftMask) == draftMask);
				message.flags.isFlagged		= ((flags & flaggedMask) == flaggedMask);
				message.flags.isRecent		= ((flags & recentMask) == recentMask);
				message.flags.isSeen		= ((flags & seenMask) == seenMask);

				return message;
			}
			catch (Exception err)
			{
				// A name that is not numeric is reported, and the message is then skipped rather
				// than copied.
				if (errorEvent != null)
				{
					errorEvent(mailbox.name, err.Message, err.StackTrace);
				}
				return null;
			}
			
		}

		private DateTime GetInboxMessageInternalDate(string messagePath)
		{
			DateTime internalDate = DateTime.MinValue;
			try
			{
				string fileName = Path.GetFileNameWithoutExtension(messagePath);

				if (fileName.Length == 9)
				{
					// The link file is named by the uid digits: 330000123.msg looks for
					// 0000123.lnk.
					string linkFileName = String.Format("{0}.lnk", fileName.Substring(2));
					string linkPath = Path.Combine(srcDir, linkFileName);
					if (File.Exists(linkPath))
					{
						using (StreamReader r = new StreamReader(linkPath))
						{
							string destMessage = String.Format("{0}.msg", r.ReadLine());
							// Left-pads the name to 13 characters, which is 9 digits plus ".msg".
							// For example, a line of 123 becomes 000000123.msg.
							for (int ind=destMessage.Length;ind<13;ind++)
							{
								destMessage = "0" + destMessage;
							}
							// The original message is looked up in the user root, not in the inbox
							// folder.
							string srcMessage = Path.Combine(userRootDir, destMessage);
							if (File.Exists(srcMessage))
							{
								FileInfo info = new FileInfo(srcMessage);
								internalDate = info.CreationTime;
							}
						}
					}
				}
			}
			catch
			{
			}
			// Falls back to the inbox file's own creation time when there is no link, its target
			// is missing, or reading the link fails.
			if (internalDate == DateTime.MinValue)
			{
				FileInfo info = new FileInfo(messagePath);
				internalDate = info.CreationTime;
			}
			return internalDate;
		}
	}
}
