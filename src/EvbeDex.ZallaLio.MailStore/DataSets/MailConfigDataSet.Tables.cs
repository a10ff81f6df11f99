/*
 * Builds a typed DataSet of ten named tables whose columns are fixed in code, so the values can be
 * held in memory and written out or read back through DataSet's XML and serialization support.
 * Both outer constructors run InitClass, which creates each table and adds it to Tables; each
 * table's own constructor runs that table's InitClass to add its columns. A table's New...Row goes
 * through DataTable.NewRow and the overridden NewRowFromBuilder, so the row that comes back is the
 * typed class, and that row caches its table and reads and writes cells through the table's column
 * objects. The columns added in the InitClass methods keep DataColumn's defaults, so each starts
 * as DBNull and its typed getter throws StrongTypingException until a value is assigned.
 */
namespace EvbeDex.ZallaLio.MailStore.DataSets {
    using System;
    using System.Data;
    using System.Runtime.Serialization;
    
    
    public partial class MailConfigDataSet : DataSet {
        
        /// <summary>
        /// Each field is assigned once in InitClass, to the same object that is added to Tables, so
        /// the typed property and a lookup such as Tables["KillList"] reach one table. Pointing a
        /// field at another table later would leave the property and the Tables entry out of step.
        /// </summary>
        private MailConfigDataTable tableMailConfig;
        private DomainDefaultsDataTable tableDomainDefaults;
        private IPAccessListDataTable tableIPAccessList;
        private SmtpIPAccessListDataTable tableSmtpIPAccessList;
        private ImapIPAccessListDataTable tableImapIPAccessList;
        private PopIPAccessListDataTable tablePopIPAccessList;
        private SmtpAuthBypassListDataTable tableSmtpAuthBypassList;
        private KillListDataTable tableKillList;
        private SpamChecksDataTable tableSpamChecks;
        private SpamIp4rLookupsDataTable tableSpamIp4rLookups;
        
        /// <summary>
        /// Builds the schema with all ten tables empty: right after construction MailConfig.Count
        /// is 0, and every typed table property returns a table, never null.
        /// </summary>
        public MailConfigDataSet() {
            this.InitClass();
        }
        
        /// <summary>
        /// Used when the class is deserialized (it is [Serializable]). The schema is always the one
        /// built by InitClass; the rows are read back from what DataSet.GetObjectData stored.
        /// </summary>
        protected MailConfigDataSet(SerializationInfo info, StreamingContext context) {
            // InitClass runs before any data is read, so the tables and the typed fields that
            // point at them already exist when the stored rows are loaded.
            this.InitClass();
            // Fills the tables that InitClass just built from the values held in info; a stream
            // that holds no rows for a table leaves that table empty.
            this.GetSerializationData(info, context);
        }
        
        /// <summary>
        /// The ten getters only hand back the fields. After either constructor none of them is
        /// null, because InitClass assigns all ten before it returns.
        /// </summary>
        public MailConfigDataTable MailConfig { get { return this.tableMailConfig; } }
        public DomainDefaultsDataTable DomainDefaults { get { return this.tableDomainDefaults; } }
        public IPAccessListDataTable IPAccessList { get { return this.tableIPAccessList; } }
        public SmtpIPAccessListDataTable SmtpIPAccessList { get { return this.tableSmtpIPAccessList; } }
        public ImapIPAccessListDataTable ImapIPAccessList { get { return this.tableImapIPAccessList; } }
        public PopIPAccessListDataTable PopIPAccessList { get { return this.tablePopIPAccessList; } }
        public SmtpAuthBypassListDataTable SmtpAuthBypassList { get { return this.tableSmtpAuthBypassList; } }
        public KillListDataTable KillList { get { return this.tableKillList; } }
        public SpamChecksDataTable SpamChecks { get { return this.tableSpamChecks; } }
        public SpamIp4rLookupsDataTable SpamIp4rLookups { get { return this.tableSpamIp4rLookups; } }
        
        /// <summary>
        /// Names the data set and its namespace, which WriteXml and ReadXml use for the document
        /// element and the table elements, and adds the ten tables.
        /// </summary>
        private void InitClass() {
            // WriteXml uses this as the name of the document element, so renaming it changes the
            // root element of every file written from this set.
            this.DataSetName = "MailConfigDataSet";
            // Every table and column element that WriteXml emits is placed in this namespace, so
            // changing the string changes the namespace of all written elements.
            this.Namespace = "http://tempuri.org/MailConfigDataSet.xsd";
            // Tables are added in a fixed order, and that order fixes their indexes: Tables[0] is
            // MailConfig, Tables[1] is DomainDefaults, and so on to Tables[9], which is
            // SpamIp4rLookups. Code that reaches Tables by position depends on this order.
            this.tableMailConfig = new MailConfigDataTable();
            // Tables.Add attaches the table to this set. A DataTable can belong to only one
            // DataSet at a time, and the name given in the table's constructor must be unique
            // here, or Add throws DuplicateNameException.
            base.Tables.Add(this.tableMailConfig);
            this.tableDomainDefaults = new DomainDefaultsDataTable();
            base.Tables.Add(this.tableDomainDefaults);
            // IPAccessList and the three protocol lists that follow have the same two string
            // columns. Only the table name set in each table's constructor tells them apart, both
            // in Tables and in XML.
            this.tableIPAccessList = new IPAccessListDataTable();
            base.Tables.Add(this.tableIPAccessList);
            this.tableSmtpIPAccessList = new SmtpIPAccessListDataTable();
            base.Tables.Add(this.tableSmtpIPAccessList);
            this.tableImapIPAccessList = new ImapIPAccessListDataTable();
            base.Tables.Add(this.tableImapIPAccessList);
            this.tablePopIPAccessList = new PopIPAccessListDataTable();
            base.Tables.Add(this.tablePopIPAccessList);
            // SmtpAuthBypassList has only an address column and no type column.
            this.tableSmtpAuthBypassList = new SmtpAuthBypassListDataTable();
            base.Tables.Add(this.tableSmtpAuthBypassList);
            // KillList pairs a compare string with a comparison type, and both are stored as free
            // text.
            this.tableKillList = new KillListDataTable();
            base.Tables.Add(this.tableKillList);
            // SpamChecks rows hold two boolean cells each.
            this.tableSpamChecks = new SpamChecksDataTable();
            base.Tables.Add(this.tableSpamChecks);
            // Added last, so this table sits at Tables[9].
            this.tableSpamIp4rLookups = new SpamIp4rLookupsDataTable();
            base.Tables.Add(this.tableSpamIp4rLookups);
        }
        
        public partial class MailConfigDataTable : DataTable {
            
            /// <summary>
            /// One DataColumn per setting. MailConfigRow passes these column objects, not their
            /// names, to IsNull through the internal ...Column properties below, which avoids a
            /// name lookup on each call.
            /// </summary>
            private DataColumn columnfirstStartUp;
            private DataColumn columnlicenseKey;
            private DataColumn columnactivation;
            private DataColumn columnrunSmtp;
            private DataColumn columnrunImap;
            private DataColumn columnrunPop;
            private DataColumn columnrootMailPath;
            private DataColumn columnspoolPath;
            private DataColumn columnlogPath;
            private DataColumn columnlogLevel;
            private DataColumn columnlogCleaningInterval;
            private DataColumn columnsmtpLogLevel;
            private DataColumn columnimapLogLevel;
            private DataColumn columnpopLogLevel;
            private DataColumn columndeliveryLogLevel;
            private DataColumn columnlogFlushEveryLine;
            private DataColumn columnsmtpThreads;
            private DataColumn columnpopThreads;
            private DataColumn columnhostName;
            private DataColumn columndns1;
            private DataColumn columndns2;
            private DataColumn columnsmtpSessionIdleTimeOut;
            private DataColumn columnsmtpCommandIdleTimeOut;
            private DataColumn columnsmtpMaxBadCommands;
            private DataColumn columnsmtpHelloMessage;
            private DataColumn columnsmtpEnableVrfy;
            private DataColumn columnsmtpEnableExpn;
            private DataColumn columnpopSessionIdleTimeOut;
            private DataColumn columnpopCommandIdleTimeOut;
            private DataColumn columnpopMaxBadCommands;
            private DataColumn columnpopHelloMessage;
            private DataColumn columnimapSessionIdleTimeOut;
            private DataColumn columnimapCommandIdleTimeOut;
            private DataColumn columnimapMaxBadCommands;
            private DataColumn columnimapHelloMessage;
            private DataColumn columnmaxRelayThreads;
            private DataColumn columnrelay;
            private DataColumn columnrelayOption;
            private DataColumn columnrelayInterval;
            private DataColumn columnsysAdminUserName;
            private DataColumn columnsysAdminPassword;
            private DataColumn columnrelayGateway;
            private DataColumn columnrelayToGatewayOnRetry;
            private DataColumn columntemporaryBlockPeriod;
            private DataColumn columntemporaryBlockConnectionThreshold;
            private DataColumn columntemporaryBlockWatchPeriod;
            private DataColumn columnsmtpTemporaryBlockPeriod;
            private DataColumn columnsmtpTemporaryBlockConnectionThreshold;
            private DataColumn columnsmtpTemporaryBlockWatchPeriod;
            private DataColumn columnimapTemporaryBlockPeriod;
            private DataColumn columnimapTemporaryBlockConnectionThreshold;
            private DataColumn columnimapTemporaryBlockWatchPeriod;
            private DataColumn columnpopTemporaryBlockPeriod;
            private DataColumn columnpopTemporaryBlockConnectionThreshold;
            private DataColumn columnpopTemporaryBlockWatchPeriod;
            private DataColumn columnspamCheckTimeout;
            private DataColumn columndoubleBounceOption;
            private DataColumn columnpostMasterMailbox;
            private DataColumn columnrelayRetryWait1;
            private DataColumn columnrelayRetryWait2;
            private DataColumn columnrelayRetryWait3;
            private DataColumn columnrelayRetryWait4;
            private DataColumn columnmailboxCacheTimeout;
            private DataColumn columnmessageCacheTimeout;
            private DataColumn columndefaultSkin;
            private DataColumn columnallowSkinSettingForDomains;
            private DataColumn columnvirusScanner;
            private DataColumn columnvirusAction;
            private DataColumn columnvirusQuarentineDirectory;
            private DataColumn columnrunExecutableOnSpoolMessages;
            private DataColumn columnspoolExecutableCmdLine;
            private DataColumn columnsideBarHelpEnabled;
            private DataColumn columnautoSpamNotificationEnabled;
            private DataColumn columnautoSpamNotificationCountThreshold;
            private DataColumn columnautoSpamNotificationMonitorTimeInMinutes;
            private DataColumn columnautoSpamNotificationAddress;
            
            /// <summary>
            /// The base constructor sets TableName to MailConfig, which is the table's key in
            /// Tables and the element name of each row in XML. The constructor is internal, so code
            /// outside the assembly cannot create this table directly.
            /// </summary>
            internal MailConfigDataTable() : base("MailConfig") {
                this.InitClass();
            }
            
            /// <summary>
            /// Subscribers get a MailConfigRowChangeEvent that carries the row and the
            /// DataRowAction. This event and MailConfigRowChanging share the delegate type declared
            /// at the end of the dataset class.
            /// </summary>
            public event MailConfigRowChangeEventHandler MailConfigRowChanged;
            
            public event MailConfigRowChangeEventHandler MailConfigRowChanging;
            
            /// <summary>
            /// Count simply reads Rows.Count, so it is 0 for a freshly built set. Browsable(false)
            /// keeps the property out of designer property grids.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            public int Count { get { return this.Rows.Count; } }
            
            /// <summary>
            /// Casts Rows[index] to MailConfigRow. An index outside 0 to Count-1 fails inside Rows
            /// with IndexOutOfRangeException, and a row of any other type would fail the cast with
            /// InvalidCastException.
            /// </summary>
            public MailConfigRow this[int index] { get { return ((MailConfigRow)(this.Rows[index])); } }
            
            /// <summary>
            /// Internal accessors for the column objects. MailConfigRow uses them in its Is...Null
            /// checks, and code in the same assembly can pass them to DataRow members such as
            /// IsNull or the column indexer.
            /// </summary>
            internal DataColumn firstStartUpColumn { get { return this.columnfirstStartUp; } }
            internal DataColumn licenseKeyColumn { get { return this.columnlicenseKey; } }
            internal DataColumn activationColumn { get { return this.columnactivation; } }
            internal DataColumn runSmtpColumn { get { return this.columnrunSmtp; } }
            internal DataColumn runImapColumn { get { return this.columnrunImap; } }
            internal DataColumn runPopColumn { get { return this.columnrunPop; } }
            internal DataColumn rootMailPathColumn { get { return this.columnrootMailPath; } }
            internal DataColumn spoolPathColumn { get { return this.columnspoolPath; } }
            internal DataColumn logPathColumn { get { return this.columnlogPath; } }
            /// <summary>
            /// logLevel is one column. The SMTP, IMAP, POP and delivery log levels that follow are
            /// separate columns, each with its own null check in MailConfigRow.
            /// </summary>
            internal DataColumn logLevelColumn { get { return this.columnlogLevel; } }
            internal DataColumn logCleaningIntervalColumn { get { return this.columnlogCleaningInterval; } }
            internal DataColumn smtpLogLevelColumn { get { return this.columnsmtpLogLevel; } }
            internal DataColumn imapLogLevelColumn { get { return this.columnimapLogLevel; } }
            internal DataColumn popLogLevelColumn { get { return this.columnpopLogLevel; } }
            internal DataColumn deliveryLogLevelColumn { get { return this.columndeliveryLogLevel; } }
            internal DataColumn logFlushEveryLineColumn { get { return this.columnlogFlushEveryLine; } }
            internal DataColumn smtpThreadsColumn { get { return this.columnsmtpThreads; } }
            internal DataColumn popThreadsColumn { get { return this.columnpopThreads; } }
            internal DataColumn hostNameColumn { get { return this.columnhostName; } }
            internal DataColumn dns1Column { get { return this.columndns1; } }
            internal DataColumn dns2Column { get { return this.columndns2; } }
            internal DataColumn smtpSessionIdleTimeOutColumn { get { return this.columnsmtpSessionIdleTimeOut; } }
            internal DataColumn smtpCommandIdleTimeOutColumn { get { return this.columnsmtpCommandIdleTimeOut; } }
            internal DataColumn smtpMaxBadCommandsColumn { get { return this.columnsmtpMaxBadCommands; } }
            internal DataColumn smtpHelloMessageColumn { get { return this.columnsmtpHelloMessage; } }
            internal DataColumn smtpEnableVrfyColumn { get { return this.columnsmtpEnableVrfy; } }
            internal DataColumn smtpEnableExpnColumn { get { return this.columnsmtpEnableExpn; } }
            internal DataColumn popSessionIdleTimeOutColumn { get { return this.columnpopSessionIdleTimeOut; } }
            internal DataColumn popCommandIdleTimeOutColumn { get { return this.columnpopCommandIdleTimeOut; } }
            internal DataColumn popMaxBadCommandsColumn { get { return this.columnpopMaxBadCommands; } }
            internal DataColumn popHelloMessageColumn { get { return this.columnpopHelloMessage; } }
            internal DataColumn imapSessionIdleTimeOutColumn { get { return this.columnimapSessionIdleTimeOut; } }
            internal DataColumn imapCommandIdleTimeOutColumn { get { return this.columnimapCommandIdleTimeOut; } }
            internal DataColumn imapMaxBadCommandsColumn { get { return this.columnimapMaxBadCommands; } }
            internal DataColumn imapHelloMessageColumn { get { return this.columnimapHelloMessage; } }
            internal DataColumn maxRelayThreadsColumn { get { return this.columnmaxRelayThreads; } }
            internal DataColumn relayColumn { get { return this.columnrelay; } }
            internal DataColumn relayOptionColumn { get { return this.columnrelayOption; } }
            internal DataColumn relayIntervalColumn { get { return this.columnrelayInterval; } }
            internal DataColumn sysAdminUserNameColumn { get { return this.columnsysAdminUserName; } }
            internal DataColumn sysAdminPasswordColumn { get { return this.columnsysAdminPassword; } }
            internal DataColumn relayGatewayColumn { get { return this.columnrelayGateway; } }
            internal DataColumn relayToGatewayOnRetryColumn { get { return this.columnrelayToGatewayOnRetry; } }
            /// <summary>
            /// The three generic temporary-block columns come before the SMTP, IMAP and POP sets of
            /// the same three. Each is its own column and can be DBNull whatever the others hold.
            /// </summary>
            internal DataColumn temporaryBlockPeriodColumn { get { return this.columntemporaryBlockPeriod; } }
            internal DataColumn temporaryBlockConnectionThresholdColumn { get { return this.columntemporaryBlockConnectionThreshold; } }
            internal DataColumn temporaryBlockWatchPeriodColumn { get { return this.columntemporaryBlockWatchPeriod; } }
            internal DataColumn smtpTemporaryBlockPeriodColumn { get { return this.columnsmtpTemporaryBlockPeriod; } }
            internal DataColumn smtpTemporaryBlockConnectionThresholdColumn { get { return this.columnsmtpTemporaryBlockConnectionThreshold; } }
            internal DataColumn smtpTemporaryBlockWatchPeriodColumn { get { return this.columnsmtpTemporaryBlockWatchPeriod; } }
            internal DataColumn imapTemporaryBlockPeriodColumn { get { return this.columnimapTemporaryBlockPeriod; } }
            internal DataColumn imapTemporaryBlockConnectionThresholdColumn { get { return this.columnimapTemporaryBlockConnectionThreshold; } }
            internal DataColumn imapTemporaryBlockWatchPeriodColumn { get { return this.columnimapTemporaryBlockWatchPeriod; } }
            internal DataColumn popTemporaryBlockPeriodColumn { get { return this.columnpopTemporaryBlockPeriod; } }
            internal DataColumn popTemporaryBlockConnectionThresholdColumn { get { return this.columnpopTemporaryBlockConnectionThreshold; } }
            internal DataColumn popTemporaryBlockWatchPeriodColumn { get { return this.columnpopTemporaryBlockWatchPeriod; } }
            internal DataColumn spamCheckTimeoutColumn { get { return this.columnspamCheckTimeout; } }
            internal DataColumn doubleBounceOptionColumn { get { return this.columndoubleBounceOption; } }
            internal DataColumn postMasterMailboxColumn { get { return this.columnpostMasterMailbox; } }
            /// <summary>
            /// Four separate retry-wait columns, numbered 1 to 4. Each can be set or left DBNull on
            /// its own.
            /// </summary>
            internal DataColumn relayRetryWait1Column { get { return this.columnrelayRetryWait1; } }
            internal DataColumn relayRetryWait2Column { get { return this.columnrelayRetryWait2; } }
            internal DataColumn relayRetryWait3Column { get { return this.columnrelayRetryWait3; } }
            internal DataColumn relayRetryWait4Column { get { return this.columnrelayRetryWait4; } }
            internal DataColumn mailboxCacheTimeoutColumn { get { return this.columnmailboxCacheTimeout; } }
            internal DataColumn messageCacheTimeoutColumn { get { return this.columnmessageCacheTimeout; } }
            internal DataColumn defaultSkinColumn { get { return this.columndefaultSkin; } }
            internal DataColumn allowSkinSettingForDomainsColumn { get { return this.columnallowSkinSettingForDomains; } }
            internal DataColumn virusScannerColumn { get { return this.columnvirusScanner; } }
            internal DataColumn virusActionColumn { get { return this.columnvirusAction; } }
            internal DataColumn virusQuarentineDirectoryColumn { get { return this.columnvirusQuarentineDirectory; } }
            internal DataColumn runExecutableOnSpoolMessagesColumn { get { return this.columnrunExecutableOnSpoolMessages; } }
            internal DataColumn spoolExecutableCmdLineColumn { get { return this.columnspoolExecutableCmdLine; } }
            internal DataColumn sideBarHelpEnabledColumn { get { return this.columnsideBarHelpEnabled; } }
            internal DataColumn autoSpamNotificationEnabledColumn { get { return this.columnautoSpamNotificationEnabled; } }
            internal DataColumn autoSpamNotificationCountThresholdColumn { get { return this.columnautoSpamNotificationCountThreshold; } }
            internal DataColumn autoSpamNotificationMonitorTimeInMinutesColumn { get { return this.columnautoSpamNotificationMonitorTimeInMinutes; } }
            internal DataColumn autoSpamNotificationAddressColumn { get { return this.columnautoSpamNotificationAddress; } }
        }
        
        public partial class MailConfigRow : DataRow {
            
            /// <summary>
            /// IsNull(DataColumn) returns true when the cell holds DBNull, and that is the starting
            /// value of a new row for any column without a default. Testing it first lets a caller
            /// pick a fallback instead of meeting an InvalidCastException when it casts the cell
            /// value.
            /// </summary>
            public bool IsspoolPathNull() { return this.IsNull(this.tableMailConfig.spoolPathColumn); }
            public bool IslogPathNull() { return this.IsNull(this.tableMailConfig.logPathColumn); }
            public bool IslogLevelNull() { return this.IsNull(this.tableMailConfig.logLevelColumn); }
            public bool IslogCleaningIntervalNull() { return this.IsNull(this.tableMailConfig.logCleaningIntervalColumn); }
            public bool IssmtpLogLevelNull() { return this.IsNull(this.tableMailConfig.smtpLogLevelColumn); }
            public bool IsimapLogLevelNull() { return this.IsNull(this.tableMailConfig.imapLogLevelColumn); }
            public bool IspopLogLevelNull() { return this.IsNull(this.tableMailConfig.popLogLevelColumn); }
            public bool IsdeliveryLogLevelNull() { return this.IsNull(this.tableMailConfig.deliveryLogLevelColumn); }
            public bool IslogFlushEveryLineNull() { return this.IsNull(this.tableMailConfig.logFlushEveryLineColumn); }
            /// <summary>
            /// For numeric settings such as the thread counts, true means no value was ever stored.
            /// A stored 0 is a real value, so the check returns false for it.
            /// </summary>
            public bool IssmtpThreadsNull() { return this.IsNull(this.tableMailConfig.smtpThreadsColumn); }
            public bool IspopThreadsNull() { return this.IsNull(this.tableMailConfig.popThreadsColumn); }
            /// <summary>
            /// hostName and the two DNS entries are checked separately, so a row can hold dns1
            /// while dns2 is still DBNull.
            /// </summary>
            public bool IshostNameNull() { return this.IsNull(this.tableMailConfig.hostNameColumn); }
            public bool Isdns1Null() { return this.IsNull(this.tableMailConfig.dns1Column); }
            public bool Isdns2Null() { return this.IsNull(this.tableMailConfig.dns2Column); }
            public bool IssmtpSessionIdleTimeOutNull() { return this.IsNull(this.tableMailConfig.smtpSessionIdleTimeOutColumn); }
            public bool IssmtpCommandIdleTimeOutNull() { return this.IsNull(this.tableMailConfig.smtpCommandIdleTimeOutColumn); }
            public bool IssmtpMaxBadCommandsNull() { return this.IsNull(this.tableMailConfig.smtpMaxBadCommandsColumn); }
            public bool IssmtpHelloMessageNull() { return this.IsNull(this.tableMailConfig.smtpHelloMessageColumn); }
            public bool IssmtpEnableVrfyNull() { return this.IsNull(this.tableMailConfig.smtpEnableVrfyColumn); }
            public bool IssmtpEnableExpnNull() { return this.IsNull(this.tableMailConfig.smtpEnableExpnColumn); }
            public bool IspopSessionIdleTimeOutNull() { return this.IsNull(this.tableMailConfig.popSessionIdleTimeOutColumn); }
            public bool IspopCommandIdleTimeOutNull() { return this.IsNull(this.tableMailConfig.popCommandIdleTimeOutColumn); }
            public bool IspopMaxBadCommandsNull() { return this.IsNull(this.tableMailConfig.popMaxBadCommandsColumn); }
            public bool IspopHelloMessageNull() { return this.IsNull(this.tableMailConfig.popHelloMessageColumn); }
            public bool IsimapSessionIdleTimeOutNull() { return this.IsNull(this.tableMailConfig.imapSessionIdleTimeOutColumn); }
            public bool IsimapCommandIdleTimeOutNull() { return this.IsNull(this.tableMailConfig.imapCommandIdleTimeOutColumn); }
            public bool IsimapMaxBadCommandsNull() { return this.IsNull(this.tableMailConfig.imapMaxBadCommandsColumn); }
            public bool IsimapHelloMessageNull() { return this.IsNull(this.tableMailConfig.imapHelloMessageColumn); }
            public bool IsmaxRelayThreadsNull() { return this.IsNull(this.tableMailConfig.maxRelayThreadsColumn); }
            /// <summary>
            /// relay, relayOption and relayInterval are separate cells, and checking one says
            /// nothing about the other two.
            /// </summary>
            public bool IsrelayNull() { return this.IsNull(this.tableMailConfig.relayColumn); }
            public bool IsrelayOptionNull() { return this.IsNull(this.tableMailConfig.relayOptionColumn); }
            public bool IsrelayIntervalNull() { return this.IsNull(this.tableMailConfig.relayIntervalColumn); }
            /// <summary>
            /// sysAdminUserName and sysAdminPassword are separate cells, so one can hold a value
            /// while the other is DBNull.
            /// </summary>
            public bool IssysAdminUserNameNull() { return this.IsNull(this.tableMailConfig.sysAdminUserNameColumn); }
            public bool IssysAdminPasswordNull() { return this.IsNull(this.tableMailConfig.sysAdminPasswordColumn); }
            public bool IsrelayGatewayNull() { return this.IsNull(this.tableMailConfig.relayGatewayColumn); }
            public bool IsrelayToGatewayOnRetryNull() { return this.IsNull(this.tableMailConfig.relayToGatewayOnRetryColumn); }
            public bool IstemporaryBlockPeriodNull() { return this.IsNull(this.tableMailConfig.temporaryBlockPeriodColumn); }
            public bool IstemporaryBlockConnectionThresholdNull() { return this.IsNull(this.tableMailConfig.temporaryBlockConnectionThresholdColumn); }
            public bool IstemporaryBlockWatchPeriodNull() { return this.IsNull(this.tableMailConfig.temporaryBlockWatchPeriodColumn); }
            public bool IssmtpTemporaryBlockPeriodNull() { return this.IsNull(this.tableMailConfig.smtpTemporaryBlockPeriodColumn); }
            public bool IssmtpTemporaryBlockConnectionThresholdNull() { return this.IsNull(this.tableMailConfig.smtpTemporaryBlockConnectionThresholdColumn); }
            public bool IssmtpTemporaryBlockWatchPeriodNull() { return this.IsNull(this.tableMailConfig.smtpTemporaryBlockWatchPeriodColumn); }
            public bool IsimapTemporaryBlockPeriodNull() { return this.IsNull(this.tableMailConfig.imapTemporaryBlockPeriodColumn); }
            public bool IsimapTemporaryBlockConnectionThresholdNull() { return this.IsNull(this.tableMailConfig.imapTemporaryBlockConnectionThresholdColumn); }
            public bool IsimapTemporaryBlockWatchPeriodNull() { return this.IsNull(this.tableMailConfig.imapTemporaryBlockWatchPeriodColumn); }
            public bool IspopTemporaryBlockPeriodNull() { return this.IsNull(this.tableMailConfig.popTemporaryBlockPeriodColumn); }
            public bool IspopTemporaryBlockConnectionThresholdNull() { return this.IsNull(this.tableMailConfig.popTemporaryBlockConnectionThresholdColumn); }
            public bool IspopTemporaryBlockWatchPeriodNull() { return this.IsNull(this.tableMailConfig.popTemporaryBlockWatchPeriodColumn); }
            public bool IsspamCheckTimeoutNull() { return this.IsNull(this.tableMailConfig.spamCheckTimeoutColumn); }
            public bool IsdoubleBounceOptionNull() { return this.IsNull(this.tableMailConfig.doubleBounceOptionColumn); }
            public bool IspostMasterMailboxNull() { return this.IsNull(this.tableMailConfig.postMasterMailboxColumn); }
            public bool IsrelayRetryWait1Null() { return this.IsNull(this.tableMailConfig.relayRetryWait1Column); }
            public bool IsrelayRetryWait2Null() { return this.IsNull(this.tableMailConfig.relayRetryWait2Column); }
            public bool IsrelayRetryWait3Null() { return this.IsNull(this.tableMailConfig.relayRetryWait3Column); }
            public bool IsrelayRetryWait4Null() { return this.IsNull(this.tableMailConfig.relayRetryWait4Column); }
            public bool IsmailboxCacheTimeoutNull() { return this.IsNull(this.tableMailConfig.mailboxCacheTimeoutColumn); }
            public bool IsmessageCacheTimeoutNull() { return this.IsNull(this.tableMailConfig.messageCacheTimeoutColumn); }
            /// <summary>
            /// defaultSkin and allowSkinSettingForDomains are tested independently of each other.
            /// </summary>
            public bool IsdefaultSkinNull() { return this.IsNull(this.tableMailConfig.defaultSkinColumn); }
            public bool IsallowSkinSettingForDomainsNull() { return this.IsNull(this.tableMailConfig.allowSkinSettingForDomainsColumn); }
            /// <summary>
            /// The three virus cells are separate, so a scanner can be set while the action or the
            /// quarantine directory is still DBNull.
            /// </summary>
            public bool IsvirusScannerNull() { return this.IsNull(this.tableMailConfig.virusScannerColumn); }
            public bool IsvirusActionNull() { return this.IsNull(this.tableMailConfig.virusActionColumn); }
            public bool IsvirusQuarentineDirectoryNull() { return this.IsNull(this.tableMailConfig.virusQuarentineDirectoryColumn); }
            /// <summary>
            /// runExecutableOnSpoolMessages and spoolExecutableCmdLine are tested separately, and a
            /// row may hold one without the other.
            /// </summary>
            public bool IsrunExecutableOnSpoolMessagesNull() { return this.IsNull(this.tableMailConfig.runExecutableOnSpoolMessagesColumn); }
            public bool IsspoolExecutableCmdLineNull() { return this.IsNull(this.tableMailConfig.spoolExecutableCmdLineColumn); }
            public bool IssideBarHelpEnabledNull() { return this.IsNull(this.tableMailConfig.sideBarHelpEnabledColumn); }
            /// <summary>
            /// The four autoSpamNotification cells each have their own check, and any mix of them
            /// may be DBNull.
            /// </summary>
            public bool IsautoSpamNotificationEnabledNull() { return this.IsNull(this.tableMailConfig.autoSpamNotificationEnabledColumn); }
            public bool IsautoSpamNotificationCountThresholdNull() { return this.IsNull(this.tableMailConfig.autoSpamNotificationCountThresholdColumn); }
            public bool IsautoSpamNotificationMonitorTimeInMinutesNull() { return this.IsNull(this.tableMailConfig.autoSpamNotificationMonitorTimeInMinutesColumn); }
            public bool IsautoSpamNotificationAddressNull() { return this.IsNull(this.tableMailConfig.autoSpamNotificationAddressColumn); }
        }
        
        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this table's members instead of into
        /// them. The DomainDefaults table has eighteen columns, twelve int and six bool, in the
        /// order InitClass adds them.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class DomainDefaultsDataTable : DataTable {
            
            /// <summary>
            /// Assigned in InitClass and read by DomainDefaultsRow through the internal ...Column
            /// properties.
            /// </summary>
            private DataColumn columndefaultMaxAliases;
            private DataColumn columndefaultMaxLists;
            private DataColumn columndefaultMaxDomainSize;
            private DataColumn columndefaultMaxDomainAliases;
            private DataColumn columndefaultMaxDomainUsers;
            private DataColumn columndefaultMaxMailboxSize;
            private DataColumn columndefaultMaxMessageSize;
            private DataColumn columndefaultMaxRecipients;
            private DataColumn columndefaultSmtpPort;
            private DataColumn columndefaultAltSmtpPort;
            private DataColumn columndefaultImapPort;
            private DataColumn columndefaultPopPort;
            private DataColumn columndefaultSmtpAuthenticationRequired;
            private DataColumn columndefaultShowSpamMenu;
            private DataColumn columndefaultShowContentFilteringMenu;
            private DataColumn columndefaultShowStatMenu;
            private DataColumn columndefaultShowDomainAliasMenu;
            private DataColumn columndefaultShowListMenu;
            
            /// <summary>
            /// Names the table DomainDefaults, and InitClass then adds the columns. The table holds
            /// no rows until one is added.
            /// </summary>
            internal DomainDefaultsDataTable() : base("DomainDefaults") {
                this.InitClass();
            }
            
            internal DataColumn defaultMaxAliasesColumn { get { return this.columndefaultMaxAliases; } }
            internal DataColumn defaultMaxListsColumn { get { return this.columndefaultMaxLists; } }
            internal DataColumn defaultMaxDomainSizeColumn { get { return this.columndefaultMaxDomainSize; } }
            internal DataColumn defaultMaxDomainAliasesColumn { get { return this.columndefaultMaxDomainAliases; } }
            internal DataColumn defaultMaxDomainUsersColumn { get { return this.columndefaultMaxDomainUsers; } }
            internal DataColumn defaultMaxMailboxSizeColumn { get { return this.columndefaultMaxMailboxSize; } }
            internal DataColumn defaultMaxMessageSizeColumn { get { return this.columndefaultMaxMessageSize; } }
            internal DataColumn defaultMaxRecipientsColumn { get { return this.columndefaultMaxRecipients; } }
            internal DataColumn defaultSmtpPortColumn { get { return this.columndefaultSmtpPort; } }
            internal DataColumn defaultAltSmtpPortColumn { get { return this.columndefaultAltSmtpPort; } }
            internal DataColumn defaultImapPortColumn { get { return this.columndefaultImapPort; } }
            internal DataColumn defaultPopPortColumn { get { return this.columndefaultPopPort; } }
            internal DataColumn defaultSmtpAuthenticationRequiredColumn { get { return this.columndefaultSmtpAuthenticationRequired; } }
            internal DataColumn defaultShowSpamMenuColumn { get { return this.columndefaultShowSpamMenu; } }
            internal DataColumn defaultShowContentFilteringMenuColumn { get { return this.columndefaultShowContentFilteringMenu; } }
            internal DataColumn defaultShowStatMenuColumn { get { return this.columndefaultShowStatMenu; } }
            internal DataColumn defaultShowDomainAliasMenuColumn { get { return this.columndefaultShowDomainAliasMenu; } }
            internal DataColumn defaultShowListMenuColumn { get { return this.columndefaultShowListMenu; } }
            
            /// <summary>
            /// Rows.Add puts a detached row into the table. The row must come from this table's
            /// NewDomainDefaultsRow: a null row makes Add throw ArgumentNullException, and a row
            /// that already belongs to this or another table makes it throw ArgumentException.
            /// </summary>
            public void AddDomainDefaultsRow(DomainDefaultsRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// NewRow calls NewRowFromBuilder below, so the result is a DomainDefaultsRow and the
            /// cast holds. The row is detached and all eighteen cells are DBNull, so reading
            /// defaultSmtpPort before assigning it throws StrongTypingException.
            /// </summary>
            public DomainDefaultsRow NewDomainDefaultsRow() {
                return ((DomainDefaultsRow)(this.NewRow()));
            }
            
            /// <summary>
            /// DataTable calls this override for the rows it creates, including rows made while it
            /// loads XML or serialized data, so the rows this table holds are DomainDefaultsRow
            /// instances.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new DomainDefaultsRow(builder);
            }
            
            /// <summary>
            /// Reports the row type to DataTable, which uses it when it builds row arrays, so for
            /// example the array that Select returns has DomainDefaultsRow elements.
            /// </summary>
            protected override Type GetRowType() {
                return typeof(DomainDefaultsRow);
            }
            
            private void InitClass() {
                // DataColumn(name, type, null, Element): the null expression makes it a stored
                // column rather than a computed one, and MappingType.Element writes it as a child
                // element of the row in XML. AllowDBNull and DefaultValue keep their defaults, so
                // the column accepts DBNull and starts as DBNull.
                this.columndefaultMaxAliases = new DataColumn("defaultMaxAliases", typeof(int), null, System.Data.MappingType.Element);
                // The order of the Add calls fixes the ordinals and ItemArray positions:
                // defaultMaxAliases is ordinal 0 and defaultShowListMenu is ordinal 17.
                base.Columns.Add(this.columndefaultMaxAliases);
                this.columndefaultMaxLists = new DataColumn("defaultMaxLists", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultMaxLists);
                this.columndefaultMaxDomainSize = new DataColumn("defaultMaxDomainSize", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultMaxDomainSize);
                this.columndefaultMaxDomainAliases = new DataColumn("defaultMaxDomainAliases", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultMaxDomainAliases);
                this.columndefaultMaxDomainUsers = new DataColumn("defaultMaxDomainUsers", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultMaxDomainUsers);
                this.columndefaultMaxMailboxSize = new DataColumn("defaultMaxMailboxSize", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultMaxMailboxSize);
                this.columndefaultMaxMessageSize = new DataColumn("defaultMaxMessageSize", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultMaxMessageSize);
                this.columndefaultMaxRecipients = new DataColumn("defaultMaxRecipients", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultMaxRecipients);
                // The port columns are plain int. Nothing here limits them to a port range, so any
                // int is stored as given.
                this.columndefaultSmtpPort = new DataColumn("defaultSmtpPort", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultSmtpPort);
                this.columndefaultAltSmtpPort = new DataColumn("defaultAltSmtpPort", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultAltSmtpPort);
                this.columndefaultImapPort = new DataColumn("defaultImapPort", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultImapPort);
                this.columndefaultPopPort = new DataColumn("defaultPopPort", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultPopPort);
                // From here on the columns are bool, and XML writes their values as true or false.
                this.columndefaultSmtpAuthenticationRequired = new DataColumn("defaultSmtpAuthenticationRequired", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultSmtpAuthenticationRequired);
                this.columndefaultShowSpamMenu = new DataColumn("defaultShowSpamMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultShowSpamMenu);
                this.columndefaultShowContentFilteringMenu = new DataColumn("defaultShowContentFilteringMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultShowContentFilteringMenu);
                this.columndefaultShowStatMenu = new DataColumn("defaultShowStatMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultShowStatMenu);
                this.columndefaultShowDomainAliasMenu = new DataColumn("defaultShowDomainAliasMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultShowDomainAliasMenu);
                this.columndefaultShowListMenu = new DataColumn("defaultShowListMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndefaultShowListMenu);
            }
        }
        
        /// <summary>
        /// Typed row for DomainDefaults. On get, each property casts the cell to its column type;
        /// on set, it stores the value through the column object.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class DomainDefaultsRow : DataRow {
            
            /// <summary>
            /// Cached once in the constructor so the accessors do not cast Table on every call.
            /// </summary>
            private DomainDefaultsDataTable tableDomainDefaults;
            
            /// <summary>
            /// The builder comes from DomainDefaultsDataTable.NewRowFromBuilder, so Table is a
            /// DomainDefaultsDataTable and the cast holds.
            /// </summary>
            internal DomainDefaultsRow(DataRowBuilder rb) : base(rb) {
                this.tableDomainDefaults = ((DomainDefaultsDataTable)(this.Table));
            }
            
            public int defaultMaxAliases {
                // An unset cell holds DBNull, and unboxing DBNull to int throws
                // InvalidCastException, which the catch turns into StrongTypingException with the
                // cast error as its inner exception. For example, a new row read before assignment
                // throws, and after defaultMaxAliases = 5 the getter returns 5.
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultMaxAliasesColumn]));
                    }
                    catch (InvalidCastException e) {
                        // For an int column the cell holds either an int or DBNull, so any cast
                        // failure here means the cell is DBNull.
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                // Stores the value through the column object; for a row already in the table, an
                // Unchanged row becomes Modified.
                set {
                    this[this.tableDomainDefaults.defaultMaxAliasesColumn] = value;
                }
            }
            
            public int defaultMaxLists {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultMaxListsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultMaxListsColumn] = value;
                }
            }
            
            /// <summary>
            /// Same DBNull rule as the other getters: IsdefaultMaxDomainSizeNull tests for it
            /// without an exception.
            /// </summary>
            public int defaultMaxDomainSize {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultMaxDomainSizeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultMaxDomainSizeColumn] = value;
                }
            }
            
            public int defaultMaxDomainAliases {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultMaxDomainAliasesColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultMaxDomainAliasesColumn] = value;
                }
            }
            
            /// <summary>
            /// An unset limit throws here instead of returning 0, so callers that need a fallback
            /// check IsdefaultMaxDomainUsersNull first.
            /// </summary>
            public int defaultMaxDomainUsers {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultMaxDomainUsersColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultMaxDomainUsersColumn] = value;
                }
            }
            
            public int defaultMaxMailboxSize {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultMaxMailboxSizeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultMaxMailboxSizeColumn] = value;
                }
            }
            
            public int defaultMaxMessageSize {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultMaxMessageSizeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultMaxMessageSizeColumn] = value;
                }
            }
            
            public int defaultMaxRecipients {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultMaxRecipientsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultMaxRecipientsColumn] = value;
                }
            }
            
            /// <summary>
            /// Reading this on a row where no port was set throws instead of returning 0, so test
            /// IsdefaultSmtpPortNull first when a fallback port is wanted.
            /// </summary>
            public int defaultSmtpPort {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultSmtpPortColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultSmtpPortColumn] = value;
                }
            }
            
            /// <summary>
            /// Separate from defaultSmtpPort: both can be set, or either one can be DBNull.
            /// </summary>
            public int defaultAltSmtpPort {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultAltSmtpPortColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultAltSmtpPortColumn] = value;
                }
            }
            
            public int defaultImapPort {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultImapPortColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultImapPortColumn] = value;
                }
            }
            
            public int defaultPopPort {
                get {
                    try {
                        return ((int)(this[this.tableDomainDefaults.defaultPopPortColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultPopPortColumn] = value;
                }
            }
            
            /// <summary>
            /// The same pattern for a bool column: unboxing DBNull to bool throws
            /// InvalidCastException, which is reported as StrongTypingException, so an unset flag
            /// reads as neither true nor false.
            /// </summary>
            public bool defaultSmtpAuthenticationRequired {
                get {
                    try {
                        return ((bool)(this[this.tableDomainDefaults.defaultSmtpAuthenticationRequiredColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                // Takes only true or false. To put DBNull back in the cell, assign DBNull.Value
                // through the row indexer with the column.
                set {
                    this[this.tableDomainDefaults.defaultSmtpAuthenticationRequiredColumn] = value;
                }
            }
            
            public bool defaultShowSpamMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainDefaults.defaultShowSpamMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultShowSpamMenuColumn] = value;
                }
            }
            
            public bool defaultShowContentFilteringMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainDefaults.defaultShowContentFilteringMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultShowContentFilteringMenuColumn] = value;
                }
            }
            
            public bool defaultShowStatMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainDefaults.defaultShowStatMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultShowStatMenuColumn] = value;
                }
            }
            
            public bool defaultShowDomainAliasMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainDefaults.defaultShowDomainAliasMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultShowDomainAliasMenuColumn] = value;
                }
            }
            
            public bool defaultShowListMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainDefaults.defaultShowListMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainDefaults.defaultShowListMenuColumn] = value;
                }
            }
            
            /// <summary>
            /// Each Is...Null method reports DBNull for one column without throwing, as the
            /// counterpart of its typed property. A new row answers true for all eighteen until
            /// values are assigned.
            /// </summary>
            public bool IsdefaultMaxAliasesNull() { return this.IsNull(this.tableDomainDefaults.defaultMaxAliasesColumn); }
            public bool IsdefaultMaxListsNull() { return this.IsNull(this.tableDomainDefaults.defaultMaxListsColumn); }
            public bool IsdefaultMaxDomainSizeNull() { return this.IsNull(this.tableDomainDefaults.defaultMaxDomainSizeColumn); }
            public bool IsdefaultMaxDomainAliasesNull() { return this.IsNull(this.tableDomainDefaults.defaultMaxDomainAliasesColumn); }
            public bool IsdefaultMaxDomainUsersNull() { return this.IsNull(this.tableDomainDefaults.defaultMaxDomainUsersColumn); }
            public bool IsdefaultMaxMailboxSizeNull() { return this.IsNull(this.tableDomainDefaults.defaultMaxMailboxSizeColumn); }
            public bool IsdefaultMaxMessageSizeNull() { return this.IsNull(this.tableDomainDefaults.defaultMaxMessageSizeColumn); }
            public bool IsdefaultMaxRecipientsNull() { return this.IsNull(this.tableDomainDefaults.defaultMaxRecipientsColumn); }
            public bool IsdefaultSmtpPortNull() { return this.IsNull(this.tableDomainDefaults.defaultSmtpPortColumn); }
            public bool IsdefaultAltSmtpPortNull() { return this.IsNull(this.tableDomainDefaults.defaultAltSmtpPortColumn); }
            public bool IsdefaultImapPortNull() { return this.IsNull(this.tableDomainDefaults.defaultImapPortColumn); }
            public bool IsdefaultPopPortNull() { return this.IsNull(this.tableDomainDefaults.defaultPopPortColumn); }
            public bool IsdefaultSmtpAuthenticationRequiredNull() { return this.IsNull(this.tableDomainDefaults.defaultSmtpAuthenticationRequiredColumn); }
            public bool IsdefaultShowSpamMenuNull() { return this.IsNull(this.tableDomainDefaults.defaultShowSpamMenuColumn); }
            public bool IsdefaultShowContentFilteringMenuNull() { return this.IsNull(this.tableDomainDefaults.defaultShowContentFilteringMenuColumn); }
            public bool IsdefaultShowStatMenuNull() { return this.IsNull(this.tableDomainDefaults.defaultShowStatMenuColumn); }
            public bool IsdefaultShowDomainAliasMenuNull() { return this.IsNull(this.tableDomainDefaults.defaultShowDomainAliasMenuColumn); }
            public bool IsdefaultShowListMenuNull() { return this.IsNull(this.tableDomainDefaults.defaultShowListMenuColumn); }
        }
        
        /// <summary>
        /// Table named IPAccessList with two string columns, address and type. No key or unique
        /// constraint is defined, so the same address and type can appear in several rows.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class IPAccessListDataTable : DataTable {
            
            private DataColumn columnaddress;
            private DataColumn columntype;
            
            /// <summary>
            /// Internal, so MailConfigDataSet.InitClass is the code that creates this table.
            /// </summary>
            internal IPAccessListDataTable() : base("IPAccessList") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            internal DataColumn typeColumn { get { return this.columntype; } }
            
            /// <summary>
            /// Same rules as AddDomainDefaultsRow: the row must be a detached row made by this
            /// table's NewIPAccessListRow.
            /// </summary>
            public void AddIPAccessListRow(IPAccessListRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// Returns a detached IPAccessListRow, produced by NewRowFromBuilder below, with
            /// address and type both DBNull.
            /// </summary>
            public IPAccessListRow NewIPAccessListRow() {
                return ((IPAccessListRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Makes sure rows created by this table, including rows loaded from XML, are
            /// IPAccessListRow instances.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new IPAccessListRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(IPAccessListRow);
            }
            
            /// <summary>
            /// address and then type, at ordinals 0 and 1, both strings written as child elements.
            /// </summary>
            private void InitClass() {
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaddress);
                this.columntype = new DataColumn("type", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntype);
            }
        }
        
        /// <summary>
        /// Typed row for IPAccessList. It has no Is...Null methods, so code that may meet an unset
        /// cell tests it with IsNull on the column or catches StrongTypingException.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class IPAccessListRow : DataRow {
            
            private IPAccessListDataTable tableIPAccessList;
            
            /// <summary>
            /// Caches the owning table so the accessors can reach its column objects.
            /// </summary>
            internal IPAccessListRow(DataRowBuilder rb) : base(rb) {
                this.tableIPAccessList = ((IPAccessListDataTable)(this.Table));
            }
            
            public string address {
                get {
                    // Casting DBNull to string throws InvalidCastException, which is reported as
                    // StrongTypingException, so an unset address throws rather than returning
                    // null.
                    try {
                        return ((string)(this[this.tableIPAccessList.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    // Stores the given string as the address cell.
                    this[this.tableIPAccessList.addressColumn] = value;
                }
            }
            
            public string type {
                get {
                    // type is free text, and the row does not limit which strings it holds.
                    try {
                        return ((string)(this[this.tableIPAccessList.typeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPAccessList.typeColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Same shape as IPAccessListDataTable but named SmtpIPAccessList. Its rows are kept apart
        /// from those of the other access lists.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SmtpIPAccessListDataTable : DataTable {
            
            private DataColumn columnaddress;
            private DataColumn columntype;
            
            /// <summary>
            /// The name SmtpIPAccessList is what keeps this table distinct in Tables, because its
            /// columns match those of the other three lists.
            /// </summary>
            internal SmtpIPAccessListDataTable() : base("SmtpIPAccessList") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            internal DataColumn typeColumn { get { return this.columntype; } }
            
            /// <summary>
            /// Same rules as the other Add methods: the row must be a detached row from
            /// NewSmtpIPAccessListRow.
            /// </summary>
            public void AddSmtpIPAccessListRow(SmtpIPAccessListRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// NewRow goes through NewRowFromBuilder below, so the cast to SmtpIPAccessListRow
            /// holds and both cells start as DBNull.
            /// </summary>
            public SmtpIPAccessListRow NewSmtpIPAccessListRow() {
                return ((SmtpIPAccessListRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new SmtpIPAccessListRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(SmtpIPAccessListRow);
            }
            
            /// <summary>
            /// The same two string columns as the general list, in the same order.
            /// </summary>
            private void InitClass() {
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaddress);
                this.columntype = new DataColumn("type", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntype);
            }
        }
        
        /// <summary>
        /// Typed row for SmtpIPAccessList. Like the general list row, it has no Is...Null checks of
        /// its own.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SmtpIPAccessListRow : DataRow {
            
            private SmtpIPAccessListDataTable tableSmtpIPAccessList;
            
            internal SmtpIPAccessListRow(DataRowBuilder rb) : base(rb) {
                this.tableSmtpIPAccessList = ((SmtpIPAccessListDataTable)(this.Table));
            }
            
            public string address {
                get {
                    // Throws StrongTypingException when address is still DBNull.
                    try {
                        return ((string)(this[this.tableSmtpIPAccessList.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableSmtpIPAccessList.addressColumn] = value;
                }
            }
            
            public string type {
                get {
                    // Throws StrongTypingException when type is still DBNull.
                    try {
                        return ((string)(this[this.tableSmtpIPAccessList.typeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableSmtpIPAccessList.typeColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Named ImapIPAccessList, with the same two string columns as the other access lists and
        /// no key.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ImapIPAccessListDataTable : DataTable {
            
            private DataColumn columnaddress;
            private DataColumn columntype;
            
            /// <summary>
            /// The table name given here keeps it apart from the other lists in Tables and in XML.
            /// </summary>
            internal ImapIPAccessListDataTable() : base("ImapIPAccessList") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            internal DataColumn typeColumn { get { return this.columntype; } }
            
            public void AddImapIPAccessListRow(ImapIPAccessListRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// Detached row, produced by NewRowFromBuilder below, with address and type both
            /// DBNull.
            /// </summary>
            public ImapIPAccessListRow NewImapIPAccessListRow() {
                return ((ImapIPAccessListRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new ImapIPAccessListRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(ImapIPAccessListRow);
            }
            
            private void InitClass() {
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaddress);
                this.columntype = new DataColumn("type", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntype);
            }
        }
        
        /// <summary>
        /// Typed row for ImapIPAccessList, reading and writing through the cached table's column
        /// objects.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ImapIPAccessListRow : DataRow {
            
            private ImapIPAccessListDataTable tableImapIPAccessList;
            
            internal ImapIPAccessListRow(DataRowBuilder rb) : base(rb) {
                this.tableImapIPAccessList = ((ImapIPAccessListDataTable)(this.Table));
            }
            
            public string address {
                get {
                    // An unset address throws StrongTypingException instead of returning null.
                    try {
                        return ((string)(this[this.tableImapIPAccessList.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableImapIPAccessList.addressColumn] = value;
                }
            }
            
            public string type {
                get {
                    try {
                        return ((string)(this[this.tableImapIPAccessList.typeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableImapIPAccessList.typeColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Named PopIPAccessList, with the same two string columns as the other access lists and no
        /// key.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class PopIPAccessListDataTable : DataTable {
            
            private DataColumn columnaddress;
            private DataColumn columntype;
            
            internal PopIPAccessListDataTable() : base("PopIPAccessList") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            internal DataColumn typeColumn { get { return this.columntype; } }
            
            public void AddPopIPAccessListRow(PopIPAccessListRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// Detached row, produced by NewRowFromBuilder below, with both cells DBNull until set.
            /// </summary>
            public PopIPAccessListRow NewPopIPAccessListRow() {
                return ((PopIPAccessListRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new PopIPAccessListRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(PopIPAccessListRow);
            }
            
            private void InitClass() {
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaddress);
                this.columntype = new DataColumn("type", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntype);
            }
        }
        
        /// <summary>
        /// Typed row for PopIPAccessList, with the same get and set pattern as the other list rows.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class PopIPAccessListRow : DataRow {
            
            private PopIPAccessListDataTable tablePopIPAccessList;
            
            internal PopIPAccessListRow(DataRowBuilder rb) : base(rb) {
                this.tablePopIPAccessList = ((PopIPAccessListDataTable)(this.Table));
            }
            
            public string address {
                get {
                    // An unset address throws StrongTypingException instead of returning null.
                    try {
                        return ((string)(this[this.tablePopIPAccessList.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePopIPAccessList.addressColumn] = value;
                }
            }
            
            public string type {
                get {
                    try {
                        return ((string)(this[this.tablePopIPAccessList.typeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePopIPAccessList.typeColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Each row holds one address string. No key is defined, so the same address can appear in
        /// several rows.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SmtpAuthBypassListDataTable : DataTable {
            
            private DataColumn columnaddress;
            
            internal SmtpAuthBypassListDataTable() : base("SmtpAuthBypassList") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            
            /// <summary>
            /// The row must be a detached row from NewSmtpAuthBypassListRow, or Rows.Add throws.
            /// </summary>
            public void AddSmtpAuthBypassListRow(SmtpAuthBypassListRow row) {
                this.Rows.Add(row);
            }
            
            public SmtpAuthBypassListRow NewSmtpAuthBypassListRow() {
                return ((SmtpAuthBypassListRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new SmtpAuthBypassListRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(SmtpAuthBypassListRow);
            }
            
            /// <summary>
            /// One string column, address, at ordinal 0.
            /// </summary>
            private void InitClass() {
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaddress);
            }
        }
        
        /// <summary>
        /// Typed row with one string property.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SmtpAuthBypassListRow : DataRow {
            
            private SmtpAuthBypassListDataTable tableSmtpAuthBypassList;
            
            internal SmtpAuthBypassListRow(DataRowBuilder rb) : base(rb) {
                this.tableSmtpAuthBypassList = ((SmtpAuthBypassListDataTable)(this.Table));
            }
            
            public string address {
                get {
                    // An unset address throws StrongTypingException.
                    try {
                        return ((string)(this[this.tableSmtpAuthBypassList.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableSmtpAuthBypassList.addressColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Table named KillList whose rows pair compareStr with comparisonType, both strings.
        /// Nothing here restricts the values of comparisonType.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class KillListDataTable : DataTable {
            
            private DataColumn columncompareStr;
            private DataColumn columncomparisonType;
            
            internal KillListDataTable() : base("KillList") {
                this.InitClass();
            }
            
            internal DataColumn compareStrColumn { get { return this.columncompareStr; } }
            internal DataColumn comparisonTypeColumn { get { return this.columncomparisonType; } }
            
            public void AddKillListRow(KillListRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// Detached KillListRow, produced by NewRowFromBuilder below, with both cells DBNull.
            /// </summary>
            public KillListRow NewKillListRow() {
                return ((KillListRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new KillListRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(KillListRow);
            }
            
            /// <summary>
            /// compareStr comes first at ordinal 0 and comparisonType second at ordinal 1.
            /// </summary>
            private void InitClass() {
                this.columncompareStr = new DataColumn("compareStr", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columncompareStr);
                this.columncomparisonType = new DataColumn("comparisonType", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columncomparisonType);
            }
        }
        
        /// <summary>
        /// Typed row for KillList.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class KillListRow : DataRow {
            
            private KillListDataTable tableKillList;
            
            internal KillListRow(DataRowBuilder rb) : base(rb) {
                this.tableKillList = ((KillListDataTable)(this.Table));
            }
            
            public string compareStr {
                get {
                    // An unset compareStr throws StrongTypingException rather than returning null.
                    try {
                        return ((string)(this[this.tableKillList.compareStrColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableKillList.compareStrColumn] = value;
                }
            }
            
            public string comparisonType {
                get {
                    // comparisonType is stored as free text, and the row does not check it against
                    // any set of values.
                    try {
                        return ((string)(this[this.tableKillList.comparisonTypeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableKillList.comparisonTypeColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Table named SpamChecks with two bool columns, reverseDns and verifySender.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SpamChecksDataTable : DataTable {
            
            private DataColumn columnreverseDns;
            private DataColumn columnverifySender;
            
            internal SpamChecksDataTable() : base("SpamChecks") {
                this.InitClass();
            }
            
            internal DataColumn reverseDnsColumn { get { return this.columnreverseDns; } }
            internal DataColumn verifySenderColumn { get { return this.columnverifySender; } }
            
            public void AddSpamChecksRow(SpamChecksRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// Detached SpamChecksRow, produced by NewRowFromBuilder below, whose two flags start
            /// as DBNull and are therefore neither true nor false.
            /// </summary>
            public SpamChecksRow NewSpamChecksRow() {
                return ((SpamChecksRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new SpamChecksRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(SpamChecksRow);
            }
            
            /// <summary>
            /// Both columns are bool; XML writes them as true or false.
            /// </summary>
            private void InitClass() {
                this.columnreverseDns = new DataColumn("reverseDns", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnreverseDns);
                this.columnverifySender = new DataColumn("verifySender", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnverifySender);
            }
        }
        
        /// <summary>
        /// Typed row for SpamChecks.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SpamChecksRow : DataRow {
            
            private SpamChecksDataTable tableSpamChecks;
            
            internal SpamChecksRow(DataRowBuilder rb) : base(rb) {
                this.tableSpamChecks = ((SpamChecksDataTable)(this.Table));
            }
            
            public bool reverseDns {
                get {
                    // Unboxing DBNull to bool throws InvalidCastException, which is reported as
                    // StrongTypingException, so an unset flag cannot be read as false.
                    try {
                        return ((bool)(this[this.tableSpamChecks.reverseDnsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                // Stores true or false in the reverseDns cell.
                set {
                    this[this.tableSpamChecks.reverseDnsColumn] = value;
                }
            }
            
            public bool verifySender {
                get {
                    try {
                        return ((bool)(this[this.tableSpamChecks.verifySenderColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableSpamChecks.verifySenderColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Table named SpamIp4rLookups with three string columns per row: name, domainLookup and
        /// description.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SpamIp4rLookupsDataTable : DataTable {
            
            private DataColumn columnname;
            private DataColumn columndomainLookup;
            private DataColumn columndescription;
            
            internal SpamIp4rLookupsDataTable() : base("SpamIp4rLookups") {
                this.InitClass();
            }
            
            internal DataColumn nameColumn { get { return this.columnname; } }
            internal DataColumn domainLookupColumn { get { return this.columndomainLookup; } }
            internal DataColumn descriptionColumn { get { return this.columndescription; } }
            
            public void AddSpamIp4rLookupsRow(SpamIp4rLookupsRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// Detached row, produced by NewRowFromBuilder below, with all three cells DBNull.
            /// </summary>
            public SpamIp4rLookupsRow NewSpamIp4rLookupsRow() {
                return ((SpamIp4rLookupsRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new SpamIp4rLookupsRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(SpamIp4rLookupsRow);
            }
            
            /// <summary>
            /// name, domainLookup and description take ordinals 0, 1 and 2.
            /// </summary>
            private void InitClass() {
                this.columnname = new DataColumn("name", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnname);
                this.columndomainLookup = new DataColumn("domainLookup", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndomainLookup);
                this.columndescription = new DataColumn("description", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndescription);
            }
        }
        
        /// <summary>
        /// Typed row for SpamIp4rLookups. It offers no Is...Null methods, so an unset cell is found
        /// by catching StrongTypingException or by calling IsNull on the column.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SpamIp4rLookupsRow : DataRow {
            
            private SpamIp4rLookupsDataTable tableSpamIp4rLookups;
            
            internal SpamIp4rLookupsRow(DataRowBuilder rb) : base(rb) {
                this.tableSpamIp4rLookups = ((SpamIp4rLookupsDataTable)(this.Table));
            }
            
            public string name {
                get {
                    // An unset name throws StrongTypingException.
                    try {
                        return ((string)(this[this.tableSpamIp4rLookups.nameColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableSpamIp4rLookups.nameColumn] = value;
                }
            }
            
            public string domainLookup {
                get {
                    // An unset domainLookup throws StrongTypingException.
                    try {
                        return ((string)(this[this.tableSpamIp4rLookups.domainLookupColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableSpamIp4rLookups.domainLookupColumn] = value;
                }
            }
            
            public string description {
                get {
                    // description follows the same rule: while it is DBNull, reading it throws
                    // StrongTypingException.
                    try {
                        return ((string)(this[this.tableSpamIp4rLookups.descriptionColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableSpamIp4rLookups.descriptionColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Event argument that pairs a MailConfigRow with a DataRowAction. Both are fixed at
        /// construction and exposed read-only.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class MailConfigRowChangeEvent : EventArgs {
            
            private MailConfigRow eventRow;
            
            private DataRowAction eventAction;
            
            /// <summary>
            /// Keeps the references as given; neither argument is checked.
            /// </summary>
            public MailConfigRowChangeEvent(MailConfigRow row, DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            /// <summary>
            /// The row the event refers to.
            /// </summary>
            public MailConfigRow Row { get { return this.eventRow; } }
            
            /// <summary>
            /// The DataRowAction that was passed when the argument was built.
            /// </summary>
            public DataRowAction Action { get { return this.eventAction; } }
        }
        
        /// <summary>
        /// Handler type shared by MailConfigRowChanged and MailConfigRowChanging.
        /// </summary>
        public delegate void MailConfigRowChangeEventHandler(object sender, MailConfigRowChangeEvent e);
    }
}
