#pragma warning disable 1591

namespace EvbeDex.ZallaLio.MailStore.DataSets {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class MailConfigDataSet : global::System.Data.DataSet {
		/// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        public partial class MailConfigDataTable : global::System.Data.DataTable, global::System.Collections.IEnumerable {

			protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
				base.OnRowDeleting(e);
				if ((this.MailConfigRowDeleting != null)) {
					this.MailConfigRowDeleting(this, new MailConfigRowChangeEvent(((MailConfigRow)(e.Row)), e.Action));
				}
			}
			
			public void RemoveMailConfigRow(MailConfigRow row) {
				this.Rows.Remove(row);
			}
		}
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        [global::System.Diagnostics.DebuggerStepThrough()]
        public partial class MailConfigRow : global::System.Data.DataRow {

			private MailConfigDataTable tableMailConfig;

			internal MailConfigRow(global::System.Data.DataRowBuilder rb) : 
					base(rb) {
				this.tableMailConfig = ((MailConfigDataTable)(this.Table));
			}

			public bool firstStartUp {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.firstStartUpColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.firstStartUpColumn] = value;
				}
			}
			
			public string licenseKey {
				get {
					try {
						return ((string)(this[this.tableMailConfig.licenseKeyColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.licenseKeyColumn] = value;
				}
			}
			
			public string activation {
				get {
					try {
						return ((string)(this[this.tableMailConfig.activationColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.activationColumn] = value;
				}
			}
			
			public bool runSmtp {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.runSmtpColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.runSmtpColumn] = value;
				}
			}
			
			public bool runImap {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.runImapColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.runImapColumn] = value;
				}
			}
			
			public bool runPop {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.runPopColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.runPopColumn] = value;
				}
			}
			
			public string rootMailPath {
				get {
					try {
						return ((string)(this[this.tableMailConfig.rootMailPathColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.rootMailPathColumn] = value;
				}
			}
			
			public string spoolPath {
				get {
					try {
						return ((string)(this[this.tableMailConfig.spoolPathColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.spoolPathColumn] = value;
				}
			}
			
			public string logPath {
				get {
					try {
						return ((string)(this[this.tableMailConfig.logPathColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.logPathColumn] = value;
				}
			}
			
			public int logLevel {
				get {
					try {
						return ((int)(this[this.tableMailConfig.logLevelColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.logLevelColumn] = value;
				}
			}
			
			public int logCleaningInterval {
				get {
					try {
						return ((int)(this[this.tableMailConfig.logCleaningIntervalColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.logCleaningIntervalColumn] = value;
				}
			}
			
			public int smtpLogLevel {
				get {
					try {
						return ((int)(this[this.tableMailConfig.smtpLogLevelColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpLogLevelColumn] = value;
				}
			}
			
			public int imapLogLevel {
				get {
					try {
						return ((int)(this[this.tableMailConfig.imapLogLevelColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.imapLogLevelColumn] = value;
				}
			}
			
			public int popLogLevel {
				get {
					try {
						return ((int)(this[this.tableMailConfig.popLogLevelColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.popLogLevelColumn] = value;
				}
			}
			
			public int deliveryLogLevel {
				get {
					try {
						return ((int)(this[this.tableMailConfig.deliveryLogLevelColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.deliveryLogLevelColumn] = value;
				}
			}
			
			public bool logFlushEveryLine {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.logFlushEveryLineColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.logFlushEveryLineColumn] = value;
				}
			}
			
			public int smtpThreads {
				get {
					try {
						return ((int)(this[this.tableMailConfig.smtpThreadsColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpThreadsColumn] = value;
				}
			}
			
			public int popThreads {
				get {
					try {
						return ((int)(this[this.tableMailConfig.popThreadsColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.popThreadsColumn] = value;
				}
			}
			
			public string hostName {
				get {
					try {
						return ((string)(this[this.tableMailConfig.hostNameColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.hostNameColumn] = value;
				}
			}
			
			public string dns1 {
				get {
					try {
						return ((string)(this[this.tableMailConfig.dns1Column]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.dns1Column] = value;
				}
			}
			
			public string dns2 {
				get {
					try {
						return ((string)(this[this.tableMailConfig.dns2Column]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.dns2Column] = value;
				}
			}
			
			public int smtpSessionIdleTimeOut {
				get {
					try {
						return ((int)(this[this.tableMailConfig.smtpSessionIdleTimeOutColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpSessionIdleTimeOutColumn] = value;
				}
			}
			
			public int smtpCommandIdleTimeOut {
				get {
					try {
						return ((int)(this[this.tableMailConfig.smtpCommandIdleTimeOutColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpCommandIdleTimeOutColumn] = value;
				}
			}
			
			public int smtpMaxBadCommands {
				get {
					try {
						return ((int)(this[this.tableMailConfig.smtpMaxBadCommandsColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpMaxBadCommandsColumn] = value;
				}
			}
			
			public string smtpHelloMessage {
				get {
					try {
						return ((string)(this[this.tableMailConfig.smtpHelloMessageColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpHelloMessageColumn] = value;
				}
			}
			
			public bool smtpEnableVrfy {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.smtpEnableVrfyColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpEnableVrfyColumn] = value;
				}
			}
			
			public bool smtpEnableExpn {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.smtpEnableExpnColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpEnableExpnColumn] = value;
				}
			}
			
			public int popSessionIdleTimeOut {
				get {
					try {
						return ((int)(this[this.tableMailConfig.popSessionIdleTimeOutColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.popSessionIdleTimeOutColumn] = value;
				}
			}
			
			public int popCommandIdleTimeOut {
				get {
					try {
						return ((int)(this[this.tableMailConfig.popCommandIdleTimeOutColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.popCommandIdleTimeOutColumn] = value;
				}
			}
			
			public int popMaxBadCommands {
				get {
					try {
						return ((int)(this[this.tableMailConfig.popMaxBadCommandsColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.popMaxBadCommandsColumn] = value;
				}
			}
			
			public string popHelloMessage {
				get {
					try {
						return ((string)(this[this.tableMailConfig.popHelloMessageColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.popHelloMessageColumn] = value;
				}
			}
			
			public int imapSessionIdleTimeOut {
				get {
					try {
						return ((int)(this[this.tableMailConfig.imapSessionIdleTimeOutColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.imapSessionIdleTimeOutColumn] = value;
				}
			}
			
			public int imapCommandIdleTimeOut {
				get {
					try {
						return ((int)(this[this.tableMailConfig.imapCommandIdleTimeOutColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.imapCommandIdleTimeOutColumn] = value;
				}
			}
			
			public int imapMaxBadCommands {
				get {
					try {
						return ((int)(this[this.tableMailConfig.imapMaxBadCommandsColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.imapMaxBadCommandsColumn] = value;
				}
			}
			
			public string imapHelloMessage {
				get {
					try {
						return ((string)(this[this.tableMailConfig.imapHelloMessageColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.imapHelloMessageColumn] = value;
				}
			}
			
			public int maxRelayThreads {
				get {
					try {
						return ((int)(this[this.tableMailConfig.maxRelayThreadsColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.maxRelayThreadsColumn] = value;
				}
			}
			
			public bool relay {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.relayColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.relayColumn] = value;
				}
			}
			
			public string relayOption {
				get {
					try {
						return ((string)(this[this.tableMailConfig.relayOptionColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.relayOptionColumn] = value;
				}
			}
			
			public int relayInterval {
				get {
					try {
						return ((int)(this[this.tableMailConfig.relayIntervalColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.relayIntervalColumn] = value;
				}
			}
			
			public string sysAdminUserName {
				get {
					try {
						return ((string)(this[this.tableMailConfig.sysAdminUserNameColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.sysAdminUserNameColumn] = value;
				}
			}
			
			public string sysAdminPassword {
				get {
					try {
						return ((string)(this[this.tableMailConfig.sysAdminPasswordColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.sysAdminPasswordColumn] = value;
				}
			}
			
			public string relayGateway {
				get {
					try {
						return ((string)(this[this.tableMailConfig.relayGatewayColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.relayGatewayColumn] = value;
				}
			}
			
			public int relayToGatewayOnRetry {
				get {
					try {
						return ((int)(this[this.tableMailConfig.relayToGatewayOnRetryColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.relayToGatewayOnRetryColumn] = value;
				}
			}
			
			public int temporaryBlockPeriod {
				get {
					try {
						return ((int)(this[this.tableMailConfig.temporaryBlockPeriodColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.temporaryBlockPeriodColumn] = value;
				}
			}
			
			public int temporaryBlockConnectionThreshold {
				get {
					try {
						return ((int)(this[this.tableMailConfig.temporaryBlockConnectionThresholdColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.temporaryBlockConnectionThresholdColumn] = value;
				}
			}
			
			public int temporaryBlockWatchPeriod {
				get {
					try {
						return ((int)(this[this.tableMailConfig.temporaryBlockWatchPeriodColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.temporaryBlockWatchPeriodColumn] = value;
				}
			}
			
			public int smtpTemporaryBlockPeriod {
				get {
					try {
						return ((int)(this[this.tableMailConfig.smtpTemporaryBlockPeriodColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpTemporaryBlockPeriodColumn] = value;
				}
			}
			
			public int smtpTemporaryBlockConnectionThreshold {
				get {
					try {
						return ((int)(this[this.tableMailConfig.smtpTemporaryBlockConnectionThresholdColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpTemporaryBlockConnectionThresholdColumn] = value;
				}
			}
			
			public int smtpTemporaryBlockWatchPeriod {
				get {
					try {
						return ((int)(this[this.tableMailConfig.smtpTemporaryBlockWatchPeriodColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.smtpTemporaryBlockWatchPeriodColumn] = value;
				}
			}
			
			public int imapTemporaryBlockPeriod {
				get {
					try {
						return ((int)(this[this.tableMailConfig.imapTemporaryBlockPeriodColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.imapTemporaryBlockPeriodColumn] = value;
				}
			}
			
			public int imapTemporaryBlockConnectionThreshold {
				get {
					try {
						return ((int)(this[this.tableMailConfig.imapTemporaryBlockConnectionThresholdColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.imapTemporaryBlockConnectionThresholdColumn] = value;
				}
			}
			
			public int imapTemporaryBlockWatchPeriod {
				get {
					try {
						return ((int)(this[this.tableMailConfig.imapTemporaryBlockWatchPeriodColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.imapTemporaryBlockWatchPeriodColumn] = value;
				}
			}
			
			public int popTemporaryBlockPeriod {
				get {
					try {
						return ((int)(this[this.tableMailConfig.popTemporaryBlockPeriodColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.popTemporaryBlockPeriodColumn] = value;
				}
			}
			
			public int popTemporaryBlockConnectionThreshold {
				get {
					try {
						return ((int)(this[this.tableMailConfig.popTemporaryBlockConnectionThresholdColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.popTemporaryBlockConnectionThresholdColumn] = value;
				}
			}
			
			public int popTemporaryBlockWatchPeriod {
				get {
					try {
						return ((int)(this[this.tableMailConfig.popTemporaryBlockWatchPeriodColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.popTemporaryBlockWatchPeriodColumn] = value;
				}
			}
			
			public int spamCheckTimeout {
				get {
					try {
						return ((int)(this[this.tableMailConfig.spamCheckTimeoutColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.spamCheckTimeoutColumn] = value;
				}
			}
			
			public string doubleBounceOption {
				get {
					try {
						return ((string)(this[this.tableMailConfig.doubleBounceOptionColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.doubleBounceOptionColumn] = value;
				}
			}
			
			public string postMasterMailbox {
				get {
					try {
						return ((string)(this[this.tableMailConfig.postMasterMailboxColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.postMasterMailboxColumn] = value;
				}
			}
			
			public int relayRetryWait1 {
				get {
					try {
						return ((int)(this[this.tableMailConfig.relayRetryWait1Column]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.relayRetryWait1Column] = value;
				}
			}
			
			public int relayRetryWait2 {
				get {
					try {
						return ((int)(this[this.tableMailConfig.relayRetryWait2Column]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.relayRetryWait2Column] = value;
				}
			}
			
			public int relayRetryWait3 {
				get {
					try {
						return ((int)(this[this.tableMailConfig.relayRetryWait3Column]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.relayRetryWait3Column] = value;
				}
			}
			
			public int relayRetryWait4 {
				get {
					try {
						return ((int)(this[this.tableMailConfig.relayRetryWait4Column]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.relayRetryWait4Column] = value;
				}
			}
			
			public int mailboxCacheTimeout {
				get {
					try {
						return ((int)(this[this.tableMailConfig.mailboxCacheTimeoutColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.mailboxCacheTimeoutColumn] = value;
				}
			}
			
			public int messageCacheTimeout {
				get {
					try {
						return ((int)(this[this.tableMailConfig.messageCacheTimeoutColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.messageCacheTimeoutColumn] = value;
				}
			}
			
			public string defaultSkin {
				get {
					try {
						return ((string)(this[this.tableMailConfig.defaultSkinColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.defaultSkinColumn] = value;
				}
			}
			
			public bool allowSkinSettingForDomains {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.allowSkinSettingForDomainsColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.allowSkinSettingForDomainsColumn] = value;
				}
			}
			
			public string virusScanner {
				get {
					try {
						return ((string)(this[this.tableMailConfig.virusScannerColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.virusScannerColumn] = value;
				}
			}
			
			public string virusAction {
				get {
					try {
						return ((string)(this[this.tableMailConfig.virusActionColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.virusActionColumn] = value;
				}
			}
			
			public string virusQuarentineDirectory {
				get {
					try {
						return ((string)(this[this.tableMailConfig.virusQuarentineDirectoryColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.virusQuarentineDirectoryColumn] = value;
				}
			}
			
			public bool runExecutableOnSpoolMessages {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.runExecutableOnSpoolMessagesColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.runExecutableOnSpoolMessagesColumn] = value;
				}
			}
			
			public string spoolExecutableCmdLine {
				get {
					try {
						return ((string)(this[this.tableMailConfig.spoolExecutableCmdLineColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.spoolExecutableCmdLineColumn] = value;
				}
			}

			public bool sideBarHelpEnabled {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.sideBarHelpEnabledColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.sideBarHelpEnabledColumn] = value;
				}
			}

			public bool autoSpamNotificationEnabled {
				get {
					try {
						return ((bool)(this[this.tableMailConfig.autoSpamNotificationEnabledColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.autoSpamNotificationEnabledColumn] = value;
				}
			}

			public int autoSpamNotificationCountThreshold {
				get {
					try {
						return ((int)(this[this.tableMailConfig.autoSpamNotificationCountThresholdColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.autoSpamNotificationCountThresholdColumn] = value;
				}
			}

			public int autoSpamNotificationMonitorTimeInMinutes {
				get {
					try {
						return ((int)(this[this.tableMailConfig.autoSpamNotificationMonitorTimeInMinutesColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.autoSpamNotificationMonitorTimeInMinutesColumn] = value;
				}
			}

			public string autoSpamNotificationAddress {
				get {
					try {
						return ((string)(this[this.tableMailConfig.autoSpamNotificationAddressColumn]));
					}
					catch (global::System.InvalidCastException e) {
						throw new global::System.Data.StrongTypingException("Cannot get value because it is DBNull.", e);
					}
				}
				set {
					this[this.tableMailConfig.autoSpamNotificationAddressColumn] = value;
				}
			}
			
			public bool IsfirstStartUpNull() {
				return this.IsNull(this.tableMailConfig.firstStartUpColumn);
			}
			
			public void SetfirstStartUpNull() {
				this[this.tableMailConfig.firstStartUpColumn] = global::System.Convert.DBNull;
			}
			
			public bool IslicenseKeyNull() {
				return this.IsNull(this.tableMailConfig.licenseKeyColumn);
			}
			
			public void SetlicenseKeyNull() {
				this[this.tableMailConfig.licenseKeyColumn] = global::System.Convert.DBNull;
			}
			
			public bool IsactivationNull() {
				return this.IsNull(this.tableMailConfig.activationColumn);
			}
			
			public void SetactivationNull() {
				this[this.tableMailConfig.activationColumn] = global::System.Convert.DBNull;
			}
			
			public bool IsrunSmtpNull() {
				return this.IsNull(this.tableMailConfig.runSmtpColumn);
			}
			
			public void SetrunSmtpNull() {
				this[this.tableMailConfig.runSmtpColumn] = global::System.Convert.DBNull;
			}
			
			public bool IsrunImapNull() {
				return this.IsNull(this.tableMailConfig.runImapColumn);
			}
			
			public void SetrunImapNull() {
				this[this.tableMailConfig.runImapColumn] = global::System.Convert.DBNull;
			}
			
			public bool IsrunPopNull() {
				return this.IsNull(this.tableMailConfig.runPopColumn);
			}
			
			public void SetrunPopNull() {
				this[this.tableMailConfig.runPopColumn] = global::System.Convert.DBNull;
			}
			
			public bool IsrootMailPathNull() {
				return this.IsNull(this.tableMailConfig.rootMailPathColumn);
			}
		}
	}
}

#pragma warning restore 1591
