/*
 * Keeps one mailbox user's stored record: name, encoded password, role flags, quota, forward list,
 * mail settings, auto-responder and content filters. Load asks DataManager for the user
 * directory's UserDataSet and replaces the in-memory fields from its first rows. Save does the
 * reverse: it builds a new UserDataSet from the fields and hands it to DataManager.Save. Both run
 * under a per-instance lock. Create builds a user from arguments and saves it without ever calling
 * Load. Static and instance GetHashKey give the upper-cased name used as a case-insensitive key.
 */
using System;
using System.Collections;
using EvbeDex.ZallaLio.MailStore.DataSets;
using EvbeDex.ZallaLio.Utilities;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// A mailbox user. Its settings live in userConfig.xml in the user directory, which also holds
    /// the user's mailbox store (root.cfg and the folders). Hash keys are the upper-cased name, the
    /// same as Alias keys, so lookups ignore case.
    /// </summary>
    public class User
    {
        /// <summary>
        /// The key the converter's ZallaLioXmlWriter encodes passwords with; converted users only log in if
        /// the same key decodes them here.
        /// </summary>
        private const string passwordKey = "YOUR_PASSWORD_KEY";

        String userName = "";
        String directory = "";
        String password = "";
        ArrayList forwardList = new ArrayList();
        MailSettings settings = new MailSettings();
        /// <summary>
        /// Set to true at the end of Load, or by Create. If Load throws partway, this stays as it
        /// was, but any fields assigned before the throw remain changed.
        /// </summary>
        bool isLoaded = false;
        /// <summary>
        /// Serialises Load and Save on this instance only. Two User objects for the same directory
        /// do not share this lock.
        /// </summary>
        private object userLockObj = new object();

        public string firstName = "";
        public string lastName = "";
        public SecurityFlags securityFlags = new SecurityFlags();
        public bool lockPassword = false;
        /// <summary>
        /// In MB; 0 means no limit.
        /// </summary>
        public int maxMailboxSize = 0;

        public bool IsLoaded
        {
            get { return isLoaded; }
        }
        public String UserName
        {
            get { return userName; }
        }
        /// <summary>
        /// The user directory: the converter and CreateMailbox put root.cfg and the folders there,
        /// beside userConfig.xml.
        /// </summary>
        public String MailboxPath
        {
            get { return directory; }
        }
        /// <summary>
        /// The plain password; it is encoded only in the saved file.
        /// </summary>
        public String Password
        {
            get { return password; }
            set { password = value; }
        }
        public MailSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }
        /// <summary>
        /// The addresses mail is forwarded to, as strings.
        /// </summary>
        public ArrayList ForwardList
        {
            get { return forwardList; }
            set { forwardList = value; }
        }

        /// <summary>
        /// Reads nothing from disk. Fields keep their defaults until Load or Create fills them.
        /// </summary>
        public User(String directory, String userName)
        {
            this.directory = directory;
            this.userName = userName;
            isLoaded = false;
        }

        /// <summary>
        /// Reads userConfig.xml. A missing or unreadable file leaves the defaults; a password that
        /// cannot be decoded becomes empty.
        /// </summary>
        public void Load()
        {
            lock(userLockObj)
            {
                UserDataSet ds = DataManager.GetUserDataSet(directory);

                // Only the first UserConfig row is read. With no rows, the names, password, flags,
                // quota and lockPassword keep their current in-memory values.
                if (ds.UserConfig.Rows.Count > 0)
                {
                    UserDataSet.UserConfigRow row = ds.UserConfig[0];
                    firstName = row.firstName;
                    lastName = row.lastName;
                    // The stored password is decoded with the same key Save encodes with. Any
                    // exception from decoding leaves the password empty instead of failing the
                    // load.
                    try { password = Cryptography.DecodeFromBase64(0, passwordKey, row.password); }
                    catch { password = ""; }
                    // The converter writes "domainAdmin"; Save writes one or both role names.
                    string level = row.securityLevel.ToUpper();
                    // A substring test on the upper-cased level, so any combination Save writes
                    // round-trips. For example, "systemAdmin,domainAdmin" becomes
                    // "SYSTEMADMIN,DOMAINADMIN" and sets both flags, while "user" sets neither.
                    securityFlags = new SecurityFlags(level.IndexOf("SYSTEMADMIN") != -1, level.IndexOf("DOMAINADMIN") != -1);
                    maxMailboxSize = row.maxMailboxSize;
                    if (!row.IslockPasswordNull()) lockPassword = row.lockPassword;
                }

                // A new list is built and swapped in rather than appended to, so repeated loads do
                // not duplicate addresses. A list reference a caller obtained earlier is left
                // untouched.
                ArrayList forwards = new ArrayList();
                foreach (UserDataSet.ForwardListRow row in ds.ForwardList.Rows)
                    forwards.Add(row.address);
                forwardList = forwards;

                // Starting from a fresh MailSettings means any value absent from the file reverts
                // to the MailSettings default, not to what was in memory before.
                MailSettings mailSettings = new MailSettings();
                if (ds.UserSettings.Rows.Count > 0)
                {
                    // Only the first two columns are always there; the others keep the
                    // MailSettings defaults when missing, as in files written by the converter.
                    UserDataSet.UserSettingsRow row = ds.UserSettings[0];
                    mailSettings.deleteMailOnForward = row.deleteMailOnForward;
                    mailSettings.useAutoResponse = row.useAutoResponse;
                    if (!row.IsisEnabledNull()) mailSettings.isEnabled = row.isEnabled;
                    if (!row.IsreplyMessageIndicatorNull()) mailSettings.replyMessageIndicator = row.replyMessageIndicator;
                    if (!row.IssignatureNull()) mailSettings.signature = row.signature;
                    if (!row.IsembedRepliesNull()) mailSettings.embedReplies = row.embedReplies;
                    if (!row.IscomposeRowsNull()) mailSettings.composeRows = row.composeRows;
                    // Enum names are parsed case-insensitively, matching the ToString names Save
                    // writes. A name that matches no member throws, and the exception is not
                    // caught here, so it leaves Load.
                    if (!row.IssortByNull()) mailSettings.sortBy = (MessageSortingOptions)Enum.Parse(typeof(MessageSortingOptions), row.sortBy, true);
                    if (!row.IsfolderSortByNull()) mailSettings.folderSortBy = row.folderSortBy;
                    if (!row.IsfolderSortDescendingNull()) mailSettings.folderSortDescending = row.folderSortDescending;
                    if (!row.IssortDescendingNull()) mailSettings.sortDescending = row.sortDescending;
                    if (!row.IssaveCopyAsSentNull()) mailSettings.saveCopyAsSent = row.saveCopyAsSent;
                    if (!row.IsdeleteOptionNull()) mailSettings.deleteOption = (DeleteOptions)Enum.Parse(typeof(DeleteOptions), row.deleteOption, true);
                    if (!row.IsheaderDisplayNull()) mailSettings.headerDisplay = (HeaderDisplayOptions)Enum.Parse(typeof(HeaderDisplayOptions), row.headerDisplay, true);
                    if (!row.IsreplyToAddressNull()) mailSettings.replyToAddress = row.replyToAddress;
                    if (!row.IsmessagesPerPageNull()) mailSettings.messagesPerPage = row.messagesPerPage;
                    if (!row.IsautoExpungeNull()) mailSettings.autoExpunge = row.autoExpunge;
                    if (!row.IshideDeletedItemsNull()) mailSettings.hideDeletedItems = row.hideDeletedItems;
                    if (!row.IsmessagesPageRefreshRateNull()) mailSettings.messagesPageRefreshRate = row.messagesPageRefreshRate;
                    if (!row.IsallowForeignCharacterSetsNull()) mailSettings.allowForeignCharacterSets = row.allowForeignCharacterSets;
                }
                // Subject and body are read without a null check. Name and restriction are
                // optional and otherwise keep the defaults.
                if (ds.AutoResponders.Rows.Count > 0)
                {
                    UserDataSet.AutoRespondersRow row = ds.AutoResponders[0];
                    mailSettings.autoResponder.subject = row.subject;
                    mailSettings.autoResponder.body = row.body;
                    if (!row.IsnameNull()) mailSettings.autoResponder.name = row.name;
                    if (!row.IsrestrictionNull()) mailSettings.autoResponder.restriction = (AutoResponseRestrictionOptions)Enum.Parse(typeof(AutoResponseRestrictionOptions), row.restriction, true);
                }

                // As for the domain's filters, a row that does not parse is skipped.
                ArrayList filters = new ArrayList();
                // Each filter row is built independently. One that throws while constructing is
                // dropped and the rest still load.
                foreach (UserDataSet.ContentFiltersRow row in ds.ContentFilters.Rows)
                {
                    try
                    {
                        filters.Add(new ContentFilter(row.searchString, row.threshold, row.field, row.type, row.action, row.actionArgument));
                    }
                    catch { }
                }
                // An empty ContentFilters table yields an empty array, not null.
                mailSettings.contentFilters = (ContentFilter[])filters.ToArray(typeof(ContentFilter));
                settings = mailSettings;

                // Reached only after every step above succeeded.
                isLoaded = true;
            }
        }

        /// <summary>
        /// Writes everything Load reads to userConfig.xml, creating the directory if needed.
        /// </summary>
        public bool Save()
        {
            lock(userLockObj)
            {
                // A new dataset means the saved file holds exactly the in-memory state. Rows Load
                // ignored, such as extra UserConfig rows, are not carried over.
                UserDataSet ds = new UserDataSet();

                UserDataSet.UserConfigRow configRow = ds.UserConfig.NewUserConfigRow();
                configRow.firstName = firstName;
                configRow.lastName = lastName;
                configRow.userName = userName;
                // Only the saved copy is encoded; the Password property keeps the plain text.
                configRow.password = Cryptography.EncodeToBase64(0, passwordKey, password);
                // Writes the role names Load searches for. Both flags give
                // "systemAdmin,domainAdmin", neither gives "user".
                if (securityFlags.isSystemAdmin && securityFlags.isDomainAdmin)
                    configRow.securityLevel = "systemAdmin,domainAdmin";
                else if (securityFlags.isSystemAdmin)
                    configRow.securityLevel = "systemAdmin";
                else if (securityFlags.isDomainAdmin)
                    configRow.securityLevel = "domainAdmin";
                else
                    configRow.securityLevel = "user";
                configRow.maxMailboxSize = maxMailboxSize;
                configRow.lockPassword = lockPassword;
                ds.UserConfig.AddUserConfigRow(configRow);

                // Entries are cast to String by the foreach, so a non-string element in
                // ForwardList throws InvalidCastException here.
                foreach (String address in forwardList)
                {
                    UserDataSet.ForwardListRow forwardRow = ds.ForwardList.NewForwardListRow();
                    forwardRow.address = address;
                    ds.ForwardList.AddForwardListRow(forwardRow);
                }

                UserDataSet.UserSettingsRow settingsRow = ds.UserSettings.NewUserSettingsRow();
                settingsRow.deleteMailOnForward = settings.deleteMailOnForward;
                settingsRow.useAutoResponse = settings.useAutoResponse;
                settingsRow.isEnabled = settings.isEnabled;
                settingsRow.replyMessageIndicator = settings.replyMessageIndicator;
                settingsRow.signature = settings.signature;
                settingsRow.embedReplies = settings.embedReplies;
                settingsRow.composeRows = settings.composeRows;
                settingsRow.sortBy = settings.sortBy.ToString();
                settingsRow.folderSortBy = settings.folderSortBy;
                settingsRow.folderSortDescending = settings.folderSortDescending;
                settingsRow.sortDescending = settings.sortDescending;
                settingsRow.saveCopyAsSent = settings.saveCopyAsSent;
                settingsRow.deleteOption = settings.deleteOption.ToString();
                settingsRow.headerDisplay = settings.headerDisplay.ToString();
                settingsRow.replyToAddress = settings.replyToAddress;
                settingsRow.messagesPerPage = settings.messagesPerPage;
                settingsRow.autoExpunge = settings.autoExpunge;
                settingsRow.hideDeletedItems = settings.hideDeletedItems;
                settingsRow.messagesPageRefreshRate = settings.messagesPageRefreshRate;
                settingsRow.allowForeignCharacterSets = settings.allowForeignCharacterSets;
                ds.UserSettings.AddUserSettingsRow(settingsRow);

                // An auto-responder row is written even when useAutoResponse is false, so the text
                // survives turning the responder off.
                UserDataSet.AutoRespondersRow responderRow = ds.AutoResponders.NewAutoRespondersRow();
                responderRow.subject = settings.autoResponder.subject;
                responderRow.body = settings.autoResponder.body;
                responderRow.name = settings.autoResponder.name;
                responderRow.restriction = settings.autoResponder.restriction.ToString();
                ds.AutoResponders.AddAutoRespondersRow(responderRow);

                // Action, type and field are stored as their ToString forms and actionArgument as
                // the action's target. These are the values Load passes back to the ContentFilter
                // constructor.
                foreach (ContentFilter filter in settings.contentFilters)
                {
                    UserDataSet.ContentFiltersRow filterRow = ds.ContentFilters.NewContentFiltersRow();
                    filterRow.action = filter.action.ToString();
                    filterRow.type = filter.type.ToString();
                    filterRow.field = filter.field.ToString();
                    filterRow.searchString = filter.searchString;
                    filterRow.threshold = filter.threshold;
                    filterRow.actionArgument = filter.action.target;
                    ds.ContentFilters.AddContentFiltersRow(filterRow);
                }

                // The result is whatever DataManager.Save reports; this method adds no check of
                // its own.
                return DataManager.Save(ds, directory);
            }
        }

        /// <summary>
        /// Upper-cases with the current culture, so "abc" and "ABC" give the same key "ABC". Must
        /// match the static overload below for lookups to agree.
        /// </summary>
        public string GetHashKey()
        {
            return userName.ToUpper();
        }
        public static string GetHashKey(String userName)
        {
            return userName.ToUpper();
        }

        /// <summary>
        /// Writes userConfig.xml in directory (created if missing) and returns the user, loaded.
        /// The flags are copied, since the SecurityFlags presets are shared. Any failure returns
        /// false with user set to null.
        /// </summary>
        public static bool Create(String directory, String userName, String firstName, String lastName, String password, SecurityFlags flags, bool lockPassword, out User user)
        {
            // Assigned first so that every false return, including the catch path, leaves the out
            // value null.
            user = null;
            try
            {
                User newUser = new User(directory, userName);
                newUser.firstName = firstName;
                newUser.lastName = lastName;
                newUser.password = password;
                // A new SecurityFlags is built from the two booleans so that changes to this
                // user's flags never reach the shared preset passed in.
                newUser.securityFlags = new SecurityFlags(flags.isSystemAdmin, flags.isDomainAdmin);
                newUser.lockPassword = lockPassword;
                // Marked loaded because the fields already hold the complete state being written,
                // so no Load is needed after creation.
                newUser.isLoaded = true;
                // On a false Save, user stays null even though newUser was fully built.
                if (!newUser.Save())
                    return false;
                user = newUser;
            }
            catch
            {
                // An exception from the constructor or from Save is turned into a false return.
                return false;
            }
            return true;
        }
    }
}
