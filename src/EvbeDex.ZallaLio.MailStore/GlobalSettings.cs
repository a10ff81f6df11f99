/*
 * Loads the mail server's settings from a dataset that DataManager.GetGlobalSettingsData supplies,
 * copies them into public fields, and writes them back through Save. From the list tables it also
 * builds the global, SMTP, IMAP and POP access managers, the SMTP auth bypass manager, the kill
 * list and the IP4R spam lookups. The constructor must run LoadMailConfig first, because the later
 * loaders read values it sets: the temp-block periods, firstStartUp and licenseKey. Every touch of
 * mailConfigDS happens under mailConfigLockObj. Save rebuilds every table from the fields,
 * persists the dataset, and then reloads the derived managers so that edited lists take effect.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	using System;
	using System.Management;
	using System.Collections;
	using System.Net;
	using System.Reflection;
	using Microsoft.Win32;
	using EvbeDex.ZallaLio.Utilities;
	using EvbeDex.Licensing;

	public class GlobalSettings
	{
		// Database
		private DataSets.MailConfigDataSet mailConfigDS = null; // holds the database sets associated with all the mail functions

		// Locking objects
		public object mailConfigLockObj = new object();

		// IP Access lists
		public AccessManager accessManager = new AccessManager();
		public AccessManager popAccessManager = new AccessManager();
		public AccessManager imapAccessManager = new AccessManager();
		public AccessManager smtpAccessManager = new AccessManager();
		/// <summary>
		/// Each of these lists holds the same entries as its AccessManager, as IPAccess records, so
		/// that Save can write them back. Changes made directly to a list reach the matching
		/// manager only when Save reloads it.
		/// </summary>
		public ArrayList ipAccessList = new ArrayList();
		public ArrayList smtpIPAccessList = new ArrayList();
		public ArrayList popIPAccessList = new ArrayList();
		public ArrayList imapIPAccessList = new ArrayList();

		// Smtp bypass list
		public SmtpAuthBypassManager smtpAuthBypassManager = new SmtpAuthBypassManager();

		// Kill list
		public KillListManager killListManager = new KillListManager();
		/// <summary>
		/// This array matches the entries in killListManager and is what Save writes back to the
		/// KillList table. It is replaced, not edited in place, whenever LoadKillList runs.
		/// </summary>
		public KillListItem[] killList = new KillListItem[0];

		// Smtp bypass list
		public string[] smtpAuthBypassList = null;

		// Relay option
		public RelayOption relayOption = RelayOption.LocalUsers;

		// Spam Checks, Enabled and configured from Spam Settings
		private SpamCheck[] spamChecks = null;
		public Ip4rLookup[] spamIp4rLookups = null;

		// General Config
		public bool runSmtp = true; // boolean to tell app to start smtp (will be ignored if license doesn't allow it)
		public bool runImap = true; // boolean to tell app to start imap (will be ignored if license doesn't allow it)
		public bool runPop = true;  // boolean to tell app to start pop (will be ignored if license doesn't allow it)
		public bool relay = false;

		// License related
		public bool isActivated = false;
		private string activation = "";
		/// <summary>
		/// Setting the activation string also re-validates the license and updates isActivated,
		/// maxDomains and maxUsers. licenseKey must therefore be assigned before this setter runs,
		/// which is why LoadMailConfig reads licenseKey first.
		/// </summary>
		public string Activation
		{
			get { return activation; }
			set
			{
				activation = value;
				// One fixed license key skips activation parsing entirely and grants 1 domain and
				// 10 users.
				try
				{
					// Partner license key
					if (licenseKey == "PARTNER-LICENSE-KEY-PLACEHOLDER")
					{
						maxDomains = 1;
						maxUsers = 10;
						isActivated = true;
						return;
					}

					// actual license validation for non-parnter accounts
					License license = new License(activation);
					// A failure while reading the assembly version counts as a version match. The
					// license is then judged only on key, product and machine name.
					bool verValid = true;
					try
					{
						string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
						verValid = appVersion.Split(new char[]{'.'})[0] == license.MasterVersion;
					}
					catch{ verValid = true; }
					// The product and machine name comparisons ignore case, but the license key
					// must match exactly. On failure, maxDomains and maxUsers keep their previous
					// values.
					if(license.LicenseKey != licenseKey || license.MasterProductName.ToUpper() != "ZALLALIO" || license.MachineName.ToUpper() != System.Environment.MachineName.ToUpper() || !verValid)
						isActivated = false;
					else
					{
						maxDomains = license.SiteLicenses;
						maxUsers = license.UserLicenses;
						isActivated = true;
					}
				}
				catch
				{
					isActivated = false;
				}
			}
		}
		public string licenseKey = "";
		/// <summary>
		/// These are set only by the Activation setter when activation succeeds. Otherwise they
		/// stay 0 unless an earlier activation set them.
		/// </summary>
		public int maxDomains = 0;
		public int maxUsers = 0;

		/// <summary>
		/// The list is built on first read and cached. It contains the reverse DNS check if
		/// enabled, then the verify sender check if enabled, then every IP4R lookup.
		/// spamIp4rLookups must be non-null by then, which LoadSpamIp4rLookupList guarantees after
		/// construction.
		/// </summary>
		public SpamCheck[] SpamChecks
		{
			get
			{
				if (spamChecks == null)
				{
					ArrayList tmpSpamChecks = new ArrayList();
					if (spamCheckReverseDnsEnabled)
						tmpSpamChecks.Add(new SpamCheck("Reverse Dns Lookup", "Checks to make sure that a reverse DNS entry exists for the senders IP address."));
					if (spamCheckVerifySenderEnabled)
						tmpSpamChecks.Add(new SpamCheck("Verify Sender", "Verifies the from address on incoming mail. Warning: this will cause many false positives."));
					foreach (Ip4rLookup spamCheck in spamIp4rLookups)
						tmpSpamChecks.Add(spamCheck);
					spamChecks = (SpamCheck[])tmpSpamChecks.ToArray(typeof(SpamCheck));
				}
				return spamChecks;
			}
		}
		public int spamCheckTimeout = 2;

		// Mail Paths
		public string rootMailPath = @"c:\ZallaLio\";
		public string spoolPath = @"c:\ZallaLio\Spool\";
		public string logPath = @"c:\ZallaLio\Logs\";

		// Logging
		public int smtpLogLevel = 1000;
		public int popLogLevel = 1000;
		public int imapLogLevel = 1000;
		public int deliveryLogLevel = 1000;
		private int logLevel = 1000;
		public int LogLevel { set { logLevel = value; } get { return logLevel; } }
		public int logCleaningInterval = 0;
		private bool logFlushEveryLine = false;

		public bool LogFlushEveryLine
		{
			get { return logFlushEveryLine; }
			// The static Log setting is updated together with the field so that logging behaviour
			// changes at once, not on the next load.
			set { logFlushEveryLine = value; Log.flushEveryLine = value; }
		}

		// Internal and external hostname/dns configuration
		private string resolvedDns1 = "";
		private string resolvedDns2 = "";
		/// <summary>
		/// The host name is resolved again on every read, with no caching. Any resolution failure
		/// yields an empty array instead of an exception.
		/// </summary>
		public IPAddress[] LocalIpList
		{
			get
			{
				IPAddress[] ipAddressList = new IPAddress[0];

				try
				{
					// Resolve dns name
					string hostname = Dns.GetHostName();
					IPHostEntry iphe = Dns.GetHostByName(hostname);
					ipAddressList = iphe.AddressList;
				}
				catch
				{
				}

				return ipAddressList;
			}
		}
		/// <summary>
		/// The initializer supplies the machine's DNS name. LoadMailConfig restores it if the
		/// stored host name is blank.
		/// </summary>
		public string hostName = LocalEnvironment.DnsName;
		/// <summary>
		/// The getter returns the cached address of the primary DNS server and resolves it only
		/// while the cache is empty. The fallback order is dns1, then dns2, then the first
		/// system-configured server. If every attempt fails, the cache stays empty and resolution
		/// is retried on the next read.
		/// </summary>
		public string ResolvedDns1
		{
			get
			{
				if (resolvedDns1.Length == 0)
				{
					if (dns1.Length > 0)
						resolvedDns1 = ResolveDns(dns1);
					if (resolvedDns1.Length == 0)
						resolvedDns1 = ResolveDns(dns2);
					// The system-server fallback also fills resolvedDns2 from the second system
					// server, as a side effect of reading the primary.
					if (resolvedDns1.Length == 0)
					{
						// Attempt to use system configured DNS servers
						string[] dnsServers = WMI.GetDns();
						if (dnsServers.Length > 0)
							resolvedDns1 = ResolveDns(dnsServers[0]);
						if (dnsServers.Length > 1)
							resolvedDns2 = ResolveDns(dnsServers[1]);
					}
				}
				return resolvedDns1;
			}
			set
			{
				// The setter takes a host name or IP string, stores it in dns1 and resolves it
				// immediately. It runs the same fallback chain as the getter, so the cached value
				// may belong to dns2 or a system server.
				dns1 = value;
				resolvedDns1 = ResolveDns(dns1);
				if (resolvedDns1.Length == 0)
					resolvedDns1 = ResolveDns(dns2);
				if (resolvedDns1.Length == 0)
				{
					// Attempt to use system configured DNS servers
					string[] dnsServers = WMI.GetDns();
					if (dnsServers.Length > 0)
						resolvedDns1 = ResolveDns(dnsServers[0]);
					if (dnsServers.Length > 1)
						resolvedDns2 = ResolveDns(dnsServers[1]);
				}
			}
		}
		/// <summary>
		/// Unlike the primary, the secondary never falls back to dns1. It tries dns2 and then only
		/// the second system-configured server.
		/// </summary>
		public string ResolvedDns2
		{
			get
			{
				if (resolvedDns2.Length == 0)
				{
					resolvedDns2 = ResolveDns(dns2);
					if (resolvedDns2.Length == 0)
					{
						// Attempt to use system configured DNS servers
						string[] dnsServers = WMI.GetDns();
						if (dnsServers.Length > 1)
							resolvedDns2 = ResolveDns(dnsServers[1]);
					}
				}
				return resolvedDns2;
			}
			set
			{
				dns2 = value;
				resolvedDns2 = ResolveDns(dns2);
				if (resolvedDns2.Length == 0)
				{
					// Attempt to use system configured DNS servers
					string[] dnsServers = WMI.GetDns();
					if (dnsServers.Length > 1)
						resolvedDns2 = ResolveDns(dnsServers[1]);
				}
			}
		}
		public string dns1 = "";
		public string dns2 = "";

		// session idle (time before server quits waiting for command)
		public int smtpSessionIdleTimeout = 300;
		public int smtpCommandIdleTimeout = 120;
		public int smtpMaxBadCommands = 8;
		public bool smtpEnableVrfy = false;
		public bool smtpEnableExpn = false;
		public string smtpHelloMessage = "";
		public int popSessionIdleTimeout = 300;
		public int popCommandIdleTimeout = 120;
		public int popMaxBadCommands = 8;
		public string popHelloMessage = "";
		public int imapSessionIdleTimeout = 300;
		public int imapCommandIdleTimeout = 120;
		public int imapMaxBadCommands = 8;
		public string imapHelloMessage = "";

		// Tread limits
		public int maxSmtpThreads = 200;
		public int maxPopThreads = 200;
		public int maxRelayThreads = 50;

		// Mailbox modify pause interval (in seconds of time to allow mailbox names to be modified)
		public int mailboxCacheTimeout = 10;
		public int messageCacheTimeout = 5;

		// Relay config
		public int relayInterval = 30; // time in minutes between attempts
		public int relayRetryWait1 = 30;
		public int relayRetryWait2 = 30;
		public int relayRetryWait3 = 30;
		public int relayRetryWait4 = 30;
		public string postMasterMailbox = "";
		public string sysAdminUserName = "admin";
		public string sysAdminPassword = "admin";
		public string sysAdminPasswordEncrypted = "";
		private string passwordKey = "PASSWORD-KEY-PLACEHOLDER"; // used when encoding the password, must be >= 8 chars
		public string relayGateway = "";
		public int relayToGatewayOnRetry = -1;	// Retry number to forward messages to gateway after
		public DoubleBounceOption doubleBounceOption = DoubleBounceOption.Delete;

		// temporary blocking values (server level)
		public int tempBlockConnectionThreshold = 0;
		public int tempBlockPeriod = 0;
		public int tempBlockWatchPeriod = 0;

		// temporary blocking values (smtp level)
		public int smtpTempBlockConnectionThreshold = 0;
		public int smtpTempBlockPeriod = 0;
		public int smtpTempBlockWatchPeriod = 0;

		// temporary blocking values (imap level)
		public int imapTempBlockConnectionThreshold = 0;
		public int imapTempBlockPeriod = 0;
		public int imapTempBlockWatchPeriod = 0;

		// temporary blocking values (pop level)
		public int popTempBlockConnectionThreshold = 0;
		public int popTempBlockPeriod = 0;
		public int popTempBlockWatchPeriod = 0;

		// Virus scanner configuration
		public string virusQuarentineDirectory = "";
		public VirusActionOption virusAction = VirusActionOption.InformSender;
		public VirusScannerType virusScanner = VirusScannerType.None;
		public bool runExecutableOnSpoolMessages = false;
		public string spoolExecutableCmdLine = "";

		// Auto spam report settings
		public bool autoSpamNotificationEnabled = false;
		public int autoSpamNotificationCountThreshold = 0;
		public int autoSpamNotificationMonitorTimeInMinutes = 0;
		public string autoSpamNotificationAddress = "";

		public bool defaultSmtpAuthenticationRequired = false;
		public int defaultImapPort = 143;
		public int defaultSmtpPort = 25;
		public int defaultAltSmtpPort = 0;
		public int defaultPopPort = 110;
		public int defaultMaxRecipients = 200;
		public int defaultMaxMessageSize = 10000;
		public int defaultMaxMailboxSize = 102400;
		public int defaultMaxUsers = 100;
		public int defaultMaxDomainSize = 512000;
		public int defaultMaxDomainAliases = 2;
		public int defaultMaxAliases = 1000;
		public int defaultMaxLists = 0;
		public bool defaultShowSpamMenu = true;
		public bool defaultShowContentFilteringMenu = true;
		public bool defaultShowStatsMenu = true;
		public bool defaultShowDomainAliasMenu = true;
		public bool defaultShowListMenu = false;
		public bool spamCheckReverseDnsEnabled = true;
		public bool spamCheckVerifySenderEnabled = false;

		// Webmail related
		public bool sideBarHelpEnabled = true;
		public string defaultSkin = "Default";
		public bool allowSkinSettingForDomains = false; // whether a domain can choose between given skins or not

		private bool firstStartUp = true;
		/// <summary>
		/// Empty constructor for GlobalSettings
		/// </summary>
		public GlobalSettings()
		{
			// The dataset must be loaded before any Load method runs, since each of them
			// dereferences mailConfigDS without a null check.
			lock(mailConfigLockObj)
			{
				mailConfigDS = DataManager.GetGlobalSettingsData();
			}
			// The order matters. LoadMailConfig sets the temp-block periods read by the access
			// list loaders, and the firstStartUp flag read by LoadKillList.
			LoadMailConfig();
			LoadDomainConfig();
			LoadIpAccess();
			LoadSmtpIpAccess();
			LoadImapIpAccess();
			LoadPopIpAccess();
			LoadSmtpBypassList();
			LoadKillList();
			LoadSpamChecks();
			LoadSpamIp4rLookupList();
		}
		
		/// <summary>
		/// Loads in the details of the DomainDataSet
		/// </summary>
		private void LoadDomainConfig()

		{
			// Only the first DomainDefaults row is used. With no row, every domain default keeps
			// its field initializer.
			DataSets.MailConfigDataSet.DomainDefaultsRow mainRow = null;
			lock(mailConfigLockObj)
			{
				if(mailConfigDS.DomainDefaults.Rows.Count != 0)
				{
					mainRow = (DataSets.MailConfigDataSet.DomainDefaultsRow)mailConfigDS.DomainDefaults.Rows[0];
				}
			}
			if(mainRow == null)
				return;
			else
			{
				// A null column leaves the field at its current value, so a partly filled row
				// overrides only the columns it has.
				if(!mainRow.IsdefaultMaxAliasesNull()) this.defaultMaxAliases = mainRow.defaultMaxAliases;
				if(!mainRow.IsdefaultMaxListsNull()) this.defaultMaxLists = mainRow.defaultMaxLists;
				if(!mainRow.IsdefaultMaxDomainSizeNull()) this.defaultMaxDomainSize = mainRow.defaultMaxDomainSize;
				if(!mainRow.IsdefaultMaxDomainAliasesNull()) this.defaultMaxDomainAliases = mainRow.defaultMaxDomainAliases;
				// Some column names differ from their field names, such as defaultMaxDomainUsers
				// feeding defaultMaxUsers and defaultShowStatMenu feeding defaultShowStatsMenu.
				// Save maps them back the same way.
				if(!mainRow.IsdefaultMaxDomainUsersNull()) this.defaultMaxUsers = mainRow.defaultMaxDomainUsers;
				if(!mainRow.IsdefaultMaxMailboxSizeNull()) this.defaultMaxMailboxSize = mainRow.defaultMaxMailboxSize;
				if(!mainRow.IsdefaultMaxMessageSizeNull()) this.defaultMaxMessageSize = mainRow.defaultMaxMessageSize;
				if(!mainRow.IsdefaultMaxRecipientsNull()) this.defaultMaxRecipients = mainRow.defaultMaxRecipients;
				if(!mainRow.IsdefaultSmtpPortNull()) this.defaultSmtpPort = mainRow.defaultSmtpPort;	// default domain smtp port
				if(!mainRow.IsdefaultAltSmtpPortNull()) this.defaultAltSmtpPort = mainRow.defaultAltSmtpPort;	// alt (submission) SMTP port
				if(!mainRow.IsdefaultImapPortNull()) this.defaultImapPort = mainRow.defaultImapPort;			// default domain imap port
				if(!mainRow.IsdefaultPopPortNull()) this.defaultPopPort = mainRow.defaultPopPort;				// default domain pop port
				if (!mainRow.IsdefaultSmtpAuthenticationRequiredNull()) this.defaultSmtpAuthenticationRequired = mainRow.defaultSmtpAuthenticationRequired;
				if (!mainRow.IsdefaultShowSpamMenuNull()) this.defaultShowSpamMenu = mainRow.defaultShowSpamMenu;
				if (!mainRow.IsdefaultShowContentFilteringMenuNull()) this.defaultShowContentFilteringMenu = mainRow.defaultShowContentFilteringMenu;
				if (!mainRow.IsdefaultShowStatMenuNull()) this.defaultShowStatsMenu = mainRow.defaultShowStatMenu;
				if (!mainRow.IsdefaultShowDomainAliasMenuNull()) this.defaultShowDomainAliasMenu = mainRow.defaultShowDomainAliasMenu;
				if (!mainRow.IsdefaultShowListMenuNull()) this.defaultShowListMenu = mainRow.defaultShowListMenu;
			}

		}

		/// <summary>
		/// Loads in the details of the MailConfigDataSet
		/// </summary>
		private void LoadMailConfig()
		{
			DataSets.MailConfigDataSet.MailConfigRow row;
			lock(mailConfigLockObj)
			{
				// With no MailConfig row the method returns early. Every field keeps its default
				// and firstStartUp stays true, which makes LoadKillList add the default entry.
				if(mailConfigDS.MailConfig.Rows.Count == 0)
					return;

				row = (DataSets.MailConfigDataSet.MailConfigRow)mailConfigDS.MailConfig.Rows[0];
			}

			// Each column is copied only when it is not null, so a missing column keeps the
			// field's initializer value.
			if(!row.IsrunSmtpNull()) this.runSmtp = row.runSmtp;
			if(!row.IsrunImapNull()) this.runImap = row.runImap;
			if(!row.IsrunPopNull()) this.runPop = row.runPop;
			if(!row.IsfirstStartUpNull()) this.firstStartUp = row.firstStartUp;
			if(!row.IsrelayNull()) this.relay = row.relay;
			if(!row.IsrelayOptionNull())
			{
				// The stored text is matched without regard to case, and unknown text falls back
				// to LocalUsers. Save writes relayOption.ToString(), and the upper-cased enum
				// names match these cases, so the value round-trips.
				switch(row.relayOption.ToUpper())
				{
					case "ANYONE":	this.relayOption = RelayOption.Anyone; 		break;
					case "NOONE":	this.relayOption = RelayOption.Noone; 		break;
					case "LOCALHOSTS": this.relayOption = RelayOption.LocalHosts; break;
					case "LOCALUSERS": this.relayOption = RelayOption.LocalUsers; break;
					default: this.relayOption = RelayOption.LocalUsers; break;
				}
			}
			if(!row.IsdoubleBounceOptionNull())
			{
				// Any value other than the two known names becomes Delete.
				switch(row.doubleBounceOption.ToUpper())
				{
					case "DELETE":	this.doubleBounceOption = DoubleBounceOption.Delete; 		break;
					case "SENDTOPOSTMASTER":	this.doubleBounceOption = DoubleBounceOption.SendToPostmaster; 		break;
					default: this.doubleBounceOption = DoubleBounceOption.Delete; break;
				}
			}
			if(!row.IsrelayGatewayNull())this.relayGateway = row.relayGateway;		// relay gateway name/ip
			if(!row.IsrelayToGatewayOnRetryNull()) this.relayToGatewayOnRetry = row.relayToGatewayOnRetry;	// relay all messages to gateway during this retry
			if(!row.IssmtpHelloMessageNull()) this.smtpHelloMessage = row.smtpHelloMessage;	// smtp hello message
			if(!row.IsimapHelloMessageNull()) this.imapHelloMessage = row.imapHelloMessage;	// imap hello message
			if(!row.IspopHelloMessageNull()) this.popHelloMessage = row.popHelloMessage;	// pop hello message
			if(!row.IsrootMailPathNull()) this.rootMailPath = row.rootMailPath;
			if(!row.IsspoolPathNull()) this.spoolPath = row.spoolPath;
			if(!row.IslogPathNull()) this.logPath = row.logPath;
			if(!row.IshostNameNull()) this.hostName = row.hostName;
			// A stored host name that is empty or all whitespace is replaced by the machine's DNS
			// name.
			if(this.hostName.Trim().Length == 0)
				this.hostName = LocalEnvironment.DnsName;
			if(!row.Isdns1Null()) this.dns1 = row.dns1;
			if(!row.Isdns2Null()) this.dns2 = row.dns2;	// secondary domain name server
			if(!row.IssmtpThreadsNull()) this.maxSmtpThreads = row.smtpThreads;
			if(!row.IspopThreadsNull()) this.maxPopThreads = row.popThreads;
			if(!row.IssmtpSessionIdleTimeOutNull()) this.smtpSessionIdleTimeout = row.smtpSessionIdleTimeOut;
			if(!row.IssmtpCommandIdleTimeOutNull()) this.smtpCommandIdleTimeout = row.smtpCommandIdleTimeOut;
			if(!row.IssmtpMaxBadCommandsNull()) this.smtpMaxBadCommands = row.smtpMaxBadCommands;
			if(!row.IssmtpEnableExpnNull()) this.smtpEnableExpn = row.smtpEnableExpn;
			if(!row.IssmtpEnableVrfyNull()) this.smtpEnableVrfy = row.smtpEnableVrfy;
			if(!row.IspopSessionIdleTimeOutNull()) this.popSessionIdleTimeout = row.popSessionIdleTimeOut;
			if(!row.IspopCommandIdleTimeOutNull()) this.popCommandIdleTimeout = row.popCommandIdleTimeOut;
			if(!row.IspopMaxBadCommandsNull()) this.popMaxBadCommands = row.popMaxBadCommands;
			if(!row.IsimapSessionIdleTimeOutNull()) this.imapSessionIdleTimeout = row.imapSessionIdleTimeOut;
			if(!row.IsimapCommandIdleTimeOutNull()) this.imapCommandIdleTimeout = row.imapCommandIdleTimeOut;
			if(!row.IsimapMaxBadCommandsNull()) this.imapMaxBadCommands = row.imapMaxBadCommands;
			if(!row.IsmaxRelayThreadsNull()) this.maxRelayThreads = row.maxRelayThreads;
			if(!row.IsrelayIntervalNull()) this.relayInterval = row.relayInterval;
			if(!row.IsrelayRetryWait1Null()) this.relayRetryWait1 = row.relayRetryWait1;
			if(!row.IsrelayRetryWait2Null()) this.relayRetryWait2 = row.relayRetryWait2;
			if(!row.IsrelayRetryWait3Null()) this.relayRetryWait3 = row.relayRetryWait3;
			if(!row.IsrelayRetryWait4Null()) this.relayRetryWait4 = row.relayRetryWait4;
			if(!row.IspostMasterMailboxNull()) this.postMasterMailbox = row.postMasterMailbox;
			// An empty stored user name is ignored, so the field keeps its default.
			if(!row.IssysAdminUserNameNull()) if(row.sysAdminUserName.Length > 0) this.sysAdminUserName = row.sysAdminUserName;
			if(!row.IssysAdminPasswordNull())
			{
				if(row.sysAdminPassword.Length > 0)
				{
					// The stored text is the encrypted form, and the decrypted form goes into
					// sysAdminPassword. If decryption throws, the password becomes empty. An empty
					// stored value leaves both fields unchanged.
					sysAdminPasswordEncrypted = row.sysAdminPassword;
					try	{ sysAdminPassword = Cryptography.DecodeFromBase64(0, passwordKey, sysAdminPasswordEncrypted); }	// decrypt password
					catch { sysAdminPassword = "";}
				}
			}
			if(!row.IstemporaryBlockConnectionThresholdNull()) this.tempBlockConnectionThreshold = row.temporaryBlockConnectionThreshold;
			if(!row.IstemporaryBlockPeriodNull()) this.tempBlockPeriod = row.temporaryBlockPeriod;
			if(!row.IstemporaryBlockWatchPeriodNull()) this.tempBlockWatchPeriod = row.temporaryBlockWatchPeriod;

			if(!row.IssmtpTemporaryBlockConnectionThresholdNull()) this.smtpTempBlockConnectionThreshold = row.smtpTemporaryBlockConnectionThreshold;
			if(!row.IssmtpTemporaryBlockPeriodNull()) this.smtpTempBlockPeriod = row.smtpTemporaryBlockPeriod;
			if(!row.IssmtpTemporaryBlockWatchPeriodNull()) this.smtpTempBlockWatchPeriod = row.smtpTemporaryBlockWatchPeriod;
			if(!row.IsimapTemporaryBlockConnectionThresholdNull()) this.imapTempBlockConnectionThreshold = row.imapTemporaryBlockConnectionThreshold;
			if(!row.IsimapTemporaryBlockPeriodNull()) this.imapTempBlockPeriod = row.imapTemporaryBlockPeriod;
			if(!row.IsimapTemporaryBlockWatchPeriodNull()) this.imapTempBlockWatchPeriod = row.imapTemporaryBlockWatchPeriod;
			if(!row.IspopTemporaryBlockConnectionThresholdNull()) this.popTempBlockConnectionThreshold = row.popTemporaryBlockConnectionThreshold;
			if(!row.IspopTemporaryBlockPeriodNull()) this.popTempBlockPeriod = row.popTemporaryBlockPeriod;
			if(!row.IspopTemporaryBlockWatchPeriodNull()) this.popTempBlockWatchPeriod = row.popTemporaryBlockWatchPeriod;

			// licenseKey must be set before Activation, because the Activation setter compares the
			// license against it.
			if(!row.IslicenseKeyNull()) this.licenseKey = row.licenseKey;
			if(!row.IsactivationNull()) this.Activation = row.activation;
			// These assignments go to backing fields directly, so property setters do not run.
			if(!row.IslogLevelNull()) logLevel = row.logLevel;
			if(!row.IssmtpLogLevelNull()) this.smtpLogLevel = row.smtpLogLevel;
			if(!row.IsimapLogLevelNull()) this.imapLogLevel = row.imapLogLevel;
			if(!row.IspopLogLevelNull()) this.popLogLevel = row.popLogLevel;
			if(!row.IsdeliveryLogLevelNull()) this.deliveryLogLevel = row.deliveryLogLevel;
			if(!row.IsvirusActionNull()) this.virusAction = GetVirusAction(row.virusAction);
			if(!row.IsvirusScannerNull()) this.virusScanner = GetVirusScanner(row.virusScanner);
			if(!row.IsvirusQuarentineDirectoryNull()) this.virusQuarentineDirectory = row.virusQuarentineDirectory;
			if(!row.IsrunExecutableOnSpoolMessagesNull()) this.runExecutableOnSpoolMessages = row.runExecutableOnSpoolMessages;
			if(!row.IsspoolExecutableCmdLineNull()) this.spoolExecutableCmdLine = row.spoolExecutableCmdLine;
			if(!row.IslogCleaningIntervalNull()) this.logCleaningInterval = row.logCleaningInterval;
			if(!row.IssideBarHelpEnabledNull()) this.sideBarHelpEnabled = row.sideBarHelpEnabled;
			if(!row.IsautoSpamNotificationEnabledNull()) this.autoSpamNotificationEnabled = row.autoSpamNotificationEnabled;
			if(!row.IsautoSpamNotificationCountThresholdNull()) this.autoSpamNotificationCountThreshold = row.autoSpamNotificationCountThreshold;
			if(!row.IsautoSpamNotificationMonitorTimeInMinutesNull()) this.autoSpamNotificationMonitorTimeInMinutes = row.autoSpamNotificationMonitorTimeInMinutes;
			if(!row.IsautoSpamNotificationAddressNull()) this.autoSpamNotificationAddress = row.autoSpamNotificationAddress;
			if(!row.IsspamCheckTimeoutNull()) this.spamCheckTimeout = row.spamCheckTimeout;
			// The field is set directly instead of through LogFlushEveryLine, so the static Log
			// setting is copied over explicitly at the end.
			if(!row.IslogFlushEveryLineNull()) this.logFlushEveryLine = row.logFlushEveryLine;
			if(!row.IsmailboxCacheTimeoutNull()) this.mailboxCacheTimeout = row.mailboxCacheTimeout;
			if(!row.IsmessageCacheTimeoutNull()) this.messageCacheTimeout = row.messageCacheTimeout;
			if(!row.IsallowSkinSettingForDomainsNull()) this.allowSkinSettingForDomains = row.allowSkinSettingForDomains;
			if(!row.IsdefaultSkinNull()) this.defaultSkin = row.defaultSkin;
			Log.flushEveryLine = this.logFlushEveryLine;
		}

		/// <summary>
		/// Loads in the details of the IPAccessDataSet
		/// </summary>
		private void LoadIpAccess()
		{
			// The manager is built as a new object and assigned to the field only at the end. Code
			// reading accessManager therefore sees either the old manager or the fully loaded new
			// one. ipAccessList, however, is cleared and refilled in place.
			string typeUpper;
			AccessManager accessManager = new AccessManager();
			// Temp blocking is configured only when both the watch period and the block period are
			// positive. Both are minutes; for example, watch 5 and block 30 become TimeSpans of 5
			// and 30 minutes, with the connection threshold passed through.
			if(this.tempBlockWatchPeriod > 0 && this.tempBlockPeriod > 0)
				accessManager.SetTempBlocking(new TimeSpan(0, this.tempBlockWatchPeriod,0), new TimeSpan(0, this.tempBlockPeriod,0), this.tempBlockConnectionThreshold);

			// Load up the server access control manager
			this.ipAccessList.Clear();
			lock(mailConfigLockObj)
			{
				foreach(DataSets.MailConfigDataSet.IPAccessListRow row in mailConfigDS.IPAccessList.Rows)
				{
					// The type text is matched without regard to case. Rows of any other type are
					// skipped.
					typeUpper = row.type.ToUpper();
					try
					{
						if(typeUpper == "WHITELIST")
						{
							// If adding an address throws, the row is skipped before it reaches
							// the list, so the list and the manager stay consistent.
							accessManager.AddToWhiteList(row.address);
							this.ipAccessList.Add(new IPAccess(row.address, IPAccessType.WhiteList));
						}
						else if(typeUpper == "BLACKLIST")
						{
							accessManager.AddToBlackList(row.address);
							this.ipAccessList.Add(new IPAccess(row.address, IPAccessType.BlackList));
						}
					}
					catch
					{
					}
				}
			}
			this.accessManager = accessManager;
		}

		/// <summary>
		/// This mirrors LoadIpAccess for the SmtpIPAccessList table, using the SMTP temp-block
		/// values and replacing smtpAccessManager.
		/// </summary>
		private void LoadSmtpIpAccess()
		{
			string typeUpper;
			AccessManager accessManager = new AccessManager();
			if(this.smtpTempBlockWatchPeriod > 0 && this.smtpTempBlockPeriod > 0)
				accessManager.SetTempBlocking(new TimeSpan(0, this.smtpTempBlockWatchPeriod,0), new TimeSpan(0, this.smtpTempBlockPeriod,0), this.smtpTempBlockConnectionThreshold);

			// Load up the server access control manager
			this.smtpIPAccessList.Clear();
			lock(mailConfigLockObj)
			{
				foreach(DataSets.MailConfigDataSet.SmtpIPAccessListRow row in mailConfigDS.SmtpIPAccessList.Rows)
				{
					typeUpper = row.type.ToUpper();
					try
					{
						if(typeUpper == "WHITELIST")
						{
							accessManager.AddToWhiteList(row.address);
							this.smtpIPAccessList.Add(new IPAccess(row.address, IPAccessType.WhiteList));
						}
						else if(typeUpper == "BLACKLIST")
						{
							accessManager.AddToBlackList(row.address);
							this.smtpIPAccessList.Add(new IPAccess(row.address, IPAccessType.BlackList));
						}
					}
					catch
					{
					}
				}
			}
			this.smtpAccessManager = accessManager;
		}

		/// <summary>
		/// This mirrors LoadIpAccess for the ImapIPAccessList table, using the IMAP temp-block
		/// values and replacing imapAccessManager.
		/// </summary>
		private void LoadImapIpAccess()
		{
			string typeUpper;
			AccessManager accessManager = new AccessManager();
			if(this.imapTempBlockWatchPeriod > 0 && this.imapTempBlockPeriod > 0)
				accessManager.SetTempBlocking(new TimeSpan(0, this.imapTempBlockWatchPeriod,0), new TimeSpan(0, this.imapTempBlockPeriod,0), this.imapTempBlockConnectionThreshold);

			// Load up the server access control manager
			this.imapIPAccessList.Clear();
			lock(mailConfigLockObj)
			{
				foreach(DataSets.MailConfigDataSet.ImapIPAccessListRow row in mailConfigDS.ImapIPAccessList.Rows)
				{
					typeUpper = row.type.ToUpper();
					try
					{
						if(typeUpper == "WHITELIST")
						{
							accessManager.AddToWhiteList(row.address);
							this.imapIPAccessList.Add(new IPAccess(row.address, IPAccessType.WhiteList));
						}
						else if(typeUpper == "BLACKLIST")
						{
							accessManager.AddToBlackList(row.address);
							this.imapIPAccessList.Add(new IPAccess(row.address, IPAccessType.BlackList));
						}
					}
					catch
					{
					}
				}
			}
			this.imapAccessManager = accessManager;
		}

		/// <summary>
		/// This mirrors LoadIpAccess for the PopIPAccessList table, using the POP temp-block values
		/// and replacing popAccessManager.
		/// </summary>
		private void LoadPopIpAccess()
		{
			string typeUpper;
			AccessManager accessManager = new AccessManager();
			if(this.popTempBlockWatchPeriod > 0 && this.popTempBlockPeriod > 0)
				accessManager.SetTempBlocking(new TimeSpan(0, this.popTempBlockWatchPeriod,0), new TimeSpan(0, this.popTempBlockPeriod,0), this.popTempBlockConnectionThreshold);

			// Load up the server access control manager
			this.popIPAccessList.Clear();
			lock(mailConfigLockObj)
			{
				foreach(DataSets.MailConfigDataSet.PopIPAccessListRow row in mailConfigDS.PopIPAccessList.Rows)
				{
					typeUpper = row.type.ToUpper();
					try
					{
						if(typeUpper == "WHITELIST")
						{
							accessManager.AddToWhiteList(row.address);
							this.popIPAccessList.Add(new IPAccess(row.address, IPAccessType.WhiteList));
						}
						else if(typeUpper == "BLACKLIST")
						{
							accessManager.AddToBlackList(row.address);
							this.popIPAccessList.Add(new IPAccess(row.address, IPAccessType.BlackList));
						}
					}
					catch
					{
					}
				}
			}
			this.popAccessManager = accessManager;
		}

		/// <summary>
		/// Loads the bypass list into the server
		/// </summary>
		private void LoadSmtpBypassList()
		{
			// Addresses the bypass manager rejects with an exception are left out of both the
			// manager and the string array. Both are then built from the same accepted rows.
			ArrayList tmpList = new ArrayList();
			SmtpAuthBypassManager authBypassManager = new SmtpAuthBypassManager();
			lock(mailConfigLockObj)
			{
				foreach(DataSets.MailConfigDataSet.SmtpAuthBypassListRow row in mailConfigDS.SmtpAuthBypassList.Rows)
				{
					try
					{
						authBypassManager.Add(row.address);
						tmpList.Add(row.address);
					}
					catch
					{
					}
				}
				smtpAuthBypassList = (string[])tmpList.ToArray(typeof(string));
			}
			this.smtpAuthBypassManager = authBypassManager;
		}

		/// <summary>
		/// Loads the kill list into the server
		/// </summary>
		private void LoadKillList()
		{
			// The kill list array and its manager are rebuilt together from the KillList rows.
			// Rows whose item cannot be constructed are skipped.
			ArrayList killListArr = new ArrayList();
			KillListManager killer = new KillListManager();
			KillListItem killerItem;
			lock(mailConfigLockObj)
			{
				foreach(DataSets.MailConfigDataSet.KillListRow row in mailConfigDS.KillList.Rows)
				{
					try
					{
						killerItem = new KillListItem(row.compareStr, row.comparisonType);
						killListArr.Add(killerItem);
						killer.Add(killerItem);
					}
					catch
					{
					}
				}
				killList = (KillListItem[])killListArr.ToArray(typeof(KillListItem));
			}
			// Set default
			if(this.firstStartUp && this.killList.Length == 0)
			{
				// On first start with no stored entries, a default "postmaster" entry using Equals
				// matching is added. Save always writes firstStartUp as false, so an emptied list
				// is not refilled after the first save.
				killerItem = new KillListItem("postmaster", KillListComparisonType.Equals);
				killListArr.Add(killerItem);
				killer.Add(killerItem);
				killList = (KillListItem[])killListArr.ToArray(typeof(KillListItem));
			}
			this.killListManager = killer;
		}





		/// <summary>
		/// Loads the spam checks into the server
		/// </summary>
		private void LoadSpamChecks()
		{
			// Only the first SpamChecks row is read. With no row, reverse DNS stays enabled and
			// verify sender stays disabled.
			DataSets.MailConfigDataSet.SpamChecksRow row;
			lock(mailConfigLockObj)
			{
				if(mailConfigDS.SpamChecks.Rows.Count == 0)
					return;
				row = (DataSets.MailConfigDataSet.SpamChecksRow)mailConfigDS.SpamChecks.Rows[0];
			}
			this.spamCheckReverseDnsEnabled = row.reverseDns;
			this.spamCheckVerifySenderEnabled = row.verifySender;
		}

		/// <summary>
		/// Lookups whose constructor throws are skipped. The result is always an array, possibly
		/// empty, which SpamChecks and Save both depend on.
		/// </summary>
		private void LoadSpamIp4rLookupList()
		{
			ArrayList tmpList = new ArrayList();
			lock(mailConfigLockObj)
			{
				foreach(DataSets.MailConfigDataSet.SpamIp4rLookupsRow row in mailConfigDS.SpamIp4rLookups.Rows)
				{
					try
					{
						tmpList.Add(new Ip4rLookup(row.name, row.domainLookup, row.description));
					}
					catch
					{
					}
				}
			}
			spamIp4rLookups = (Ip4rLookup[])tmpList.ToArray(typeof(Ip4rLookup));
		}

		/// <summary>
		/// Saves the details of the mail configuration for future load-up
		/// </summary>
		public void Save()
		{
			// Save Dataset
			if(mailConfigDS == null)
				return;
			// The current plain password is re-encrypted before saving. If encoding throws, the
			// previously stored encrypted value is written unchanged.
			try
			{
				sysAdminPasswordEncrypted = Cryptography.EncodeToBase64(0, passwordKey, sysAdminPassword);
			}
			catch{}
			// Rows are created and filled outside the lock. The lock is held only while the tables
			// are replaced and saved.
			DataSets.MailConfigDataSet.KillListRow killListRow = null;
			DataSets.MailConfigDataSet.IPAccessListRow ipAccessRow = null;
			DataSets.MailConfigDataSet.SmtpIPAccessListRow smtpIPAccessRow = null;
			DataSets.MailConfigDataSet.ImapIPAccessListRow imapIPAccessRow = null;
			DataSets.MailConfigDataSet.PopIPAccessListRow popIPAccessRow = null;
			DataSets.MailConfigDataSet.SmtpAuthBypassListRow authBypassRow = null;
			DataSets.MailConfigDataSet.SpamIp4rLookupsRow spamIp4rLookupRow = null;
			DataSets.MailConfigDataSet.MailConfigRow mailConfigRow = mailConfigDS.MailConfig.NewMailConfigRow();
			DataSets.MailConfigDataSet.DomainDefaultsRow domainDefaultsRow = mailConfigDS.DomainDefaults.NewDomainDefaultsRow();
			DataSets.MailConfigDataSet.SpamChecksRow spamChecksRow = mailConfigDS.SpamChecks.NewSpamChecksRow();
			mailConfigRow.runSmtp = runSmtp;
			mailConfigRow.runImap = runImap;
			mailConfigRow.runPop = runPop;
			mailConfigRow.rootMailPath = rootMailPath;
			mailConfigRow.spoolPath = spoolPath;
			mailConfigRow.logPath = logPath;
			mailConfigRow.hostName = hostName;
			mailConfigRow.dns1 = dns1;
			mailConfigRow.dns2 = dns2;
			mailConfigRow.sideBarHelpEnabled = sideBarHelpEnabled;
			mailConfigRow.autoSpamNotificationEnabled = autoSpamNotificationEnabled;
			mailConfigRow.autoSpamNotificationCountThreshold = autoSpamNotificationCountThreshold;
			mailConfigRow.autoSpamNotificationMonitorTimeInMinutes = autoSpamNotificationMonitorTimeInMinutes;
			mailConfigRow.autoSpamNotificationAddress = autoSpamNotificationAddress;
			mailConfigRow.smtpThreads = maxSmtpThreads;
			mailConfigRow.popThreads = maxPopThreads;
			mailConfigRow.smtpSessionIdleTimeOut = smtpSessionIdleTimeout;
			mailConfigRow.smtpCommandIdleTimeOut = smtpCommandIdleTimeout;
			mailConfigRow.smtpMaxBadCommands = smtpMaxBadCommands;
			mailConfigRow.smtpHelloMessage = smtpHelloMessage;
			mailConfigRow.smtpEnableExpn = smtpEnableExpn;
			mailConfigRow.smtpEnableVrfy = smtpEnableVrfy;
			mailConfigRow.popSessionIdleTimeOut = popSessionIdleTimeout;
			mailConfigRow.popCommandIdleTimeOut = popCommandIdleTimeout;
			mailConfigRow.popMaxBadCommands = popMaxBadCommands;
			mailConfigRow.popHelloMessage = popHelloMessage;
			mailConfigRow.imapSessionIdleTimeOut = imapSessionIdleTimeout;
			mailConfigRow.imapCommandIdleTimeOut = imapCommandIdleTimeout;
			mailConfigRow.imapMaxBadCommands = imapMaxBadCommands;
			mailConfigRow.imapHelloMessage = imapHelloMessage;
			mailConfigRow.maxRelayThreads = maxRelayThreads;
			mailConfigRow.relayInterval = relayInterval;
			mailConfigRow.relayRetryWait1 = relayRetryWait1;
			mailConfigRow.relayRetryWait2 = relayRetryWait2;
			mailConfigRow.relayRetryWait3 = relayRetryWait3;
			mailConfigRow.relayRetryWait4 = relayRetryWait4;
			mailConfigRow.sysAdminUserName = sysAdminUserName;
			mailConfigRow.sysAdminPassword = sysAdminPasswordEncrypted;
			mailConfigRow.postMasterMailbox = postMasterMailbox;
			mailConfigRow.relayGateway = relayGateway;
			mailConfigRow.relayToGatewayOnRetry = relayToGatewayOnRetry;
			mailConfigRow.relay = relay;
			// Enum values are stored by name so that the load-time parsers can match them without
			// regard to case.
			mailConfigRow.relayOption = this.relayOption.ToString();
			mailConfigRow.activation = this.Activation;
			mailConfigRow.licenseKey = licenseKey;
			mailConfigRow.logLevel = logLevel;
			mailConfigRow.smtpLogLevel = smtpLogLevel;
			mailConfigRow.imapLogLevel = imapLogLevel;
			mailConfigRow.popLogLevel = popLogLevel;
			mailConfigRow.deliveryLogLevel = deliveryLogLevel;
			mailConfigRow.virusAction = this.virusAction.ToString();
			mailConfigRow.virusScanner = this.virusScanner.ToString();
			mailConfigRow.virusQuarentineDirectory = this.virusQuarentineDirectory;
			mailConfigRow.runExecutableOnSpoolMessages = this.runExecutableOnSpoolMessages;
			mailConfigRow.spoolExecutableCmdLine = this.spoolExecutableCmdLine;
			mailConfigRow.logCleaningInterval = this.logCleaningInterval;
			mailConfigRow.logFlushEveryLine = this.logFlushEveryLine;
			mailConfigRow.spamCheckTimeout = this.spamCheckTimeout;
			mailConfigRow.doubleBounceOption = this.doubleBounceOption.ToString();
			mailConfigRow.temporaryBlockConnectionThreshold = this.tempBlockConnectionThreshold;
			mailConfigRow.temporaryBlockPeriod = this.tempBlockPeriod;
			mailConfigRow.temporaryBlockWatchPeriod = this.tempBlockWatchPeriod;
			mailConfigRow.smtpTemporaryBlockConnectionThreshold = this.smtpTempBlockConnectionThreshold;
			mailConfigRow.smtpTemporaryBlockPeriod = this.smtpTempBlockPeriod;
			mailConfigRow.smtpTemporaryBlockWatchPeriod = this.smtpTempBlockWatchPeriod;
			mailConfigRow.imapTemporaryBlockConnectionThreshold = this.imapTempBlockConnectionThreshold;
			mailConfigRow.imapTemporaryBlockPeriod = this.imapTempBlockPeriod;
			mailConfigRow.imapTemporaryBlockWatchPeriod = this.imapTempBlockWatchPeriod;
			mailConfigRow.popTemporaryBlockConnectionThreshold = this.popTempBlockConnectionThreshold;
			mailConfigRow.popTemporaryBlockPeriod = this.popTempBlockPeriod;
			mailConfigRow.popTemporaryBlockWatchPeriod = this.popTempBlockWatchPeriod;
			// firstStartUp is always saved as false, so the default kill list entry is added at
			// most until the first save.
			mailConfigRow.firstStartUp = false;
			mailConfigRow.mailboxCacheTimeout = this.mailboxCacheTimeout;
			mailConfigRow.messageCacheTimeout = this.messageCacheTimeout;
			mailConfigRow.defaultSkin = this.defaultSkin;
			mailConfigRow.allowSkinSettingForDomains = this.allowSkinSettingForDomains;
			// Domain defaults
			domainDefaultsRow.defaultSmtpAuthenticationRequired = this.defaultSmtpAuthenticationRequired;
			domainDefaultsRow.defaultImapPort = this.defaultImapPort;
			domainDefaultsRow.defaultSmtpPort = this.defaultSmtpPort;
			domainDefaultsRow.defaultAltSmtpPort = this.defaultAltSmtpPort;
			domainDefaultsRow.defaultPopPort = this.defaultPopPort;
			domainDefaultsRow.defaultMaxRecipients = this.defaultMaxRecipients;
			domainDefaultsRow.defaultMaxMessageSize = this.defaultMaxMessageSize;
			domainDefaultsRow.defaultMaxMailboxSize = this.defaultMaxMailboxSize;
			domainDefaultsRow.defaultMaxDomainUsers = this.defaultMaxUsers;
			domainDefaultsRow.defaultMaxDomainSize = this.defaultMaxDomainSize;
			domainDefaultsRow.defaultMaxDomainAliases = this.defaultMaxDomainAliases;
			domainDefaultsRow.defaultMaxLists = this.defaultMaxLists;
			domainDefaultsRow.defaultMaxAliases = this.defaultMaxAliases;
			domainDefaultsRow.defaultShowSpamMenu = this.defaultShowSpamMenu;
			domainDefaultsRow.defaultShowContentFilteringMenu = this.defaultShowContentFilteringMenu;
			domainDefaultsRow.defaultShowStatMenu = this.defaultShowStatsMenu;
			domainDefaultsRow.defaultShowDomainAliasMenu = this.defaultShowDomainAliasMenu;
			domainDefaultsRow.defaultShowListMenu = this.defaultShowListMenu;
			spamChecksRow.verifySender = this.spamCheckVerifySenderEnabled;
			spamChecksRow.reverseDns = this.spamCheckReverseDnsEnabled;
			// The SpamChecks cache is cleared so that the next read reflects the saved enabled
			// flags and lookups.
			spamChecks = null;	// Reset cached list
			lock(mailConfigLockObj)
			{
				// Each table is cleared and rebuilt from the current fields and lists. MailConfig,
				// DomainDefaults and SpamChecks always end up with exactly one row.
				mailConfigDS.MailConfig.Rows.Clear();
				mailConfigDS.MailConfig.AddMailConfigRow(mailConfigRow);
				mailConfigDS.DomainDefaults.Rows.Clear();
				mailConfigDS.DomainDefaults.AddDomainDefaultsRow(domainDefaultsRow);
				mailConfigDS.IPAccessList.Clear();
				foreach(IPAccess acc in ipAccessList)
				{
					ipAccessRow = mailConfigDS.IPAccessList.NewIPAccessListRow();
					ipAccessRow.address = acc.ip;
					ipAccessRow.type = acc.type.ToString();
					mailConfigDS.IPAccessList.AddIPAccessListRow(ipAccessRow);
				}
				mailConfigDS.SmtpIPAccessList.Clear();
				foreach (IPAccess acc in smtpIPAccessList)
				{
					smtpIPAccessRow = mailConfigDS.SmtpIPAccessList.NewSmtpIPAccessListRow();
					smtpIPAccessRow.address = acc.ip;
					smtpIPAccessRow.type = acc.type.ToString();
					mailConfigDS.SmtpIPAccessList.AddSmtpIPAccessListRow(smtpIPAccessRow);
				}
				mailConfigDS.ImapIPAccessList.Clear();
				foreach (IPAccess acc in imapIPAccessList)
				{
					imapIPAccessRow = mailConfigDS.ImapIPAccessList.NewImapIPAccessListRow();
					imapIPAccessRow.address = acc.ip;
					imapIPAccessRow.type = acc.type.ToString();
					mailConfigDS.ImapIPAccessList.AddImapIPAccessListRow(imapIPAccessRow);
				}
				mailConfigDS.PopIPAccessList.Clear();
				foreach (IPAccess acc in popIPAccessList)
				{
					popIPAccessRow = mailConfigDS.PopIPAccessList.NewPopIPAccessListRow();
					popIPAccessRow.address = acc.ip;
					popIPAccessRow.type = acc.type.ToString();
					mailConfigDS.PopIPAccessList.AddPopIPAccessListRow(popIPAccessRow);
				}
				mailConfigDS.SmtpAuthBypassList.Clear();
				foreach(string bypass in smtpAuthBypassList)
				{
					authBypassRow = mailConfigDS.SmtpAuthBypassList.NewSmtpAuthBypassListRow();
					authBypassRow.address = bypass;
					mailConfigDS.SmtpAuthBypassList.AddSmtpAuthBypassListRow(authBypassRow);
				}
				mailConfigDS.KillList.Clear();
				foreach(KillListItem kill in killList)
				{
					killListRow = mailConfigDS.KillList.NewKillListRow();
					killListRow.compareStr = kill.CompareStr;
					killListRow.comparisonType = kill.ComparisonType.ToString();
					mailConfigDS.KillList.AddKillListRow(killListRow);
				}
				mailConfigDS.SpamChecks.Rows.Clear();
				mailConfigDS.SpamChecks.AddSpamChecksRow(spamChecksRow);
				mailConfigDS.SpamIp4rLookups.Clear();
				foreach (Ip4rLookup spamIp4rLookup in spamIp4rLookups)
				{
					spamIp4rLookupRow = mailConfigDS.SpamIp4rLookups.NewSpamIp4rLookupsRow();
					spamIp4rLookupRow.name = spamIp4rLookup.name;
					spamIp4rLookupRow.description = spamIp4rLookup.description;
					spamIp4rLookupRow.domainLookup = spamIp4rLookup.lookupDomain;
					mailConfigDS.SpamIp4rLookups.AddSpamIp4rLookupsRow(spamIp4rLookupRow);
				}
				// The dataset is persisted while the lock is still held, so no loader can read a
				// half-rebuilt table.
				DataManager.Save(mailConfigDS);
			}
			// The managers are reloaded from the tables just written, so list edits and new
			// temp-block values take effect. The spam lookups are not reloaded, because they are
			// read straight from spamIp4rLookups.
			LoadSmtpBypassList();
			LoadIpAccess();
			LoadSmtpIpAccess();
			LoadPopIpAccess();
			LoadImapIpAccess();
			LoadKillList();
		}

		/// <summary>
		/// Resolves a dns name from a possible string
		/// </summary>
		/// <param name="dns">The dns name or ip address to resolve</param>
		/// <returns>A valid string dns server or the empty string</returns>
		private string ResolveDns(string dns)
		{
			// An empty name returns the empty string without a lookup. Otherwise the result is the
			// first resolved address as text, and any failure or empty address list also yields
			// the empty string.
			if(dns.Length == 0)
				return "";
			try
			{
				IPHostEntry dnsHost = Dns.Resolve(dns);
				if(dnsHost.AddressList.Length > 0)
					return dnsHost.AddressList[0].ToString();
			}
			catch
			{
			}
			return "";
		}

		/// <summary>
		/// Converts a string to VirusActionOption
		/// </summary>
		/// <param name="virusAction">the string to convert</param>
		/// <returns></returns>
		private VirusActionOption GetVirusAction(string virusAction)
		{
			// Matching ignores case, and any unknown value becomes InformSender. Save writes
			// virusAction.ToString(), and its upper-cased form matches these cases.
			switch(virusAction.ToUpper())
			{
				case "DELETE":		return VirusActionOption.Delete;
				case "INFORMSENDER":	return VirusActionOption.InformSender;
			}
			return VirusActionOption.InformSender;
		}

		/// <summary>
		/// Converts a string to VirusScannerType
		/// </summary>
		private VirusScannerType GetVirusScanner(string virusScanner)
		{
			// Matching ignores case, and any unrecognised scanner name becomes None.
			switch(virusScanner.ToUpper())
			{
				case "NONE":			return VirusScannerType.None;
				case "TRENDMICRO":		return VirusScannerType.TrendMicro;
			}
			return VirusScannerType.None;
		}
	}
}
