/*
 * Serves the mailbox side of the remote mail service: folder management, sorted and paged message
 * listings, message and part retrieval, flag updates, search, and handing outgoing mail to the
 * spool. Almost every public method goes through UseMailbox, which checks that the session may use
 * the address, requests the mailbox, runs a delegate on it and always releases access afterwards.
 * Listings work on a snapshot of the folder's message array taken under its lock. Each message
 * becomes a MessageInfo subclass whose comparison gives the chosen sort order, and the list is
 * then sorted, reversed if needed and sliced. SendMessage is the exception: it never opens a
 * mailbox and only writes a body file and a header file into the spool directory.
 */
using System;
using System.Collections;
using System.IO;

using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.RelayServer;
using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.Service
{
	/// <summary>
	/// The mailbox and message half of IMail: folders, listings, messages, flags, search and
	/// sending, over the user's MailboxManager. Every call checks that the session may use the
	/// mailbox (Sessions.DemandUser), requests the mailbox for the session and releases it when
	/// done. MessageFlags and FolderInfo exist in MailStore and in Remoting, so they are qualified.
	/// </summary>
	public partial class Mail
	{
		/// <summary>
		/// The folder MoveMessagesToDeletedItems moves the messages marked deleted to.
		/// </summary>
		public const string DeletedItemsFolder = "Deleted Items";

		#region Mailbox helpers

		/// <summary>
		/// Runs work on the user's mailbox, requested for the session and released afterwards.
		/// </summary>
		private static T UseMailbox<T>(string sessionStr, string email, Func<MailboxManager, T> work)
		{
			MailboxManager mailboxManager = null;
			// Authorisation comes before the request, so a session that may not use the address
			// never acquires the mailbox.
			Sessions.Get(sessionStr).DemandUser(email);
			// Any reply other than OK is reported as a missing mailbox. The try block starts only
			// after a successful request, so access is released only when it was actually granted.
			if (mailman.RequestMailbox(email, sessionStr, false, out mailboxManager) != MailboxAccessReplyType.OK)
				throw new Exception(string.Format("The mailbox {0} does not exist.", email));
			try
			{
				return work(mailboxManager);
			}
			finally
			{
				// Runs even when work throws, for example when GetFolder reports a missing folder,
				// so a failed call does not leave the mailbox held by the session.
				mailboxManager.ReleaseAccess(sessionStr);
			}
		}

		private static void UseMailbox(string sessionStr, string email, Action<MailboxManager> work)
		{
			// Wraps the action in a function that returns a dummy true, so both overloads share
			// one request-and-release path.
			UseMailbox(sessionStr, email, delegate(MailboxManager mailboxManager) { work(mailboxManager); return true; });
		}

		private static Mailbox GetFolder(MailboxManager mailboxManager, string folderName)
		{
			Mailbox mailbox = mailboxManager.GetMailbox(folderName);
			if (mailbox == null)
				throw new Exception(string.Format("The folder {0} does not exist.", folderName));
			return mailbox;
		}

		private static MailMessage GetMailMessage(Mailbox mailbox, uint uid)
		{
			MailMessage message = mailbox.GetMessage(uint.MaxValue, uid);
			// A null lookup becomes an exception, so callers can use the returned message without
			// checking it.
			if (message == null)
				throw new Exception(string.Format("The message {0} does not exist.", uid));
			return message;
		}

		private static ArrayList GetMessages(Mailbox mailbox)
		{
			// ArrayList.Clone is shallow: callers can iterate the snapshot without holding the
			// lock, but it holds the same MailMessage objects, so flag changes made through it
			// reach the folder.
			lock (mailbox.MessageArr.SyncRoot)
				return (ArrayList)mailbox.MessageArr.Clone();
		}

		/// <summary>
		/// A message's header and index record as the MessageInfo class that sorts by sortBy.
		/// DateSent is the internal date when the Date field cannot be read.
		/// </summary>
		private static MessageInfo ToMessageInfo(MailMessage message, uint uidValidityValue, MessageSortType sortBy)
		{
			MessageInfo info;
			ArrayList recipients = new ArrayList();
			RFC2822Header header = message.Header;
			// The subclass only decides how the info compares when sorted. Every field below is
			// filled the same way whatever sortBy is, and any unlisted sort type falls back to
			// Date.
			switch (sortBy)
			{
				case MessageSortType.Size:			info = new MessageInfoSortSize(message.Uid, uidValidityValue); break;
				case MessageSortType.Subject:		info = new MessageInfoSortSubject(message.Uid, uidValidityValue); break;
				case MessageSortType.From:			info = new MessageInfoSortFrom(message.Uid, uidValidityValue); break;
				case MessageSortType.To:			info = new MessageInfoSortTo(message.Uid, uidValidityValue); break;
				case MessageSortType.InternalDate:	info = new MessageInfoSortInternalDate(message.Uid, uidValidityValue); break;
				default:							info = new MessageInfoSortDate(message.Uid, uidValidityValue); break;
			}
			foreach (RFC2822Address address in new RFC2822AddressLine(header["to"]).Addresses)
				recipients.Add(address.displayName.Length == 0 ? string.Format("{0}@{1}", address.localPart, address.domain) : string.Format("{0} <{1}@{2}>", address.displayName, address.localPart, address.domain));
			info.Subject = header["subject"];
			info.From = header["from"];
			info.Recipients = (string[])recipients.ToArray(typeof(string));
			try
			{
				// DateTime.Parse throws on a missing or unreadable Date field. The catch falls
				// back to the internal date, so one bad header does not fail a whole listing.
				info.DateSent = DateTime.Parse(header["date"]);
			}
			catch
			{
				info.DateSent = message.InternalDate;
			}
			info.Size = message.Size;
			info.InternalDate = message.InternalDate;
			info.MessageFlags.IsSeen = message.Flags.isSeen;
			info.MessageFlags.IsAnswered = message.Flags.isAnswered;
			info.MessageFlags.IsFlagged = message.Flags.isFlagged;
			info.MessageFlags.IsDeleted = message.Flags.isDeleted;
			info.MessageFlags.IsDraft = message.Flags.isDraft;
			// Attachments are inferred only from a top-level multipart/mixed content type,
			// compared in lower case. A multipart/alternative message gives false.
			info.HasAttachments = header["content-type"].ToLower().StartsWith("multipart/mixed");
			return info;
		}

		/// <summary>
		/// The folder's messages sorted by sortBy.
		/// </summary>
		private static ArrayList GetSortedInfos(Mailbox mailbox, MessageSortType sortBy, bool sortAscending)
		{
			ArrayList infos = new ArrayList();
			foreach (MailMessage message in GetMessages(mailbox))
				infos.Add(ToMessageInfo(message, mailbox.UidValidityValue, sortBy));
			// ArrayList.Sort uses each element's own comparison. All elements come from the same
			// sortBy, so they share one ordering. Descending order is the ascending result
			// reversed.
			infos.Sort();
			if (!sortAscending)
				infos.Reverse();
			return infos;
		}

		/// <summary>
		/// A MIME part and its children. Leaf parts carry their text, except attachments (parts
		/// with a file name) unless withFiles is set: those come through GetMessagePart.
		/// </summary>
		private static MessagePartData GetPartData(MimeReader message, MimePart part, bool withFiles)
		{
			MessagePartData data = new MessagePartData();
			MimeHeaderField field;
			data.partID = part.PartID;
			data.type = part.Header.ContentType;
			data.subType = part.Header.ContentSubtype;
			if ((field = part.Header["content-type"]) != null)
			{
				// These are parameters of the Content-Type field, read through the field's
				// indexer, for example the charset of a text part or the boundary of a multipart.
				data.charSet = field["charset"];
				data.name = field["name"];
				data.boundary = field["boundary"];
			}
			if ((field = part.Header["content-transfer-encoding"]) != null)
				data.encoding = field.PrimaryValue;
			if ((field = part.Header["content-disposition"]) != null)
			{
				data.disposition = field.PrimaryValue;
				data.fileName = field["filename"];
			}
			if ((field = part.Header["content-id"]) != null)
				data.contentId = field.UnfoldedValue.Trim();
			// Only leaf parts get text. A leaf with a non-empty file name is skipped unless
			// withFiles is set, so a plain message fetch carries no attachment bodies;
			// GetMessagePart passes true.
			if (part.Parts.Count == 0 && (withFiles || data.fileName.Length == 0))
				data.text = message.ExtractPart(part);
			// Recurses through every child, so the returned tree mirrors the MIME nesting of the
			// message.
			foreach (MimePart child in part.Parts)
				data.MessageParts.Add(GetPartData(message, child, withFiles));
			return data;
		}

		/// <summary>
		/// A message as MessageData with its parts; Spool.GetSpoolMessage uses it too.
		/// </summary>
		internal static MessageData GetMessageData(MimeReader message)
		{
			MessageData data = new MessageData();
			RFC2822Header header = message.Header;
			data.header = header.ToString();
			data.from = header["from"];
			data.to = header["to"];
			data.subject = header["subject"];
			data.date = header["date"];
			data.cc = header["cc"];
			data.replyTo = header["reply-to"];
			// Passes withFiles as false, so attachment leaves come back with their headers but
			// without text.
			data.mainPart = GetPartData(message, message.MainPart, false);
			data.size = message.Size;
			return data;
		}

		private static bool UpdateFlag(bool flag, MessageFlagUpdateType update)
		{
			// Three-way update: Leave keeps the current value, True sets the flag and any other
			// value clears it. For example, a flag that is true with update False becomes false.
			return (update == MessageFlagUpdateType.Leave) ? flag : (update == MessageFlagUpdateType.True);
		}

		#endregion

		public Folder[] ListFolders(string sessionStr, string emailAddress)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				ArrayList folders = new ArrayList();
				// Subscription is matched without regard to case, so a subscribed "INBOX" marks
				// the folder "Inbox". The loop ORs across every entry rather than stopping at the
				// first match.
				ArrayList subscribed = mailboxManager.SubscribedList;
				foreach (MailboxInfo mailboxInfo in mailboxManager.MailboxNames)
				{
					Mailbox mailbox = mailboxManager.GetMailbox(mailboxInfo.name);
					Folder folder = new Folder(mailboxInfo.name, mailbox.UidValidityValue, mailbox.Size);
					foreach (string name in subscribed)
						folder.IsSubscribed |= string.Compare(name, mailboxInfo.name, true) == 0;
					folder.IsMarked = mailbox.IsMarked;
					folder.NoSelect = mailbox.NoSelect;
					folder.Recent = mailbox.GetRecentCount();
					folder.UnRead = mailbox.GetUnseenCount();
					folder.TotalMessages = mailbox.MessageArr.Count;
					folders.Add(folder);
				}
				return (Folder[])folders.ToArray(typeof(Folder));
			});
		}

		public void AddFolder(string sessionStr, string emailAddress, string folderName)
		{
			UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				if (!mailboxManager.CreateMailbox(folderName))
					throw new Exception(string.Format("The folder {0} could not be created.", folderName));
			});
		}

		public void DeleteFolder(string sessionStr, string emailAddress, string folderName)
		{
			UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				string rejectionInfo;
				if (!mailboxManager.DeleteMailbox(folderName, out rejectionInfo))
					throw new Exception(rejectionInfo);
			});
		}

		public void RenameFolder(string sessionStr, string emailAddress, string folderName, string newFolderName)
		{
			UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				string rejectionInfo;
				if (!mailboxManager.RenameMailbox(folderName, newFolderName, out rejectionInfo))
					throw new Exception(rejectionInfo);
			});
		}

		/// <summary>
		/// Sorted as the user's mail settings say.
		/// </summary>
		public MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName)
		{
			User user = GetUser(Sessions.Get(sessionStr), emailAddress);
			// The setting is converted to MessageSortType by name, so the name must exist in
			// MessageSortType or Enum.Parse throws. The sortDescending setting is inverted to give
			// sortAscending.
			return GetMessageListing(sessionStr, emailAddress, folderName, (MessageSortType)Enum.Parse(typeof(MessageSortType), user.Settings.sortBy.ToString()), !user.Settings.sortDescending);
		}

		public MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, MessageSortType sortBy, bool sortAscending)
		{
			// Start 0 and count int.MaxValue ask for the whole folder. The clamping in the paged
			// overload cuts the count to the folder size.
			return GetMessageListing(sessionStr, emailAddress, folderName, 0, int.MaxValue, sortBy, sortAscending);
		}

		/// <summary>
		/// The count messages from startIndex on, or fewer at the end of the folder.
		/// </summary>
		public MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, int startIndex, int count, MessageSortType sortBy, bool sortAscending)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				ArrayList infos = GetSortedInfos(GetFolder(mailboxManager, folderName), sortBy, sortAscending);
				// Clamping example: with 10 messages, startIndex 8 and count 5 give start 8 and
				// count min(5, 2) = 2, returning items 8 and 9. startIndex 15 becomes 10 with
				// count 0, giving an empty page. The total is always the full folder count.
				startIndex = Math.Min(Math.Max(startIndex, 0), infos.Count);
				count = Math.Min(Math.Max(count, 0), infos.Count - startIndex);
				return new MessageListing((MessageInfo[])infos.GetRange(startIndex, count).ToArray(typeof(MessageInfo)), infos.Count);
			});
		}

		/// <summary>
		/// An empty listing when there is no message startingUID.
		/// </summary>
		public CenteredMessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, uint startingUID, int back, int forward, MessageSortType sortBy, bool sortAscending)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				ArrayList infos = GetSortedInfos(GetFolder(mailboxManager, folderName), sortBy, sortAscending);
				int seed = infos.Count - 1;
				// Searches the sorted list backwards for the uid. When the uid is absent, seed
				// ends at -1.
				while (seed >= 0 && ((MessageInfo)infos[seed]).Uid != startingUID)
					seed--;
				if (seed == -1)
					return new CenteredMessageListing();
				// Negative back or forward values count as 0. Example: 10 infos, seed 3, back 5
				// and forward 2 give first max(-2, 0) = 0 and last min(5, 9) = 5, so six items are
				// returned with the centre at index 3.
				int first = Math.Max(seed - Math.Max(back, 0), 0);
				int last = Math.Min(seed + Math.Max(forward, 0), infos.Count - 1);
				return new CenteredMessageListing((MessageInfo[])infos.GetRange(first, last - first + 1).ToArray(typeof(MessageInfo)), seed - first);
			});
		}

		public MessageInfo GetMessageInfo(string sessionStr, string emailAddress, string folderName, uint uid)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				Mailbox mailbox = GetFolder(mailboxManager, folderName);
				// A single message needs no ordering, so the Date class is used only as a concrete
				// type.
				return ToMessageInfo(GetMailMessage(mailbox, uid), mailbox.UidValidityValue, MessageSortType.Date);
			});
		}

		public MessageInfo[] GetRecentMessageListing(string sessionStr, string emailAddress, string folderName)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				ArrayList infos = new ArrayList();
				Mailbox mailbox = GetFolder(mailboxManager, folderName);
				// Recent messages are returned in the folder's stored order, unsorted.
				foreach (MailMessage message in GetMessages(mailbox))
					if (message.Flags.isRecent)
						infos.Add(ToMessageInfo(message, mailbox.UidValidityValue, MessageSortType.Date));
				return (MessageInfo[])infos.ToArray(typeof(MessageInfo));
			});
		}

		public void ExpungeMessages(string sessionStr, string emailAddress, string folderName)
		{
			UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager) { GetFolder(mailboxManager, folderName).Expunge(); });
		}

		/// <summary>
		/// Copies the messages marked deleted to the Deleted Items folder, made when missing, with
		/// the mark cleared, then expunges them from the folder. In Deleted Items itself they are
		/// only expunged.
		/// </summary>
		public void MoveMessagesToDeletedItems(string sessionStr, string email, string folder)
		{
			UseMailbox(sessionStr, email, delegate(MailboxManager mailboxManager)
			{
				Mailbox mailbox = GetFolder(mailboxManager, folder);
				// Deleted Items is created on demand. GetFolder then throws if it still does not
				// exist.
				if (mailboxManager.GetMailbox(DeletedItemsFolder) == null)
					mailboxManager.CreateMailbox(DeletedItemsFolder);
				Mailbox deletedItems = GetFolder(mailboxManager, DeletedItemsFolder);
				foreach (MailMessage message in GetMessages(mailbox))
				{
					// The reference comparison detects the case where the source folder is Deleted
					// Items itself; then nothing is copied and the messages are only expunged
					// below.
					if (message.Flags.isDeleted && deletedItems != mailbox)
					{
						// The flag is cleared around the copy so the copy does not carry the
						// deleted mark. It is then restored so the Expunge below still removes the
						// original.
						message.Flags.isDeleted = false;
						deletedItems.AddMessageCopy(message);
						message.Flags.isDeleted = true;
					}
				}
				// Runs in every case, including when the source folder is Deleted Items.
				mailbox.Expunge();
			});
		}

		public void StoreMessageFlags(string sessionStr, string emailAddress, string folderName, uint uid, MessageFlagsUpdateData messageFlags)
		{
			UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				Mailbox mailbox = GetFolder(mailboxManager, folderName);
				// The flags object of the stored message is changed in place, and SaveState is
				// called once after all five updates.
				MailStore.MessageFlags flags = GetMailMessage(mailbox, uid).Flags;
				flags.isSeen = UpdateFlag(flags.isSeen, messageFlags.IsSeen);
				flags.isAnswered = UpdateFlag(flags.isAnswered, messageFlags.IsAnswered);
				flags.isFlagged = UpdateFlag(flags.isFlagged, messageFlags.IsFlagged);
				flags.isDeleted = UpdateFlag(flags.isDeleted, messageFlags.IsDeleted);
				flags.isDraft = UpdateFlag(flags.isDraft, messageFlags.IsDraft);
				mailbox.SaveState();
			});
		}

		/// <summary>
		/// The destination folder comes before the source folder in the parameter list.
		/// </summary>
		public void CopyMessage(string sessionStr, string email, string destFolder, string folder, uint uid)
		{
			UseMailbox(sessionStr, email, delegate(MailboxManager mailboxManager)
			{
				// The source message is looked up first, so a missing source or a missing
				// destination throws before anything is copied.
				MailMessage message = GetMailMessage(GetFolder(mailboxManager, folder), uid);
				GetFolder(mailboxManager, destFolder).AddMessageCopy(message);
			});
		}

		/// <summary>
		/// The message with its flags and the uids of the messages before and after it in the
		/// folder.
		/// </summary>
		public MessageData GetMessage(string sessionStr, string emailAddress, string folderName, uint messageUid)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				Mailbox mailbox = GetFolder(mailboxManager, folderName);
				MailMessage message = GetMailMessage(mailbox, messageUid);
				ArrayList messages = GetMessages(mailbox);
				// The neighbours come from the stored order of the snapshot, not from any sorted
				// listing the client may be showing.
				int position = messages.IndexOf(message);
				// The MailMessage itself is passed as the MIME reader, so the header fields and
				// the part tree come from it.
				MessageData data = GetMessageData(message);
				data.uid = message.Uid;
				data.internalDate = message.InternalDate;
				data.isSeen = message.Flags.isSeen;
				data.isAnswered = message.Flags.isAnswered;
				data.isFlagged = message.Flags.isFlagged;
				data.isDeleted = message.Flags.isDeleted;
				data.isDraft = message.Flags.isDraft;
				data.isRecent = message.Flags.isRecent;
				// The first message gets no previous uid and the last gets no next uid. If the
				// message is not found in the snapshot (position -1), neither field is set and
				// both keep their defaults.
				if (position > 0)
					data.lastMessageUid = ((MailMessage)messages[position - 1]).Uid;
				if (position != -1 && position < messages.Count - 1)
					data.nextMessageUid = ((MailMessage)messages[position + 1]).Uid;
				return data;
			});
		}

		public string GetFullMessageText(string sessionStr, string emailAddress, string folderName, uint messageUid)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				string text = "";
				// GetText fills the string passed by reference, starting from empty.
				GetMailMessage(GetFolder(mailboxManager, folderName), messageUid).GetText(ref text);
				return text;
			});
		}

		public MessagePartData GetMessagePart(string sessionStr, string emailAddress, string folderName, uint messageUid, int partID)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				MailMessage message = GetMailMessage(GetFolder(mailboxManager, folderName), messageUid);
				// withFiles is true here, so an attachment leaf, and any attachment leaves under
				// the requested part, come back with their text.
				return GetPartData(message, message.GetPart(partID), true);
			});
		}

		/// <summary>
		/// Puts the text into the spool with the user as return path; the delivery engine
		/// delivers it.
		/// </summary>
		public void SendMessage(string sessionStr, string emailAddress, string[] recipientsArr, string messageText)
		{
			// Only authorisation takes place here; the mailbox is never requested, because the
			// message goes to the spool rather than to a folder.
			Sessions.Get(sessionStr).DemandUser(emailAddress);
			// One unique base name is shared by the .eml body file and the .hdr header file, so
			// the two spool files pair up.
			string path = Path.Combine(mailman.settings.spoolPath, mailman.GetUniqueSpoolFileName());
			string header = string.Format(SpoolMessage.headerFormatStr, emailAddress, string.Join(",", recipientsArr));
			SpoolMessage.WriteToSpool(path + ".eml", ref messageText);
			SpoolMessage.WriteToSpool(path + ".hdr", ref header);
		}

		/// <summary>
		/// searchArguments are IMAP SEARCH keys, such as { "SUBJECT", "invoice" }.
		/// </summary>
		public MessageInfo[] SearchMailbox(string sessionStr, string emailAddress, string folderName, string[] searchArguments)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				ArrayList matchedMessages;
				ArrayList infos = new ArrayList();
				string rejectionInfo;
				Mailbox mailbox = GetFolder(mailboxManager, folderName);
				// A rejected search, such as one with unknown search keys, surfaces the analyzer's
				// rejection text as the exception message.
				if (!new MailboxAnalyzer().DoSearch(mailbox, searchArguments, out matchedMessages, out rejectionInfo))
					throw new Exception(rejectionInfo);
				// Results keep the order the analyzer returns. Each match is looked up again by
				// uid to build its info.
				foreach (MessageID id in matchedMessages)
					infos.Add(ToMessageInfo(mailbox.GetMessage(uint.MaxValue, id.Uid), mailbox.UidValidityValue, MessageSortType.Date));
				return (MessageInfo[])infos.ToArray(typeof(MessageInfo));
			});
		}

		public Remoting.FolderInfo GetFolderInfo(string sessionStr, string emailAddress, string folderName)
		{
			return UseMailbox(sessionStr, emailAddress, delegate(MailboxManager mailboxManager)
			{
				int deleted = 0;
				Mailbox mailbox = GetFolder(mailboxManager, folderName);
				ArrayList messages = GetMessages(mailbox);
				// Deleted messages are counted from the snapshot, while the unread count comes
				// from the mailbox itself.
				foreach (MailMessage message in messages)
					if (message.Flags.isDeleted)
						deleted++;
				Remoting.FolderInfo folderInfo = new Remoting.FolderInfo(folderName, deleted, messages.Count);
				folderInfo.UnreadCount = mailbox.GetUnseenCount();
				return folderInfo;
			});
		}

		public void ClearFolder(string sessionStr, string email, string folderName)
		{
			// Works on the named folder only; a missing folder throws before anything is cleared.
			UseMailbox(sessionStr, email, delegate(MailboxManager mailboxManager) { GetFolder(mailboxManager, folderName).ClearMessages(); });
		}

		/// <summary>
		/// Attaches every directory under the mailbox that is not a folder yet, such as folders
		/// copied in from outside.
		/// </summary>
		public void AttachMailboxFolders(string sessionStr, string email)
		{
			UseMailbox(sessionStr, email, delegate(MailboxManager mailboxManager)
			{
				// The trailing separator is trimmed so that Substring(root.Length + 1) strips
				// exactly the root and one separator.
				string root = Path.GetFullPath(mailboxManager.Path).TrimEnd(Path.DirectorySeparatorChar);
				foreach (string directory in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
					mailboxManager.AttachMailbox(directory.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/'));
			});
		}
	}
}
