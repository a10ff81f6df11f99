using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.Utilities;
using Utility;

namespace EvbeDex.ZallaLio.MailStore
{
	[Serializable]
	public class Mailbox
	{
		/// <summary>
		/// Represents the number of minutes to keep messages in cache memory from the last access.
		/// </summary>
		public static int MessageCacheTimeout
		{
			// Stored in milliseconds and compared against Environment.TickCount, so the getter
			// divides back to whole minutes; 90000 ms reads as 1.
			get { return messageCacheTimeout / (60 * 1000); }
			set 
			{ 
				// Negative minutes become zero, which makes FreeMemory drop cached content on its
				// first call after any access.
				if (value < 0) 
					messageCacheTimeout = 0; 
				else
					messageCacheTimeout = value * 60 * 1000; 
			}
		}
		/// <summary>
		/// Five minutes expressed in milliseconds, 300000.
		/// </summary>
		private static int messageCacheTimeout = 5 * 60 * 1000;
		public static Log				log = null;		// Handle to log file.
		public	MailboxSizeUpdateDelegate sizeUpdateEvent = null;	// Mailbox Size Update Handler

		private string					password = "";
	    private string					rootDirectory = "";			// Where are the messages held.
		private string					configFilePath = "";
		private int						connectedSessions = 0;
		private MailboxAccessType		accessState = MailboxAccessType.None;
		private string					name = "";					// Name of the mailbox.
		/// <summary>
		/// Part of every message file name, so raising it moves new files into a fresh name space
		/// without touching the old ones.
		/// </summary>
		private uint					uidValidityValue = 0;		// An incrementing value used to ensure unique UIDs.
		private long					size = 0;					// The size of the mailbox.
		private uint					lastUid = 0;				// The last uid value used in the mailbox.
		/// <summary>
		/// Set to true at construction and never changed in this class.
		/// </summary>
		private bool					isDirty = true;				// Does the mailbox need serialized?
		private bool					noSelect = false;			// Is the mailbox selectable?
		/// <summary>
		/// True when the index file begins with the eight byte identifier, so single records can be
		/// appended; false makes AddMessage rewrite the whole file.
		/// </summary>
		private bool					newConfigFileFormat = true;
		private Hashtable				messageHash = new Hashtable();
		/// <summary>
		/// Holds messages in position order; position n in the folder is element n-1. messageHash
		/// holds the same objects keyed by GetHashKey, and the two are always changed together
		/// under messageArr.SyncRoot.
		/// </summary>
		private ArrayList				messageArr = new ArrayList();// A list of all of the messages in this mailbox.
		private object					serialLockObj = new Object();
		/// <summary>
		/// Environment.TickCount wraps after about 24.9 days, so comparisons against this value can
		/// misjudge elapsed time across the wrap.
		/// </summary>
		private long					lastMessageAccess = Environment.TickCount;
		private bool					messagesAccessed = false;

		public Mailbox(string rootDirectory, string name)
		{
			this.rootDirectory = rootDirectory;
			this.name = name;

			if (!Directory.Exists(rootDirectory))
				Directory.CreateDirectory(rootDirectory);

			// Loads the index or, if it cannot be read, rebuilds it from the message files before
			// the constructor returns.
			this.Deserialize();
		}

		public bool IsFree
		{
			get
			{
				if (accessState == MailboxAccessType.None)
					return true;
				else
					return false;
			}
		}

		public bool IsDirty
		{
			get { return isDirty; }
		}

		public uint UidValidityValue
		{
			get { return uidValidityValue; }
			set { uidValidityValue = value; }
		}

		public uint LastUid
		{
			get { return lastUid; }
			set { lastUid = value; }
		}

		public uint NextUid
		{
			get { return lastUid + 1; }
		}

		public long Size
		{
			get { return size; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		public string RootDirectory
		{
			get { return rootDirectory; }
			set { rootDirectory = value; }
		}

		/// <summary>
		/// List of message contained in this folder
		/// </summary>
		public ArrayList MessageArr
		{
			get
			{
				lastMessageAccess = Environment.TickCount;
				return messageArr;
			}
		}

		/// <summary>
		/// Hash containing the messages in this folder
		/// </summary>
		public Hashtable MessageHash
		{
			get { return messageHash; }
		}

		private string ConfigFilePath
		{
			get
			{
				// Computed once and cached, so a later change to RootDirectory does not move the
				// index file.
				if (configFilePath.Length == 0)
					configFilePath = Path.Combine(rootDirectory, "mailbox.cfg");
				return configFilePath;
			}
		}

		public bool IsMarked
		{ 
			get
			{
				return GetRecentCount() > 0;
			}
		}

		public bool NoSelect
		{ 
			get
			{
				return noSelect;
			}
			set
			{
				noSelect = value;
			}
		}

		/// <summary>
		/// Reads an index file without touching any mailbox; any read or format failure returns
		/// null instead of throwing.
		/// </summary>
		public static FolderInfo Deserialize(string path)
		{
			FolderInfo folderInfo = new FolderInfo();
			try
			{
				using (BinaryReader reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
				{
					// read file identifier
					reader.ReadInt64();

					folderInfo.uidValidityValue = reader.ReadUInt32();
					folderInfo.lastUid = reader.ReadUInt32();
					folderInfo.noSelect = reader.ReadBoolean();
					folderInfo.size = reader.ReadInt64();

					// The stored count is ignored; records are read to the end of the stream,
					// because appended records do not update it.
					int count = reader.ReadInt32();
					ArrayList list = new ArrayList();
					MailMessageInfo info = new MailMessageInfo();
					MessageFlags flags = null;
					// Each record is 20 bytes: uid 4, size 4, file time 8, flags 4.
					while (reader.BaseStream.Position < reader.BaseStream.Length)
					{
						info.uid = reader.ReadUInt32();
						info.size = reader.ReadInt32();
						info.internalDate = DateTime.FromFileTime(reader.ReadInt64());
						flags = new MessageFlags();
						flags.FullValue = reader.ReadUInt32();
						info.flags.isAnswered = flags.isAnswered;
						info.flags.isDeleted = flags.isDeleted;
						info.flags.isDraft = flags.isDraft;
						info.flags.isFlagged = flags.isFlagged;
						info.flags.isRecent = flags.isRecent;
						info.flags.isSeen = flags.isSeen;
						list.Add(info);
						// A fresh instance per record, since each added entry must be a separate
						// object.
						info = new MailMessageInfo();
					}
					folderInfo.messages = (MailMessageInfo[]) list.ToArray(typeof(MailMessageInfo));
				}
			}
			catch
			{
				return null;
			}
			return folderInfo;
		}

		public static void Serialize(string path, FolderInfo folderInfo)
		{
			string filename = Path.Combine(path, "mailbox.cfg");
			Stream stream = null;
			BinaryWriter writer = null;
			// Sorted before writing so the index is in order when it is loaded back into
			// messageArr.
			Array.Sort(folderInfo.messages);
			try
			{
				// Deleted first so a shorter index never keeps stale trailing records from a
				// longer earlier one.
				if (File.Exists(filename))
					File.Delete(filename);

				stream = new BufferedStream(new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None));
				writer = new BinaryWriter(stream, System.Text.Encoding.Default);

				writer.Write(1144920696791929707L);
				writer.Write(folderInfo.uidValidityValue);
				writer.Write(folderInfo.lastUid);
				writer.Write(folderInfo.noSelect);
				writer.Write(folderInfo.size);
				writer.Write(folderInfo.messages.Length);
				for(int indx=0; indx < folderInfo.messages.Length; indx++)
				{
					writer.Write(folderInfo.messages[indx].uid);
					writer.Write(folderInfo.messages[indx].size);
					writer.Write(folderInfo.messages[indx].internalDate.ToFileTime());
					writer.Write(folderInfo.messages[indx].flags.FullValue);
				}

			}
			catch {}
			finally
			{
				if (writer != null)
					writer.Close();
				if (stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// Rewrites the whole index: eight byte identifier, header, message count, then one 20 byte
		/// record per message in messageArr order.
		/// </summary>
		private void Serialize()
		{
			Stream stream = null;
			BinaryWriter writer = null;
			try
			{
				lock(serialLockObj)
				{
					// FileMode.Create truncates, so a crash part way leaves a short file that
					// Deserialize replaces by a rebuild.
					stream = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None));
					writer = new BinaryWriter(stream, System.Text.Encoding.Default);

					writer.Write(1144920696791929707L);
					writer.Write(uidValidityValue);
					writer.Write(lastUid);
					writer.Write(noSelect);
					writer.Write(size);
					lock(messageArr.SyncRoot)
					{
						writer.Write(messageArr.Count);
						for(int indx=0; indx < messageArr.Count; indx++)
						{
							MailMessage msg = (MailMessage) messageArr[indx];

							writer.Write(msg.Uid);
							writer.Write(msg.Size);
							writer.Write(msg.InternalDate.ToFileTime());
							writer.Write(msg.Flags.FullValue);
						}
					}
					// Any file written here is in the new format, so later adds may append again.
					newConfigFileFormat = true;
				}
			}
			catch (Exception e)
			{
				string err = e.Message;
			}
			finally
			{
				if (writer != null)
					writer.Close();
				if (stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// Rewrites the fixed-size header in place so lastUid and size stay current, then appends
		/// one record at the end. The count field is left stale; readers use end of stream instead.
		/// </summary>
		private void SerializeNewMessage(MailMessage message)
		{
			Stream stream = null;
			BinaryWriter writer = null;
			try
			{
				lock(serialLockObj)
				{
					// FileMode.Open fails when the index is missing, which leads into the catch
					// and a full rewrite.
					stream = new FileStream(ConfigFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
					writer = new BinaryWriter(stream, System.Text.Encoding.Default);

					writer.Write(1144920696791929707L);
					writer.Write(uidValidityValue);
					writer.Write(lastUid);
					writer.Write(noSelect);
					writer.Write(size);
					// The header is 33 bytes (8+4+4+1+8+4 count); only the first 29 are rewritten,
					// so the count is kept as it was.
					writer.Seek(0, SeekOrigin.End);
					writer.Write(message.Uid);
					writer.Write(message.Size);
					writer.Write(message.InternalDate.ToFileTime());
					writer.Write(message.Flags.FullValue);
				}
			}
			catch
			{
				// Streams are closed and nulled before the full rewrite so that the exclusive
				// handle is released and finally does not close them twice.
				if (writer != null)
				{
					writer.Close();
					writer = null;
					stream = null;
				}
				else if (stream != null)
				{
					stream.Close();
					writer = null;
					stream = null;
				}
				// Falls back to rewriting the whole index from memory.
				this.Serialize();
			}
			finally
			{
				if (writer != null)
					writer.Close();
				if (stream != null)
					stream.Close();
			}
		}

		private void Deserialize()
		{
			long fileId = 1144920696791929707L;
			long readId = 0;
			Stream stream = null;
			BinaryReader reader = null;
			long		mSize = 0;
			try
			{
				lock(serialLockObj)
				{
					// A missing index file throws here and goes to Rebuild.
					stream = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read));
					reader = new BinaryReader(stream, System.Text.Encoding.Default);
					readId = reader.ReadInt64();
					// A different leading value means the file was written by the BinaryFormatter
					// format, read by Deserialize_old.
					if (readId != fileId)
					{
						// Try to read file in old format
						newConfigFileFormat = false;
						// Deserialize_old sets size and raises the size event itself, so this
						// method returns before its own tail.
						Deserialize_old();
						return;
					}
					newConfigFileFormat = true;
					uidValidityValue = reader.ReadUInt32();
					lastUid = reader.ReadUInt32();
					noSelect = reader.ReadBoolean();
					size = reader.ReadInt64();
					// Count is read only to move past it; records are read to end of stream.
					int arrSize = reader.ReadInt32();
					lock(messageArr.SyncRoot)
					{
						while(reader.BaseStream.Position < reader.BaseStream.Length)
						{
							MailMessage msg;
							MessageFlags flags;
							int			msgSize;
							uint		uid;
							string		path;
							DateTime	internalDate;

							uid = reader.ReadUInt32();
							msgSize = reader.ReadInt32();
							internalDate = DateTime.FromFileTime(reader.ReadInt64());
							flags = new MessageFlags();
							flags.FullValue = reader.ReadUInt32();
							path = Path.Combine(rootDirectory, GetMessageFileName(uid));
							
							msg = new MailMessage(path, uid, internalDate, msgSize, flags);
							messageArr.Add(msg);
							// A duplicate uid in the index throws here and sends the whole load to
							// Rebuild.
							messageHash.Add(msg.GetHashKey(), msg);
							
							mSize += msgSize;
							// Raises lastUid when appended records got ahead of a stale header, so
							// new uids are not reused.
							if (uid > lastUid)
								lastUid = uid;
						}
					}
					// Size is the sum of record sizes, not the stored header.
					size = mSize;
				}
			}
			catch
			{
				if (reader != null)
				{
					reader.Close();
					reader = null;
				}
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}
				// Rebuild clears the lists and reloads from the message files, so a partial load
				// is discarded.
				this.Rebuild();
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (stream != null)
					stream.Close();
			}
			PerfCounterHelper.IncrementCounter("Folder loading");
			if (sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);
		}

		private void Deserialize_old()
		{
			IFormatter formatter = new BinaryFormatter();
			// Only the primitive, DateTime and MessageFlags types in this file are allowed to be
			// created while reading.
			formatter.Binder = new LegacyConfigBinder();
			Stream stream = null;
			long		mSize = 0;
			try
			{
				lock(serialLockObj)
				{
					stream = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read));
                    uidValidityValue = (uint) formatter.Deserialize(stream);
                    lastUid = (uint) formatter.Deserialize(stream);
					noSelect = (bool) formatter.Deserialize(stream);
					size = (long) formatter.Deserialize(stream);
					int arrSize = (int) formatter.Deserialize(stream);
					lock(messageArr.SyncRoot)
					{
						// The old format trusts the stored count rather than reading to end of
						// stream.
						for (int i = 0; i < arrSize; i++)
						{
							MailMessage msg;
							MessageFlags flags;
							int			msgSize;
							uint		uid;
							string		path;
							DateTime	internalDate;

							uid = (uint) formatter.Deserialize(stream);
							msgSize = (int) formatter.Deserialize(stream);
							internalDate = (DateTime) formatter.Deserialize(stream);
							flags = (MessageFlags) formatter.Deserialize(stream);
							path = Path.Combine(rootDirectory, GetMessageFileName(uid));
							
							msg = new MailMessage(path, uid, internalDate, msgSize, flags);
							messageArr.Add(msg);
							messageHash.Add(msg.GetHashKey(), msg);
							
							mSize += msgSize;
						}
					}
					size = mSize;
				}
			}
			catch
			{
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}
				this.Rebuild();
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
			if (sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);
		}

		/// <summary>
		/// Restricts the types read from an old format config file to the ones it holds.
		/// </summary>
		private sealed class LegacyConfigBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(uint).FullName)
					return typeof(uint);
				if (typeName == typeof(int).FullName)
					return typeof(int);
				if (typeName == typeof(long).FullName)
					return typeof(long);
				if (typeName == typeof(bool).FullName)
					return typeof(bool);
				if (typeName == typeof(DateTime).FullName)
					return typeof(DateTime);
				if (typeName == typeof(MessageFlags).FullName)
					return typeof(MessageFlags);
				// Any other type aborts the load, which falls back to Rebuild.
				throw new SerializationException("Unexpected type in mailbox config file");
			}
		}

		private string GetMessageFileName(uint uid)
		{
			// Example: uidValidityValue 3 and uid 42 give message_3_42.eml; Rebuild parses this
			// same pattern back.
			return String.Format("message_{0}_{1}.eml", uidValidityValue, uid);
		}

		/// <summary>
		/// Add a new message to this folder.
		/// This method adds a MailMessage to the messageArr and 
		/// messageHash objects and serializes the config file.
		/// </summary>
		/// <param name="newMessage">A MailMessage with configured details</param>
		public void AddMessage(MailMessage newMessage)
		{
			lock(messageArr.SyncRoot)
			{
				messageArr.Add(newMessage);
				messageHash.Add(newMessage.GetHashKey(), newMessage);
			}
			// Size and the event are updated before the index write, so listeners see the new size
			// even if the write fails.
			size += newMessage.Size;
			if (sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);
			if (newConfigFileFormat)
				SerializeNewMessage(newMessage);
			else
				this.Serialize();
		}

		/// <summary>
		/// Adds a new message to this folder.
		/// This method creates a MailMessage object from the input params 
		/// and writes it to the file system at folderPath while adding it to the messageArr 
		/// and messageHash objects.
		/// </summary>
		/// <param name="messageText">A String parameter represents the contents of the message</param>
		/// <param name="flags">A object that represents the flags associated with this message</param>
		public void AddMessage(ref string messageText, MessageFlags flags)
		{	
			// The uid is taken before writing, so a failed file write still uses up that uid.
			uint uid = GetUid();
			// Size counts characters, not bytes written under the default encoding.
			int size = messageText.Length;
			string fileName = String.Format("message_{0}_{1}.eml", uidValidityValue, uid);
			string path = Path.Combine(rootDirectory, fileName);
			StreamWriter writer = null;
			Stream stream = null;
			try
			{
				// CreateNew throws if a file for this uid already exists, instead of overwriting
				// it.
				stream = new BufferedStream(new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.Read));
				writer	= new StreamWriter(stream , System.Text.Encoding.Default);
				writer.Write(messageText);
			}
			finally
			{
				if (writer != null) 
					writer.Close();
			}

			MailMessage newMessage = new MailMessage(path, uid, DateTime.Now, size, flags);
			AddMessage(newMessage);
		}
		
		/// <summary>
		/// Adds a new message to this folder.
		/// This method copies the message file into the folder and adds 
		/// a MailMessage for it to the messageArr and messageHash objects.
		/// </summary>
		/// <param name="message">The message whose file is copied into this folder</param>
		/// <param name="flags">A object that represents the flags associated with this message</param>
		public void AddMessage(MimeReader message, MessageFlags flags)
		{	
			uint uid = GetUid();
			int size = 0;
			string fileName = String.Format("message_{0}_{1}.eml", uidValidityValue, uid);
			string path = Path.Combine(rootDirectory, fileName);
			FileInfo fileInfo = new FileInfo(message.FilePath);
			size = (int)fileInfo.Length;
			File.Copy(message.FilePath, path);

			long st = Environment.TickCount;
			// Waits at most about one second for the copied file to become visible, then proceeds
			// either way.
			while (!File.Exists(path))
			{
				Thread.Sleep(10);
				if (Environment.TickCount > st + 1000)
					break;
			}

			MailMessage newMessage = new MailMessage(path, uid, DateTime.Now, size, flags);
			AddMessage(newMessage);
		}

		public void AddMessageCopy(MailMessage messageToCopy)
		{	
			uint uid = GetUid();
			string fileName = GetMessageFileName(uid);
			string path = Path.Combine(rootDirectory, fileName);
			MessageFlags flags = messageToCopy.Flags;

			File.Copy(messageToCopy.FilePath, path, false);

			long st = Environment.TickCount;
			while (!File.Exists(path))
			{
				Thread.Sleep(10);
				if (Environment.TickCount > st + 1000)
					break;
			}

			// Flags are copied into a new object so later changes in one folder do not affect the
			// other.
			MailMessage newMessage = new MailMessage(path, uid, messageToCopy.InternalDate, messageToCopy.Size, new MessageFlags(flags.isSeen, flags.isAnswered, flags.isFlagged, flags.isDeleted, flags.isDraft, flags.isRecent));
			AddMessage(newMessage);
			SaveState();
		}

		/// <summary>
		/// Clears all messages and removes them from disk.
		/// </summary>
		public void ClearMessages()
		{
			lock(messageArr.SyncRoot)
			{
				messageArr.Clear();
				messageHash.Clear();
			}
			size = 0;
			// The emptied index is saved before the files are deleted; any file left behind by a
			// failed delete is picked up by a later rebuild.
			SaveState();
			try
			{
				string[] emlFiles = Directory.GetFiles(rootDirectory, "*.eml");
				foreach (string file in emlFiles)
					File.Delete(file);
			}
			catch {}
			if (sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);
		}

		/// <summary>
		/// Clean up this folder.
		/// Permanently remove all messages with the deleted flag
		/// </summary>
		public void Expunge()
		{
			// Perform the work
			this.Expunge(new ArrayList());
		}

		/// <summary>
		/// Clean up this folder.
		/// Permanently remove all messages with the deleted flag
		/// </summary>
		/// <param name="expungedIndices">List of indices that were removed</param>
		public void Expunge(ArrayList expungedIndices)
		{
			// Go through array to find messages to delete
			int i = -1;
			MailMessage mMsg;
			long mSize = 0;
			lock(messageArr.SyncRoot)
			{
				// After every removal the scan restarts from the start and the size total resets,
				// so indices already recorded refer to the array as it was at each removal.
				// Example: deleted at 2 and 3 gives 2 then 2, matching IMAP expunge numbering.
				while ((i = i+1) < messageArr.Count)
				{
					mMsg = (MailMessage) messageArr[i];
					if (mMsg.Flags.isDeleted) 
					{
						// Added one for the array index to message index change
						expungedIndices.Add(i+1);
						messageArr.RemoveAt(i);
						messageHash.Remove(mMsg.GetHashKey());
						try
						{
							File.Delete(mMsg.FilePath);
						}
						catch{}
						// Set to -1 because the loop condition pre-increments to 0.
						i = -1;
						mSize = 0;
					}
					else
					{
						mSize += mMsg.Size;
					}
				}
			}
			size = mSize;

			if (sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);

			SaveState();
		}

		public MailboxAccessReplyType RequestAccess(bool exclusiveAccess)
		{
			// An exclusive request fails with Accessed whenever anyone already holds access,
			// shared or exclusive.
			if (exclusiveAccess && accessState != MailboxAccessType.None)
				return MailboxAccessReplyType.Accessed;
			switch(accessState)
			{
				case MailboxAccessType.Exclusive:
					return MailboxAccessReplyType.Locked;
				case MailboxAccessType.Shared:
					if (exclusiveAccess)
						return MailboxAccessReplyType.Accessed;
					// Shared access is counted so the mailbox returns to None only after the last
					// ReleaseAccess.
					connectedSessions++;
					return MailboxAccessReplyType.OK;
				case MailboxAccessType.None:
					if (exclusiveAccess)
						accessState = MailboxAccessType.Exclusive;
					else
						accessState = MailboxAccessType.Shared;
					connectedSessions = 1;
					return MailboxAccessReplyType.OK;
			}
			return MailboxAccessReplyType.OK;
		}

		public void ReleaseAccess()
		{
			switch(accessState)
			{
				case MailboxAccessType.Exclusive:
					connectedSessions = 0;
					accessState = MailboxAccessType.None;
					break;
				case MailboxAccessType.Shared:
					connectedSessions--;
					// Reaching zero frees the mailbox; extra releases in None are ignored.
					if (connectedSessions == 0)
						accessState = MailboxAccessType.None;
					break;
				case MailboxAccessType.None:
					break;
			}
		}

		public void AppendMessage(string flagsStr, DateTime internalDate, string messageBody)
		{
			// The flags passed in as a string delimited with spaces
			string[] flags = flagsStr.ToUpper().Split(' ');
			uint uid = GetUid();
			string fileName = String.Format("message_{0}_{1}.eml", uidValidityValue, uid);
			string path = Path.Combine(rootDirectory, fileName);
			MessageFlags msgFlags = new MessageFlags();
			StreamWriter stm = null;
			try
			{
				Stream stream = new BufferedStream(new FileStream(path, FileMode.Create, FileAccess.Write));
				stm = new StreamWriter(stream , System.Text.Encoding.Default);
				stm.Write(messageBody);
			}
			finally
			{
				if (stm != null) 
					stm.Close();
			}

			foreach (string flag in flags)
			{
				// IsInterned returns null for a string not in the intern pool, and null matches no
				// case; the case labels are literals, so all of them are interned.
				switch (string.IsInterned(flag))
				{
					case "\\ANSWERED":
						msgFlags.isAnswered = true;
						break;
					case "\\DELETED":
						msgFlags.isDeleted = true;
						break;
					case "\\DRAFT":
						msgFlags.isDraft = true;
						break;
					case "\\FLAGGED":
						msgFlags.isFlagged = true;
						break;
					case "\\SEEN":
						msgFlags.isSeen = true;
						break;
				}
			}

			// Size is the body length in characters; isRecent is not set for appended messages.
			MailMessage newMessage = new MailMessage(path, uid, internalDate, messageBody.Length, msgFlags);
			AddMessage(newMessage);
			SaveState();
		}

		/// <summary>
		/// Get a message from the folder
		/// </summary>
		/// <param name="position">Position of the message in the folder</param>
		/// <returns>MailMessage that represents the message in the position given</returns>
		public MailMessage GetMessage(int position)
		{
			MailMessage		message = null;
			lock(messageArr.SyncRoot)
			{
				// Positions are one based; 0, negatives or beyond the count return null.
				if (position > 0 && position <= messageArr.Count)
					message = (MailMessage) messageArr[position-1];
			}
			// A message whose file has vanished gets a placeholder file written under its uid and
			// is reloaded from it.
			if (message != null && !File.Exists(message.FilePath))
			{
				WriteReplacementMessage(message.Uid);
				message.Reload();
			}
			lastMessageAccess = Environment.TickCount;
			messagesAccessed = true;
			return message;
		}

		public void FreeMemory()
		{
			if (messagesAccessed)
			{
				// Frees cached content only after the timeout has passed since the last access,
				// and only when something was read since the last free.
				if (Environment.TickCount > lastMessageAccess + messageCacheTimeout)
				{
					lock(messageArr.SyncRoot)
					{
						foreach(MimeReader message in messageArr)
							message.FreeMemory();
					}
					messagesAccessed = false;
					lastMessageAccess = Environment.TickCount;
				}
			}
		}

		/// <summary>
		/// Get a message from the folder by UID
		/// </summary>
		/// <param name="uidValidityValue">UID validity value of the message</param>
		/// <param name="uid">UID of the message</param>
		/// <returns>MailMessage that represents the message in the position given</returns>
		public MailMessage GetMessage(uint uidValidityValue, uint uid)
		{
			// UInt32.MaxValue means use this folder's current value; the value is otherwise not
			// used in the lookup, only the uid is.
			if (uidValidityValue == UInt32.MaxValue)
				uidValidityValue = this.uidValidityValue;

			string msgKey = MailMessage.GetHashKey(uid);
			MailMessage message = null;

			lastMessageAccess = Environment.TickCount;
			messagesAccessed = true;
			lock(messageArr.SyncRoot)
			{
				if (messageHash.Contains(msgKey))
					message = (MailMessage) messageHash[msgKey];
			}
			if (message != null && !File.Exists(message.FilePath))
			{
				WriteReplacementMessage(message.Uid);
				message.Reload();
			}
			return message;
		}

		public int GetRecentCount()
		{
			int recentCount = 0;
			lock(messageArr.SyncRoot)
			{
				foreach (MailMessage mMsg in messageArr)
					if (mMsg.Flags.isRecent)
						recentCount++;
			}
			return recentCount;
		}

		public int GetUnseenCount()
		{
			int unseenCount = 0;
			lock(messageArr.SyncRoot)
			{
				foreach(MailMessage mMsg in messageArr)
					if (!(mMsg.Flags.isSeen))
						unseenCount++;
			}
			return unseenCount;
		}

		public int GetFirstUnseenPosition()
		{
			MailMessage msg = null;
			int indx;
			lock(messageArr.SyncRoot)
			{
				for(indx=0; indx < messageArr.Count; indx++)
				{
					msg = (MailMessage) messageArr[indx];
					if (!(msg.Flags.isSeen))
						return indx+1;
				}
			}
			// Zero means every message is seen, since positions start at 1.
			return 0;
		}

		public uint GetUid()
		{
			// Not locked, so concurrent callers could receive the same uid.
			return ++lastUid;
		}

		private MailMessage HighMessage
		{
			get
			{
				MailMessage		mMsg = null;
				lock(messageArr.SyncRoot)
				{
					if (messageArr.Count > 0)
						mMsg = (MailMessage) messageArr[messageArr.Count-1];
				}
				return mMsg;
			}
		}

		private MailMessage LowMessage
		{
			get
			{
				MailMessage		mMsg = null;
				lock(messageArr.SyncRoot)
				{
					if (messageArr.Count > 0)
						mMsg = (MailMessage) messageArr[0];
				}
				return mMsg;
			}
		}

		/// <summary>
		/// Get the MessageID from a message set
		/// </summary>
		/// <param name="messageSetStr">The string that contains the message set</param>
		/// <param name="byUid">Is the message set in a UID format</param>
		/// <returns>An array of MessageIDs that represent the messages in this message set</returns>
		public MessageID[] GetMessageSet(string messageSetStr, bool byUid)
		{
			ArrayList resultVect = new ArrayList();
			string[] parts = messageSetStr.Split(',');
			MailMessage msg = null;
			int pos;
			uint posLow;
			uint posHigh;
			string posLowStr;
			string posHighStr;
			// Read outside the lock and before the clone, so it can differ from the clone's count.
			uint messageCount = (uint) messageArr.Count;
			ArrayList messageArrClone;
			lock(messageArr.SyncRoot)
			{
				messageArrClone = (ArrayList)messageArr.Clone();
			}
			// An empty folder has no first or last message, so every set is empty.
			if (messageArrClone.Count == 0)
				return new MessageID[] {};

			foreach (string part in parts)
			{
				pos = part.IndexOf(":");
				if (pos != -1)
				{
					posLowStr = part.Substring(0, pos);
					posHighStr = part.Substring(pos + 1, part.Length - pos - 1);
				}
				else
					posLowStr = posHighStr = part;

				// A star means the last message, at either end.
				if (posLowStr == "*")
					posLow = HighMessage.Uid;
				else
				{
					try
					{
						posLow = Convert.ToUInt32(posLowStr);
						if (byUid)
						{
							// A low uid below the first message is raised to it, then moved to the
							// first existing uid at or above it; none means an empty result.
							if (posLow < LowMessage.Uid)
								posLow = LowMessage.Uid;

							msg = null;

							foreach (MailMessage mailMsg in messageArrClone)
							{
								if (mailMsg.Uid >= posLow)
								{
									msg = mailMsg;
									break;
								}
							}
						}
						else
						{
							if (posLow < 1)
								posLow = 1;
							msg = GetMessage((int)posLow);
						}
						// A missing low end ends the whole set with an empty result, discarding
						// parts already matched.
						if (msg == null)
							return new MessageID[] {};
						posLow = msg.Uid;
					}
					catch
					{
						throw new Exception("Bad message id data");
					}
				}

				if (posHighStr == "*")
					posHigh = HighMessage.Uid;
				else
				{
					// Parsed outside the try, so a bad high value throws the parse error itself
					// rather than the generic one.
					posHigh = Convert.ToUInt32(posHighStr);
					try
					{
						if (byUid)
						{
							// The high uid is clamped to the last message, then lowered to the
							// last existing uid not above it.
							if (posHigh > HighMessage.Uid)
								posHigh = HighMessage.Uid;

							msg = null;

							foreach (MailMessage mailMsg in messageArrClone)
							{
								if (mailMsg.Uid > posHigh)
									break;
								msg = mailMsg;
							}
						}
						else
						{
							if (posHigh > messageCount)
								posHigh = messageCount;
							msg = GetMessage((int)posHigh);
						}
						// A missing high end skips only this part.
						if (msg == null)
							continue;
						posHigh = msg.Uid;
					}
					catch
					{
						throw new Exception("Bad message id data");
					}
				}

				MessageID msgID;
				int i;
				for (i = 0; i < messageArrClone.Count; i++)
				{
					msg = (MailMessage)messageArrClone[i];
					// Matches by uid range over the snapshot; the returned position is the one
					// based index in that snapshot. Example: "2:4" by position over uids
					// 10,11,15,20 gives (11,2),(15,3),(20,4).
					if (msg.Uid >= posLow && msg.Uid <= posHigh)
					{
						msgID = new MessageID(msg.Uid, i+1);
						// Overlapping parts such as "1:3,2" yield each message once, relying on
						// MessageID equality.
						if (!resultVect.Contains(msgID))
							resultVect.Add(msgID);
					}
				}
			}
			return (MessageID[])resultVect.ToArray(typeof(MessageID));
		}

		/// <summary>
		/// Rebuild this folder.
		/// Scan the folder for .eml files and create valid MailMessages from them.
		/// Recreate the mailbox config file.
		/// </summary>
		public void Rebuild()
		{
			string[] files;
			MailMessage mMsg;
			
			// Get the array of files.
			files = Directory.GetFiles(rootDirectory, "message_*_*.eml");

			lock(messageArr.SyncRoot)
			{
				// Clear messages.
				messageArr.Clear();
				messageHash.Clear();
			}
			size = 0;

			// Go through each file and create a valid MailMessage from each
			FileInfo fileInfo;
			string[]	fileNameParts;
			uint uid, messageUidValidityValue;
			int i;
			foreach(string file in files)
			{
				i = file.LastIndexOf("message_");
				if (i == -1)
					continue;
				// Example: message_3_42.eml becomes "3_42", split into validity 3 and uid 42;
				// names that do not split into two parts are skipped.
				string fileName = file.Substring(i).Replace("message_", "").Replace(".eml", "");
				fileNameParts = fileName.Split('_');
				if (fileNameParts.Length != 2)
					continue;
				try
				{
					uid = Convert.ToUInt32(fileNameParts[1]);
					messageUidValidityValue = Convert.ToUInt32(fileNameParts[0]);
					// lastUid is raised past every uid found, whatever its validity, so new uids
					// never reuse one.
					if (messageUidValidityValue > uidValidityValue)
						uidValidityValue = messageUidValidityValue;
					if (uid > lastUid)
						lastUid = uid;
					fileInfo = new FileInfo(file);
					// Rebuilt messages are marked seen only; other flags are lost.
					mMsg = new MailMessage(file, uid, fileInfo.CreationTime, (int) fileInfo.Length, new MessageFlags(true, false, false, false, false, false));
					try
					{
						// Try to get a more accurate internal date
						string dateStr = mMsg.Header["date"];
						// The time zone offset is cut off before parsing, so the parsed date is
						// taken as local time.
						int indx = dateStr.LastIndexOf(" -");
						if (indx == -1)
							indx = dateStr.LastIndexOf(" +");
						if (indx != -1)
							mMsg.InternalDate = DateTime.Parse(dateStr.Substring(0, indx).Trim());
					}
					catch {}
					messageArr.Add(mMsg);
					messageHash.Add(mMsg.GetHashKey(), mMsg);
					size = size + mMsg.Size;
					if (sizeUpdateEvent != null)
						sizeUpdateEvent(name, size);
				}
				catch {}
			}
			// Sort the message array
			messageArr.Sort();
			SaveState();
		}

		public void SaveState()
		{
			this.Serialize();
		}
	                
		private void WriteReplacementMessage(uint uid)
		{
			StreamWriter stm = null;
			string path = Path.Combine(rootDirectory, GetMessageFileName(uid));
			// An existing file is kept, so a placeholder is never written over a real message.
			if (File.Exists(path))
				return;
			using (stm = new StreamWriter(path, false, System.Text.Encoding.Default))
			{
				stm.NewLine = "\r\n";
                stm.WriteLine("Return-Path: <>");
                stm.WriteLine("From: System Administrator");
                stm.WriteLine("To: <>");
				stm.WriteLine("Date: {0}", RFC2822Formatter.FormatDate(DateTime.Now));
				stm.WriteLine("");
				stm.WriteLine("A message has been removed from this mailbox by an entity other than this program.");
				stm.WriteLine("This message is a replacement for the missing message.");
			}
		}

		/// <summary>
		/// Requests a Mailbox instance, but evidences that there is not a Mailbox that exists for the given parameters
		/// by returning null.
		/// </summary>
		/// <param name="rootPath">Root path value of the mailbox (used with name to create absolute path to the mailbox)</param>
		/// <param name="name">Name of the mailbox (used with root path to create absolute path to the mailbox)</param>
		/// <returns>An instance of the Mailbox if it exists, otherwise returns null</returns>
		public static Mailbox Get(string rootPath, string name)
		{
			Mailbox		mailbox = null;

			if (!Directory.Exists(rootPath))
				throw new Exception(String.Format("Mailbox root path '{0}' does not exist", rootPath));

			// Construction failures are swallowed and reported as null.
			try
			{
				mailbox = new Mailbox(rootPath, name);
			}
			catch{}
			return mailbox;
		}

		/// <summary>
		/// Creates a mailbox object for the given parameters.  If a config file already exists,
		/// the existing mailbox is loaded and, when it holds no messages, its UID validity value
		/// is advanced.
		/// </summary>
		/// <param name="rootPath">Root path value of the mailbox (used with name to create absolute path to the mailbox)</param>
		/// <param name="name">Name of the mailbox (used with root path to create absolute path to the mailbox)</param>
		/// <param name="mailbox">Newly created mailbox object</param>
		/// <returns>Bool value representing the success of the call</returns>
		public static bool Create(string rootPath, string name, out Mailbox mailbox)
		{
			if (File.Exists(Path.Combine(rootPath, "mailbox.cfg")))
			{
				// Get can return null, which makes the next line throw.
				mailbox = Mailbox.Get(rootPath, name);
				// A new validity value makes new file names distinct from the old ones, and
				// lastUid restarts so uids begin again at 1. A folder that still holds messages
				// keeps both, since its records name files under the current value.
				if (mailbox.messageArr.Count == 0)
				{
					mailbox.uidValidityValue++;
					mailbox.lastUid = 0;
				}
				// DeleteMailbox left it NoSelect; a created folder is selectable.
				mailbox.noSelect = false;
			}
			else
				mailbox = new Mailbox(rootPath, name);

			mailbox.SaveState();

			return true;
        }
    }
}
