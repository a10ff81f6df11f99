namespace EvbeDex.ZallaLio.MailStore
{
	using System;
	using System.Collections;
	using EvbeDex.ZallaLio.MailStore.DataSets;
	using System.Data;
	using System.IO;
	using EvbeDex.ZallaLio.Utilities;
	using System.Net;

	/// <summary>
	/// Mail storage class.
	/// </summary>
	public class Mailman
	{
		/// <summary>
		/// Gets the number of users managed by the MailStore.
		/// </summary>
		public int UserCount
		{
			get {return userCount;}
		}
		/// <summary>
		/// Gets a cloned copy of the list of domains
		/// </summary>
		public ArrayList DomainsArr
		{
			get {return (ArrayList)domainsArr.Clone();}
		}
		/// <summary>
		/// Gets a value indicating whether Mailman is activated.
		/// </summary>
		public bool IsActivated
		{
			get
			{
				bool domainValid = false;
				bool userValid = false;

				// A limit of -1 means unlimited; otherwise the loaded domain and user counts must
				// not exceed the licensed limits.
				if (mailman.settings.maxDomains == -1 || mailman.settings.maxDomains >= mailman.domainsArr.Count)
					domainValid = true;
				if (mailman.settings.maxUsers == -1 || mailman.settings.maxUsers >= userCount)
					userValid = true;

				// All three conditions must hold, so exceeding either limit deactivates the server
				// even when the activation flag is set.
				return (mailman.settings.isActivated && domainValid == true && userValid == true);
			}
		}
		/// <summary>
		/// Log storing load events
		/// </summary>
		public Log loadLog = null;
		/// <summary>
		/// Mail storage engine settings.
		/// </summary>
		public GlobalSettings settings = null;
		/// <summary>
		/// Log used by the mailstore internals for displaying logging.
		/// </summary>
		public static Log log = null;
		/// <summary>
		/// Static Mailman object reference.
		/// </summary>
		private static Mailman mailman = null;
		/// <summary>
		/// Lock for creating the static Mailman object.
		/// </summary>
		private static object getLockObj = new object();
		/// <summary>
		/// Cache housekeeping counter.  When it's time for clean check it tests the quantity of stored objects.
		/// </summary>
		private int cacheCounter = 10;
		/// <summary>
		/// String value for the GMT offset of the server.  Offset should not change with system settings, so loading value in this variable in the construction.  
		/// </summary>
		private string gmtOffsetStr = "";
		/// <summary>
		/// String value for the host name.
		/// </summary>
		private string hostName = Dns.GetHostName(); 
		/// <summary>
		/// ado.net dataset for the list of domains being managed by this server.  Should contain as many rows as there are actively loaded domains.
		/// </summary>
		private DataSets.DomainsDataSet domainsDS = null;
		/// <summary>
		/// Hashtable list of domains to work with for each incoming email request.
		/// Member syncRoot is used as lock mechanism to deal with threading issues
		/// </summary>
		private Hashtable domainsHash = new Hashtable();
		/// <summary>
		/// Array list of domains used for retrieving quick total lists and single sweeps of items.
		/// Member syncRoot is used as lock mechanism to deal with threading issues
		/// </summary>
		private ArrayList domainsArr = new ArrayList();
		/// <summary>
		/// Hashtable list of names to do quick reference lookups for aliases
		/// </summary>
		private Hashtable domainAliasHash = new Hashtable();
		/// <summary>
		/// ArrayList of domain aliases used for speedy retrieval off a complete list.
		/// </summary>
		private ArrayList domainAliasList = new ArrayList();
		/// <summary>
		/// Hold the number of current users in the mail server.
		/// </summary>
		private int userCount = 0;
		/// <summary>
		/// Generic lockable object for the server dataset
		/// </summary>
		private object domainLock = new object();
		/// <summary>
		/// Hashtable of open mailbox manager objects to return back for mail processing.
		/// Member syncRoot is used as lock mechanism to deal with threading issues
		/// </summary>
		private Hashtable mailboxManagerHash = new Hashtable();
		/// <summary>
		/// List of open listserv command addresses.
		/// </summary>
		private Hashtable listCommandAddressHash = new Hashtable();
		/// <summary>
		/// Array of unique spool file names, these refer to the file name minus the path and the extension
		/// </summary>
		private string[] uniqueSpoolFileNames = new string[1000];
		/// <summary>
		/// The current index into the uniqueSpoolFile names for the next available name
		/// </summary>
		private int uniqueSpoolFileNameIndex = int.MaxValue;
		/// <summary>
		/// The time of the last time uniqueSpoolFileNames were initialized
		/// </summary>
		private long lastUniqueSpoolFileNameTickCount = Environment.TickCount;
		/// <summary>
		/// Lock object to access uniqueSpoolFileNameIndex
		/// </summary>
		private object uniqueFileNameLockObj = new object();
		/// <summary>
		/// Time since the last cache cleaning
		/// </summary>
		private long lastCacheCleaning = Environment.TickCount;
		/// <summary>
		/// Private empty constructor to protect the singleton.
		/// </summary>
		private Mailman()
		{
			DomainAlias newAlias = null;
			domainsDS = DataManager.GetDomainsData();          
			settings = new GlobalSettings();
			// The shared default domain settings are filled from the global settings before any
			// domain is loaded, so every domain starts from these defaults.
			CopyDomainDefaults(DomainSettings.defaultSettings);
			loadLog = new Log(Path.Combine(settings.logPath, "load.log"), -1000);
			Mailbox.MessageCacheTimeout = settings.messageCacheTimeout;

			// ** Load all the domains
			foreach (DomainsDataSet.DomainRow domainRow in domainsDS.Domain.Rows)
				LoadDomain(domainRow);

			// ** Load all the aliases
			foreach (DomainsDataSet.AliasRow alias in domainsDS.Alias.Rows)
			{
				try
				{
					// A failing alias is logged and skipped so one bad row does not stop the
					// remaining aliases from loading.
					newAlias = new DomainAlias(alias.name, alias.domain);
					
					lock (domainAliasHash.SyncRoot)
						domainAliasHash.Add(newAlias.name.ToUpper(), newAlias);
						
					lock (domainAliasList.SyncRoot)
						domainAliasList.Add(newAlias);
				}
				catch(Exception ex)
				{
					if (loadLog != null)
						loadLog.Add(string.Format("[{0} {1}] - failed to load domain {2}.\r\n{3}\r\n{4}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), alias.domain, ex.Message, ex.StackTrace), LogLevels.Exception);
				}
			}

			// *  Make sure the spool path exists
			if (!Directory.Exists(settings.spoolPath))
				Directory.CreateDirectory(settings.spoolPath);

			// *  Load the GMT offset
			TimeSpan gmtOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
			// The offset is formatted as hours and minutes with two digits each, so +05:30 becomes
			// "0530"; for a negative offset both parts carry the sign.
			gmtOffsetStr = string.Format("{0:d2}{1:d2}", gmtOffset.Hours, gmtOffset.Minutes);
		}

		/// <summary>
		/// Cleans any mailbox manager objects from RAM that have reached the cache timeout threshold.
		/// </summary>
		private void CleanCache()
		{
			// Loop through all open mailbox managers, if they have expired, close them
			ArrayList expiredManagerArr;

			lock (mailboxManagerHash.SyncRoot)
			{
				expiredManagerArr = new ArrayList();

				foreach (MailboxManager mm in mailboxManagerHash.Values)
				{
					// A manager is dropped only when it is not being accessed and is older than
					// the mailbox cache timeout in minutes; every manager that is kept has its
					// memory freed instead.
					if (mm.IsAccessed == false && mm.CreationDate + new TimeSpan(0, settings.mailboxCacheTimeout, 0) < DateTime.Now)
						expiredManagerArr.Add(mm);
					else
						mm.FreeMemory();
				}

				// ** Remove all the expired managers
				foreach (MailboxManager mm in expiredManagerArr)
					mailboxManagerHash.Remove(mm.GetHashKey());

				PerfCounterHelper.SetCounter("Mailboxes in cache", mailboxManagerHash.Count);
			}
		}

		public string GetUniqueSpoolFileName()
		{
			string outString = "";

			lock (uniqueFileNameLockObj)
			{
				// Check to see if we are at the end of the available names
				// If so, increment the timer, write out new names, reset index to 0
				if (uniqueSpoolFileNameIndex >= uniqueSpoolFileNames.Length)
				{
					// Advancing the stored tick value by one before each batch keeps the prefix
					// unique even when batches are generated faster than the clock moves, so names
					// never repeat within a run.
					lastUniqueSpoolFileNameTickCount++;
					for (int i = 0; i < uniqueSpoolFileNames.Length; i++)
						uniqueSpoolFileNames[i] = string.Format(@"{0}{1:d3}", lastUniqueSpoolFileNameTickCount, i);
					uniqueSpoolFileNameIndex = 0;
				}

				// Get the current unique file name and increment the index
				outString = uniqueSpoolFileNames[uniqueSpoolFileNameIndex++];
			}

			return outString;
		}
		#region List Management
		public void UpdateListCommandAddressHash(string domainName, string commandName, string oldCommandName)
		{
			// An empty or blank command name is ignored, so a domain with no list command address
			// adds nothing to the hash.
			if (commandName.Trim().Length == 0)
				return;

			string oldHashAddress = string.Format("{0}@{1}", oldCommandName, domainName).ToLower();
			string newHashAddress = string.Format("{0}@{1}", commandName, domainName).ToLower();

			// When the name is unchanged nothing is removed, so an existing entry is kept.
			if (oldHashAddress == newHashAddress)
				return;

			lock (listCommandAddressHash.SyncRoot)
			{
				if (listCommandAddressHash.Contains(oldHashAddress))
					listCommandAddressHash.Remove(oldHashAddress);
				if (!listCommandAddressHash.Contains(newHashAddress))
					listCommandAddressHash.Add(newHashAddress, newHashAddress);
			}
		}



		public void RemoveListCommandAddress(string domainName, string commandName)
		{
			string hashAddress = string.Format("{0}@{1}", commandName, domainName).ToLower();

			lock (listCommandAddressHash.SyncRoot)
			{
				if (listCommandAddressHash.Contains(hashAddress))
					listCommandAddressHash.Remove(hashAddress);
			}
		}
		public bool IsCommandAddress(string emailAddress)
		{
			// Entries are stored lower case, so the lookup is case insensitive; the address is not
			// trimmed or stripped of angle brackets here.
			return listCommandAddressHash.Contains(emailAddress.ToLower());
		}

		#endregion List Management

		#region Helper Functions

		private bool GetMailboxPathFromLogicalAddress(string logicalAddress, out string mailboxPath)
		{
			Domain d = null;
			User u = null;
			string[] parsedAddress = logicalAddress.Split('@');
			mailboxPath = "";

			if (parsedAddress.Length != 2)
				return false;

			if (!GetDomain(parsedAddress[1], out d))
				return false;

			if (!d.GetUser(parsedAddress[0], out u))
				return false;

			mailboxPath = u.MailboxPath;
			return true;
		}
		/// <summary>
		/// Checks to see if this is local
		/// </summary>
		/// <param name="email"></param>
		/// <returns></returns>
		public bool IsLocalAddress(string email)
		{
			Domain d = null;

			if (GetDomain(StripDomain(email), out d))
				return true;

			if (IsLocalPostmasterAddress(email))
				return true;

			return false;
		}
		public bool IsLocalPostmasterAddress(string email)
		{
			string lowerEmail = email.ToLower();
			// A bare "postmaster" with no domain counts as local.
			if (lowerEmail == "postmaster")
				return true;

			try
			{
				if (lowerEmail.StartsWith("postmaster@"))
				{
					string domain = StripDomain(lowerEmail);
					if (domain.Split('.').Length == 4)
					{
						// Square brackets of an address literal are removed before comparing with
						// the local IP addresses.
						if (domain.StartsWith("[") && domain.EndsWith("]"))
							domain = domain.Substring(1, domain.Length - 2);

						domain = domain.Trim();
						foreach (IPAddress address in mailman.settings.LocalIpList)
						{
							if (domain == address.ToString())
								return true;
						}
					}
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Checks to see if the email address is on an alias
		/// </summary>
		/// <param name="email"></param>
		/// <returns></returns>
		public bool IsAlias(string email)
		{
			Alias a = null;

			if (GetAlias(email, out a))
				return true;

			return false;
		}
		/// <summary>
		/// Checks to see if the given address is a valid mailbox
		/// </summary>
		/// <param name="email"></param>
		/// <returns></returns>
		public bool IsMailbox(string email)
		{
			MailboxManager mm = null;

			if (GetMailboxManager(email, out mm))
				return true;

			return false;
		}
		/// <summary>
		/// Checks to see if the email is a list
		/// </summary>
		/// <param name="email"></param>
		/// <returns></returns>
		public bool IsList(string email)
		{
			List l = null;

			if (GetList(email, out l))
				return true;

			return false;
		}
		/// <summary>
		/// Checks to see if a given email address exists.
		/// </summary>
		/// <param name="email"></param>
		/// <returns></returns>
		public bool Exists(string email)
		{
			string basicEmail = StripEmail(email).ToUpper();
			User u = null;
			Alias a = null;
			List l = null;

			if (basicEmail == "POSTMASTER")
				return true;
			if (GetUser(basicEmail, out u))
				return true;
			if(GetAlias(basicEmail, out a))
				return true;
			if(GetList(basicEmail, out l))
				return true;
			// The command address check uses the original address trimmed and lower cased, not the
			// stripped form.
			if (listCommandAddressHash.Contains(email.Trim().ToLower()))
				return true;

			return false;
		}
		/// <summary>
		/// Checks to see if relaying is allowed for the given reverse path.
		/// </summary>
		/// <remarks>If any storage option does not match the reverse path it returns false.</remarks>
		/// <param name="reversePath">Email address that wants to relay.</param>
		public bool IsRelayAllowed(string reversePath)
		{
			Domain d = null;
			User u = null;

			// A relay option not handled by the cases below falls through and allows relaying.
			switch (settings.relayOption)
			{
				case RelayOption.Anyone:
					return true;

				case RelayOption.LocalHosts:
					if (GetDomain(StripDomain(reversePath), out d))
						return d.settings.isEnabled;
					return false;

				case RelayOption.LocalUsers:
					if (!GetDomain(StripDomain(reversePath), out d) || !d.settings.isEnabled)
						return false;
					// A user who exists but is disabled may not relay; an address that is not a
					// user falls through to the Exists check for aliases and lists.
					if (d.GetUser(Parser.StripUserName(reversePath), out u) && !u.Settings.isEnabled)
						return false;
					return Exists(reversePath);
					
				case RelayOption.Noone:
					return false;
			}

			return true;
		}

		public MailboxAccessReplyType RequestMailbox(string logicalAddress, string sessionID, bool exclusiveAccess, out MailboxManager mailboxManager)
		{
			mailboxManager = null;

			// lookup manager by logical address
			if (!GetMailboxManager(logicalAddress, out mailboxManager))
				return MailboxAccessReplyType.NotFound;

			// The manager is handed back only when access is granted; any other reply leaves the
			// out value null.
			MailboxAccessReplyType accessType = mailboxManager.RequestAccess(sessionID, exclusiveAccess);
			if (accessType != MailboxAccessReplyType.OK)
				mailboxManager = null;

			return accessType;
		}

		public bool GetMailboxManager(string domainName, string userName, out MailboxManager mm)
		{
			return GetMailboxManager(string.Format("{0}@{1}", userName, domainName), out mm);
		}

		/// <summary>
		/// Checks whether a MailboxManager is already in the cache
		/// </summary>
		/// <param name="mm">MailboxManager to check</param>
		private void AddMailboxManagerToCache(MailboxManager mm)
		{
			lock (mailboxManagerHash.SyncRoot)
			{
				if (mailboxManagerHash.Contains(mm.GetHashKey()))
					return;
			}
		}
		/// <summary>
		/// Removes a MailboxManager from the cache
		/// </summary>
		/// <param name="address">address of the MailboxManager to remove</param>
		private void RemoveMailboxManagerFromCache(string address)
		{
			lock (mailboxManagerHash.SyncRoot)
			{
				mailboxManagerHash.Remove(MailboxManager.GetHashKey(address));
			}
		}

		public bool GetMailboxManager(string logicalAddress, out MailboxManager mm)
		{
			string key;
			User user = null;
			List list = null;
			Domain domain = null;
			string[] addressParts = logicalAddress.Split('@');

			PerfCounterHelper.IncrementCounter("Mailbox requests / sec");

			mm = null;
			if (addressParts.Length != 2 || !GetDomain(addressParts[1], out domain))
				return false;
			// The address is rebuilt with the name of the resolved domain, so a domain alias or a
			// "mail." prefix maps to the same cache key as the real domain.
			logicalAddress = string.Format("{0}@{1}", addressParts[0], domain.name);

			key = MailboxManager.GetHashKey(logicalAddress);

			lock (mailboxManagerHash.SyncRoot)
			{
				if (mailboxManagerHash.Contains(key))
				{
					mm = (MailboxManager)mailboxManagerHash[key];
					PerfCounterHelper.IncrementCounter("Mailbox cache hits / sec");
				}
				else if (domain.GetUser(addressParts[0], out user))
				{
					mm = new MailboxManager(logicalAddress, user.MailboxPath);
					if (mm != null)
					{

						// A domain size of -1 means its total has not been computed yet, so the
						// size of every user mailbox is read once before this manager is added.
						if (domain.Size == -1)
						{
							foreach (User tempUser in domain.UsersArr)
							{
								try
								{
									string tempLogicalAddress = string.Format("{0}@{1}", tempUser.UserName, domain.name);
									MailboxManager tempMM = new MailboxManager(tempLogicalAddress, tempUser.MailboxPath);

									domain.UpdateMailboxManagerSize(tempLogicalAddress, tempMM.Size);
								}
								catch
								{
								}
							}
						}

						mailboxManagerHash.Add(mm.GetHashKey(), mm);
						// The domain is subscribed to size updates so its total follows later
						// changes to this mailbox; list managers below are not subscribed.
						mm.sizeUpdateEvent += new MailboxManagerSizeUpdateDelegate(domain.UpdateMailboxManagerSize);
						domain.UpdateMailboxManagerSize(mm.Address, mm.Size);
					}
					PerfCounterHelper.IncrementCounter("Mailbox cache misses / sec");
				}
				else if (domain.GetList(addressParts[0], out list))
				{
					mm = new MailboxManager(logicalAddress, list.directory);
					if (mm != null)
					{

						if (domain.Size == -1)
						{
							foreach (User tempUser in domain.UsersArr)
							{
								try
								{
									string tempLogicalAddress = string.Format("{0}@{1}", tempUser.UserName, domain.name);
									MailboxManager tempMM = new MailboxManager(tempLogicalAddress, tempUser.MailboxPath);

									domain.UpdateMailboxManagerSize(tempLogicalAddress, tempMM.Size);
								}
								catch
								{
								}
							}
						}

						mailboxManagerHash.Add(mm.GetHashKey(), mm);
						domain.UpdateMailboxManagerSize(mm.Address, mm.Size);
					}
					PerfCounterHelper.IncrementCounter("Mailbox cache misses / sec");
				}
			}

			// Cache cleaning runs once the counter drops below zero or after 900000 ms (15
			// minutes) since the last cleaning; the counter is then reset to 1000 requests.
			if (cacheCounter-- < 0 || Environment.TickCount - lastCacheCleaning > 900000)
			{
				cacheCounter = 1000;
				lastCacheCleaning = Environment.TickCount;
				CleanCache();
			}

			if (mm == null)
				return false;
			
			return true;
		}

		/// <summary>
		/// Validates a sender to make sure relaying is allowed.
		/// </summary>
		/// <param name="senderAddress">Email address of the sender to validate.</param>
		public bool ValidateSender(string senderAddress)
		{
			Domain d = null;

			// With relaying enabled every sender is accepted; otherwise the sender's domain must
			// be hosted here.
			if (settings.relay || GetDomain(StripDomain(senderAddress), out d))
				return true;

			return false;
		}
		/// <summary>
		/// Validates a reciepient to verify that the email server will accept mail for the recipient.
		/// </summary>
		/// <param name="recipientAddress">Email address of the recipient to validate.</param>
		public bool ValidateRecipient(string recipientAddress, bool isSenderLocal)
		{
			User u = null;
			Domain d = null;
			Alias a = null;
			List l = null;

			recipientAddress = StripEmail(recipientAddress);

			string[] emailParts = recipientAddress.Split('@');
			

			if (settings.relay)
				return true;

			// Users, lists and list command addresses are served as mailboxes, so each is accepted
			// when relaying is off, as are the aliases of a hosted domain below.
			if(GetUser(recipientAddress, out u) || GetList(recipientAddress, out l) || IsCommandAddress(recipientAddress))
				return true;

			if (emailParts.Length == 2 && GetDomain(emailParts[1], out d))
			{
				if (d.GetAlias(emailParts[0], out a))
					return true;
				// When the domain has a catch-all alias, any unknown local part of that domain is
				// accepted.
				if (d.GetAlias(d.settings.catchAll, out a))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Creates a mailbox
		/// </summary>
		/// <param name="domainName">The domain name</param>
		/// <param name="userName">Username</param>
		/// <param name="password">Password</param>
		public bool CreateMailbox(string domainName, string userName, string password)
		{
			Domain domain;
			User user;
			if(!GetDomain(domainName, out domain))
				return false;
			if(!domain.GetUser(userName, out user))
				return false;
			return CreateMailbox(domainName, userName, password, user.MailboxPath, domain, user);
		}

		/// <summary>
		/// Creates a mailbox
		/// </summary>
		/// <param name="domainName">The domain name</param>
		/// <param name="userName">Username</param>
		/// <param name="password">Password</param>
		/// <param name="rootDirectory">Directory of the mailbox</param>
		public bool CreateMailbox(string domainName, string userName, string password, string rootDirectory)
		{
			Domain domain;
			User user;
			if(!GetDomain(domainName, out domain))
				return false;
			if(!domain.GetUser(userName, out user))
				return false;
			return CreateMailbox(domainName, userName, password, rootDirectory, domain, user);
		}

		/// <summary>
		/// Creates a mailbox
		/// </summary>
		/// <param name="domainName">The domain name</param>
		/// <param name="userName">Username</param>
		/// <param name="password">Password</param>
		/// <param name="rootDirectory">Directory of the mailbox</param>
		public bool CreateMailbox(string domainName, string userName, string password, string rootDirectory, Domain domain, User user)
		{
			string logicalAddress = string.Format("{0}@{1}", userName, domainName);
			MailboxManager mm = null;

			try
			{
				if (!Directory.Exists(rootDirectory))
					Directory.CreateDirectory(rootDirectory);

				mm = new MailboxManager(logicalAddress, rootDirectory);
				// The new mailbox is rebuilt and saved before it is cached, so the cached manager
				// matches its state on disk.
				mm.Rebuild();
				mm.Save();
				lock (mailboxManagerHash.SyncRoot)
				{
					// Add throws if the key is already cached; the catch then reports failure even
					// though the directory and files were created.
					mailboxManagerHash.Add(mm.GetHashKey(), mm);
				}
			}
			catch
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Checks the credentials of a logical address.
		/// </summary>
		/// <param name="logicalAddress"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public bool Login(string logicalAddress, string password)
		{
			User user = null;
			string[] emailParts = logicalAddress.Split('@');
			if (emailParts.Length != 2)
				return false;

			// The extra format check duplicates the one in the three-argument overload, which
			// returns the user on success.
			if (!Login(logicalAddress, password, out user))
				return false;
			return true;
		}
		#endregion Helper Functions



		#region Alias Manipulation
		/// <summary>
		/// Gets the aliases for a given domain.
		/// </summary>
		/// <param name="domainName"></param>
		/// <returns></returns>
		public DomainAlias[] GetDomainAliases(string domainName)
		{
			DomainAlias domainAlias = null;
			ArrayList list = new ArrayList();
			lock (domainAliasList.SyncRoot)
			{
				for (int i = 0; i < domainAliasList.Count; i++)
				{
					domainAlias = (DomainAlias)domainAliasList[i];

					// Domain names are compared case insensitively.
					if (domainName.ToUpper() == domainAlias.domainName.ToUpper())
						list.Add(domainAlias);
				}
			}
			return (DomainAlias[])list.ToArray(typeof(DomainAlias));
		}
		/// <summary>
		/// Adds a domain alias.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="domainName"></param>
		public bool AddDomainAlias(string name, string domainName)
		{
			DomainAlias domainAlias = new DomainAlias(name, domainName);
			Domain d = null;
			Domain existingDomain = null;
			string aliasKey = DomainAlias.GetHashKey(name);

			// An alias is rejected when the name is already an alias, when the target domain is
			// unknown, or when the name already resolves to a domain.
			if (domainAliasHash.Contains(aliasKey))
				return false;
			if (!GetDomain(domainName, out d))
				return false;
			if (GetDomain(name, out existingDomain))
				return false;

			try
			{
				// ** Save to the database
				lock (domainsDS)
				{
					DomainsDataSet.AliasRow aliasRow = domainsDS.Alias.NewAliasRow();
					aliasRow.name = name;
					aliasRow.domain = domainName;
					domainsDS.Alias.AddAliasRow(aliasRow);
					DataManager.Save(domainsDS);
				}

				// ** Save to the domainAliasList list
				lock (domainAliasList.SyncRoot)
					domainAliasList.Add(domainAlias);

				// ** Save to the domainAliasHash list
				lock (domainAliasHash.SyncRoot)
					domainAliasHash.Add(domainAlias.GetHashKey(), domainAlias);
			}
			catch (Exception ex)
			{
				if (log != null)
					log.Add(ex.Message + "\r\n" + ex.StackTrace, LogLevels.Exception);
				return false;
			}
			return true;
		}
		#endregion Alias Manipulation



		#region Domain Manipulation
		/// <summary>
		/// Adds a new domain to the mail server.
		/// </summary>
		/// <remarks>
		/// Stores the domain to ADO.NET dataset and tells the domain to create itself on disk.
		/// </remarks>
		/// <param name="name">Name of the domain to create.</param>
		/// <param name="rootPath">Path to store the domain, or "Default" for a folder within the global mail path.</param>
		public bool AddDomain(string name, string rootPath)
		{
			Domain d = null;
			if (GetDomain(name, out d))
				throw new Exception(string.Format("The domain {0} already exists.", name));

			// "Default" or a blank path places the domain under Domains\<name>\ in the root mail
			// path.
			if (rootPath == "Default" || rootPath.Trim().Length == 0)
				rootPath = Path.Combine(settings.rootMailPath, string.Format(@"Domains\{0}\", name));

			try
			{
				// ** Make sure the domain directory exists, create it if it doesn't
				if (!Directory.Exists(rootPath))
					Directory.CreateDirectory(rootPath);

				// The domain is created on disk and its row saved under the dataset lock before it
				// becomes visible in the lookup lists.
				lock (domainsDS)
				{
					// ** Create the domain on disk
					if (!Domain.Create(name, rootPath, out d))
						return false;

					// ** Tack on the new domain
					DomainsDataSet.DomainRow newDomain = domainsDS.Domain.NewDomainRow();
					newDomain.directory = rootPath;
					newDomain.name = name;
					domainsDS.Domain.AddDomainRow(newDomain);
					DataManager.Save(domainsDS);
				}

				lock (domainsArr.SyncRoot)
				{
					domainsArr.Add(d);
					domainsHash.Add(d.GetHashKey(), d);
				}
				UpdateListCommandAddressHash(d.name, d.settings.listCommandAddress, "");
			}
			catch (Exception ex)
			{
				if (log != null)
					log.Add(ex.Message + "\r\n" + ex.StackTrace, LogLevels.Exception);
				return false;
			}

			return true;
		}
		/// <summary>
		/// Updates the specified domain.
		/// </summary>
		/// <param name="domainName">The old domain name</param>
		/// <param name="name">The new domain name</param>
		/// <param name="path">The new domain path</param>
		public void UpdateDomain(string domainName, string name, string path)
		{
			Domain oldDomain = null;
			Domain alreadyExists = null;
			bool nameChange = false;
			bool pathChanged = false;

			// ** Make sure the old domain exists
			if (!GetDomain(domainName, out oldDomain))
				throw new Exception(string.Format("The domain {0} does not exist.", domainName));

			// ** If the name has been changed, set a flag
			if (domainName.ToUpper() != name.ToUpper()) 
				nameChange = true;

			path = path.Trim();
			// The trailing backslash of the new path is made to match the old path, so "C:\mail"
			// and "C:\mail\" do not count as a change.
			if(oldDomain.Path.EndsWith(@"\") && !path.EndsWith(@"\"))
				path += @"\";
			else if(!oldDomain.Path.EndsWith(@"\") && path.EndsWith(@"\"))
				path = path.Substring(0, path.Length - 1);

			// ** If the path has been changed, set a flag
			if (oldDomain.Path.ToUpper() != path.ToUpper())
				pathChanged = true;

			// ** Make sure something were changed
			if (!pathChanged && !nameChange)
				return;
			else if (nameChange && GetDomain(name, out alreadyExists))
				throw new Exception(string.Format("The domain {0} already exists.", name));

			// ** Make sure the domain directory exists, create it if it doesn't
			if (pathChanged && !Directory.Exists(path))
				Directory.CreateDirectory(path);


			// ** Create the new domain row
			DomainsDataSet.DomainRow newDomainRow = domainsDS.Domain.NewDomainRow();
			newDomainRow.directory = path;
			newDomainRow.name = name;

			// ** Remove the old domain from all the lists
			lock (domainsHash.SyncRoot)
				domainsHash.Remove(oldDomain.GetHashKey());

			lock (domainsArr.SyncRoot)
				domainsArr.Remove(oldDomain);

			// The old domain's users are subtracted here and the reload below adds the new
			// domain's users back, keeping the total user count right.
			userCount -= oldDomain.UserCount;

			// ** Load the new domain
			CopyDomainDefaults(DomainSettings.defaultSettings);
			// The domain is loaded from the new row before the row is added to the dataset; a load
			// failure is only logged.
			LoadDomain(newDomainRow);

			// ** Load the new domain into our dataset
			lock(domainsDS)
			{
				domainsDS.Domain.AddDomainRow(newDomainRow);

				// ** Delete the old domain from our dataset
				DataRow[] rows = domainsDS.Domain.Select(string.Format("name = '{0}'", EscapeFilterValue(domainName)));
				if (rows.Length > 0)
					domainsDS.Domain.RemoveDomainRow((DomainsDataSet.DomainRow)rows[0]);

				DataManager.Save(domainsDS);
			}

		}
		/// <summary>
		/// Reloads a given domain into the mailstore.
		/// </summary>
		/// <param name="domainName">The domain name to reload</param>
		public void ReloadDomain(string domainName)
		{
			Domain oldDomain = null;

			// ** Make sure the old domain exists
			if (!GetDomain(domainName, out oldDomain))
				throw new Exception("Domain does not exist.");

			// ** Create the new domain row
			DomainsDataSet.DomainRow newDomainRow = domainsDS.Domain.NewDomainRow();
			newDomainRow.directory = oldDomain.Path;
			newDomainRow.name = oldDomain.name;

			// ** Load the new domain
			DomainConfigDataSet config = DataManager.GetDomainConfigDataSet(oldDomain.Path);
			AddressesDataSet addresses = DataManager.GetAddressesDataSet(oldDomain.Path);

			// The reloaded domain replaces the old one under the same key and position; the user
			// count and list command hash are not updated here.
			Domain newDomain = new Domain(newDomainRow.name, newDomainRow.directory, config, addresses);

			lock (domainsHash.SyncRoot)
				domainsHash[newDomain.GetHashKey()] = newDomain;

			lock (domainsArr.SyncRoot)
			{
				for (int i = 0; i < domainsArr.Count; i++)
				{
					if (domainsArr[i] == oldDomain)
					{
						domainsArr[i] = newDomain;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Copies defaults from the global settings to the domain settings
		/// </summary>
		/// <param name="domainSettings"></param>
		private void CopyDomainDefaults(DomainSettings domainSettings)
		{
			domainSettings.imapPort = settings.defaultImapPort;
			domainSettings.maxAliases = settings.defaultMaxAliases;
			domainSettings.maxLists = settings.defaultMaxLists;
			domainSettings.maxDomainAliases = settings.defaultMaxDomainAliases;
			domainSettings.maxSize = settings.defaultMaxDomainSize;
			domainSettings.maxMailboxSize = settings.defaultMaxMailboxSize;
			domainSettings.maxMessageSize = settings.defaultMaxMessageSize;
			domainSettings.maxRecipients = settings.defaultMaxRecipients;
			domainSettings.maxUsers = settings.defaultMaxUsers;
			domainSettings.popPort = settings.defaultPopPort;
			domainSettings.showContentFilteringMenu = settings.defaultShowContentFilteringMenu;
			domainSettings.showDomainAliasMenu = settings.defaultShowDomainAliasMenu;
			domainSettings.showSpamMenu = settings.defaultShowSpamMenu;
			domainSettings.showStatMenu = settings.defaultShowStatsMenu;
			domainSettings.showListMenu = settings.defaultShowListMenu;
			domainSettings.smtpPort = settings.defaultSmtpPort;
			domainSettings.altSmtpPort = settings.defaultAltSmtpPort;
		}

		public void UnloadDomain(string domainName)
		{
			Domain oldDomain = null;

			// ** Make sure the old domain exists
			if (!GetDomain(domainName, out oldDomain))
				throw new Exception(string.Format("A domain named '{0}' does not exist.", domainName));

			// ** Remove the old domain from domainsHash
			lock (domainsHash.SyncRoot)
				domainsHash.Remove(oldDomain.GetHashKey());

			// ** Remove the old domain from domainsArr
			lock (domainsArr.SyncRoot)
				domainsArr.Remove(oldDomain);
		}

		/// <summary>
		/// Loads the specified domain after reloading the list of domains.
		/// </summary>
		/// <param name="domainName">the domain name to laod.</param>
		public void LoadDomain(string domainName)
		{
			Domain domain = null;

			try
			{
				// Make sure it isn't already loaded
				if (GetDomain(domainName, out domain))
					throw new Exception("domain is already loaded");

				// Load up all the domains.
				domainsDS.Clear();
				domainsDS = DataManager.GetDomainsData();

				DataRow[] rows = domainsDS.Domain.Select(string.Format("name = '{0}'", EscapeFilterValue(domainName)));
				// The domain is loaded only when exactly one row has that name; otherwise nothing
				// happens and nothing is logged.
				if(rows.Length == 1)
					LoadDomain((DomainsDataSet.DomainRow)rows[0]);
			}
			catch(Exception ex)
			{
				if (loadLog != null)
					loadLog.Add(string.Format("[{0} {1}] - failed to load domain {2}.\r\n{3}\r\n{4}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), domainName, ex.Message, ex.StackTrace), LogLevels.Exception);
			}
		}

		private void LoadDomain(DomainsDataSet.DomainRow domainRow)
		{
			try
			{
				DomainConfigDataSet config = DataManager.GetDomainConfigDataSet(domainRow.directory);
				AddressesDataSet addresses = DataManager.GetAddressesDataSet(domainRow.directory);

				Domain domain = new Domain(domainRow.name, domainRow.directory, config, addresses);

				lock (domainsHash.SyncRoot)
					domainsHash[domain.GetHashKey()] = domain;

				lock (domainsArr.SyncRoot)					
					if (!domainsArr.Contains(domain))
						domainsArr.Add(domain);

				UpdateListCommandAddressHash(domain.name, domain.settings.listCommandAddress, "");
				// The domain's users are added to the total each time a domain is loaded.
				userCount += domain.UserCount;
			}
			catch (Exception ex)
			{
				if (loadLog != null)
					loadLog.Add(string.Format("[{0} {1}] - failed to load domain {2}.\r\n{3}\r\n{4}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), domainRow.name, ex.Message, ex.StackTrace), LogLevels.Exception);
			}
		}

		/// <summary>
		/// Deletes a given domain.
		/// </summary>
		/// <param name="name">The domain name</param>
		public void DeleteDomain(string name, bool deleteFiles)
		{
			Domain tempDomain = null;
			ArrayList tempUserList;

			if (GetDomain(name, out tempDomain))
			{
				// The user list is cloned because deleting users changes the domain's own list
				// during the loop.
				tempUserList = (ArrayList)tempDomain.UsersArr.Clone();
				foreach (User tempUser in tempUserList)
				{
					try
					{
						tempDomain.DeleteUser(tempUser.UserName);
						// Users that fail to delete are skipped and are not subtracted from the
						// user count.
						userCount--;
					}
					catch
					{
					}
				}
			}

			lock (domainLock)
			{
				DataRow[] rows = domainsDS.Domain.Select(string.Format("name = '{0}'", EscapeFilterValue(name)));

				foreach (DataRow row in rows)
				{
					DomainsDataSet.DomainRow domainRow = (DomainsDataSet.DomainRow)row;
					domainsDS.Domain.RemoveDomainRow(domainRow);
				}

				DataManager.Save(domainsDS);
			}

			if (tempDomain != null)
			{
				lock (domainsHash.SyncRoot)
					domainsHash.Remove(Domain.GetHashKey(name));

				lock (domainsArr.SyncRoot)
					domainsArr.Remove(tempDomain);
				
				
				// With deleteFiles the whole directory is removed; otherwise only the .xml and
				// .cfg files in its top folder are deleted and the mailbox data stays.
				if (deleteFiles)
					Directory.Delete(tempDomain.directory, true);
				else
				{
					string[] files = Directory.GetFiles(tempDomain.directory, @"*.xml");
					foreach (string file in files)
						File.Delete(file);

					files = Directory.GetFiles(tempDomain.directory, @"*.cfg");
					foreach (string file in files)
						File.Delete(file);
				}
			}
		}
		/// <summary>
		/// Deletes the domain aliases based on domain name.
		/// </summary>
		/// <param name="domainName"></param>
		public void DeleteDomainAliasByDomain(string domainName)
		{
			ArrayList domainAliasDeletedList = new ArrayList();
			lock (domainLock)
			{
				DataRow[] rows = domainsDS.Alias.Select(string.Format("domain = '{0}'", EscapeFilterValue(domainName)));

				foreach (DataRow row in rows)
				{
					DomainsDataSet.AliasRow aliasRow = (DomainsDataSet.AliasRow)row;
					domainAliasDeletedList.Add(new DomainAlias(aliasRow.name, aliasRow.domain));
					domainsDS.Alias.RemoveAliasRow(aliasRow);
				}

				DataManager.Save(domainsDS);
			}

			lock (domainAliasList.SyncRoot)
			{
				foreach (DomainAlias domainAlias in domainAliasDeletedList)
					domainAliasList.Remove(domainAliasHash[domainAlias.GetHashKey()]);
			}

			lock (domainAliasHash.SyncRoot)
			{
				foreach (DomainAlias domainAlias in domainAliasDeletedList)
					domainAliasHash.Remove(domainAlias.GetHashKey());
			}
		}
		/// <summary>
		/// Deletes a domain alias
		/// </summary>
		/// <param name="name"></param>
		public void DeleteDomainAlias(string name)
		{
			string aliasKey = DomainAlias.GetHashKey(name);
			DomainAlias domainAlias = null;

			// ** Look up the alias
			lock (domainAliasHash.SyncRoot)
				domainAlias = (DomainAlias)domainAliasHash[aliasKey];

			if (domainAlias == null)
				return;

			lock (domainLock)
			{
				// All rows with the alias name are removed, but the alias is removed from the
				// in-memory hash and list only once.
				DataRow[] rows = domainsDS.Alias.Select(string.Format("name = '{0}'", EscapeFilterValue(name)));

				foreach (DataRow row in rows)
				{
					DomainsDataSet.AliasRow aliasRow = (DomainsDataSet.AliasRow)row;
					domainsDS.Alias.RemoveAliasRow(aliasRow);
				}
				DataManager.Save(domainsDS);
			}


			// ** Delete from the alias hash
			lock (domainAliasHash.SyncRoot)
				domainAliasHash.Remove(aliasKey);

			// ** Delete from the alias list
			lock (domainAliasList.SyncRoot)
				domainAliasList.Remove(domainAlias);

		}

		/// <summary>
		/// Gets the specified domain object.
		/// </summary>
		/// <remarks>If the domain does not exist, returns false.</remarks>
		/// <param name="domain">The Domain object to be returned.</param>
		/// <returns>true if it exists, false otherwise</returns>
		public bool GetDomain(string domainName, out Domain domain)
		{
			string hashCode = Domain.GetHashKey(domainName);
			domain = null;

			lock (domainsHash.SyncRoot)
			{
				if (domainsHash.Contains(hashCode))
				{
					domain = (Domain)domainsHash[hashCode];
					return true;
				}
				else if (domainName.ToLower().StartsWith("mail."))
				{
					hashCode = Domain.GetHashKey(domainName.Substring(5));
					if (domainsHash.Contains(hashCode))
					{
						domain = (Domain)domainsHash[hashCode];
						return true;
					}
				}
			}
			// As a last step the name is looked up as a domain alias; an unknown alias gives an
			// empty string, which matches only if a domain is hashed under that key.
			domainName = GetDomainNameFromAlias(domainName);
			hashCode = Domain.GetHashKey(domainName);

			lock (domainsHash.SyncRoot)
			{
				if (domainsHash.Contains(hashCode))
				{
					domain = (Domain)domainsHash[hashCode];
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the domain name given an alias name.
		/// </summary>
		/// <param name="aliasName"></param>
		/// <returns></returns>
		public string GetDomainNameFromAlias(string aliasName)
		{
			string hashCode = DomainAlias.GetHashKey(aliasName);
			DomainAlias domainAlias = null;

			lock (domainAliasHash.SyncRoot)
			{
				if (domainAliasHash.Contains(hashCode))
				{
					domainAlias = (DomainAlias)domainAliasHash[hashCode];
					return domainAlias.domainName;
				}
			}
			return "";
		}

		/// <summary>
		/// Lists all the domains.
		/// </summary>
		public ArrayList ListDomains(string searchStr)
		{
			ArrayList list = new ArrayList();
			string hashCode;
			string realName;

			// The search string is used as a LIKE pattern, so wildcards in it are kept; only rows
			// whose domain is loaded are returned.
			foreach (DataRow row in domainsDS.Domain.Select(string.Format("name like '{0}'", EscapeFilterValue(searchStr))))
			{
				realName = ((DomainsDataSet.DomainRow)row).name;
				hashCode = Domain.GetHashKey(realName);

				if (domainsHash.Contains(hashCode))
					list.Add(domainsHash[hashCode]);
			}

			return list;
		}

		#endregion Domain Manipulation



		#region User Manipulation
		/// <summary>
		/// Adds new user to the mail server.
		/// </summary>
		/// <remarks>Tells the domain to add the user and tells the mailbox object to create on physcial mailbox on disk.</remarks>
		/// <param name="domainName">Domain user is being added to.</param>
		/// <param name="userName">New user name.</param>
		/// <param name="password">Password for the new user.</param>
		/// <param name="firstName">First name for the new user.</param>
		/// <param name="lastName">Last name for the new user.</param>
		public bool AddUser(string domainName, string userName, string password, string firstName, string lastName, SecurityFlags securityFlags, bool lockPassword)
		{
			Domain d = null;

			// The name is checked against users, aliases, lists and command addresses before the
			// domain is looked up.
			if (Exists(string.Format("{0}@{1}", userName, domainName)))
				throw new NameInUseException();

			if (!GetDomain(domainName, out d))
				return false;

			if (!d.AddUser(userName, firstName, lastName, password, securityFlags, lockPassword))
				return false;

			// The result of creating the mailbox is not checked, so the user is counted even if
			// the mailbox could not be created.
			CreateMailbox(domainName, userName, password);
			userCount++;

			return true;
		}
		/// <summary>
		/// Deletes a specified user on a given domain.
		/// </summary>
		/// <param name="domainName">Domain user is being deleted from.</param>
		/// <param name="userName">User name of the user to delete.</param>
		public void DeleteUser(string domainName, string userName)
		{
			Domain d = null;
			User u = null;

			if (!GetDomain(domainName, out d))
				return;

			if (!d.GetUser(userName, out u))
				return;

			d.DeleteUser(userName);
			userCount--;
			// The cache entry is removed using the name as given, so it matches only if it builds
			// the same hash key as the cached address.
			RemoveMailboxManagerFromCache(string.Format("{0}@{1}", userName, domainName));
		}
		/// <summary>
		/// Gets the user object from a logical path
		/// </summary>
		/// <param name="logicalPath">a full email address</param>
		/// <param name="user">the User if it exists</param>
		/// <returns></returns>
		public bool GetUser(string logicalPath, out User user)
		{
			string[] emailParts = logicalPath.Split('@');
			user = null;

			if (emailParts.Length != 2)
				return false;

			return GetUser(emailParts[1], emailParts[0], out user);
		}
		/// <summary>
		/// Gets the user object.
		/// </summary>
		/// <remarks>If the user does not exist, returns false.</remarks>
		/// <param name="domainName">Name of the domain to get the user from.</param>
		/// <param name="userName">User name of the user to get.</param>
		/// <param name="user">The user if it exists.</param>
		/// <returns></returns>
		public bool GetUser(string domainName, string userName, out User user)
		{
			Domain domain = null;
			user = null;

			if (!GetDomain(domainName, out domain))
				return false;

			if (!domain.GetUser(userName, out user))
				return false;

			return true;
		}

		#endregion User Manipulation



		#region Alias Manipulation
		/// <summary>
		/// Adds a new alias to the mail server.
		/// </summary>
		/// <param name="domainName">Domain that the alias is going to be added to.</param>
		/// <param name="aliasName">The alias name to create.</param>
		/// <param name="aliasList">The list of emails to forward messages to.</param>
		public bool AddAlias(string domainName, string aliasName, ArrayList aliasList)
		{
			Domain d = null;

			if (Exists(string.Format("{0}@{1}", aliasName, domainName)))
				throw new NameInUseException();

			if (!GetDomain(domainName, out d))
				return false;

			if (!d.AddAlias(aliasName, aliasList))
				return false;

			return true;
		}
		/// <summary>
		/// Gets the specific alias object.
		/// </summary>
		/// <remarks>If the alias does not exists, returns false.</remarks>
		/// <param name="domainName">The domain to get the alias from.</param>
		/// <param name="aliasName">The name of the alias to get.</param>
		/// <param name="alias">The alias if it exists.</param>
		public bool GetAlias(string domainName, string aliasName, out Alias alias)
		{
			Domain domain = null;
			alias = null;

			if (!GetDomain(domainName, out domain))
				return false;

			if (!domain.GetAlias(aliasName, out alias))
				return false;

			return true;
		}
		public bool GetAlias(string emailAddress, out Alias alias)
		{
			string[] emailParts = emailAddress.Split('@');
			if (emailParts.Length != 2)
			{
				alias = null;
				return false;
			}
			return GetAlias(emailParts[1], emailParts[0], out alias);
		}
		/// <summary>
		/// Updates an existing aliases email list.
		/// </summary>
		/// <param name="domainName">The domain of the alias.</param>
		/// <param name="aliasName">The name of the alias to update.</param>
		/// <param name="aliasList">The list of emails to forward messages to.</param>
		public void UpdateAlias(string domainName, string aliasName, ArrayList aliasList)
		{
			Domain domain = null;

			if (!GetDomain(domainName, out domain))
				throw new Exception("Domain '"+domainName+"' does not exist.");

			domain.UpdateAlias(aliasName, aliasList);
		}

		#endregion Alias Manipulation



		#region List Manipulation
		/// <summary>
		/// Adds a new list to the mail server.
		/// </summary>
		/// <param name="domainName">Domain that the list is going to be added to.</param>
		/// <param name="name">The list name to create.</param>
		/// <param name="moderator">The moderator of the list.</param>
		/// <param name="description">The description of the list.</param>
		public bool AddList(string domainName, string name, string moderator, string description)
		{
			Domain d = null;

			if (Exists(string.Format("{0}@{1}", name, domainName)))
				throw new Exception("Email address is taken.");

			if (!GetDomain(domainName, out d))
				return false;

			return d.AddList(name, moderator, description);
		}
		/// <summary>
		/// Gets the List object.
		/// </summary>
		/// <remarks>If the list does not exists, returns false.</remarks>
		/// <param name="domainName">The domain to get the list from.</param>
		/// <param name="listName">The name of the list.</param>
		/// <param name="list">The List object to be returned.</param>
		public bool GetList(string domainName, string listName, out List list)
		{
			Domain domain = null;
			list = null;

			if (!GetDomain(domainName, out domain))
				return false;

			if (!domain.GetList(listName, out list))
				return false;

			return true;
		}
		public bool GetList(string emailAddress, out List list)
		{
			string[] emailParts = emailAddress.Split('@');
			if (emailParts.Length != 2)
			{
				list = null;
				return false;
			}
			return GetList(emailParts[1], emailParts[0], out list);
		}
		#endregion List Manipulation



		/// <summary>
		/// Validates the credentials of a user.
		/// </summary>
		/// <param name="userName">UserName of the person trying to login.</param>
		/// <param name="password">Password of the person trying to login.</param>
		/// <param name="user">User object for the person trying to login.</param>
		/// <returns>true if the user is allowed, false otherwise</returns>
		public bool Login(string userName, string password, out User user)
		{
			string[] emailParts = userName.Split('@');
			Domain domain = null;
			user = null;
			if (emailParts.Length != 2)
				return false;

			if (!GetDomain(emailParts[1], out domain))
				return false;

			if (!domain.GetUser(emailParts[0], out user))
				return false;

			// The password is compared exactly, so case matters; on a mismatch the user out value
			// is cleared.
			if (user.Password != password)
			{
				user = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the global mail server data.
		/// </summary>
		/// <remarks>Creates the static mailman object if it doesn't already exist.</remarks>
		/// <returns>THE mailman object</returns>
		public static Mailman Get()
		{
			// The singleton is created on first call under a lock, so two threads calling this
			// at the same time get the same instance.
			lock (getLockObj)
			{
				if (mailman == null)
					mailman = new Mailman();
			}

			return mailman;
		}
		/// <summary>
		/// Trims off the email address if the email has ^&lt;, &lt;, &gt;, $. chars at the front or end of the string.
		/// </summary>
		/// <param name="emailLine">email string.</param>
		/// <returns>Stripped email</returns>
		private string StripEmail(string emailLine)
		{
			/*
			 *	Strip out the email address
			 */
			int pos = emailLine.IndexOf("<");
			if (pos != -1)
				emailLine = emailLine.Substring(pos + 1).Replace(">", "");
			return emailLine.Trim();
		}

		private string StripDomain(string email)
		{
			// Without "@" the whole string is treated as the domain.
			int pos = email.IndexOf('@');
			if (pos != -1)
				return email.Substring(pos + 1);
			return email;
		}

		/// <summary>
		/// Escapes a value for use inside a quoted DataTable filter expression.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			if (value == null)
				return value;
			// Single quotes are doubled so a name such as "o'neil.com" stays inside the quoted
			// filter value.
			return value.Replace("'", "''");
		}
	}
}
