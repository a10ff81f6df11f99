#region Using directives

using System;
using System.IO;
using EvbeDex.ZallaLio.Mime;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using EvbeDex.ZallaLio.Utilities;

#endregion

namespace EvbeDex.ZallaLio.MailStore {
	/// <summary>
	/// Mailbox Store
	/// </summary>
    [Serializable()]
    public class MailboxManager
    {

        /// <summary>
        /// Tracks one session that has asked for access, with its check-in and ping times. A
        /// session expires only after it has been pinged, has not checked in since, and the ping is
        /// older than pingTimeOut minutes.
        /// </summary>
        private class ConnectedSession
        {

            /// <summary>
            /// Creates a new connected session
            /// </summary>
            /// <param name="sessionID">Session ID</param>
            public ConnectedSession(string sessionID)
            {
                this.sessionID = sessionID;
                this.sessionStart = DateTime.Now;
                this.lastPingTime = DateTime.Now;
                this.lastCheckIn = DateTime.Now;
                pingSuccess = true;
                // Default timeout of 15 minutes, matching the field initializer below.
                pingTimeOut = 15;
            }

            /// <summary>
            /// Creates a new connected session
            /// </summary>
            /// <param name="sessionID">Session ID</param>
            public ConnectedSession(string sessionID, int pingTimeOut)
            {
                this.sessionID = sessionID;
                this.sessionStart = DateTime.Now;
                this.lastPingTime = DateTime.Now;
                this.lastCheckIn = DateTime.Now;
                pingSuccess = true;
                this.pingTimeOut = pingTimeOut;
            }

            /// <summary>
            /// Last time the session checked in
            /// </summary>
            public DateTime LastCheckIn
            {
                get { return this.lastCheckIn; }
            }

            /// <summary>
            /// Session ID of ConnectedSession
            /// </summary>
            public string SessionID
            {
                get { return this.sessionID; }
            }

            /// <summary>
            /// True if session has expired; otherwise false
            /// </summary>
            public bool IsExpired
            {
                get
                {
                    // Both conditions are needed: a session that answered its last ping never
                    // expires, however old the ping is.
                    if ((pingSuccess == false) &&
                        (DateTime.Now > this.lastPingTime + new TimeSpan(0, this.pingTimeOut, 0))) return true;
                    return false;
                }
            }

            /// <summary>
            /// Pings the connected session
            /// </summary>
            public void Pinged()
            {
                // Clears pingSuccess so that IsExpired starts counting from this ping until
                // CheckIn sets it again.
                this.lastPingTime = DateTime.Now;
                this.pingSuccess = false;
            }

            /// <summary>
            /// Session replies to a ping
            /// </summary>
            public void CheckIn()
            {
                pingSuccess = true;
                lastCheckIn = DateTime.Now;
            }

            private string sessionID = "";
            private DateTime sessionStart;
            private DateTime lastPingTime;
            private DateTime lastCheckIn;
            private bool pingSuccess = true;
            private int pingTimeOut = 15;
        }

        /// <summary>
        /// Limits the legacy binary format to the three types the old config held, so any other
        /// type in the stream throws instead of being created.
        /// </summary>
        private sealed class LegacyConfigBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(MailboxInfo).FullName) return typeof(MailboxInfo);
                if (typeName == typeof(int).FullName) return typeof(int);
                if (typeName == typeof(string).FullName) return typeof(string);
                throw new SerializationException("Unexpected type in mailbox configuration: " + typeName);
            }
        }

        /// <summary>
        /// calls pinged on all Sessions (to release unused ones)
        /// </summary>
        public event SessionPingDelegate sessionPingEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.sessionPingDelegate += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.sessionPingDelegate -= value; }
        }

        /// <summary>
        /// Date that the mailbox was created
        /// </summary>
        public DateTime CreationDate
        {
            get { return this.creationDate; }
        }

        /// <summary>
        /// true when mailbox is being accessed (session is still connected); otherwise false
        /// </summary>
        public bool IsAccessed
        {
            // Drops expired sessions, then pings every survivor that has not checked in for 10
            // minutes. Example: a session last seen 11 minutes ago is pinged now and, with the
            // default timeout, dropped on the first call more than 15 minutes later unless it
            // checks in first.
            get
            {
                ConnectedSession cs;
                bool anyPinged = false;
                int connectedSessionCount = 0;
                lock (connectedSessionList.SyncRoot)
                {
                    for (int i = connectedSessionList.Count - 1; i >= 0; i--)
                    {
                        cs = (ConnectedSession)connectedSessionList[i];
                        if (cs.IsExpired) connectedSessionList.RemoveAt(i);
                    }
                    connectedSessionCount = connectedSessionList.Count;

                    foreach (ConnectedSession session in connectedSessionList)
                    {
                        if (DateTime.Now > session.LastCheckIn + new TimeSpan(0, 10, 0))
                        {
                            session.Pinged();
                            // True when at least one session needed a ping; it triggers the event
                            // below.
                            anyPinged = true;
                        }
                    }
                }
                // Raised outside the lock so handlers that call SessionCheckIn or RequestAccess do
                // not run while the session list is held.
                if (anyPinged && sessionPingDelegate != null) sessionPingDelegate(this, new SessionPingEventArgs());
                return (connectedSessionCount > 0);
            }
        }

        /// <summary>
        /// Size of the mailbox
        /// </summary>
        public long Size
        {
            get
            {
                UpdateSize();
                return this.size;
            }
        }

        /// <summary>
        /// Sums the cached per-folder sizes from the folder list; it does not read the disk.
        /// </summary>
        private void UpdateSize()
        {
			long total = 0;
			lock (subMailboxPaths.SyncRoot)
			{
				foreach (MailboxInfo info in subMailboxPaths) total += info.size;
			}
			this.size = total;
        }

        /// <summary>
        /// Password of mailbox
        /// </summary>
        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        /// <summary>
        /// Address of the mailbox
        /// </summary>
        public string Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        /// <summary>
        /// Returns the inbox mailbox
        /// </summary>
        public Mailbox Inbox
        {
            get
            {
                // The second GetMailbox is needed because CreateMailbox returns a flag, not the
                // mailbox. If creation fails the result can still be null.
                if (inbox == null)
                {
                    inbox = this.GetMailbox("Inbox");
                    if (inbox == null) CreateMailbox("Inbox");
                    inbox = this.GetMailbox("Inbox");
                }
                return this.inbox;
            }
        }

        /// <summary>
        /// Path of the mailbox
        /// </summary>
        public string Path
        {
            get { return this.path; }
            set { this.path = value; }
        }

        /// <summary>
        /// ArrayList of subscribed mailboxes (this removes the need to create a folder for "subscribe" in Windows
        /// </summary>
        public System.Collections.ArrayList SubscribedList
        {
            // Returns a copy so callers cannot change the stored list and can enumerate it while
            // it is being changed.
            get { return (ArrayList)this.subscribedList.Clone(); }
        }

        /// <summary>
        /// ArrayList of mailbox names in the mailbox (they are being cloned so it is too costly to call this all the time
        /// </summary>
        public ArrayList MailboxNames
        {
            get { return (ArrayList)this.subMailboxPaths.Clone(); }
        }

        /// <summary>
        /// Path to the root .cfg for the mailbox
        /// </summary>
        private string ConfigFilePath
        {
            get
            {
                // Built lazily from path on first use and then cached, so a later change to Path
                // does not move the config file.
                if (configFilePath.Length == 0) configFilePath = System.IO.Path.Combine(path, "root.cfg");
                return configFilePath;
            }
        }

        private SessionPingDelegate sessionPingDelegate = null;
        public MailboxManagerSizeUpdateDelegate sizeUpdateEvent = null;
        private string address = "";
        private string password = "";
        private string path = "";
        private string configFilePath = "";
        private System.Collections.ArrayList subscribedList = new System.Collections.ArrayList();
        private System.Collections.ArrayList connectedSessionList = new ArrayList();
        private long size = 0;
        private System.Collections.ArrayList subMailboxPaths = new ArrayList();
        private System.Collections.Hashtable mailboxHash = new Hashtable();
        private System.Collections.ArrayList mailboxArr = new ArrayList();
        private Mailbox inbox = null;
        private DateTime creationDate = DateTime.Now;
        public static Log log = null;
        public static Log specialLog = null;
        private object serialLockObj = new object();

        /// <summary>
        /// Creates a Mailbox store to access mailboxes
        /// </summary>
        /// <param name="logicalAddress">Email address of the mailbox</param>
        /// <param name="path">Path to the mailbox</param>
        public MailboxManager(string logicalAddress, string path)
        {
            // The address is stored trimmed and lower-cased, while GetHashKey upper-cases it, so
            // the two forms differ.
            address = logicalAddress.Trim().ToLower();
            this.path = path;
            if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
            // Loading always runs at construction; a missing or unreadable root.cfg falls through
            // to Rebuild, which scans the directories.
            Deserialize();
        }

        /// <summary>
        /// Reads a root.cfg in the current format: an 8-byte format token (skipped here), a count
        /// of name and size pairs, then a count of subscribed names. OpenOrCreate means a missing
        /// file is created empty, and the first read then throws EndOfStreamException.
        /// </summary>
        public static void Deserialize(string path, out MailboxInfo[] subMailboxPaths, out string[] subscribedMailboxes)
        {
            string configFilePath = System.IO.Path.Combine(path, "root.cfg");
            ArrayList arrSubMailboxPaths = new ArrayList();
            ArrayList arrSubscribedList = new ArrayList();
            using (BinaryReader reader = new BinaryReader(new FileStream(configFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read), System.Text.Encoding.Default))
            {
                reader.ReadInt64();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    MailboxInfo mailboxInfo = new MailboxInfo("", 0);
                    mailboxInfo.name = reader.ReadString();
                    mailboxInfo.size = reader.ReadInt64();
                    arrSubMailboxPaths.Add(mailboxInfo);
                }
                count = reader.ReadInt32();
                for (int i = 0; i < count; i++) arrSubscribedList.Add(reader.ReadString());
            }
            subMailboxPaths = (MailboxInfo[])arrSubMailboxPaths.ToArray(typeof(MailboxInfo));
            subscribedMailboxes = (string[])arrSubscribedList.ToArray(typeof(string));
        }

        /// <summary>
        /// Writes the same layout as Deserialize, turning '/' into '\\' in every name. Any write
        /// error is swallowed, so a failed save leaves a partial or missing file without telling
        /// the caller.
        /// </summary>
        public static void Serialize(string path, MailboxInfo[] subMailboxPaths, string[] subscribedList)
        {
            string configFilePath = System.IO.Path.Combine(path, "root.cfg");
            Stream writer = null;
            BinaryWriter binWriter = null;
            try
            {
                try
                {
                    // Delete is wrapped separately so a missing file does not stop the write.
                    // FileMode.Create below would truncate anyway.
                    System.IO.File.Delete(configFilePath);
                }
                catch { }
                writer = new BufferedStream(new FileStream(configFilePath, FileMode.Create, FileAccess.Write, FileShare.None));
                binWriter = new BinaryWriter(writer, System.Text.Encoding.Default);
                // Format token that Deserialize compares against to tell this layout from the
                // legacy BinaryFormatter one.
                binWriter.Write(1144920696791929707);
                binWriter.Write(subMailboxPaths.Length);
                for (int i = 0; i < subMailboxPaths.Length; i++)
                {
                    binWriter.Write(subMailboxPaths[i].name.Replace("/", "\\"));
                    binWriter.Write(subMailboxPaths[i].size);
                }
                binWriter.Write(subscribedList.Length);
                for (int i = 0; i < subscribedList.Length; i++) binWriter.Write(subscribedList[i].Replace("/", "\\"));
            }
            catch { }
            finally
            {
                if (binWriter != null) binWriter.Close();
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// Saves the current folder list and subscriptions. The serial lock keeps a save from
        /// interleaving with a load in Deserialize. Errors are swallowed.
        /// </summary>
        private void Serialize()
        {
            Stream writer = null;
            BinaryWriter binWriter = null;

            #region Saving
            try
            {
                lock (serialLockObj)
                {
                    writer = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.None));
                    binWriter = new BinaryWriter(writer, System.Text.Encoding.Default);
                    binWriter.Write(1144920696791929707);
                    lock (subMailboxPaths.SyncRoot)
                    {
                        // The count and entries are written under the list lock so the count
                        // matches the number of entries that follow.
                        binWriter.Write(subMailboxPaths.Count);
                        for (int i = 0; i < subMailboxPaths.Count; i++)
                        {
                            binWriter.Write(((MailboxInfo)subMailboxPaths[i]).name);
                            binWriter.Write(((MailboxInfo)subMailboxPaths[i]).size);
                        }
                    }
                    binWriter.Write(subscribedList.Count);
                    for (int i = 0; i < subscribedList.Count; i++) binWriter.Write((string)subscribedList[i]);
                }
            }
            catch { }
            #endregion
            finally
            {
                if (binWriter != null) binWriter.Close();
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// Loads the config. A token mismatch hands off to the legacy reader, and any read error
        /// clears the cached state and rebuilds from disk.
        /// </summary>
        private void Deserialize()
        {

            long currentFormatToken = 1144920696791929707;
            long formatToken = 0;
            System.IO.Stream reader = null;
            int count = 0;
            BinaryReader binReader = null;
            bool foundInbox = false;

            try
            {
                EvbeDex.ZallaLio.Utilities.PerfCounterHelper.IncrementCounter("Mailboxes loading");
                EvbeDex.ZallaLio.Utilities.PerfCounterHelper.IncrementCounter("Mailbox loads / sec");

                lock (serialLockObj)
                {
                    reader = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read));
                    binReader = new BinaryReader(reader, System.Text.Encoding.Default);
                    formatToken = binReader.ReadInt64();

                    if (formatToken != currentFormatToken)// NOT Version 2+
                    {
                        Deserialize_old();
                        return;
                    }

                    count = binReader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        MailboxInfo mailboxInfo = new MailboxInfo("", 0);
                        mailboxInfo.name = binReader.ReadString();
                        mailboxInfo.size = binReader.ReadInt64();
                        subMailboxPaths.Add(mailboxInfo);
                        // Makes sure an inbox entry always exists even if the stored list lacks
                        // one. The added entry is lower-case "inbox" with size 0.
                        if (mailboxInfo.name.Trim().ToLower() == "inbox") foundInbox = true;
                    }
                    if (foundInbox == false) subMailboxPaths.Add(new MailboxInfo("inbox",0));


                    count = binReader.ReadInt32();
                    for (int i = 0; i < count; i++) subscribedList.Add(binReader.ReadString());
                }
            }
            catch
            {
                // The streams are closed before Rebuild because Rebuild ends in Save, which
                // reopens root.cfg for writing.
                if (binReader != null)
                {
                    binReader.Close();
                    binReader = null;
                }
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                // Entries read before the failure are discarded because Rebuild clears
                // subMailboxPaths first.
                Rebuild();
            }
            finally
            {
                if (binReader != null)
                {
                    binReader.Close();
                    binReader = null;
                }
                if (reader != null) reader.Close();
                EvbeDex.ZallaLio.Utilities.PerfCounterHelper.DecrementCounter("Mailboxes loading");
            }
        }

        /// <summary>
        /// Reads the pre-token layout: an int count, then MailboxInfo objects, then an int count
        /// and strings, each written by BinaryFormatter.
        /// </summary>
        private void Deserialize_old()
        {
            IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new LegacyConfigBinder();
            Stream reader = null;
            int count = 0;
            try
            {
                reader = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read));
                count = (int)formatter.Deserialize(reader);
                for (int i = 0; i < count; i++) subMailboxPaths.Add((MailboxInfo)formatter.Deserialize(reader));
                count = (int)formatter.Deserialize(reader);
                for (int i = 0; i < count; i++) subscribedList.Add((string)formatter.Deserialize(reader));
            }
            catch
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                Rebuild();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Returns the address of the mailbox
        /// </summary>
        /// <returns>Address of the mailbox</returns>
        public override string ToString()
        {
            return this.address;
        }

        /// <summary>
        /// Upper-cased, trimmed key. Callers must use the same casing rule whenever they compare
        /// against it.
        /// </summary>
        public static string GetHashKey(string emailAddress)
        {
            return emailAddress.Trim().ToUpper();
        }

        /// <summary>
        /// Gets the key for the current mailbox
        /// </summary>
        /// <returns></returns>
        public string GetHashKey()
        {
            return GetHashKey(address);
        }

        /// <summary>
        /// Handler for each Mailbox's size event. It matches names case-insensitively, updates only
        /// the first match, then saves the whole config and reports the new total.
        /// </summary>
        private void UpdateMailboxSize(string name, long size)
        {
            name = name.Trim().ToLower();
            lock (subMailboxPaths.SyncRoot)
            {
                foreach (MailboxInfo minf in subMailboxPaths)
                {
                    if (minf.name.ToLower() == name)
                    {
                        minf.size = size;
                        break;
                    }
                }
            }
            Save();
            if (sizeUpdateEvent != null) sizeUpdateEvent(this.address, Size);
        }

        /// <summary>
        /// Requests access to the mailbox
        /// </summary>
        /// <param name="sessionID">Session ID requesting access</param>
        /// <param name="exclusiveAccess">Not used; access is always shared with other sessions</param>
        /// <returns>Reply type (OK or MailboxAccessReplyType)</returns>
        public MailboxAccessReplyType RequestAccess(string sessionID, bool exclusiveAccess)
        {
            // Idempotent: a session ID already in the list is not added twice, and access is
            // granted in every case.
            bool addNew = true;
            lock (connectedSessionList.SyncRoot)
            {
                foreach (ConnectedSession session in connectedSessionList)
                {
                    if (session.SessionID == sessionID) { addNew = false; break; }
                }
                if (addNew) connectedSessionList.Add(new ConnectedSession(sessionID));
            }
            return MailboxAccessReplyType.OK;
        }

        /// <summary>
        /// Releases access to the mailbox
        /// </summary>
        /// <param name="sessionID">Session ID of mailbox access</param>
        public void ReleaseAccess(string sessionID)
        {
            // Removes only the first entry with this ID. An unknown ID is ignored.
            int i = 0;
            lock (connectedSessionList.SyncRoot)
            {
                for (i = 0; i < connectedSessionList.Count; i++)
                {
                    if (sessionID == ((ConnectedSession)connectedSessionList[i]).SessionID)
                    {
                        this.connectedSessionList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Pings the connected sessions
        /// </summary>
        public void PingSessions()
        {
            if (sessionPingDelegate != null) sessionPingDelegate(this, new SessionPingEventArgs());
        }

        /// <summary>
        /// Called by the connected session to show it is still connected
        /// </summary>
        /// <param name="sessionID">Session ID of mailbox</param>
        public void SessionCheckIn(string sessionID)
        {
            // An unknown session ID is ignored; it is not added to the list.
            lock (connectedSessionList.SyncRoot)
            {
                foreach (ConnectedSession cs in connectedSessionList)
                {
                    if (sessionID == cs.SessionID)
                    {
                        cs.CheckIn();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// rebuilds the mailbox from the disk
        /// </summary>
        public void Rebuild()
        {
            // Discards all cached mailboxes and sizes, then registers every directory under path,
            // at any depth, as a folder. Inbox is created first so it is always found.
            ArrayList directories = new ArrayList();
            string name;
            Mailbox mailbox;
            string root = System.IO.Path.Combine(path, "Inbox");
            // The folder list is cleared without its lock, so Rebuild assumes no other thread is
            // reading the folder list at the time.
            subMailboxPaths.Clear();
            lock (mailboxArr.SyncRoot)
            {
                mailboxArr.Clear();
                mailboxHash.Clear();
            }
            size = 0;
            if (!System.IO.Directory.Exists(root)) System.IO.Directory.CreateDirectory(root);
            FillDirectoryList(directories, path);
            foreach (string directory in directories)
            {
                // Turns the full directory path into a name relative to path, with '\\' between
                // levels and without a leading separator. Example: path "C:\m" and "C:\m\Work\A"
                // give "Work\A".
                name = directory.Substring(path.Length, directory.Length - path.Length).Replace("/", "\\");
                name = name.StartsWith("\\") ? name.Substring(1) : name;
                mailbox = new Mailbox(directory, name);
                mailbox.Rebuild();
                subMailboxPaths.Add(new MailboxInfo(name, mailbox.Size));
            }
            Save();
        }

        /// <summary>
        /// Depth-first and recursive, so a parent always comes before its children in the list.
        /// </summary>
        private void FillDirectoryList(ArrayList directoryList, string rootDirectory)
        {
            foreach (string directory in System.IO.Directory.GetDirectories(rootDirectory))
            {
                directoryList.Add(directory);
                FillDirectoryList(directoryList, directory);
            }
        }

        /// <summary>
        /// Gets the mailbox specfied (subFolderName ex: "Inbox", "Drafts", "Folder2/Boxes")
        /// </summary>
        /// <param name="subFolderName">Name of the subfolder that is a mailbox (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        /// <returns></returns>
        public Mailbox GetMailbox(string subFolderName)
        {
            bool containedFolder = false;
            Mailbox mailbox = null;
            // Names are compared upper-cased with '/' turned into '\\'. A name must already be in
            // the folder list; this never creates a folder.
            subFolderName = subFolderName.ToUpper().Replace("/", "\\");
            foreach (MailboxInfo info in subMailboxPaths)
            {
                if (subFolderName == info.name.ToUpper())
                {
                    containedFolder = true;
                    subFolderName = info.name;
                    break;
                }
            }
            if (containedFolder)
            {
                // The cache key uses the upper-cased name. The Mailbox and its directory use the
                // name as listed, as CreateMailbox built them, so any case asked for finds them.
                string key = GetMailboxHashKey(subFolderName);
                if (mailboxHash.Contains(key)) mailbox = (Mailbox)mailboxHash[key];
                else
                {
                    mailbox = new Mailbox(System.IO.Path.Combine(path, subFolderName), subFolderName);
                    mailbox.sizeUpdateEvent += UpdateMailboxSize;
                    // Refreshes the stored size from the folder, which also saves the config on
                    // every first load of a folder.
                    UpdateMailboxSize(subFolderName, mailbox.Size);
                    lock (mailboxArr.SyncRoot)
                    {
                        // Another session may have loaded the folder meanwhile; its Mailbox is
                        // the one kept and returned.
                        if (mailboxHash.Contains(key)) mailbox = (Mailbox)mailboxHash[key];
                        else
                        {
                            mailboxArr.Add(mailbox);
                            mailboxHash.Add(key, mailbox);
                        }
                    }
                }
            }
            return mailbox;
        }

        /// <summary>
        /// Takes out unneccesary stored in memory
        /// </summary>
        public void FreeMemory()
        {
            lock (mailboxArr.SyncRoot)
            {
                foreach (Mailbox mailbox in mailboxArr) mailbox.FreeMemory();
            }
        }

        private string GetMailboxHashKey(string subFolderName)
        {
            return subFolderName.Trim().ToUpper();
        }

        /// <summary>
        /// Resolves the combined path and requires it to stay under path. Example: "..\\x" resolves
        /// outside the root and is rejected. Any path error counts as outside.
        /// </summary>
        private bool IsWithinMailboxRoot(string subFolderName)
        {
            try
            {
                string root = System.IO.Path.GetFullPath(path);
                // The trailing separator stops a sibling such as "C:\mail2" from matching a root
                // of "C:\mail".
                if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) root += System.IO.Path.DirectorySeparatorChar;
                string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, subFolderName));
                return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Attaches a mailbox (ex: "Inbox", "Folder/Folder2")
        /// </summary>
        /// <param name="subFolderName">Name of the subfolder that is a mailbox (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        public void AttachMailbox(string subFolderName)
        {
            // The character check runs before '/' is turned into '\\', so '/' is allowed as a
            // hierarchy separator while a raw '\\' is rejected.
            if (subFolderName.IndexOfAny("\\:*?<>|\"".ToCharArray()) != -1) return;
            Mailbox mailbox = null;
            subFolderName = subFolderName.Replace("/", "\\");
            if (!IsWithinMailboxRoot(subFolderName)) return;
            // Duplicate names, ignoring case, are skipped silently.
            foreach (MailboxInfo info in subMailboxPaths) if (subFolderName.ToUpper() == info.name.ToUpper()) return;
            mailbox = new Mailbox(System.IO.Path.Combine(path, subFolderName), subFolderName);
            mailbox.sizeUpdateEvent += UpdateMailboxSize;
            subMailboxPaths.Add(new MailboxInfo(subFolderName, mailbox.Size));
            // A newly attached folder is always subscribed.
            subscribedList.Add(subFolderName);
            Save();
            lock (mailboxArr.SyncRoot)
            {
                mailboxArr.Add(mailbox);
                mailboxHash.Add(GetMailboxHashKey(subFolderName), mailbox);
            }
        }

        /// <summary>
        /// Creates a mailbox (ex: "Inbox", "Folder/Folder2")
        /// </summary>
        /// <param name="mailboxName">Name of the mailbox to create (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        public bool CreateMailbox(string mailboxName)
        {
            if (mailboxName.IndexOfAny("\\:*?<>|\"".ToCharArray()) != -1) return false;
            Mailbox mailbox = null;
            mailboxName = mailboxName.Replace("/", "\\");
            if (!IsWithinMailboxRoot(mailboxName)) return false;
            foreach (MailboxInfo info in subMailboxPaths) if (mailboxName.ToUpper() == info.name.ToUpper()) return false;
            // The folder is registered only after Mailbox.Create succeeds, so a failure leaves the
            // list unchanged.
            if (!Mailbox.Create(System.IO.Path.Combine(path, mailboxName), mailboxName, out mailbox)) return false;
            mailbox.sizeUpdateEvent += UpdateMailboxSize;
            subMailboxPaths.Add(new MailboxInfo(mailboxName, 0));
            subscribedList.Add(mailboxName);
            lock (mailboxArr.SyncRoot)
            {
                mailboxArr.Add(mailbox);
                mailboxHash.Add(GetMailboxHashKey(mailboxName), mailbox);
            }
            Save();
            return true;
        }

        /// <summary>
        /// Deletes a mailbox
        /// </summary>
        /// <param name="mailboxName">Name of the mailbox to delete (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        /// <param name="rejectionInfo">Reason when unable to delete the mailbox</param>
        public bool DeleteMailbox(string mailboxName, out string rejectionInfo)
        {
            // Deletes the messages of a folder. Its entry is removed from the list, subscriptions
            // and cache only when it has no child folders; a parent with children stays listed and
            // is marked NoSelect.
            string currentMailbox;
            bool found = false;
            bool childMailbox = false;
            string[] files = new string[0];
            Mailbox mailbox;
            int mailboxPathsIndex = 0;
            // The hash key is taken before upper-casing, but GetMailboxHashKey upper-cases anyway,
            // so it matches the key GetMailbox stores.
            string hashKey = GetMailboxHashKey(mailboxName.Replace("/", "\\"));
            rejectionInfo = "";
            mailboxName = mailboxName.Replace("/", "\\").ToUpper();

            // The inbox can never be deleted, whatever its case.
            if (mailboxName == "INBOX")
            {
                rejectionInfo = "can't delete inbox";
                return false;
            }

            for (int i = 0; i < subMailboxPaths.Count; i++)
            {
                currentMailbox = ((MailboxInfo)subMailboxPaths[i]).name.ToUpper();
                if (currentMailbox == mailboxName)
                {
                    mailboxPathsIndex = i;
                    found = true;
                }
                else if (currentMailbox.StartsWith(mailboxName + "\\")) childMailbox = true;
            }

            if (!found)
            {
                rejectionInfo = "mailbox does not exist";
                return false;
            }

            mailbox = GetMailbox(mailboxName);
            if (mailbox == null)
            {
                rejectionInfo = "mailbox does not exist";
                return false;
            }

            // A folder that is already NoSelect and has children has nothing left to delete.
            if (mailbox.NoSelect && childMailbox != false)
            {
                rejectionInfo = "mailbox is not selectable and has inferior hierarchical names";
                return false;
            }

            try
            {
                // The file list is taken before ClearMessages and SaveState, and those files are
                // deleted afterwards.
                if (Directory.Exists(mailbox.RootDirectory)) files = Directory.GetFiles(mailbox.RootDirectory, "*.eml");
                mailbox.NoSelect = true;
                mailbox.ClearMessages();
                mailbox.SaveState();
                foreach (string file in files) File.Delete(file);

                if (!childMailbox) //We can remove the mailbox without orphaning children mailboxes
                {
                    subMailboxPaths.RemoveAt(mailboxPathsIndex);
                    lock (subscribedList.SyncRoot)
                    {
                        for (int i = 0; i < subscribedList.Count; i++)
                        {
                            if (((string)subscribedList[i]).ToLower() == mailboxName.ToLower())
                            {
                                subscribedList.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    if (mailboxHash.Contains(hashKey))
                    {
                        lock (mailboxArr.SyncRoot)
                        {
                            mailboxHash.Remove(hashKey);
                            for (int i = 0; i < mailboxArr.Count; i++)
                            {
                                if ((Mailbox)mailboxArr[i] == mailbox)
                                {
                                    mailboxArr.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (log != null) log.Add($"[{DateTime.Now.ToString("MMM dd, hh:mm")}] Exception: {ex.Message}\r\n{ex.StackTrace}", LogLevels.Exception);
                rejectionInfo = "Unknown error";
                return false;
            }
            // Saved only on success; after an exception the in-memory changes made so far are kept
            // but not written.
            Save();
            return true;
        }


        /// <summary>
        /// Renames a mailbox
        /// </summary>
        /// <param name="existingMailboxName">Existing name of the mailbox to rename (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        /// <param name="newMailboxName">New name of the mailbox (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        /// <param name="rejectionInfo">Reason when unable to rename the mailbox</param>
        public bool RenameMailbox(string existingMailboxName, string newMailboxName, out string rejectionInfo)
        {
            existingMailboxName = existingMailboxName.Replace("/", "\\");
            newMailboxName = newMailboxName.Replace("/", "\\");
            rejectionInfo = "";
            string newName;
            string newNameUC = newMailboxName.ToUpper();
            string oldNameUC = existingMailboxName.ToUpper();
            Mailbox oldBox, newBox;
            ArrayList oldBoxes = new ArrayList();
            ArrayList oldBoxesPath = new ArrayList();
            ArrayList newBoxes = new ArrayList();

            // Unlike Create and Attach, this list contains '/' but not '\\'. It runs after the '/'
            // to '\\' replacement, so the '/' check can never match.
            if (newMailboxName.IndexOfAny("/:*?<>|\"".ToCharArray()) != -1)
            {
                rejectionInfo = "the new mailbox name cannot contain any of the following: \\/:*?<>|\"";
                return false;
            }

            if (!IsWithinMailboxRoot(newMailboxName))
            {
                rejectionInfo = "the new mailbox name is not valid";
                return false;
            }

            //Renaming a folder
            if (newNameUC == oldNameUC)
            {
                // A rename that changes only the case updates the stored names in place, with no
                // directory move. Only entries that match the old name exactly, case included, are
                // changed.
                foreach (MailboxInfo info in subMailboxPaths) if (info.name == existingMailboxName) info.name = newMailboxName;
                Save();
                return true;
            }

            // Renaming the inbox creates a new folder, moves every message into it, and leaves the
            // inbox in place and empty.
            if (existingMailboxName.ToUpper() == "INBOX")
            {
                //Create whatever new folder and move all inbox stuff into it, then save
                if (!CreateMailbox(newMailboxName))
                {
                    rejectionInfo = "failed to rename Inbox";
                    return false;
                }
                newBox = GetMailbox(newMailboxName);
                TransferMessages(Inbox, newBox);
            }
            else //Other folders
            {
                rejectionInfo = "failed to rename mailbox";
                // The old folder and its children, "Work" and "Work\\..." but not "Workshop", each
                // get a new folder. A new name already listed, or a folder that cannot be loaded or
                // created, aborts the rename. Folders already created stay on disk and the list is
                // unchanged.
                foreach (MailboxInfo mailboxInfo in subMailboxPaths)
                {
                    if (mailboxInfo.name.ToUpper() != oldNameUC && !mailboxInfo.name.ToUpper().StartsWith(oldNameUC + "\\")) continue;
                    oldBox = GetMailbox(mailboxInfo.name);
                    if (oldBox == null) return false;
                    oldBoxes.Add(oldBox);

                    // Keeps the part after the old prefix. Example: "Work\\A" renamed from "Work"
                    // to "Jobs" gives "Jobs\\A".
                    newName = newMailboxName + mailboxInfo.name.Substring(oldNameUC.Length);
                    foreach (MailboxInfo listed in subMailboxPaths) if (listed.name.ToUpper() == newName.ToUpper()) return false;
                    newBox = null;
                    // The new folder is created under the new directory but keeps the old name.
                    if (!Mailbox.Create(System.IO.Path.Combine(path, newName), mailboxInfo.name, out newBox)) return false;
                    newBoxes.Add(newBox);
                }

                for (int i = 0; i < subMailboxPaths.Count; i++)
                {
                    MailboxInfo mailboxInfo = (MailboxInfo)subMailboxPaths[i];
                    if (mailboxInfo.name.ToUpper() != oldNameUC && !mailboxInfo.name.ToUpper().StartsWith(oldNameUC + "\\")) continue;
                    mailboxInfo.name = newMailboxName + mailboxInfo.name.Substring(oldNameUC.Length);
                }
                // Subscriptions to the renamed folders follow them to their new names.
                for (int i = 0; i < subscribedList.Count; i++)
                {
                    string subscribed = (string)subscribedList[i];
                    if (subscribed.ToUpper() != oldNameUC && !subscribed.ToUpper().StartsWith(oldNameUC + "\\")) continue;
                    subscribedList[i] = newMailboxName + subscribed.Substring(oldNameUC.Length);
                }

                // Messages move only after the list is renamed. The renamed folders then leave the
                // cache so later lookups load them from their new paths; the others, the Inbox
                // among them, keep their one Mailbox object. The old directories are left on disk.
                TransferMessages(oldBoxes, newBoxes);
                lock (mailboxArr.SyncRoot)
                {
                    foreach (Mailbox box in oldBoxes)
                    {
                        mailboxArr.Remove(box);
                        foreach (object key in new ArrayList(mailboxHash.Keys)) if (mailboxHash[key] == box) mailboxHash.Remove(key);
                    }
                }

            }
            Save();
            return true;
        }

        private void TransferMessages(System.Collections.ArrayList srcMailboxList, System.Collections.ArrayList destMailboxList)
        {
            // The lists are paired by index, so they must have equal length.
            if (srcMailboxList.Count != destMailboxList.Count) throw new Exception("srcMailboxList and destMailboxList have different lengths");
            for (int i = 0; i < srcMailboxList.Count; i++) TransferMessages((Mailbox)srcMailboxList[i], (Mailbox)destMailboxList[i]);
        }

        /// <summary>
        /// Copies every message into the destination, then marks each source copy deleted and
        /// expunges, so a failure partway leaves messages in both folders.
        /// </summary>
        private void TransferMessages(Mailbox srcMailbox, Mailbox destMailbox)
        {
            if (srcMailbox == null || destMailbox == null) throw new Exception("a source or destination mailbox was null");
            MailMessage message;
            ArrayList msgs = srcMailbox.MessageArr;

            for (int i = 0; i < msgs.Count; i++)
            {
                message = (MailMessage)msgs[i];
                destMailbox.AddMessageCopy(message);
                message.Flags.isDeleted = true;
            }

            srcMailbox.Expunge(new System.Collections.ArrayList());
            destMailbox.SaveState();
        }

        /// <summary>
        /// Subscribes to a mailbox
        /// </summary>
        /// <param name="mailboxName">Name of the mailbox to subscribe to (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        /// <param name="rejectionInfo">Reason when unable to subscribe to the mailbox</param>
        public bool Subscribe(string mailboxName, out string rejectionInfo)
        {
            mailboxName = mailboxName.Replace("/", "\\");
            string compareString = mailboxName.ToUpper();
            Mailbox mailbox = null;
            rejectionInfo = "";
            foreach (string subscribedMailbox in subscribedList)
            {
                if (subscribedMailbox.ToUpper() == compareString)
                {
                    rejectionInfo = "mailbox is already subscribed to";
                    return false;
                }
            }
            mailbox = GetMailbox(mailboxName);
            if (mailbox == null)
            {
                rejectionInfo = "mailbox does not exist";
                return false;
            }
            // The name is added as given, with '\\' between levels as in the folder list.
            subscribedList.Add(mailboxName);
            Save();
            return true;
        }

        /// <summary>
        /// Unsubscribes to a mailbox
        /// </summary>
        /// <param name="mailboxName">Name of the mailbox to unsubscribe from (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        /// <param name="rejectionInfo">Reason when unable to unsubscribe from the mailbox</param>
        public bool Unsubscribe(string mailboxName, out string rejectionInfo)
        {
            string compareString = mailboxName.Replace("/", "\\").ToUpper();
            bool foundMailbox = false;
            rejectionInfo = "";
            for (int i = 0; i < subscribedList.Count; i++)
            {
                if (((string)subscribedList[i]).ToUpper() == compareString)
                {
                    subscribedList.RemoveAt(i);
                    foundMailbox = true;
                    break;
                }
            }
            if (!foundMailbox)
            {
                rejectionInfo = "mailbox was not subscribed to";
                return false;
            }
            // A name can be subscribed without a matching folder, so only root.cfg is saved.
            Save();
            return foundMailbox;
        }

        /// <summary>
        /// Adds a message to specfied mailbox
        /// </summary>
        /// <param name="newMessage">MimeReader message</param>
        /// <param name="subFolderName">Name of the subfolder that is a mailbox (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        public void AddMessage(MimeReader newMessage, string subFolderName)
        {
            // The default flags use the sixth flag set and the rest clear. No mailbox is created;
            // a missing folder falls back to Inbox.
            AddMessage(newMessage, subFolderName, new MessageFlags(false, false, false, false, false, true), false);
        }

        /// <summary>
        /// Adds a message to specfied mailbox
        /// </summary>
        /// <param name="newMessage">MimeReader message</param>
        /// <param name="subFolderName">Name of the subfolder that is a mailbox (ex: "Inbox", "Drafts", "Folder2/Boxes")</param>
        /// <param name="flags">Message flags</param>
        /// <param name="createMailbox">True to create mailbox if not exists; otherwise false</param>
        public void AddMessage(MimeReader newMessage, string subFolderName, MessageFlags flags, bool createMailbox)
        {
            Mailbox mailbox = GetMailbox(subFolderName);
            if (mailbox == null)
            {
                // Without createMailbox, or when creation fails, the message goes to the inbox
                // instead of being rejected.
                if (createMailbox && CreateMailbox(subFolderName)) mailbox = GetMailbox(subFolderName);
                else mailbox = this.Inbox;
            }
            mailbox.AddMessage(newMessage, flags);
        }

        /// <summary>
        /// Saves the mailbox store
        /// </summary>
        public void Save()
        {
            Serialize();
        }
    }
}
