/*
 * Keeps one mail domain's mailboxes, aliases and mailing lists in memory and in sync with the
 * address dataset and the per-address directories under the domain root. The constructor fills the
 * settings from the domain config dataset, builds the address tables, and then reads the
 * per-mailbox size file, which can only run once the users exist. Add and delete methods hold one
 * lock while they change the stored dataset, the on-disk entry and the in-memory tables. Traffic
 * counters build up in memory and a ten-minute timer flushes them to stat files.
 */
using System;
using System.IO;
using System.Threading;
using System.Data;
using EvbeDex.ZallaLio.MailStore.DataSets;
using System.Collections;
using EvbeDex.ZallaLio.Utilities;
using EvbeDex.ZallaLio.MailHandling;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// Provides access to single domain
    /// </summary>
    public class Domain
    {
        #region Private Member Variables

        public string name;
        public string directory;

        /// <summary>
        /// Each kind of address is kept twice: the Hashtable gives case-insensitive lookup by the
        /// upper-cased hash key, and the ArrayList keeps load order for listing. Every add and
        /// delete path updates both.
        /// </summary>
        private Hashtable usersHash = new Hashtable();
        private ArrayList usersArr = new ArrayList();

        private Hashtable aliasHash = new Hashtable();
        private ArrayList aliasArr = new ArrayList();

        private Hashtable listHash = new Hashtable();
        private ArrayList listArr = new ArrayList();

        /// <summary>
        /// Per-sender traffic, keyed by the lower-cased local part of the address; trafficStats
        /// holds the domain-wide totals for the same messages.
        /// </summary>
        private Hashtable statsHash = new Hashtable();
        private StatData trafficStats = new StatData();


        public bool allUsersLoaded = false; // cannot use autoreset, since ListUsers only returns a subset of the users
        public bool allAliasesLoaded = false;
        public DomainSettings settings = new DomainSettings();
        /// <summary>
        /// Fires every 600000 ms, that is ten minutes, and only after the first logged message
        /// starts it.
        /// </summary>
        private System.Timers.Timer statWriteTimer = new System.Timers.Timer(600000);

        /// <summary>
        /// Sum of the per-mailbox sizes in mailboxManagerInfoList; set to -1 when the size file is
        /// missing, unreadable or has no entries.
        /// </summary>
        private long size = 0;

        /// <summary>
        /// Entries of MailboxManagerInfo that pair a lower-cased mailbox address with its size;
        /// written to and read from domain.cfg.
        /// </summary>
        private ArrayList mailboxManagerInfoList = new ArrayList();

        private object usersLock = new object();
        private object domainSettingsLockObj = new object();
        private object addressesLockObj = new object();
        private object configFileLockObj = new object();

        #endregion

        #region Public Member Accessors
        public ArrayList UsersArr
        {
            // Loads every user the first time, then hands out a copy taken under the list lock, so
            // callers can iterate while other threads add or remove users.
            get 
            {
                if (!allUsersLoaded)
                    LoadAllUsers();
                lock (usersArr.SyncRoot)
                    return (ArrayList)usersArr.Clone();
            }
        }

        public int UserCount
        {
            // Counts the users known from the address table without loading any of them.
            get { return usersArr.Count; }
        }

        public ArrayList AliasArr
        {
            // Same lazy full load as UsersArr, for aliases; the caller gets a shallow copy.
            get
            {
                if (!allAliasesLoaded)
                    LoadAllAliases();
                return (ArrayList)aliasArr.Clone();
            }
        }

        public int AliasCount
        {
            get { return aliasArr.Count; }
        }

        public ArrayList MailingListArr
        {
            get { return (ArrayList)listArr.Clone(); }
        }

        public int MailingListCount
        {
            get { return listArr.Count; }
        }

        public string Path
        {
            get{return directory;}
            set{directory = value;}
        }

        public long Size
        {
            get { return size; }
        }

        public string MainDomainAdminEmail
        {
            // Gives an empty string when no admin is set; otherwise the admin name joined to the
            // domain name with '@'.
            get
            {
                string tempuser = settings.mainDomainAdmin.Trim();
                return (tempuser.Length == 0) ? "" : String.Format("{0}@{1}", tempuser, name);
            }
        }
        #endregion
        #region Public Domain Methods

        /// <summary>
        /// Records the size of one mailbox and recomputes the domain size from scratch. With
        /// entries a=100 and b=50, updating b to 70 gives 170; a new mailbox c of 30 is appended,
        /// giving 200. Unknown users are ignored, and the size file is rewritten after each update.
        /// </summary>
        public void UpdateMailboxManagerSize(string mailboxAddress, long mailboxSize)
        {
            if (!UserExists(mailboxAddress))
                return;

            // Entries are matched by exact string, so the address is normalised first; DeleteUser
            // builds its lookup key the same way.
            mailboxAddress = mailboxAddress.Trim().ToLower();

            long tempsize = 0;
            bool addItem = true;

            lock (mailboxManagerInfoList.SyncRoot)
            {
                foreach (MailboxManagerInfo tempMgrInfo in mailboxManagerInfoList)
                {
                    if (tempMgrInfo.Name == mailboxAddress)
                    {
                        tempMgrInfo.Size = mailboxSize;
                        addItem = false;
                    }
                    tempsize += tempMgrInfo.Size;
                }

                if (addItem)
                {
                    mailboxManagerInfoList.Add(new MailboxManagerInfo(mailboxAddress, mailboxSize));
                    tempsize += mailboxSize;
                }

                size = tempsize;
            }

            SaveConfig();
        }
        
        /// <summary>
        /// Writes domain.cfg as a fixed Int64 header, an Int32 entry count, then for each entry a
        /// length-prefixed name and an Int64 size. FileMode.Create truncates any earlier file;
        /// write errors are swallowed and the old in-memory state stays.
        /// </summary>
        private void SaveConfig()
        {
            string configFile = System.IO.Path.Combine(directory, "domain.cfg");
            Stream outputStream = null;
            BinaryWriter bw = null;

            try
            {
                lock (mailboxManagerInfoList.SyncRoot)
                {
                        outputStream = new BufferedStream(new FileStream(configFile, FileMode.Create, FileAccess.Write, FileShare.None));
                        bw = new BinaryWriter(outputStream);
                        // LoadConfig reads this value back and discards it without checking it.
                        bw.Write(1144920696791929707);
                        bw.Write(mailboxManagerInfoList.Count);

                        for (int i = 0; i < mailboxManagerInfoList.Count; i++)
                        {
                            bw.Write(((MailboxManagerInfo)mailboxManagerInfoList[i]).Name);
                            bw.Write(((MailboxManagerInfo)mailboxManagerInfoList[i]).Size);
                        }
                }
            }
            catch { }
            finally
            {
                if (bw != null)
                    bw.Close();
                if (outputStream != null)
                    outputStream.Close();
            }
        }

        /// <summary>
        /// Reads domain.cfg in the layout SaveConfig writes and rebuilds mailboxManagerInfoList and
        /// size from it. Entries for mailboxes that no longer exist are dropped and do not count
        /// toward size, so the next SaveConfig leaves them out.
        /// </summary>
        private void LoadConfig()
        {
            Stream inputStream = null;
            int count = 0;
            BinaryReader br = null;
            string configFile = System.IO.Path.Combine(directory, "domain.cfg");
            string tempMailboxAddress;
            long tempMailboxSize;
            long tempDomainSize = 0;

            try
            {
                lock (mailboxManagerInfoList.SyncRoot)
                {
                        inputStream = new BufferedStream(new FileStream(configFile, FileMode.Open, FileAccess.Read));
                        br = new BinaryReader(inputStream);

                        br.ReadInt64();
                        count = br.ReadInt32();
                        // An empty file leaves the size unknown (-1) rather than zero.
                        if (count == 0)
                            size = -1;

                        for (int i = 0; i < count; i++)
                        {
                            tempMailboxAddress = br.ReadString();
                            tempMailboxSize = br.ReadInt64();

                            if (UserExists(tempMailboxAddress))
                            {
                                mailboxManagerInfoList.Add(new MailboxManagerInfo(tempMailboxAddress, tempMailboxSize));
                                tempDomainSize += tempMailboxSize;
                            }
                        }
                        if (count != 0)
                            size = tempDomainSize;
                }
            }
            catch
            {
                // A missing file, a short read or any other failure also marks the size as
                // unknown; entries added before the failure stay in the list.
                size = -1;
            }
            finally
            {
                if (br != null)
                {
                    br.Close();
                    br = null;
                }
                if (inputStream != null)
                    inputStream.Close();
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Builds the domain from already loaded datasets. Each nullable config column falls back
        /// to DomainSettings.defaultSettings. Address rows become User, Alias or List objects, and
        /// LoadConfig runs last because it checks each stored mailbox against usersHash.
        /// </summary>
        public Domain(string name, string rootDirectory, DomainConfigDataSet domainConfigDS, AddressesDataSet addressesDS)
        {
            this.name = name;
            this.directory = rootDirectory;
            allUsersLoaded = false; // do not autoload the users

            if (domainConfigDS.DomainConfig.Rows.Count > 0)
            {
                DomainConfigDataSet.DomainConfigRow domainConfigRow = domainConfigDS.DomainConfig[0];

                // Reading this column can throw, for example when it holds no value; the setting
                // then keeps its prior value.
                try
                {
                    settings.isSmtpAuthRequired = domainConfigRow.isSmtpAuthenticationRequired;
                }
                catch
                {
                }
                if (domainConfigRow.IsisEnabledNull())
                    settings.isEnabled = true;
                else
                    settings.isEnabled = domainConfigRow.isEnabled;
                if (domainConfigRow.IsmaxMailboxSizeNull())
                    settings.maxMailboxSize = DomainSettings.defaultSettings.maxMailboxSize;
                else
                    settings.maxMailboxSize = domainConfigRow.maxMailboxSize;
                if (domainConfigRow.IsmaxMessageSizeNull())
                    settings.maxMessageSize = DomainSettings.defaultSettings.maxMessageSize;
                else
                    settings.maxMessageSize = domainConfigRow.maxMessageSize;
                if (domainConfigRow.IsmaxMessagesNull())
                    settings.maxMessages = DomainSettings.defaultSettings.maxMessages;
                else
                    settings.maxMessages = domainConfigRow.maxMessages;
                if (domainConfigRow.IsmaxRecipientsNull())
                    settings.maxRecipients = DomainSettings.defaultSettings.maxRecipients;
                else
                    settings.maxRecipients = domainConfigRow.maxRecipients;
                if (domainConfigRow.IsmaxSizeNull())
                    settings.maxSize = DomainSettings.defaultSettings.maxSize;
                else
                    settings.maxSize = domainConfigRow.maxSize;
                if (domainConfigRow.IsmaxDomainAliasesNull())
                    settings.maxDomainAliases = DomainSettings.defaultSettings.maxDomainAliases;
                else
                    settings.maxDomainAliases = domainConfigRow.maxDomainAliases;
                if (domainConfigRow.IsmaxUsersNull())
                    settings.maxUsers = DomainSettings.defaultSettings.maxUsers;
                else
                    settings.maxUsers = domainConfigRow.maxUsers;
                if (domainConfigRow.IsmaxAliasesNull())
                    settings.maxAliases = DomainSettings.defaultSettings.maxAliases;
                else
                    settings.maxAliases = domainConfigRow.maxAliases;
                if (domainConfigRow.IsmaxListsNull())
                    settings.maxLists = DomainSettings.defaultSettings.maxLists;
                else
                    settings.maxLists = domainConfigRow.maxLists;
                if (domainConfigRow.IsserverIPNull())
                    settings.serverIP = DomainSettings.defaultSettings.serverIP;
                else
                    settings.serverIP = domainConfigRow.serverIP;
                if (domainConfigRow.IssmtpPortNull())
                    settings.smtpPort = DomainSettings.defaultSettings.smtpPort;
                else
                    settings.smtpPort = domainConfigRow.smtpPort;
                if (domainConfigRow.IsaltSmtpPortNull())
                    settings.altSmtpPort = DomainSettings.defaultSettings.altSmtpPort;
                else
                    settings.altSmtpPort = domainConfigRow.altSmtpPort;
                if (domainConfigRow.IspopPortNull())
                    settings.popPort = DomainSettings.defaultSettings.popPort;
                else
                    settings.popPort = domainConfigRow.popPort;
                if (domainConfigRow.IsimapPortNull())
                    settings.imapPort = DomainSettings.defaultSettings.imapPort;
                else
                    settings.imapPort = domainConfigRow.imapPort;
                if (domainConfigRow.IsmainDomainAdminNull())
                    settings.mainDomainAdmin = DomainSettings.defaultSettings.mainDomainAdmin;
                else
                    settings.mainDomainAdmin = domainConfigRow.mainDomainAdmin;
                if (domainConfigRow.IscatchAllNull())
                    settings.catchAll = DomainSettings.defaultSettings.catchAll;
                else
                    settings.catchAll = domainConfigRow.catchAll;

                if (domainConfigRow.IslistCommandAddressNull())
                    settings.listCommandAddress = DomainSettings.defaultSettings.listCommandAddress;
                else
                    settings.listCommandAddress = domainConfigRow.listCommandAddress;
                // A blank command address is replaced by a fixed default name, so it is never
                // empty after loading.
                if (settings.listCommandAddress.Trim().Length == 0)
                    settings.listCommandAddress = "stserv";

                if (domainConfigRow.IsshowDomainAliasMenuNull())
                    settings.showDomainAliasMenu = DomainSettings.defaultSettings.showDomainAliasMenu;
                else
                    settings.showDomainAliasMenu = domainConfigRow.showDomainAliasMenu;
                if (domainConfigRow.IsshowListMenuNull())
                    settings.showListMenu = DomainSettings.defaultSettings.showListMenu;
                else
                    settings.showListMenu = domainConfigRow.showListMenu;
                if (domainConfigRow.IsshowSpamMenuNull())
                    settings.showSpamMenu = DomainSettings.defaultSettings.showSpamMenu;
                else
                    settings.showSpamMenu = domainConfigRow.showSpamMenu;
                if (domainConfigRow.IsshowStatMenuNull())
                    settings.showStatMenu = DomainSettings.defaultSettings.showStatMenu;
                else
                    settings.showStatMenu = domainConfigRow.showStatMenu;
                if (domainConfigRow.IsshowContentFilteringMenuNull())
                    settings.showContentFilteringMenu = DomainSettings.defaultSettings.showContentFilteringMenu;
                else
                    settings.showContentFilteringMenu = domainConfigRow.showContentFilteringMenu;

                // IP access, content filters and spam checks are loaded only when a config row
                // exists; otherwise settings keeps its initial values.
                LoadIpAccess(domainConfigDS);
                LoadContentFilters(domainConfigDS);
                LoadSpamChecks(domainConfigDS);
            }


            // The row type is compared case-insensitively and unknown types are skipped. A
            // duplicate key makes Hashtable.Add throw before the ArrayList.Add, so the duplicate
            // is left out of both tables and loading continues.
            foreach(AddressesDataSet.AddressRow addressRow in addressesDS.Address.Rows)
            {
                try
                {
                    string newDirectory;
                    User newUser;
                    Alias newAlias;
                    List newList;
                    switch (addressRow.type.ToUpper())
                    {
                        case "MAILBOX":
                            newDirectory = GetUserDirectory(addressRow.name);
                            newUser = new User(newDirectory, addressRow.name);
                            usersHash.Add(newUser.GetHashKey(), newUser);
                            usersArr.Add(newUser);
                            break;
                        case "ALIAS":
                            newDirectory = GetAliasDirectory(addressRow.name);
                            newAlias = new Alias(addressRow.name, newDirectory);
                            aliasHash.Add(newAlias.GetHashKey(), newAlias);
                            aliasArr.Add(newAlias);
                            break;
                        case "LIST":
                            newDirectory = GetListDirectory(addressRow.name);
                            newList = new List(newDirectory, addressRow.name);
                            listHash.Add(newList.GetHashKey(), newList);
                            listArr.Add(newList);
                            break;
                    }
                }
                catch { }

            }

            LoadConfig();
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Upper-casing makes lookups of domains case-insensitive; the static GetHashKey gives the
        /// same key from a bare name.
        /// </summary>
        public string GetHashKey()
        {
            return name.ToUpper();
        }

        /// <summary>
        /// Adds one message of messageSize bytes to both the domain totals and the sender's own
        /// counters. The address is reduced to its local part, so "Bob@dom" and "bob" share the key
        /// "bob".
        /// </summary>
        public void LogMessageTraffic(string address, int messageSize, bool incoming, int count)
        {
            StatData traffic;
            string addr = StripUserName(address);
            string hash = addr.ToLower();

            lock (trafficStats)
            {
                if (incoming)
                {
                    trafficStats.bytesReceived += messageSize;
                    trafficStats.messagesReceived ++;
                }
                else
                {
                    trafficStats.bytesSent += messageSize;
                    trafficStats.messagesSent ++;
                }
            }

            // The per-sender entry is found or created under the table lock, but updated under its
            // own lock, so WriteStats can flush one entry while another is being counted.
            lock (statsHash.SyncRoot)
            {
                if (statsHash.Contains(hash))
                    traffic = (StatData)statsHash[hash];
                else
                {
                    traffic = new StatData();
                    statsHash[hash] = traffic;
                }
            }

            lock (traffic)
            {
                if (incoming)
                {
                    traffic.bytesReceived += messageSize;
                    traffic.messagesReceived++;
                }
                else
                {
                    traffic.bytesSent += messageSize;
                    traffic.messagesSent++;
                }
            }

            // A System.Timers.Timer stays enabled after its first start, so the handler is
            // attached and the timer started only on the first logged message.
            if (!statWriteTimer.Enabled)
            {
                statWriteTimer.Elapsed += new System.Timers.ElapsedEventHandler(WriteStats);
                statWriteTimer.Start();
            }
        }

        /// <summary>
        /// Flushes the domain totals to the domain directory and then each non-empty sender entry
        /// to Stats\&lt;local part&gt;, resetting each counter right after it is written. A failure
        /// on one entry is swallowed and leaves that entry's counts in place for the next flush.
        /// </summary>
        public void WriteStats()
        {
            if (!trafficStats.IsEmpty)
            {
                try
                {
                    lock (trafficStats)
                    {
                        StatWriter sw = new StatWriter(directory);
                        // Message counts are narrowed to int for the writer.
                        sw.MessagesReceived(trafficStats.bytesReceived, (int)trafficStats.messagesReceived);
                        sw.MessagesSent(trafficStats.bytesSent, (int)trafficStats.messagesSent);
                        trafficStats.Reset();
                    }
                }
                catch { }

                string addr;
                string fileDir;
                lock (statsHash.SyncRoot)
                {
                    foreach (string hash in statsHash.Keys)
                    {
                        try
                        {
                            addr = StripUserName(hash);
                            StatData traffic = (StatData)statsHash[hash];
                            if (!traffic.IsEmpty)
                            {
                                fileDir = System.IO.Path.Combine(Path, String.Format("Stats\\{0}", addr));

                                lock (traffic)
                                {
                                    StatWriter sw = new StatWriter(fileDir);
                                    sw.MessagesReceived(traffic.bytesReceived, (int)traffic.messagesReceived);
                                    sw.MessagesSent(traffic.bytesSent, (int)traffic.messagesSent);
                                    traffic.Reset();
                                }
                            }

                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback; runs on a thread-pool thread, so it relies on the same locks as
        /// LogMessageTraffic.
        /// </summary>
        private void WriteStats(object sender, System.Timers.ElapsedEventArgs eea)
        {
            WriteStats();
        }

        /// <summary>
        /// Returns the part before '@' only when there is exactly one '@': "bob@dom" gives "bob",
        /// while "bob" and "a@b@c" come back whole, trimmed.
        /// </summary>
        private string StripUserName(string emailAddress)
        {
            string[] addrParts = emailAddress.Split(new char[] { '@' });

            if (addrParts.Length != 2)
                return emailAddress.Trim();
            return addrParts[0].Trim();
        }

        /// <summary>
        /// Doubles single quotes so a name can sit inside a quoted DataTable.Select literal;
        /// "o'neil" becomes "o''neil".
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return (value == null) ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Creates a mailbox and returns false if the name is already taken by any address type, if
        /// User.Create fails or if any step throws. The on-disk user is created before its address
        /// row is saved, and the in-memory tables change only after the save succeeds.
        /// </summary>
        public bool AddUser(string userName, string firstName, string lastName, string password, SecurityFlags securityFlags, bool lockPassword)
        {
            User newUser = null;
            DataRow[] addressRows;

            string userDirectory = GetUserDirectory(userName);

            AddressesDataSet ds = DataManager.GetAddressesDataSet(directory);

            try
            {
                lock (addressesLockObj)
                {
                    // The check spans every address type, so a mailbox cannot share a name with an
                    // alias or a list.
                    addressRows = ds.Address.Select(String.Format("name = '{0}'", EscapeFilterValue(userName)));
                    if (addressRows.Length > 0)
                        return false;
                    if (!User.Create(userDirectory, userName, firstName, lastName, password, securityFlags, lockPassword, out newUser))
                        return false;

                    AddressesDataSet.AddressRow newRow = ds.Address.NewAddressRow();
                    newRow.name = userName;
                    newRow.type = "mailbox";
                    ds.Address.AddAddressRow(newRow);
                    DataManager.Save(ds, directory);

                    lock (usersArr.SyncRoot)
                        usersArr.Add(newUser);
                    usersHash.Add(newUser.GetHashKey(), newUser);



                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes a mailbox from the memory tables, the address dataset and the disk, and deletes
        /// its whole directory tree. It then drops its size entry and recomputes the domain size.
        /// Unknown names return without change.
        /// </summary>
        public void DeleteUser(string userName)
        {
            User delUser = null;
            DataRow[] addressRows = null;
            string delUserDirectory = "";

            if (!GetUser(userName, out delUser))
                return;

            lock (addressesLockObj)
            {
                AddressesDataSet ds = DataManager.GetAddressesDataSet(directory);
                addressRows = ds.Address.Select(String.Format("name = '{0}' and type = 'mailbox'", EscapeFilterValue(userName)));

                usersHash.Remove(User.GetHashKey(userName));

                lock (usersArr.SyncRoot)
                {
                    for (int i = 0; i < usersArr.Count; i++)
                    {
                        if (userName.ToUpper() == ((User)usersArr[i]).UserName.ToUpper())
                        {
                            usersArr.RemoveAt(i);
                            break;
                        }
                    }
                }

                foreach (DataRow row in addressRows)
                {
                    AddressesDataSet.AddressRow addressRow = (AddressesDataSet.AddressRow)row;
                    ds.Address.RemoveAddressRow(addressRow);
                }

                DataManager.Save(ds, directory);

                delUserDirectory = GetUserDirectory(userName);

                if (Directory.Exists(delUserDirectory))
                    Directory.Delete(delUserDirectory, true);
            }

            // The size entry is keyed by the full lower-cased address, matching
            // UpdateMailboxManagerSize. With entries a=100 and b=50, deleting a leaves size 50; if
            // no entry matches, size is left unchanged.
            long newsize = 0;
            string emailAddress = String.Format("{0}@{1}", userName.Trim(), name).Trim().ToLower();
            int removeIndex = -1;
            MailboxManagerInfo temp;
            
            lock (mailboxManagerInfoList.SyncRoot)
            {
                for (int i = 0; i < mailboxManagerInfoList.Count; i++)
                {
                    temp = (MailboxManagerInfo)mailboxManagerInfoList[i];
                    if (temp.Name == emailAddress)
                        removeIndex = i;
                    else
                        newsize += temp.Size;
                }

                if (removeIndex != -1)
                {
                    mailboxManagerInfoList.RemoveAt(removeIndex);
                    size = newsize;
                }
            }
        }

        /// <summary>
        /// Looks up by the case-insensitive hash key and loads the user on first access, so a
        /// returned user is always loaded.
        /// </summary>
        public bool GetUser(string userName, out User user)
        {
            string hash = User.GetHashKey(userName);
            user = null;

            if (!usersHash.Contains(hash))
                return false;

            user = (User)usersHash[hash];
            if (!user.IsLoaded)
                user.Load();
            return true;
        }

        /// <summary>
        /// Loads each not-yet-loaded user under the list lock and then marks the domain as fully
        /// loaded, so UsersArr skips this on later reads.
        /// </summary>
        private void LoadAllUsers()
        {
            User user = null;

            lock (usersArr.SyncRoot)
            {
                for (int i = 0; i < usersArr.Count; i++)
                {
                    user = (User)usersArr[i];
                    if (!user.IsLoaded)
                        user.Load();
                }
            }
            allUsersLoaded = true;
        }

        /// <summary>
        /// Prefix search: a trailing '%' is added when missing, so "jo" matches "john". Only names
        /// that also exist in usersHash are returned, as the shared User objects.
        /// </summary>
        public ArrayList ListUsers(string searchStr)
        {
            ArrayList returnList = new ArrayList();

            if( !searchStr.EndsWith("%") )
                searchStr += "%";

            lock (addressesLockObj)
            {
                AddressesDataSet ds = DataManager.GetAddressesDataSet(directory);
                DataRow[] addrs = ds.Address.Select(String.Format("name like '{0}' and type = 'mailbox'", EscapeFilterValue(searchStr)));

                foreach (DataRow row in addrs)
                {
                    string tempName = ((AddressesDataSet.AddressRow)row).name;
                    string hashKey = User.GetHashKey(tempName);
                    if (usersHash.Contains(hashKey))
                        returnList.Add(usersHash[hashKey]);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Rebuilds the stored config from the current settings: the single config row and the
        /// content filter, IP access and spam check tables are cleared and refilled, then saved
        /// under the settings lock.
        /// </summary>
        public void SaveSettings()
        {
            DomainConfigDataSet ds = DataManager.GetDomainConfigDataSet(directory);

            DomainConfigDataSet.DomainConfigRow newSettingsRow = ds.DomainConfig.NewDomainConfigRow();
            newSettingsRow.isEnabled = settings.isEnabled;
            newSettingsRow.maxMailboxSize = settings.maxMailboxSize;
            newSettingsRow.maxMessages = settings.maxMessages;
            newSettingsRow.maxMessageSize = settings.maxMessageSize;
            newSettingsRow.maxRecipients = settings.maxRecipients;
            newSettingsRow.maxSize = settings.maxSize;
            newSettingsRow.maxAliases = settings.maxAliases;
            newSettingsRow.maxUsers = settings.maxUsers;
            newSettingsRow.maxLists = settings.maxLists;
            newSettingsRow.serverIP = settings.serverIP;
            newSettingsRow.smtpPort = settings.smtpPort;
            newSettingsRow.altSmtpPort = settings.altSmtpPort;
            newSettingsRow.popPort = settings.popPort;
            newSettingsRow.imapPort = settings.imapPort;
            newSettingsRow.mainDomainAdmin = settings.mainDomainAdmin;
            newSettingsRow.catchAll = settings.catchAll;
            newSettingsRow.showDomainAliasMenu = settings.showDomainAliasMenu;
            newSettingsRow.showListMenu = settings.showListMenu;
            newSettingsRow.showSpamMenu = settings.showSpamMenu;
            newSettingsRow.showStatMenu = settings.showStatMenu;
            newSettingsRow.showContentFilteringMenu = settings.showContentFilteringMenu;
            newSettingsRow.maxDomainAliases = settings.maxDomainAliases;
            newSettingsRow.listCommandAddress = settings.listCommandAddress;
            newSettingsRow.isSmtpAuthenticationRequired = settings.isSmtpAuthRequired;
            
            ds.DomainConfig.Rows.Clear();
            ds.DomainConfig.AddDomainConfigRow(newSettingsRow);

            ds.ContentFilters.Clear();
            foreach (ContentFilter filter in settings.contentFilters)
            {
                DomainConfigDataSet.ContentFiltersRow row = ds.ContentFilters.NewContentFiltersRow();
                row.action = filter.action.ToString();
                row.type = filter.type.ToString();
                row.field = filter.field.ToString();
                row.searchString = filter.searchString;
                row.threshold = filter.threshold;
                row.actionArgument = filter.action.target;
                ds.ContentFilters.AddContentFiltersRow(row);
            }

            ds.IPAccessList.Clear();
            foreach (IPAccess ipAccess in settings.ipAccessList)
            {
                DomainConfigDataSet.IPAccessListRow row = ds.IPAccessList.NewIPAccessListRow();
                row.address = ipAccess.ip;
                row.type = ipAccess.type.ToString();
                ds.IPAccessList.AddIPAccessListRow(row);
            }


            ds.SpamChecks.Clear();
            foreach (SpamFilter filter in settings.spamFilters)
            {
                DomainConfigDataSet.SpamChecksRow filterRow = ds.SpamChecks.NewSpamChecksRow();

                filterRow.name = filter.check.name;
                filterRow.weight = filter.weight;
                ds.SpamChecks.AddSpamChecksRow(filterRow);
            }

            lock (domainSettingsLockObj)
            {
                DataManager.Save(ds, directory);
            }
        }

        /// <summary>
        /// Types match case-insensitively; rows of other types and rows that throw are skipped.
        /// Each entry goes both to the access manager and to ipAccessList, which SaveSettings
        /// writes back.
        /// </summary>
        private void LoadIpAccess(DomainConfigDataSet domainConfigDS)
        {
            string typeUpper;
            lock (domainSettingsLockObj)
            {
                foreach (DomainConfigDataSet.IPAccessListRow ipAccessRow in domainConfigDS.IPAccessList.Rows)
                {
                    typeUpper = ipAccessRow.type.ToUpper();
                    try
                    {
                        if (typeUpper == "WHITELIST")
                        {
                            settings.accessManager.AddToWhiteList(ipAccessRow.address);
                            settings.ipAccessList.Add(new IPAccess(ipAccessRow.address, IPAccessType.WhiteList));
                        }
                        else if (typeUpper == "BLACKLIST")
                        {
                            settings.accessManager.AddToBlackList(ipAccessRow.address);
                            settings.ipAccessList.Add(new IPAccess(ipAccessRow.address, IPAccessType.BlackList));
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Rows that fail to build a ContentFilter are skipped, and the settings array is replaced
        /// as a whole.
        /// </summary>
        private void LoadContentFilters(DomainConfigDataSet domainConfigDS)
        {
            ArrayList filters = new ArrayList();
            lock (domainSettingsLockObj)
            {
                foreach (DomainConfigDataSet.ContentFiltersRow filterRow in domainConfigDS.ContentFilters.Rows)
                {
                    try
                    {
                        filters.Add(new ContentFilter(filterRow.searchString, filterRow.threshold, filterRow.field, filterRow.type, filterRow.action, filterRow.actionArgument));
                    }
                    catch { }
                }
            }
            settings.contentFilters = (ContentFilter[])filters.ToArray(typeof(ContentFilter));
        }

        private void LoadSpamChecks(DomainConfigDataSet domainConfigDS)
        {
            ArrayList spamFilters = new ArrayList();
            lock (domainSettingsLockObj)
            {
                foreach (DomainConfigDataSet.SpamChecksRow filterRow in domainConfigDS.SpamChecks.Rows)
                {
                    try
                    {
                        // Each check is rebuilt from its stored name and weight alone, with an
                        // empty second argument.
                        spamFilters.Add(new SpamFilter(new SpamCheck(filterRow.name, ""), filterRow.weight));
                    }
                    catch { }
                }
            }
            settings.spamFilters = (SpamFilter[])spamFilters.ToArray(typeof(SpamFilter));
        }

        /// <summary>
        /// Creates an alias under the same rules as AddUser: the name must be unused by any address
        /// type, the on-disk alias is created before its row is saved, and any failure returns
        /// false.
        /// </summary>
        public bool AddAlias(string name, ArrayList aliasList)
        {
            Alias newAlias = null;
            try
            {
                DataRow[] aliasRows;

                lock (addressesLockObj)
                {
                    AddressesDataSet ds = DataManager.GetAddressesDataSet(directory);
                    aliasRows = ds.Address.Select(String.Format("name = '{0}'", EscapeFilterValue(name)));
                    if (aliasRows.Length > 0)
                        return false;
                    if (!Alias.Create(GetAliasDirectory(name), name, aliasList, out newAlias))
                        return false;

                    AddressesDataSet.AddressRow newRow = ds.Address.NewAddressRow();
                    newRow.name = name;
                    newRow.type = "alias";
                    ds.Address.AddAddressRow(newRow);

                    DataManager.Save(ds, directory);

                    aliasArr.Add(newAlias);
                    aliasHash.Add(newAlias.GetHashKey(), newAlias);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void UpdateAlias(string name, ArrayList updatedAliasList)
        {
            // Case-insensitive scan; if several aliases match, the last one wins. An unknown name
            // throws.
            Alias alias = null;
            foreach (Alias thisAlias in aliasArr)
                if (thisAlias.Name.ToUpper() == name.ToUpper())
                    alias = thisAlias;

            if (alias == null)
                throw new Exception("Alias '" + name + "' does not exist");
            // Loaded first: a later first Load would append the stored addresses to the new list.
            alias.Load();
            alias.AliasList = updatedAliasList;
            alias.Save();
        }

        /// <summary>
        /// Removes an alias from both in-memory tables and the address dataset, saves, and then
        /// deletes its directory tree; unknown names return without change.
        /// </summary>
        public void DeleteAlias(string name)
        {
            Alias delAlias = null;
            DataRow[] aliasRows = null;
            string delAliasDirectory = "";

            if (!GetAlias(name, out delAlias))
                return;

            lock (addressesLockObj)
            {
                AddressesDataSet ds = DataManager.GetAddressesDataSet(directory);

                aliasRows = ds.Address.Select(String.Format("name = '{0}' and type = 'alias'", EscapeFilterValue(name)));

                aliasHash.Remove(Alias.GetHashKey(name));

                for (int i = 0; i < aliasArr.Count; i++)
                {
                    if (name.ToUpper() == ((Alias)aliasArr[i]).Name.ToUpper())
                    {
                        aliasArr.RemoveAt(i);
                        break;
                    }
                }

                foreach (DataRow row in aliasRows)
                {
                    AddressesDataSet.AddressRow aliasRow = (AddressesDataSet.AddressRow)row;
                    ds.Address.RemoveAddressRow(aliasRow);
                }

                DataManager.Save(ds, directory);

                delAliasDirectory = GetAliasDirectory(name);

                if (Directory.Exists(delAliasDirectory))
                    Directory.Delete(delAliasDirectory, true);
            }

        }

        /// <summary>
        /// Like GetUser, loads the alias on first access.
        /// </summary>
        public bool GetAlias(string name, out Alias alias)
        {
            string hash = Alias.GetHashKey(name);
            alias = null;

            if (!aliasHash.Contains(hash))
                return false;

            alias = (Alias)aliasHash[hash];
            if (!alias.IsLoaded)
                alias.Load();
            return true;
        }

        /// <summary>
        /// Unlike UsersArr, AliasArr reads the list without taking this lock.
        /// </summary>
        private void LoadAllAliases()
        {
            Alias alias = null;

            lock (aliasArr.SyncRoot)
            {
                for (int i = 0; i < aliasArr.Count; i++)
                {
                    alias = (Alias)aliasArr[i];
                    if (!alias.IsLoaded)
                        alias.Load();
                }
            }

            allAliasesLoaded = true;
        }

        /// <summary>
        /// Prefix search over alias rows, with the same trailing '%' rule and in-memory filter as
        /// ListUsers.
        /// </summary>
        public ArrayList ListAlias(string searchStr)
        {
            ArrayList returnList = new ArrayList();

            if (!searchStr.EndsWith("%"))
                searchStr += "%";

            lock (addressesLockObj)
            {
                AddressesDataSet ds = DataManager.GetAddressesDataSet(directory);
                DataRow[] aliases = ds.Address.Select(String.Format("name like '{0}' and type = 'alias'", EscapeFilterValue(searchStr)));

                foreach (DataRow row in aliases)
                {
                    string tempName = ((AddressesDataSet.AddressRow)row).name;
                    string hashKey = Alias.GetHashKey(tempName);

                    if (aliasHash.Contains(hashKey))
                        returnList.Add(aliasHash[hashKey]);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Creates a mailing list under the same rules as AddUser; the domain name is passed so the
        /// list knows which domain it belongs to.
        /// </summary>
        public bool AddList(string name, string moderator, string description)
        {
            List newList = null;
            try
            {
                DataRow[] listRows;

                lock (addressesLockObj)
                {
                    AddressesDataSet ds = DataManager.GetAddressesDataSet(directory);
                    listRows = ds.Address.Select(String.Format("name = '{0}'", EscapeFilterValue(name)));
                    if (listRows.Length > 0)
                        return false;
                    if (!List.Create(GetListDirectory(name), name, this.name, moderator, description, out newList))
                        return false;

                    AddressesDataSet.AddressRow newRow = ds.Address.NewAddressRow();
                    newRow.name = name;
                    newRow.type = "list";
                    ds.Address.AddAddressRow(newRow);

                    DataManager.Save(ds, directory);

                    listArr.Add(newList);
                    listHash.Add(newList.GetHashKey(), newList);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes a list from both tables and the address dataset, saves, and deletes its
        /// directory tree; the scan compares upper-cased names.
        /// </summary>
        public void DeleteList(string name)
        {
            List delList = null;
            DataRow[] listRows = null;
            string listName = name.ToUpper();
            string delListDirectory = "";

            if (!GetList(name, out delList))
                return;

            lock (addressesLockObj)
            {
                AddressesDataSet ds = DataManager.GetAddressesDataSet(directory);

                listRows = ds.Address.Select(String.Format("name = '{0}' and type = 'list'", EscapeFilterValue(name)));

                listHash.Remove(List.GetHashKey(name));

                for (int i = 0; i < listArr.Count; i++)
                {
                    if (listName == ((List)listArr[i]).name.ToUpper())
                    {
                        listArr.RemoveAt(i);
                        break;
                    }
                }

                foreach (DataRow row in listRows)
                {
                    AddressesDataSet.AddressRow listRow = (AddressesDataSet.AddressRow)row;
                    ds.Address.RemoveAddressRow(listRow);
                }

                DataManager.Save(ds, directory);

                delListDirectory = GetListDirectory(name);

                if (Directory.Exists(delListDirectory))
                    Directory.Delete(delListDirectory, true);
            }
        }

        /// <summary>
        /// Unlike GetUser and GetAlias, the list is returned without being loaded.
        /// </summary>
        public bool GetList(string name, out List list)
        {
            string hash = List.GetHashKey(name);
            list = null;

            if (!listHash.Contains(hash))
                return false;

            list = (List)listHash[hash];

            return true;
        }

        /// <summary>
        /// Prefix search over list rows; the result is returned as a typed array instead of an
        /// ArrayList.
        /// </summary>
        public List[] ListMailingLists(string searchStr)
        {
            ArrayList returnList = new ArrayList();

            if (!searchStr.EndsWith("%"))
                searchStr += "%";

            lock (addressesLockObj)
            {
                AddressesDataSet ds = DataManager.GetAddressesDataSet(directory);
                DataRow[] lists = ds.Address.Select(String.Format("name like '{0}' and type = 'list'", EscapeFilterValue(searchStr)));

                foreach (DataRow row in lists)
                {
                    string tempName = ((AddressesDataSet.AddressRow)row).name;
                    string hashKey = List.GetHashKey(tempName);
                    if (listHash.Contains(hashKey))
                        returnList.Add(listHash[hashKey]);
                }
            }

            return (List[])returnList.ToArray(typeof(List));
        }

        /// <summary>
        /// Gives &lt;root&gt;\Users\&lt;name&gt;\ with a trailing separator; the alias and list
        /// helpers below follow the same pattern under Alias and Lists.
        /// </summary>
        public string GetUserDirectory(string userName)
        {
            return System.IO.Path.Combine(directory, String.Format("Users\\{0}\\", userName));
        }

        public string GetAliasDirectory(string aliasName)
        {
            return System.IO.Path.Combine(directory, String.Format("Alias\\{0}\\", aliasName));
        }

        public string GetListDirectory(string listName)
        {
            return System.IO.Path.Combine(directory, String.Format("Lists\\{0}\\", listName));
        }

        /// <summary>
        /// The name passes through Parser.StripUserName before it is hashed, so stored entries
        /// written as full addresses still match users keyed by name.
        /// </summary>
        private bool UserExists(string userName)
        {
            userName = Parser.StripUserName(userName);
            return usersHash.Contains(User.GetHashKey(userName));
        }
        #endregion
        #region Public Static Methods

        public static string GetHashKey(string domainName)
        {
            return domainName.ToUpper();
        }

        /// <summary>
        /// Creates the domain directory, writes a config file with a few fixed limits and an empty
        /// address list, and builds the Domain from those in-memory datasets. On any exception it
        /// returns false and newDomain stays null.
        /// </summary>
        public static bool Create(string name, string directory, out Domain newDomain)
        {
            newDomain = null;

            try
            {
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                DomainConfigDataSet domainConfigDS = new DomainConfigDataSet();
                DomainConfigDataSet.DomainConfigRow domainConfigRow = domainConfigDS.DomainConfig.NewDomainConfigRow();
                // Only these limits are set here; any column that reads as null falls back to
                // DomainSettings.defaultSettings in the constructor.
                domainConfigRow.maxMailboxSize = 100;
                domainConfigRow.maxMessageSize = 10;
                domainConfigRow.maxRecipients = 100;
                domainConfigRow.maxAliases = 100;
                domainConfigRow.maxUsers = 500;
                domainConfigDS.DomainConfig.AddDomainConfigRow(domainConfigRow);

                domainConfigDS.WriteXml(System.IO.Path.Combine(directory, "domainConfig.xml"));

                AddressesDataSet addressesDS = new AddressesDataSet();
                addressesDS.WriteXml(System.IO.Path.Combine(directory, "accountList.xml"));

                newDomain = new Domain(name, directory, domainConfigDS, addressesDS);

            }
            catch
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
