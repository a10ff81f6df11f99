/*
 * Provides a strongly typed ADO.NET table that stores mail server configuration as rows of 76
 * typed columns. These cover service switches, storage and log paths, log levels, per-protocol
 * timeouts and limits, relay and temporary-block settings, cache timeouts, and virus and spam
 * options. InitClass builds the schema and its defaults from nothing, while InitVars re-binds the
 * cached column fields by name, which Clone relies on once the base class has copied the schema.
 * Every row is created through NewRow, which DataTable routes to NewRowFromBuilder, so each row is
 * a MailConfigRow that AddMailConfigRow can fill by position. Row changing, changed and deleted
 * notifications from DataTable are re-raised as typed events carrying that MailConfigRow.
 */
namespace EvbeDex.ZallaLio.MailStore.DataSets {
    using System;
    using System.Data;
    
    
    [Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.ToolboxItem(true)]
    public partial class MailConfigDataSet : DataSet {

        [System.Diagnostics.DebuggerStepThrough()]
        public partial class MailConfigDataTable : DataTable, System.Collections.IEnumerable {

            /// <summary>
            /// Raised from OnRowDeleted after DataTable has marked the row deleted, with the Delete
            /// action. Reading the row's current column values at that point throws
            /// DeletedRowInaccessibleException, so handlers can only read the Original version, and
            /// only when the row had committed values.
            /// </summary>
            public event MailConfigRowChangeEventHandler MailConfigRowDeleted;
            
            public event MailConfigRowChangeEventHandler MailConfigRowDeleting;
            
            /// <summary>
            /// Adds a row that was created elsewhere, normally by NewMailConfigRow, after the
            /// caller has set its fields. Rows.Add throws ArgumentException if the row already
            /// belongs to this table or to another one. It raises the changing and changed
            /// notifications with the Add action, which reach OnRowChanging and OnRowChanged below.
            /// </summary>
            public void AddMailConfigRow(MailConfigRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// Creates, fills and adds one row in a single call, and returns it so the caller can
            /// keep a reference. Arguments map to columns purely by position. The array below must
            /// therefore list them in exactly the order in which InitClass adds the columns. To
            /// insert or reorder a column, change InitClass, this parameter list and the array
            /// together; otherwise values land in the wrong columns or fail type conversion.
            /// </summary>
            public MailConfigRow AddMailConfigRow(bool firstStartUp, string licenseKey, string activation, bool runSmtp, bool runImap, bool runPop, string rootMailPath, string spoolPath, string logPath, int logLevel, int logCleaningInterval, int smtpLogLevel, int imapLogLevel, int popLogLevel, int deliveryLogLevel, bool logFlushEveryLine, int smtpThreads, int popThreads, string hostName, string dns1, string dns2, int smtpSessionIdleTimeOut, int smtpCommandIdleTimeOut, int smtpMaxBadCommands, string smtpHelloMessage, bool smtpEnableVrfy, bool smtpEnableExpn, int popSessionIdleTimeOut, int popCommandIdleTimeOut, int popMaxBadCommands, string popHelloMessage, int imapSessionIdleTimeOut, int imapCommandIdleTimeOut, int imapMaxBadCommands, string imapHelloMessage, int maxRelayThreads, bool relay, string relayOption, int relayInterval, string sysAdminUserName, string sysAdminPassword, string relayGateway, int relayToGatewayOnRetry, int temporaryBlockPeriod, int temporaryBlockConnectionThreshold, int temporaryBlockWatchPeriod, int smtpTemporaryBlockPeriod, int smtpTemporaryBlockConnectionThreshold, int smtpTemporaryBlockWatchPeriod, int imapTemporaryBlockPeriod, int imapTemporaryBlockConnectionThreshold, int imapTemporaryBlockWatchPeriod, int popTemporaryBlockPeriod, int popTemporaryBlockConnectionThreshold, int popTemporaryBlockWatchPeriod, int spamCheckTimeout, string doubleBounceOption, string postMasterMailbox, int relayRetryWait1, int relayRetryWait2, int relayRetryWait3, int relayRetryWait4, int mailboxCacheTimeout, int messageCacheTimeout, string defaultSkin, bool allowSkinSettingForDomains, string virusScanner, string virusAction, string virusQuarentineDirectory, bool runExecutableOnSpoolMessages, string spoolExecutableCmdLine, bool sideBarHelpEnabled, bool autoSpamNotificationEnabled, int autoSpamNotificationCountThreshold, int autoSpamNotificationMonitorTimeInMinutes, string autoSpamNotificationAddress) {
                // NewRow builds the row through NewRowFromBuilder, which is why the cast to
                // MailConfigRow holds. The new row starts with each column's DefaultValue from
                // InitClass, or DBNull where no default is set.
                MailConfigRow rowMailConfigRow = ((MailConfigRow)(this.NewRow()));
                // ItemArray writes element i into the column at ordinal i. An array longer than
                // the column count throws ArgumentException, and a value that cannot be converted
                // to its column's type also throws. A null element leaves that column's current
                // value untouched. So passing null for defaultSkin keeps "Default" from NewRow,
                // and passing null for hostName keeps DBNull. Bool and int arguments can never be
                // null, so every one of those columns is overwritten.
                rowMailConfigRow.ItemArray = new object[] {
                        firstStartUp,
                        licenseKey,
                        activation,
                        runSmtp,
                        runImap,
                        runPop,
                        rootMailPath,
                        spoolPath,
                        logPath,
                        logLevel,
                        logCleaningInterval,
                        smtpLogLevel,
                        imapLogLevel,
                        popLogLevel,
                        deliveryLogLevel,
                        logFlushEveryLine,
                        smtpThreads,
                        popThreads,
                        hostName,
                        dns1,
                        dns2,
                        smtpSessionIdleTimeOut,
                        smtpCommandIdleTimeOut,
                        smtpMaxBadCommands,
                        smtpHelloMessage,
                        smtpEnableVrfy,
                        smtpEnableExpn,
                        popSessionIdleTimeOut,
                        popCommandIdleTimeOut,
                        popMaxBadCommands,
                        popHelloMessage,
                        imapSessionIdleTimeOut,
                        imapCommandIdleTimeOut,
                        imapMaxBadCommands,
                        imapHelloMessage,
                        maxRelayThreads,
                        relay,
                        relayOption,
                        relayInterval,
                        sysAdminUserName,
                        sysAdminPassword,
                        relayGateway,
                        relayToGatewayOnRetry,
                        temporaryBlockPeriod,
                        temporaryBlockConnectionThreshold,
                        temporaryBlockWatchPeriod,
                        smtpTemporaryBlockPeriod,
                        smtpTemporaryBlockConnectionThreshold,
                        smtpTemporaryBlockWatchPeriod,
                        imapTemporaryBlockPeriod,
                        imapTemporaryBlockConnectionThreshold,
                        imapTemporaryBlockWatchPeriod,
                        popTemporaryBlockPeriod,
                        popTemporaryBlockConnectionThreshold,
                        popTemporaryBlockWatchPeriod,
                        spamCheckTimeout,
                        doubleBounceOption,
                        postMasterMailbox,
                        relayRetryWait1,
                        relayRetryWait2,
                        relayRetryWait3,
                        relayRetryWait4,
                        mailboxCacheTimeout,
                        messageCacheTimeout,
                        defaultSkin,
                        allowSkinSettingForDomains,
                        virusScanner,
                        virusAction,
                        virusQuarentineDirectory,
                        runExecutableOnSpoolMessages,
                        spoolExecutableCmdLine,
                        sideBarHelpEnabled,
                        autoSpamNotificationEnabled,
                        autoSpamNotificationCountThreshold,
                        autoSpamNotificationMonitorTimeInMinutes,
                        autoSpamNotificationAddress};
                // The row is added only after it is filled, so the changing and changed
                // notifications see a complete row with every argument already stored. After this
                // call the row's RowState is Added until AcceptChanges runs.
                this.Rows.Add(rowMailConfigRow);
                return rowMailConfigRow;
            }
            
            /// <summary>
            /// Lets foreach run directly over the table. Items are returned as object, in Rows
            /// order, and each is a MailConfigRow because of NewRowFromBuilder. Rows that are
            /// marked deleted but not yet accepted are still enumerated, so check RowState before
            /// reading their values.
            /// </summary>
            public System.Collections.IEnumerator GetEnumerator() {
                return this.Rows.GetEnumerator();
            }
            
            /// <summary>
            /// Copies the schema, including columns, defaults and constraints, but no rows, as
            /// DataTable.Clone does. The base call creates the copy through CreateInstance, which
            /// is why the cast to MailConfigDataTable holds.
            /// </summary>
            public override DataTable Clone() {
                MailConfigDataTable dt = ((MailConfigDataTable)(base.Clone()));
                // The copied columns are new objects owned by the clone. InitVars looks them up by
                // name so that the clone's column fields match the columns the clone actually
                // holds.
                dt.InitVars();
                return dt;
            }
            
            /// <summary>
            /// DataTable calls this whenever it needs a fresh, empty table of the same kind, as in
            /// Clone and Copy. Those operations therefore produce a MailConfigDataTable rather than
            /// a plain DataTable.
            /// </summary>
            protected override DataTable CreateInstance() {
                return new MailConfigDataTable();
            }
            
            /// <summary>
            /// Re-binds each cached column field to the column of the same name in Columns. A name
            /// that is not found yields null, so renaming a column in InitClass without changing
            /// the matching string here leaves that field null. This method creates no columns and
            /// sets no defaults, so it only has an effect on a table whose columns already exist,
            /// as after Clone.
            /// </summary>
            internal void InitVars() {
                // Because each field is found by name, the order of these assignments does not
                // matter. The order of the Columns.Add calls in InitClass does matter.
                this.columnfirstStartUp = base.Columns["firstStartUp"];
                this.columnlicenseKey = base.Columns["licenseKey"];
                this.columnactivation = base.Columns["activation"];
                this.columnrunSmtp = base.Columns["runSmtp"];
                this.columnrunImap = base.Columns["runImap"];
                this.columnrunPop = base.Columns["runPop"];
                this.columnrootMailPath = base.Columns["rootMailPath"];
                this.columnspoolPath = base.Columns["spoolPath"];
                this.columnlogPath = base.Columns["logPath"];
                this.columnlogLevel = base.Columns["logLevel"];
                this.columnlogCleaningInterval = base.Columns["logCleaningInterval"];
                this.columnsmtpLogLevel = base.Columns["smtpLogLevel"];
                this.columnimapLogLevel = base.Columns["imapLogLevel"];
                this.columnpopLogLevel = base.Columns["popLogLevel"];
                this.columndeliveryLogLevel = base.Columns["deliveryLogLevel"];
                this.columnlogFlushEveryLine = base.Columns["logFlushEveryLine"];
                this.columnsmtpThreads = base.Columns["smtpThreads"];
                this.columnpopThreads = base.Columns["popThreads"];
                this.columnhostName = base.Columns["hostName"];
                this.columndns1 = base.Columns["dns1"];
                this.columndns2 = base.Columns["dns2"];
                this.columnsmtpSessionIdleTimeOut = base.Columns["smtpSessionIdleTimeOut"];
                this.columnsmtpCommandIdleTimeOut = base.Columns["smtpCommandIdleTimeOut"];
                this.columnsmtpMaxBadCommands = base.Columns["smtpMaxBadCommands"];
                this.columnsmtpHelloMessage = base.Columns["smtpHelloMessage"];
                this.columnsmtpEnableVrfy = base.Columns["smtpEnableVrfy"];
                this.columnsmtpEnableExpn = base.Columns["smtpEnableExpn"];
                this.columnpopSessionIdleTimeOut = base.Columns["popSessionIdleTimeOut"];
                this.columnpopCommandIdleTimeOut = base.Columns["popCommandIdleTimeOut"];
                this.columnpopMaxBadCommands = base.Columns["popMaxBadCommands"];
                this.columnpopHelloMessage = base.Columns["popHelloMessage"];
                this.columnimapSessionIdleTimeOut = base.Columns["imapSessionIdleTimeOut"];
                this.columnimapCommandIdleTimeOut = base.Columns["imapCommandIdleTimeOut"];
                this.columnimapMaxBadCommands = base.Columns["imapMaxBadCommands"];
                this.columnimapHelloMessage = base.Columns["imapHelloMessage"];
                this.columnmaxRelayThreads = base.Columns["maxRelayThreads"];
                this.columnrelay = base.Columns["relay"];
                this.columnrelayOption = base.Columns["relayOption"];
                this.columnrelayInterval = base.Columns["relayInterval"];
                this.columnsysAdminUserName = base.Columns["sysAdminUserName"];
                this.columnsysAdminPassword = base.Columns["sysAdminPassword"];
                this.columnrelayGateway = base.Columns["relayGateway"];
                this.columnrelayToGatewayOnRetry = base.Columns["relayToGatewayOnRetry"];
                this.columntemporaryBlockPeriod = base.Columns["temporaryBlockPeriod"];
                this.columntemporaryBlockConnectionThreshold = base.Columns["temporaryBlockConnectionThreshold"];
                this.columntemporaryBlockWatchPeriod = base.Columns["temporaryBlockWatchPeriod"];
                this.columnsmtpTemporaryBlockPeriod = base.Columns["smtpTemporaryBlockPeriod"];
                this.columnsmtpTemporaryBlockConnectionThreshold = base.Columns["smtpTemporaryBlockConnectionThreshold"];
                this.columnsmtpTemporaryBlockWatchPeriod = base.Columns["smtpTemporaryBlockWatchPeriod"];
                this.columnimapTemporaryBlockPeriod = base.Columns["imapTemporaryBlockPeriod"];
                this.columnimapTemporaryBlockConnectionThreshold = base.Columns["imapTemporaryBlockConnectionThreshold"];
                this.columnimapTemporaryBlockWatchPeriod = base.Columns["imapTemporaryBlockWatchPeriod"];
                this.columnpopTemporaryBlockPeriod = base.Columns["popTemporaryBlockPeriod"];
                this.columnpopTemporaryBlockConnectionThreshold = base.Columns["popTemporaryBlockConnectionThreshold"];
                this.columnpopTemporaryBlockWatchPeriod = base.Columns["popTemporaryBlockWatchPeriod"];
                this.columnspamCheckTimeout = base.Columns["spamCheckTimeout"];
                this.columndoubleBounceOption = base.Columns["doubleBounceOption"];
                this.columnpostMasterMailbox = base.Columns["postMasterMailbox"];
                this.columnrelayRetryWait1 = base.Columns["relayRetryWait1"];
                this.columnrelayRetryWait2 = base.Columns["relayRetryWait2"];
                this.columnrelayRetryWait3 = base.Columns["relayRetryWait3"];
                this.columnrelayRetryWait4 = base.Columns["relayRetryWait4"];
                this.columnmailboxCacheTimeout = base.Columns["mailboxCacheTimeout"];
                this.columnmessageCacheTimeout = base.Columns["messageCacheTimeout"];
                this.columndefaultSkin = base.Columns["defaultSkin"];
                this.columnallowSkinSettingForDomains = base.Columns["allowSkinSettingForDomains"];
                this.columnvirusScanner = base.Columns["virusScanner"];
                this.columnvirusAction = base.Columns["virusAction"];
                this.columnvirusQuarentineDirectory = base.Columns["virusQuarentineDirectory"];
                this.columnrunExecutableOnSpoolMessages = base.Columns["runExecutableOnSpoolMessages"];
                this.columnspoolExecutableCmdLine = base.Columns["spoolExecutableCmdLine"];
                this.columnsideBarHelpEnabled = base.Columns["sideBarHelpEnabled"];
                this.columnautoSpamNotificationEnabled = base.Columns["autoSpamNotificationEnabled"];
                this.columnautoSpamNotificationCountThreshold = base.Columns["autoSpamNotificationCountThreshold"];
                this.columnautoSpamNotificationMonitorTimeInMinutes = base.Columns["autoSpamNotificationMonitorTimeInMinutes"];
                this.columnautoSpamNotificationAddress = base.Columns["autoSpamNotificationAddress"];
            }
            
            /// <summary>
            /// Builds the schema from nothing: it creates and adds every column, then assigns
            /// default values. Running it on a table that already holds these columns would throw
            /// DuplicateNameException at the first Add, so it belongs only to a freshly
            /// constructed, empty table.
            /// </summary>
            private void InitClass() {
                // The null third argument means no computed expression, so each column stores its
                // own value. MappingType.Element makes each column serialize as a child element
                // when the table is written as XML.
                this.columnfirstStartUp = new DataColumn("firstStartUp", typeof(bool), null, System.Data.MappingType.Element);
                // The order of the Add calls fixes each column's ordinal, and the ItemArray in
                // AddMailConfigRow depends on it. firstStartUp is ordinal 0, so it is the first
                // element of that array.
                base.Columns.Add(this.columnfirstStartUp);
                this.columnlicenseKey = new DataColumn("licenseKey", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnlicenseKey);
                this.columnactivation = new DataColumn("activation", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnactivation);
                this.columnrunSmtp = new DataColumn("runSmtp", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrunSmtp);
                this.columnrunImap = new DataColumn("runImap", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrunImap);
                this.columnrunPop = new DataColumn("runPop", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrunPop);
                this.columnrootMailPath = new DataColumn("rootMailPath", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrootMailPath);
                this.columnspoolPath = new DataColumn("spoolPath", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnspoolPath);
                this.columnlogPath = new DataColumn("logPath", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnlogPath);
                // The log level, interval, thread count and timeout settings are plain int columns
                // with no range constraint. Any Int32 value, including zero or a negative, is
                // accepted and stored as given.
                this.columnlogLevel = new DataColumn("logLevel", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnlogLevel);
                this.columnlogCleaningInterval = new DataColumn("logCleaningInterval", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnlogCleaningInterval);
                this.columnsmtpLogLevel = new DataColumn("smtpLogLevel", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpLogLevel);
                this.columnimapLogLevel = new DataColumn("imapLogLevel", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnimapLogLevel);
                this.columnpopLogLevel = new DataColumn("popLogLevel", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopLogLevel);
                this.columndeliveryLogLevel = new DataColumn("deliveryLogLevel", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndeliveryLogLevel);
                this.columnlogFlushEveryLine = new DataColumn("logFlushEveryLine", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnlogFlushEveryLine);
                this.columnsmtpThreads = new DataColumn("smtpThreads", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpThreads);
                this.columnpopThreads = new DataColumn("popThreads", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopThreads);
                this.columnhostName = new DataColumn("hostName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnhostName);
                this.columndns1 = new DataColumn("dns1", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndns1);
                this.columndns2 = new DataColumn("dns2", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndns2);
                // The smtp, pop and imap settings form three parallel groups of four columns:
                // session idle timeout, command idle timeout, bad command limit, hello message.
                // The two smtp-only bool columns sit between the smtp and pop groups, and
                // AddMailConfigRow's parameters follow the same order.
                this.columnsmtpSessionIdleTimeOut = new DataColumn("smtpSessionIdleTimeOut", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpSessionIdleTimeOut);
                this.columnsmtpCommandIdleTimeOut = new DataColumn("smtpCommandIdleTimeOut", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpCommandIdleTimeOut);
                this.columnsmtpMaxBadCommands = new DataColumn("smtpMaxBadCommands", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpMaxBadCommands);
                this.columnsmtpHelloMessage = new DataColumn("smtpHelloMessage", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpHelloMessage);
                this.columnsmtpEnableVrfy = new DataColumn("smtpEnableVrfy", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpEnableVrfy);
                this.columnsmtpEnableExpn = new DataColumn("smtpEnableExpn", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpEnableExpn);
                this.columnpopSessionIdleTimeOut = new DataColumn("popSessionIdleTimeOut", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopSessionIdleTimeOut);
                this.columnpopCommandIdleTimeOut = new DataColumn("popCommandIdleTimeOut", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopCommandIdleTimeOut);
                this.columnpopMaxBadCommands = new DataColumn("popMaxBadCommands", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopMaxBadCommands);
                this.columnpopHelloMessage = new DataColumn("popHelloMessage", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopHelloMessage);
                this.columnimapSessionIdleTimeOut = new DataColumn("imapSessionIdleTimeOut", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnimapSessionIdleTimeOut);
                this.columnimapCommandIdleTimeOut = new DataColumn("imapCommandIdleTimeOut", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnimapCommandIdleTimeOut);
                this.columnimapMaxBadCommands = new DataColumn("imapMaxBadCommands", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnimapMaxBadCommands);
                this.columnimapHelloMessage = new DataColumn("imapHelloMessage", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnimapHelloMessage);
                this.columnmaxRelayThreads = new DataColumn("maxRelayThreads", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxRelayThreads);
                // relay gets a false default below, while relayOption and relayInterval next to it
                // get none and start as DBNull on a new row.
                this.columnrelay = new DataColumn("relay", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrelay);
                this.columnrelayOption = new DataColumn("relayOption", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrelayOption);
                this.columnrelayInterval = new DataColumn("relayInterval", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrelayInterval);
                this.columnsysAdminUserName = new DataColumn("sysAdminUserName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsysAdminUserName);
                this.columnsysAdminPassword = new DataColumn("sysAdminPassword", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsysAdminPassword);
                this.columnrelayGateway = new DataColumn("relayGateway", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrelayGateway);
                // This is the only int column given a default, set to -1 below. A row from
                // NewMailConfigRow therefore holds -1 here even if the caller never sets it.
                this.columnrelayToGatewayOnRetry = new DataColumn("relayToGatewayOnRetry", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrelayToGatewayOnRetry);
                // The general temporary-block settings are followed by smtp, imap and pop copies
                // of the same three. Each triple runs period, connection threshold, watch period,
                // making twelve int columns in all.
                this.columntemporaryBlockPeriod = new DataColumn("temporaryBlockPeriod", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntemporaryBlockPeriod);
                this.columntemporaryBlockConnectionThreshold = new DataColumn("temporaryBlockConnectionThreshold", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntemporaryBlockConnectionThreshold);
                this.columntemporaryBlockWatchPeriod = new DataColumn("temporaryBlockWatchPeriod", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntemporaryBlockWatchPeriod);
                this.columnsmtpTemporaryBlockPeriod = new DataColumn("smtpTemporaryBlockPeriod", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpTemporaryBlockPeriod);
                this.columnsmtpTemporaryBlockConnectionThreshold = new DataColumn("smtpTemporaryBlockConnectionThreshold", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpTemporaryBlockConnectionThreshold);
                this.columnsmtpTemporaryBlockWatchPeriod = new DataColumn("smtpTemporaryBlockWatchPeriod", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpTemporaryBlockWatchPeriod);
                this.columnimapTemporaryBlockPeriod = new DataColumn("imapTemporaryBlockPeriod", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnimapTemporaryBlockPeriod);
                this.columnimapTemporaryBlockConnectionThreshold = new DataColumn("imapTemporaryBlockConnectionThreshold", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnimapTemporaryBlockConnectionThreshold);
                this.columnimapTemporaryBlockWatchPeriod = new DataColumn("imapTemporaryBlockWatchPeriod", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnimapTemporaryBlockWatchPeriod);
                this.columnpopTemporaryBlockPeriod = new DataColumn("popTemporaryBlockPeriod", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopTemporaryBlockPeriod);
                this.columnpopTemporaryBlockConnectionThreshold = new DataColumn("popTemporaryBlockConnectionThreshold", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopTemporaryBlockConnectionThreshold);
                this.columnpopTemporaryBlockWatchPeriod = new DataColumn("popTemporaryBlockWatchPeriod", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopTemporaryBlockWatchPeriod);
                this.columnspamCheckTimeout = new DataColumn("spamCheckTimeout", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnspamCheckTimeout);
                this.columndoubleBounceOption = new DataColumn("doubleBounceOption", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndoubleBounceOption);
                this.columnpostMasterMailbox = new DataColumn("postMasterMailbox", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpostMasterMailbox);
                // The four retry waits are separate int columns at ordinals 58 to 61 rather than a
                // list, so each is set and read on its own.
                this.columnrelayRetryWait1 = new DataColumn("relayRetryWait1", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrelayRetryWait1);
                this.columnrelayRetryWait2 = new DataColumn("relayRetryWait2", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrelayRetryWait2);
                this.columnrelayRetryWait3 = new DataColumn("relayRetryWait3", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrelayRetryWait3);
                this.columnrelayRetryWait4 = new DataColumn("relayRetryWait4", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrelayRetryWait4);
                this.columnmailboxCacheTimeout = new DataColumn("mailboxCacheTimeout", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmailboxCacheTimeout);
                this.columnmessageCacheTimeout = new DataColumn("messageCacheTimeout", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmessageCacheTimeout);
                this.columndefaultSkin = new DataColumn("defaultSkin", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultSkin);
                this.columnallowSkinSettingForDomains = new DataColumn("allowSkinSettingForDomains", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnallowSkinSettingForDomains);
                this.columnvirusScanner = new DataColumn("virusScanner", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnvirusScanner);
                this.columnvirusAction = new DataColumn("virusAction", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnvirusAction);
                this.columnvirusQuarentineDirectory = new DataColumn("virusQuarentineDirectory", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnvirusQuarentineDirectory);
                // runExecutableOnSpoolMessages defaults to false below. spoolExecutableCmdLine,
                // the string column beside it, has no default and starts as DBNull.
                this.columnrunExecutableOnSpoolMessages = new DataColumn("runExecutableOnSpoolMessages", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrunExecutableOnSpoolMessages);
                this.columnspoolExecutableCmdLine = new DataColumn("spoolExecutableCmdLine", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnspoolExecutableCmdLine);
                this.columnsideBarHelpEnabled = new DataColumn("sideBarHelpEnabled", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsideBarHelpEnabled);
                this.columnautoSpamNotificationEnabled = new DataColumn("autoSpamNotificationEnabled", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnautoSpamNotificationEnabled);
                this.columnautoSpamNotificationCountThreshold = new DataColumn("autoSpamNotificationCountThreshold", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnautoSpamNotificationCountThreshold);
                this.columnautoSpamNotificationMonitorTimeInMinutes = new DataColumn("autoSpamNotificationMonitorTimeInMinutes", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnautoSpamNotificationMonitorTimeInMinutes);
                // This is the last column, ordinal 75, which is why AddMailConfigRow's array ends
                // with autoSpamNotificationAddress. A column appended after it must also go last
                // in that array and in the parameter list.
                this.columnautoSpamNotificationAddress = new DataColumn("autoSpamNotificationAddress", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnautoSpamNotificationAddress);
                // Defaults are assigned only after all columns exist, and NewRow copies them into
                // each new row. These 16 columns start with a value, and the other 60 start as
                // DBNull. firstStartUp and sideBarHelpEnabled default to true; the other bool
                // columns set here default to false.
                this.columnfirstStartUp.DefaultValue = ((bool)(true));
                this.columnrunSmtp.DefaultValue = ((bool)(false));
                this.columnrunImap.DefaultValue = ((bool)(false));
                this.columnrunPop.DefaultValue = ((bool)(false));
                this.columnlogFlushEveryLine.DefaultValue = ((bool)(false));
                this.columnsmtpEnableVrfy.DefaultValue = ((bool)(false));
                this.columnsmtpEnableExpn.DefaultValue = ((bool)(false));
                this.columnrelay.DefaultValue = ((bool)(false));
                this.columnrelayToGatewayOnRetry.DefaultValue = ((int)(-1));
                // The string defaults are "Default" here and "None" for virusScanner. virusAction
                // and virusQuarentineDirectory default to the empty string, so a new row reads ""
                // there rather than DBNull, unlike string columns such as hostName.
                this.columndefaultSkin.DefaultValue = "Default";
                this.columnallowSkinSettingForDomains.DefaultValue = ((bool)(false));
                this.columnvirusScanner.DefaultValue = "None";
                this.columnvirusAction.DefaultValue = "";
                this.columnvirusQuarentineDirectory.DefaultValue = "";
                this.columnrunExecutableOnSpoolMessages.DefaultValue = ((bool)(false));
                this.columnsideBarHelpEnabled.DefaultValue = ((bool)(true));
            }
            
            /// <summary>
            /// Creates a detached MailConfigRow carrying the InitClass defaults but does not add
            /// it. The caller sets values and then passes it to AddMailConfigRow(MailConfigRow) or
            /// Rows.Add.
            /// </summary>
            public MailConfigRow NewMailConfigRow() {
                return ((MailConfigRow)(this.NewRow()));
            }
            
            /// <summary>
            /// DataTable calls this whenever it creates a row, including through NewRow. This
            /// override is what makes every row in the table a MailConfigRow and keeps the casts in
            /// this class valid.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new MailConfigRow(builder);
            }
            
            /// <summary>
            /// DataTable uses this type when it allocates row arrays, as in Select. Those arrays
            /// can therefore be cast to MailConfigRow[].
            /// </summary>
            protected override Type GetRowType() {
                return typeof(MailConfigRow);
            }
            
            /// <summary>
            /// Runs after a row change has taken effect, whatever its action: add, change, commit,
            /// rollback and so on. The base call raises DataTable.RowChanged first, then the typed
            /// event receives the same row and action. The null check skips the typed event when
            /// nobody has subscribed.
            /// </summary>
            protected override void OnRowChanged(DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.MailConfigRowChanged != null)) {
                    // e.Row is cast without a type check. The cast holds because NewRowFromBuilder
                    // creates every row of this table.
                    this.MailConfigRowChanged(this, new MailConfigRowChangeEvent(((MailConfigRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Runs before a change takes effect, in the same base-then-typed order. An exception
            /// thrown by a handler propagates out of the operation that caused the change, so
            /// Rows.Add in AddMailConfigRow would throw.
            /// </summary>
            protected override void OnRowChanging(DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.MailConfigRowChanging != null)) {
                    this.MailConfigRowChanging(this, new MailConfigRowChangeEvent(((MailConfigRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Runs once DataRow.Delete has taken effect, with the Delete action. A row that had
            /// committed values stays in Rows as Deleted until AcceptChanges. A row that was only
            /// Added is removed at once and becomes Detached.
            /// </summary>
            protected override void OnRowDeleted(DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.MailConfigRowDeleted != null)) {
                    this.MailConfigRowDeleted(this, new MailConfigRowChangeEvent(((MailConfigRow)(e.Row)), e.Action));
                }
            }
        }
    }
}
