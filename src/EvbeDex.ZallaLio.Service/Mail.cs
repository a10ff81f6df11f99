/*
 * Serves as the administration endpoint over one shared Mailman, turning remoting data objects
 * into server objects and back. Most public calls first resolve the caller's session through
 * Sessions.Get, then demand a right (system admin, admin of a domain, or use of one mailbox)
 * before they read or change anything. The To* helpers and CopyFields do the conversions, matching
 * differently numbered enums by member name, and a change lasts only once the matching Save or
 * SaveSettings runs. UpdateAllDomainSettings works on a background thread and reports through the
 * static globalUpdateStatus, which a lock guards when an update starts.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

using EvbeDex.Licensing;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.MailStore.DataSets;
using EvbeDex.ZallaLio.RelayServer;
using EvbeDex.ZallaLio.Remoting;
using EvbeDex.ZallaLio.SmtpClient;

namespace EvbeDex.ZallaLio.Service
{
	/// <summary>
	/// The IMail remoting object at tcp://host:17001/Mail: administration of users, domains,
	/// aliases, lists and settings over the running Mailman. Every call with a session string
	/// checks it and the session's rights through Sessions first. The mailbox and message calls
	/// are in MailMailbox.cs.
	/// </summary>
	public partial class Mail : MarshalByRefObject, IMail
	{
		/// <summary>
		/// Created once, when the class is first used, and shared by every call on every remoting
		/// thread; all lookups, settings and domain changes go through it.
		/// </summary>
		private static Mailman mailman = Mailman.Get();
		/// <summary>
		/// Replaced with a new object each time a global update starts; the worker thread changes
		/// the object it captured, and GetGlobalUpdateStatus returns whichever object is current.
		/// </summary>
		private static GlobalUpdateStatus globalUpdateStatus = new GlobalUpdateStatus();
		/// <summary>
		/// Guards only the test of isRunning and the swap to a new status, so two concurrent starts
		/// cannot both pass the test.
		/// </summary>
		private static object globalUpdateLockObj = new object();

		/// <summary>
		/// The singleton lives as long as the program.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// A null lease means the remoting infrastructure never ends this object's lifetime,
			// however long it sits idle between calls.
			return null;
		}

		#region Helpers

		/// <summary>
		/// The domain, after checking the session may administer it.
		/// </summary>
		private static Domain FindDomain(string sessionStr, string domainName)
		{
			Domain domain = null;
			// The rights check comes before the lookup, so a session without rights gets the
			// demand's exception whether or not the domain exists.
			Sessions.Get(sessionStr).DemandDomainAdmin(domainName);
			// GetDomain reports a miss through its return value; only on true is the out parameter
			// used.
			if (!mailman.GetDomain(domainName, out domain))
				throw new Exception(string.Format("The domain {0} does not exist.", domainName));
			return domain;
		}

		/// <summary>
		/// The user, after checking the session may use that mailbox.
		/// </summary>
		private static User GetUser(Sessions session, string email)
		{
			User user = null;
			// As in FindDomain, the demand runs first, and a missing user becomes an exception
			// instead of a null return.
			session.DemandUser(email);
			if (!mailman.GetUser(email, out user))
				throw new Exception(string.Format("The user {0} does not exist.", email));
			return user;
		}

		/// <summary>
		/// The list, after checking the session may administer its domain.
		/// </summary>
		private static List FindList(string sessionStr, string listAddress)
		{
			List list = null;
			string[] parts = listAddress.Split('@');
			Sessions.Get(sessionStr).DemandDomainAdmin(parts[parts.Length - 1]);
			if (!mailman.GetList(listAddress, out list))
				throw new Exception(string.Format("The mailing list {0} does not exist.", listAddress));
			return list;
		}

		/// <summary>
		/// Passwords are not sent back.
		/// </summary>
		private static UserData ToUserData(User user, string domainName)
		{
			// The server's SecurityFlags fields are copied into a new SecurityFlagsData. The lock
			// flag is set separately because the constructor takes no parameter for it.
			UserData data = new UserData(new SecurityFlagsData(user.securityFlags.isSystemAdmin, user.securityFlags.isDomainAdmin), user.firstName, user.lastName, user.UserName, domainName, "");
			data.passwordLocked = user.lockPassword;
			return data;
		}

		private static DomainData ToDomainData(Domain domain)
		{
			// Only the name, the folder and the enabled flag reach the client. All other domain
			// settings go through GetDomainSettings.
			DomainData data = new DomainData(domain.name, domain.Path);
			data.IsEnabled = domain.settings.isEnabled;
			return data;
		}

		private static StatisticData ToStatisticData(StatData stats, long size)
		{
			// The stat files hold only traffic counts, so the size comes from the caller: a
			// domain's size, a mailbox's size, or 0 for a bare address.
			return new StatisticData(stats.bytesReceived, stats.bytesSent, stats.messagesReceived, stats.messagesSent, size);
		}

		/// <summary>
		/// Copies the public fields two settings classes share by name. Enums, and an enum with
		/// its text form ("BASIC", "INTERNALDATE"), go by member name, never by number: the
		/// remoting and server enums are numbered differently. Fields of other differing types
		/// are left to the caller, as are the names in skip.
		/// </summary>
		private static void CopyFields(object source, object target, params string[] skip)
		{
			// Only public instance fields take part, and properties are ignored. Names match
			// exactly and by case, so a field renamed on one side silently stops copying.
			foreach (FieldInfo from in source.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				FieldInfo to = target.GetType().GetField(from.Name, BindingFlags.Public | BindingFlags.Instance);
				// Fields missing from the target, or named in skip, are left for the caller to set
				// after this call returns.
				if (to == null || Array.IndexOf(skip, from.Name) != -1)
					continue;
				object value = from.GetValue(source);
				// Equal types are assigned directly. For arrays and other reference types the
				// target then shares the source's object instead of holding a copy.
				if (to.FieldType == from.FieldType)
					to.SetValue(target, value);
				else if (to.FieldType.IsEnum && (from.FieldType.IsEnum || from.FieldType == typeof(string)))
					to.SetValue(target, Enum.Parse(to.FieldType, value.ToString(), true));
				else if (to.FieldType == typeof(string) && from.FieldType.IsEnum)
					to.SetValue(target, value.ToString().ToUpper());
			}
		}

		private static ContentFilterRule[] ToContentFilterRules(ContentFilter[] filters)
		{
			// Each enum travels as its member name through the rule's Set* methods. The filter's
			// threshold becomes SpamWeight and the action's target becomes ActionArgument.
			ContentFilterRule[] rules = new ContentFilterRule[filters.Length];
			for (int i = 0; i < filters.Length; i++)
			{
				rules[i] = new ContentFilterRule();
				rules[i].SetField(filters[i].field.ToString());
				rules[i].SetType(filters[i].type.ToString());
				rules[i].SetAction(filters[i].action.type.ToString());
				rules[i].SearchString = filters[i].searchString;
				rules[i].ActionArgument = filters[i].action.target;
				rules[i].SpamWeight = filters[i].threshold;
			}
			return rules;
		}

		private static ContentFilter[] ToContentFilters(ContentFilterRule[] rules)
		{
			ContentFilter[] filters = new ContentFilter[rules.Length];
			for (int i = 0; i < rules.Length; i++)
				filters[i] = new ContentFilter(rules[i].SearchString, rules[i].SpamWeight, rules[i].Field.ToString(), rules[i].Type.ToString(), rules[i].Action.ToString(), rules[i].ActionArgument);
			return filters;
		}

		private static IPAccessData[] ToIPAccessData(ArrayList ipAccessList)
		{
			ArrayList list = new ArrayList();
			foreach (IPAccess access in ipAccessList)
				list.Add(new IPAccessData(access.ip, (IPAccessDataType)Enum.Parse(typeof(IPAccessDataType), access.type.ToString())));
			return (IPAccessData[])list.ToArray(typeof(IPAccessData));
		}

		private static ArrayList ToIPAccessList(IPAccessData[] ipAccessData)
		{
			ArrayList list = new ArrayList();
			foreach (IPAccessData data in ipAccessData)
				list.Add(new IPAccess(data.address, (IPAccessType)Enum.Parse(typeof(IPAccessType), data.type.ToString())));
			return list;
		}

		#endregion

		#region User

		public void AddUser(string sessionStr, string domainName, UserData userData)
		{
			// FindDomain demands domain admin rights. Creating a system admin also needs the
			// caller to be a system admin, so a domain admin cannot raise anyone above his own
			// level.
			Domain domain = FindDomain(sessionStr, domainName);
			if (userData.securityFlags.IsSystemAdmin)
				Sessions.Get(sessionStr).DemandSystemAdmin();
			// The current count is compared before the add: with maxUsers 10, a domain holding 10
			// users refuses the 11th.
			if (domain.UserCount >= domain.settings.maxUsers)
				throw new DomainLimitExceededException();
			try
			{
				// A false return from the store gives a general exception. A name already taken
				// arrives as the store's exception and is handled below.
				if (!mailman.AddUser(domain.name, userData.userName, userData.password, userData.firstName, userData.lastName, new SecurityFlags(userData.securityFlags.IsSystemAdmin, userData.securityFlags.IsDomainAdmin), userData.passwordLocked))
					throw new Exception(string.Format("The user {0} could not be added.", userData.userName));
			}
			catch (MailStore.NameInUseException)
			{
				// The store's exception type is swapped for the remoting assembly's type of the
				// same name, which is the one the interface's clients catch.
				throw new Remoting.NameInUseException();
			}
		}

		public UserData GetUser(string sessionStr, string emailAddress)
		{
			User user = GetUser(Sessions.Get(sessionStr), emailAddress);
			// The domain part is index 1 of the split, so the address must contain an '@'; without
			// one, indexing throws IndexOutOfRangeException.
			return ToUserData(user, emailAddress.Split('@')[1]);
		}

		/// <summary>
		/// Changes the names; an admin of the domain may also lock or unlock the password.
		/// </summary>
		public void UpdateUser(string sessionStr, string email, UserData userData)
		{
			// The session is fetched once and used twice: for GetUser's demand and for the admin
			// test that decides whether the lock flag is taken.
			Sessions session = Sessions.Get(sessionStr);
			User user = GetUser(session, email);
			user.firstName = userData.firstName;
			user.lastName = userData.lastName;
			// A user editing himself can change his names, but his passwordLocked value is
			// ignored; only a domain admin's request changes the lock.
			if (session.IsDomainAdmin(email.Split('@')[1]))
				user.lockPassword = userData.passwordLocked;
			user.Save();
		}

		public void DeleteUser(string sessionStr, string domainName, string userName)
		{
			// FindDomain checks rights and that the domain exists before the delete reaches the
			// store.
			mailman.DeleteUser(FindDomain(sessionStr, domainName).name, userName);
		}

		public UserData GetPrimaryDomainAdmin(string sessionStr, string domainName)
		{
			User user = null;
			Domain domain = FindDomain(sessionStr, domainName);
			// mainDomainAdmin holds a bare user name inside this domain. When it is unset or names
			// no user, the caller gets UserData.Empty, not an exception.
			if (!domain.GetUser(domain.settings.mainDomainAdmin, out user))
				return UserData.Empty;
			return ToUserData(user, domain.name);
		}

		public void SetPrimaryDomainAdmin(string sessionStr, string domainName, string adminUserName)
		{
			Domain domain = FindDomain(sessionStr, domainName);
			// The name is stored without checking that it names a user. GetPrimaryDomainAdmin
			// returns UserData.Empty until it does.
			domain.settings.mainDomainAdmin = adminUserName;
			domain.SaveSettings();
		}

		/// <summary>
		/// The user himself must give his current password, and cannot change a locked one; an
		/// admin of the domain needs neither.
		/// </summary>
		public void SetPassword(string sessionStr, string email, string oldPassword, string newPassword)
		{
			Sessions session = Sessions.Get(sessionStr);
			User user = GetUser(session, email);
			// Trace of the test: a non-admin with a locked password is refused even with the right
			// old password. A non-admin with an unlocked password is refused when oldPassword
			// differs. A domain admin passes in both cases.
			if (!session.IsDomainAdmin(email.Split('@')[1]) && (user.lockPassword || user.Password != oldPassword))
				throw new UnauthorizedAccessException("The password cannot be changed.");
			user.Password = newPassword;
			user.Save();
		}

		/// <summary>
		/// Only the system admin may give or take the system admin flag.
		/// </summary>
		public void SetSecurityLevel(string sessionStr, string email, SecurityFlagsData securityFlagsData)
		{
			Sessions session = Sessions.Get(sessionStr);
			User user = GetUser(session, email);
			// GetUser has already demanded access to the mailbox; changing flags additionally
			// needs admin rights over the address's domain.
			session.DemandDomainAdmin(email.Split('@')[1]);
			// System admin rights are needed only when that flag changes. A domain admin can grant
			// or remove domain admin while leaving the system admin flag as it was.
			if (securityFlagsData.IsSystemAdmin != user.securityFlags.isSystemAdmin)
				session.DemandSystemAdmin();
			user.securityFlags = new SecurityFlags(securityFlagsData.IsSystemAdmin, securityFlagsData.IsDomainAdmin);
			user.Save();
		}

		#endregion
		#region Domain

		/// <summary>
		/// The folder under which "Default" puts a domain (in its Domains folder).
		/// </summary>
		public string GetDefaultDomainPath(string sessionStr, string domainName)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			// domainName does not affect the result; every domain gets the same root.
			return mailman.settings.rootMailPath;
		}

		public void AddDomain(string sessionStr, DomainData domainData)
		{
			Domain domain = null;
			Sessions.Get(sessionStr).DemandSystemAdmin();
			// The || stops at the first failure, so GetDomain runs only after AddDomain succeeds,
			// and both failures give the same message.
			if (!mailman.AddDomain(domainData.name, domainData.path) || !mailman.GetDomain(domainData.name, out domain))
				throw new Exception(string.Format("The domain {0} could not be added.", domainData.name));
			// A new domain starts enabled, so a second save is needed only to disable it.
			if (!domainData.IsEnabled)
			{
				domain.settings.isEnabled = false;
				domain.SaveSettings();
			}
		}

		public DomainData GetDomain(string sessionStr, string name)
		{
			return ToDomainData(FindDomain(sessionStr, name));
		}

		public void DeleteDomain(string sessionStr, string name, bool deleteFiles)
		{
			// Only a system admin may delete. FindDomain then makes sure the domain exists and
			// supplies the name the store uses.
			Sessions.Get(sessionStr).DemandSystemAdmin();
			Domain domain = FindDomain(sessionStr, name);
			mailman.DeleteDomain(domain.name, deleteFiles);
			// Domain aliases that point at the removed domain are deleted after it, so none is
			// left pointing at a deleted domain.
			mailman.DeleteDomainAliasByDomain(domain.name);
		}

		public void RenameDomain(string sessionStr, string oldName, string newName)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			Domain domain = FindDomain(sessionStr, oldName);
			// Only the name changes; the domain keeps its current folder.
			mailman.UpdateDomain(domain.name, newName, domain.Path);
		}

		/// <summary>
		/// Renames, moves (a path of "Default" keeps the folder) and enables or disables.
		/// </summary>
		public void UpdateDomain(string sessionStr, string domainName, DomainData data)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			Domain domain = FindDomain(sessionStr, domainName);
			// A path of "Default", or a blank one, passes the domain's current path, so the files
			// stay where they are.
			mailman.UpdateDomain(domain.name, data.name, (data.path == "Default" || data.path.Trim().Length == 0) ? domain.Path : data.path);
			// The domain is looked up again under its new name before the enabled flag is
			// compared. This lookup throws if the new name cannot be found.
			domain = FindDomain(sessionStr, data.name);
			if (domain.settings.isEnabled != data.IsEnabled)
			{
				domain.settings.isEnabled = data.IsEnabled;
				domain.SaveSettings();
			}
		}

		public void ReloadDomain(string sessionStr, string name)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			// Unlike most domain calls, the name goes to the Mailman as given, with no FindDomain
			// existence check.
			mailman.ReloadDomain(name);
		}

		public void LoadDomain(string sessionStr, string name)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			mailman.LoadDomain(name);
		}

		public DomainAliasData[] GetDomainAliases(string sessionStr, string domainName)
		{
			ArrayList list = new ArrayList();
			foreach (DomainAlias alias in mailman.GetDomainAliases(FindDomain(sessionStr, domainName).name))
				list.Add(new DomainAliasData(alias.name, alias.domainName));
			return (DomainAliasData[])list.ToArray(typeof(DomainAliasData));
		}

		/// <summary>
		/// With checkMx, one of the alias name's mail exchangers must resolve to this server or to
		/// the domain's serverIP.
		/// </summary>
		public void AddDomainAlias(string sessionStr, string aliasName, string domainName, bool checkMx)
		{
			Domain domain = FindDomain(sessionStr, domainName);
			// The same limit pattern as users: a domain holding maxDomainAliases aliases refuses
			// one more.
			if (mailman.GetDomainAliases(domain.name).Length >= domain.settings.maxDomainAliases)
				throw new DomainLimitExceededException();
			// With checkMx false, no DNS lookup runs. With checkMx true and no route here,
			// AddDomainAlias is never called.
			if ((checkMx && !RoutesHere(aliasName, domain.settings.serverIP)) || !mailman.AddDomainAlias(aliasName, domain.name))
				throw new Exception(string.Format("The domain alias {0} could not be added.", aliasName));
		}

		private bool RoutesHere(string name, string serverIP)
		{
			// The candidates are the domain's configured serverIP plus every local address of the
			// machine, compared as strings.
			ArrayList addresses = new ArrayList();
			addresses.Add(serverIP);
			foreach (IPAddress address in mailman.settings.LocalIpList)
				addresses.Add(address.ToString());
			// Any single IP of any MX record is enough. A name with no MX records, or none whose
			// IPs match, gives false.
			foreach (MXRecord mx in MXLookupBackup.GetMXRecords(name))
				foreach (string ip in mx.IPs)
					if (addresses.Contains(ip))
						return true;
			return false;
		}

		public void DeleteDomainAlias(string sessionStr, string aliasName)
		{
			// Rights are checked against the domain the alias points to, not the alias name
			// itself.
			Sessions.Get(sessionStr).DemandDomainAdmin(mailman.GetDomainNameFromAlias(aliasName));
			mailman.DeleteDomainAlias(aliasName);
		}

		public DomainData[] ListDomains(string sessionStr)
		{
			return ListDomains(sessionStr, "");
		}

		/// <summary>
		/// The domains whose name contains searchStr, of those the session has access to: all for
		/// the system admin, else the session's own domain.
		/// </summary>
		public DomainData[] ListDomains(string sessionStr, string searchStr)
		{
			Sessions session = Sessions.Get(sessionStr);
			ArrayList list = new ArrayList();
			// The Mailman receives a pattern: "%" for an empty search, otherwise the text wrapped
			// as "%text%".
			foreach (Domain domain in mailman.ListDomains(searchStr.Length == 0 ? "%" : "%" + searchStr + "%"))
				if (session.isSystemAdmin || string.Compare(domain.name, session.domainName, true) == 0)
					list.Add(ToDomainData(domain));
			return (DomainData[])list.ToArray(typeof(DomainData));
		}

		public UserData[] ListUsers(string sessionStr, string domainName)
		{
			return ListUsers(sessionStr, domainName, "");
		}

		public UserData[] ListUsers(string sessionStr, string domainName, string searchStr)
		{
			Domain domain = FindDomain(sessionStr, domainName);
			ArrayList list = new ArrayList();
			// Only a leading "%" is added here, unlike ListDomains, which also appends a trailing
			// one.
			foreach (User user in domain.ListUsers("%" + searchStr))
			{
				// Users can come back from the listing unloaded, and ToUserData needs their names
				// and flags, so each one is loaded first.
				if (!user.IsLoaded)
					user.Load();
				list.Add(ToUserData(user, domain.name));
			}
			return (UserData[])list.ToArray(typeof(UserData));
		}

		#endregion
		#region Forwards

		public MailboxForwardList GetForwardList(string sessionStr, string emailAddress)
		{
			User user = GetUser(Sessions.Get(sessionStr), emailAddress);
			// The stored ArrayList of strings is turned into an array for the remoting object.
			return new MailboxForwardList((string[])user.ForwardList.ToArray(typeof(string)), user.Settings.deleteMailOnForward);
		}

		public void SetForwardList(string sessionStr, string emailAddress, MailboxForwardList forwardListData)
		{
			User user = GetUser(Sessions.Get(sessionStr), emailAddress);
			// A new ArrayList is built from the client's array, replacing the old forward list
			// completely.
			user.ForwardList = new ArrayList(forwardListData.ForwardList);
			user.Settings.deleteMailOnForward = forwardListData.DeleteOnForward;
			user.Save();
		}

		public void AddAlias(string sessionStr, string domainName, AliasData aliasData)
		{
			Domain domain = FindDomain(sessionStr, domainName);
			// A domain already holding maxAliases aliases refuses another.
			if (domain.AliasCount >= domain.settings.maxAliases)
				throw new DomainLimitExceededException();
			try
			{
				if (!mailman.AddAlias(domain.name, aliasData.name, aliasData.aliasList))
					throw new Exception(string.Format("The alias {0} could not be added.", aliasData.name));
			}
			catch (MailStore.NameInUseException)
			{
				throw new Remoting.NameInUseException();
			}
		}

		public void DeleteAlias(string sessionStr, string domainName, string forwardName)
		{
			FindDomain(sessionStr, domainName).DeleteAlias(forwardName);
		}

		public AliasData GetAlias(string sessionStr, string domainName, string forwardName)
		{
			Alias alias = null;
			// A missing alias is reported as an exception, where GetPrimaryDomainAdmin returns an
			// empty object instead.
			if (!FindDomain(sessionStr, domainName).GetAlias(forwardName, out alias))
				throw new Exception(string.Format("The alias {0} does not exist.", forwardName));
			return new AliasData(alias.Name, alias.AliasList);
		}

		public void UpdateAlias(string sessionStr, string domainName, AliasData aliasData)
		{
			mailman.UpdateAlias(FindDomain(sessionStr, domainName).name, aliasData.name, aliasData.aliasList);
		}

		/// <summary>
		/// AliasData items.
		/// </summary>
		public ArrayList GetAliasList(string sessionStr, string domainName)
		{
			ArrayList list = new ArrayList();
			foreach (Alias alias in FindDomain(sessionStr, domainName).AliasArr)
				list.Add(new AliasData(alias.Name, alias.AliasList));
			return list;
		}

		#endregion
		#region User Settings

		public UserMailSettingsData GetUsersMailSettings(string sessionStr, string emailAddress)
		{
			User user = GetUser(Sessions.Get(sessionStr), emailAddress);
			MailSettings settings = user.Settings;
			UserMailSettingsData data = new UserMailSettingsData();
			// CopyFields handles the fields with equal names; the four lines after it fill the
			// fields whose names differ between the two classes.
			CopyFields(settings, data);
			data.maxSize = user.maxMailboxSize;
			data.autoPurgeOnDelete = settings.autoExpunge;
			data.messageRefreshRateInSeconds = settings.messagesPageRefreshRate;
			data.contentFilterRules = ToContentFilterRules(settings.contentFilters);
			return data;
		}

		/// <summary>
		/// Only an admin of the domain may enable or disable the account or change its mailbox
		/// limit (maxSize, in MB as delivery enforces it).
		/// </summary>
		public void SetUsersMailSettings(string sessionStr, string emailAddress, UserMailSettingsData settings)
		{
			Sessions session = Sessions.Get(sessionStr);
			User user = GetUser(session, emailAddress);
			// The rules are converted before any setting changes, so if a conversion throws, the
			// user's settings stay untouched.
			ContentFilter[] contentFilters = ToContentFilters(settings.contentFilterRules);
			// CopyFields overwrites isEnabled along with the rest, so the old value is kept here
			// to be restored for a caller without admin rights.
			bool isEnabled = user.Settings.isEnabled;
			CopyFields(settings, user.Settings);
			// Example: a user saving his own settings with isEnabled false keeps his old value and
			// his old maxMailboxSize; a domain admin changes both.
			if (!session.IsDomainAdmin(emailAddress.Split('@')[1]))
				user.Settings.isEnabled = isEnabled;
			else
				user.maxMailboxSize = settings.maxSize;
			user.Settings.autoExpunge = settings.autoPurgeOnDelete;
			user.Settings.messagesPageRefreshRate = settings.messageRefreshRateInSeconds;
			user.Settings.contentFilters = contentFilters;
			user.Save();
		}

		public UserAutoResponseData GetUsersAutoResponseSettings(string sessionStr, string email)
		{
			MailSettings settings = GetUser(Sessions.Get(sessionStr), email).Settings;
			// The restriction crosses between two enums by member name, as Enum.Parse is given the
			// server value's text.
			return new UserAutoResponseData(settings.useAutoResponse, settings.autoResponder.subject, settings.autoResponder.body,
				(AutoResponseRestrictionType)Enum.Parse(typeof(AutoResponseRestrictionType), settings.autoResponder.restriction.ToString()));
		}

		public void SetUsersAutoResponseSettings(string sessionStr, string email, UserAutoResponseData responseData)
		{
			User user = GetUser(Sessions.Get(sessionStr), email);
			user.Settings.useAutoResponse = responseData.Enabled;
			user.Settings.autoResponder.subject = responseData.Subject;
			user.Settings.autoResponder.body = responseData.Body;
			// Enum.Parse is case-sensitive here, so each restriction member must be spelled the
			// same in both enums.
			user.Settings.autoResponder.restriction = (AutoResponseRestrictionOptions)Enum.Parse(typeof(AutoResponseRestrictionOptions), responseData.Restriction.ToString());
			user.Save();
		}

		/// <summary>
		/// The address book is addressBook.xml in the user's directory: a Contact table with a
		/// column per Contact field, id holding the contact's guid.
		/// </summary>
		public ContactData[] GetAddressBook(string sessionStr, string emailAddress)
		{
			User user = GetUser(Sessions.Get(sessionStr), emailAddress);
			// When the file has no Contact table, table is null and the loop returns an empty
			// array.
			DataTable table = DataManager.GetAddressBookDataSet(user.MailboxPath).Tables["Contact"];
			ArrayList list = new ArrayList();
			for (int i = 0; table != null && i < table.Rows.Count; i++)
			{
				Contact contact = new Contact();
				foreach (FieldInfo field in typeof(Contact).GetFields())
					if (table.Columns.Contains(field.Name) && !table.Rows[i].IsNull(field.Name))
						field.SetValue(contact, Convert.ChangeType(table.Rows[i][field.Name], field.FieldType));
				ContactData data = new ContactData();
				CopyFields(contact, data);
				// guid carries the stored id, which SetAddressBook keeps. index is just the row
				// position, and it shifts when the book is saved with contacts removed or
				// reordered.
				data.guid = contact.id;
				data.index = i;
				list.Add(data);
			}
			return (ContactData[])list.ToArray(typeof(ContactData));
		}

		/// <summary>
		/// The contacts with a favorite rating, lowest rating first.
		/// </summary>
		public ContactData[] GetAddressBookFavorites(string sessionStr, string emailAddress)
		{
			ArrayList list = new ArrayList();
			foreach (ContactData data in GetAddressBook(sessionStr, emailAddress))
				if (data.favoriteRating > -1)
					list.Add(data);
			ContactData[] favorites = (ContactData[])list.ToArray(typeof(ContactData));
			int[] ratings = new int[favorites.Length];
			for (int i = 0; i < favorites.Length; i++)
				ratings[i] = favorites[i].favoriteRating;
			// Array.Sort orders favorites by the parallel ratings array: ratings 3, 0, 1 give the
			// contacts rated 0, 1, 3. Contacts with equal ratings may come out in either order.
			Array.Sort(ratings, favorites);
			return favorites;
		}

		public void SetAddressBook(string sessionStr, string emailAddress, ContactData[] addressBook)
		{
			User user = GetUser(Sessions.Get(sessionStr), emailAddress);
			// The table is built from Contact's fields, so the saved columns are exactly those
			// GetAddressBook reads back.
			AddressBookDataSet ds = new AddressBookDataSet();
			DataTable table = ds.Tables.Add("Contact");
			foreach (FieldInfo field in typeof(Contact).GetFields())
				table.Columns.Add(field.Name, field.FieldType);
			foreach (ContactData data in addressBook)
			{
				Contact contact = new Contact();
				CopyFields(data, contact);
				// Contacts without a guid get a new one, and existing ids are kept. The saved book
				// holds only the contacts passed in, so any left out are gone.
				contact.id = (data.guid.Length == 0) ? Guid.NewGuid().ToString() : data.guid;
				DataRow row = table.NewRow();
				foreach (FieldInfo field in typeof(Contact).GetFields())
					row[field.Name] = field.GetValue(contact);
				table.Rows.Add(row);
			}
			// DataManager.Save reports failure by returning false, which is turned into an
			// exception here.
			if (!DataManager.Save(ds, user.MailboxPath))
				throw new Exception("The address book could not be saved.");
		}

		#endregion
		#region Stats

		/// <summary>
		/// DomainStatistics items, one per domain.
		/// </summary>
		public ArrayList SystemStatSearchByDomain(string sessionStr, DateTime dateStart, DateTime dateEnd)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			ArrayList list = new ArrayList();
			foreach (Domain domain in mailman.DomainsArr)
				list.Add(new DomainStatistics(domain.name, ToStatisticData(StatReader.ReadRange(domain.Path, dateStart, dateEnd), domain.Size)));
			return list;
		}

		public StatisticData DomainStatSearch(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			Domain domain = FindDomain(sessionStr, domainName);
			return ToStatisticData(StatReader.ReadRange(domain.Path, dateStart, dateEnd), domain.Size);
		}

		/// <summary>
		/// StatisticUserData items, one per user type, named after it, each the sum of its
		/// addresses.
		/// </summary>
		public ArrayList DomainStatSearchByUserType(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			ArrayList list = new ArrayList();
			// All four types are read in one pass over the Stats folder and grouped below, instead
			// of scanning the folder once per type.
			ArrayList addressStats = GetAddressStats(sessionStr, domainName, dateStart, dateEnd, UserType.Mailbox, UserType.Alias, UserType.List, UserType.None);
			// Every UserType member gets an entry, so a type with no addresses in the range still
			// appears with a zero sum.
			foreach (UserType userType in Enum.GetValues(typeof(UserType)))
			{
				StatisticData sum = new StatisticData();
				foreach (StatisticUserData data in addressStats)
					if (data.userType == userType)
						sum += data.statData;
				list.Add(new StatisticUserData(userType.ToString(), userType, sum));
			}
			return list;
		}

		public ArrayList DomainStatSearchByUser(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			return GetAddressStats(sessionStr, domainName, dateStart, dateEnd, UserType.Mailbox);
		}

		public ArrayList DomainStatSearchByAlias(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			return GetAddressStats(sessionStr, domainName, dateStart, dateEnd, UserType.Alias);
		}

		public ArrayList DomainStatSearchByList(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			return GetAddressStats(sessionStr, domainName, dateStart, dateEnd, UserType.List);
		}

		/// <summary>
		/// Addresses that are no longer a user, alias or list of the domain.
		/// </summary>
		public ArrayList DomainStatSearchByOther(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			return GetAddressStats(sessionStr, domainName, dateStart, dateEnd, UserType.None);
		}

		/// <summary>
		/// StatisticUserData items for the addresses of the given types with statistics in the
		/// domain's Stats folder (one folder per local part, as Domain.WriteStats keeps them).
		/// </summary>
		private ArrayList GetAddressStats(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd, params UserType[] userTypes)
		{
			Domain domain = FindDomain(sessionStr, domainName);
			ArrayList list = new ArrayList();
			// Each local part has its own folder under Stats; a domain without a Stats folder
			// gives an empty list.
			string statsDir = Path.Combine(domain.Path, "Stats");
			if (!Directory.Exists(statsDir))
				return list;
			foreach (string dir in Directory.GetDirectories(statsDir))
			{
				string name = Path.GetFileName(dir);
				User user = null;
				Alias alias = null;
				List mailList = null;
				// The tests run in a fixed order: a name that is both a user and an alias counts
				// as Mailbox. A name matching nothing, such as a deleted user, counts as None.
				UserType userType = domain.GetUser(name, out user) ? UserType.Mailbox : domain.GetAlias(name, out alias) ? UserType.Alias : domain.GetList(name, out mailList) ? UserType.List : UserType.None;
				if (Array.IndexOf(userTypes, userType) != -1)
					list.Add(new StatisticUserData(string.Format("{0}@{1}", name, domain.name), userType, ToStatisticData(StatReader.ReadRange(dir, dateStart, dateEnd), 0)));
			}
			return list;
		}

		/// <summary>
		/// The address's traffic, with the size of its mailbox when it has one.
		/// </summary>
		public StatisticData UserStatSearch(string sessionStr, string emailAddress, DateTime dateStart, DateTime dateEnd)
		{
			Domain domain = null;
			MailboxManager mailboxManager = null;
			string[] parts = emailAddress.Split('@');
			// Only the demand runs, not GetUser, so this also works for aliases and lists, which
			// have statistics but no User.
			Sessions.Get(sessionStr).DemandUser(emailAddress);
			if (!mailman.GetDomain(parts[1], out domain))
				throw new Exception(string.Format("The domain {0} does not exist.", parts[1]));
			// The local part is lowercased to name the folder: "Bob@d" reads Stats\bob under d's
			// folder.
			StatData stats = StatReader.ReadRange(Path.Combine(domain.Path, string.Format("Stats\\{0}", parts[0].ToLower())), dateStart, dateEnd);
			// An address without a mailbox gets size 0 instead of an exception.
			return ToStatisticData(stats, mailman.GetMailboxManager(emailAddress, out mailboxManager) ? mailboxManager.Size : 0);
		}

		#endregion
		#region Settings

		public GlobalMailSettingsData GetGlobalMailSettings(string sessionStr)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			GlobalSettings settings = mailman.settings;
			GlobalMailSettingsData data = new GlobalMailSettingsData();
			// After the name-matched copy, the settings whose names or forms differ are set one by
			// one.
			CopyFields(settings, data);
			data.logLevel = settings.LogLevel;
			data.logFlushEveryLine = settings.LogFlushEveryLine;
			data.defaultMaxDomainUsers = settings.defaultMaxUsers;
			data.ipAccessList = ToIPAccessData(settings.ipAccessList);
			return data;
		}

		/// <summary>
		/// maxImapThreads, timeBetweenRetriesInMinutes and defaultIp have no server setting.
		/// </summary>
		public void SetGlobalMailSettings(string sessionStr, GlobalMailSettingsData globalSettings)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			GlobalSettings settings = mailman.settings;
			ArrayList ipAccessList = ToIPAccessList(globalSettings.ipAccessList);
			// The old name servers are saved before CopyFields overwrites them, so the comparison
			// below can see what changed.
			string dns1 = settings.dns1;
			string dns2 = settings.dns2;
			CopyFields(globalSettings, settings);
			settings.LogLevel = globalSettings.logLevel;
			settings.LogFlushEveryLine = globalSettings.logFlushEveryLine;
			settings.defaultMaxUsers = globalSettings.defaultMaxDomainUsers;
			// The existing list is emptied and refilled instead of replaced, so anything that
			// holds the same ArrayList sees the new entries.
			settings.ipAccessList.Clear();
			settings.ipAccessList.AddRange(ipAccessList);
			// A changed name server is resolved again.
			if (settings.dns1 != dns1)
				settings.ResolvedDns1 = settings.dns1;
			if (settings.dns2 != dns2)
				settings.ResolvedDns2 = settings.dns2;
			settings.Save();
		}

		public DomainSettingsData GetDomainSettings(string sessionStr, string domainName)
		{
			DomainSettings settings = FindDomain(sessionStr, domainName).settings;
			DomainSettingsData data = new DomainSettingsData();
			CopyFields(settings, data);
			data.requireSmtpAuthentication = settings.isSmtpAuthRequired;
			data.showStatsMenu = settings.showStatMenu;
			data.contentFilterRules = ToContentFilterRules(settings.contentFilters);
			data.ipAccessList = ToIPAccessData(settings.ipAccessList);
			ArrayList spamChecks = new ArrayList();
			// Each SpamFilter is flattened into the check's name and description plus the weight
			// the domain gives it.
			foreach (SpamFilter filter in settings.spamFilters)
				spamChecks.Add(new SpamCheckData(filter.check.name, filter.check.description, filter.weight));
			data.spamChecks = (SpamCheckData[])spamChecks.ToArray(typeof(SpamCheckData));
			return data;
		}

		/// <summary>
		/// A domain admin sets the catch-all, the list command address, content filters, IP
		/// access and spam checks of his domain; limits, menus, ports and the rest only the system
		/// admin.
		/// </summary>
		public void SetDomainSettings(string sessionStr, string domainName, DomainSettingsData settings)
		{
			Domain domain = FindDomain(sessionStr, domainName);
			string oldCommandAddress = domain.settings.listCommandAddress;
			ContentFilter[] contentFilters = ToContentFilters(settings.contentFilterRules);
			ArrayList ipAccessList = ToIPAccessList(settings.ipAccessList);
			// A new AccessManager is built from the submitted list: WhiteList entries are
			// whitelisted and every other type is blacklisted.
			AccessManager accessManager = new AccessManager();
			foreach (IPAccess access in ipAccessList)
				if (access.type == IPAccessType.WhiteList)
					accessManager.AddToWhiteList(access.ip);
				else
					accessManager.AddToBlackList(access.ip);
			ArrayList spamFilters = new ArrayList();
			// Each spam check is rebuilt from its name and description with the submitted weight.
			foreach (SpamCheckData check in settings.spamChecks)
				spamFilters.Add(new SpamFilter(new SpamCheck(check.Name, check.Description), check.Weight));

			// A system admin's data overwrites every field with a matching name plus the two
			// renamed ones. Otherwise only the catch-all and command address are taken.
			if (Sessions.Get(sessionStr).isSystemAdmin)
			{
				CopyFields(settings, domain.settings);
				domain.settings.isSmtpAuthRequired = settings.requireSmtpAuthentication;
				domain.settings.showStatMenu = settings.showStatsMenu;
			}
			else
			{
				domain.settings.catchAll = settings.catchAll;
				domain.settings.listCommandAddress = settings.listCommandAddress;
			}
			// The filters, access list, access manager and spam checks are set for both kinds of
			// caller.
			domain.settings.contentFilters = contentFilters;
			domain.settings.ipAccessList = ipAccessList;
			domain.settings.accessManager = accessManager;
			domain.settings.spamFilters = (SpamFilter[])spamFilters.ToArray(typeof(SpamFilter));
			domain.SaveSettings();
			// The hash gets both the new and the old address, so lookups of the command address
			// follow the change. It is also called when the address is unchanged.
			mailman.UpdateListCommandAddressHash(domain.name, domain.settings.listCommandAddress, oldCommandAddress);
		}

		public SpamCheckData[] GetAvailableSpamChecks(string sessionStr)
		{
			// Only a valid session is required, with no particular right.
			Sessions.Get(sessionStr);
			ArrayList list = new ArrayList();
			foreach (SpamCheck check in mailman.settings.SpamChecks)
				list.Add(new SpamCheckData(check.name, check.description, 0));
			return (SpamCheckData[])list.ToArray(typeof(SpamCheckData));
		}

		/// <summary>
		/// skipIntraDomainSpamCheck has no server setting.
		/// </summary>
		public SpamSettingsData GetGlobalSpamSettings(string sessionStr)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			SpamSettingsData data = new SpamSettingsData();
			data.timeOut = mailman.settings.spamCheckTimeout;
			data.reverseDnsEnabled = mailman.settings.spamCheckReverseDnsEnabled;
			data.verifySenderEnabled = mailman.settings.spamCheckVerifySenderEnabled;
			ArrayList list = new ArrayList();
			foreach (Ip4rLookup lookup in mailman.settings.spamIp4rLookups)
				list.Add(new SpamIp4rLookupData(lookup.name, lookup.description, lookup.lookupDomain));
			data.ip4rLookups = (SpamIp4rLookupData[])list.ToArray(typeof(SpamIp4rLookupData));
			return data;
		}

		public void SetGlobalSpamSettings(string sessionStr, SpamSettingsData spamSettingsData)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			ArrayList list = new ArrayList();
			foreach (SpamIp4rLookupData lookup in spamSettingsData.ip4rLookups)
				list.Add(new Ip4rLookup(lookup.name, lookup.domainLookup, lookup.description));
			mailman.settings.spamCheckTimeout = spamSettingsData.timeOut;
			mailman.settings.spamCheckReverseDnsEnabled = spamSettingsData.reverseDnsEnabled;
			mailman.settings.spamCheckVerifySenderEnabled = spamSettingsData.verifySenderEnabled;
			// The lookup array is replaced as a whole by the submitted one.
			mailman.settings.spamIp4rLookups = (Ip4rLookup[])list.ToArray(typeof(Ip4rLookup));
			mailman.settings.Save();
		}

		#endregion
		#region IP Access

		/// <summary>
		/// The access list of a server type; Delivery is the server-level list.
		/// </summary>
		private static ArrayList GetIPAccessList(ServerType serverType)
		{
			switch (serverType)
			{
				case ServerType.Smtp:	return mailman.settings.smtpIPAccessList;
				case ServerType.Imap:	return mailman.settings.imapIPAccessList;
				case ServerType.Pop:	return mailman.settings.popIPAccessList;
				default:				return mailman.settings.ipAccessList;
			}
		}

		private static AccessManager GetAccessManager(ServerType serverType)
		{
			switch (serverType)
			{
				case ServerType.Smtp:	return mailman.settings.smtpAccessManager;
				case ServerType.Imap:	return mailman.settings.imapAccessManager;
				case ServerType.Pop:	return mailman.settings.popAccessManager;
				default:				return mailman.settings.accessManager;
			}
		}

		/// <summary>
		/// The GlobalSettings field for a TemporaryIPBlockingData field: tempBlockPeriod at the
		/// server level (Delivery), smtpTempBlockPeriod for Smtp, and so on.
		/// </summary>
		private static FieldInfo GetTempBlockField(ServerType serverType, string name)
		{
			// A member name goes through unchanged at the server level, and is otherwise prefixed:
			// "tempBlockPeriod" for Smtp becomes "smtp" + "T" + "empBlockPeriod", which is
			// "smtpTempBlockPeriod". GetField returns null when no field has the built name.
			if (serverType != ServerType.Delivery)
				name = serverType.ToString().ToLower() + "T" + name.Substring(1);
			return typeof(GlobalSettings).GetField(name);
		}

		/// <summary>
		/// Replaces the list; saving the settings rebuilds the access managers from it.
		/// </summary>
		public void SetIpAccess(string sessionStr, IPAccessData[] ipAccessDataArr, ServerType serverType)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			ArrayList ipAccessList = ToIPAccessList(ipAccessDataArr);
			// The list is taken from the settings and emptied and refilled in place, so the
			// settings keep the same ArrayList object.
			GetIPAccessList(serverType).Clear();
			GetIPAccessList(serverType).AddRange(ipAccessList);
			mailman.settings.Save();
		}

		public IPAccessData[] GetIpAccess(string sessionStr, ServerType serverType)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			return ToIPAccessData(GetIPAccessList(serverType));
		}

		public void SetTemporaryIPBlocking(string sessionStr, ServerType serverType, TemporaryIPBlockingData tbd)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			// Every public field of the data object is written to the matching GlobalSettings
			// field for that server type.
			foreach (FieldInfo field in typeof(TemporaryIPBlockingData).GetFields())
				GetTempBlockField(serverType, field.Name).SetValue(mailman.settings, field.GetValue(tbd));
			mailman.settings.Save();
		}

		public TemporaryIPBlockingData GetTemporaryIPBlocking(string sessionStr, ServerType serverType)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			TemporaryIPBlockingData data = new TemporaryIPBlockingData();
			// The mirror of SetTemporaryIPBlocking, reading each matching field into a new data
			// object.
			foreach (FieldInfo field in typeof(TemporaryIPBlockingData).GetFields())
				field.SetValue(data, GetTempBlockField(serverType, field.Name).GetValue(mailman.settings));
			return data;
		}

		public void UnblockIP(string sessionStr, string IP, ServerType serverType)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			GetAccessManager(serverType).RemoveTemporaryIPBlock(IP);
		}

		/// <summary>
		/// The manager keeps no count per address; each is given the connection count that
		/// blocks.
		/// </summary>
		public IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr, ServerType serverType)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			AccessManager accessManager = GetAccessManager(serverType);
			ArrayList list = new ArrayList();
			foreach (string ip in accessManager.TemporaryBlockList)
				list.Add(new IpBlockInfo(ip, accessManager.ConnectionCounterThreshold));
			return (IpBlockInfo[])list.ToArray(typeof(IpBlockInfo));
		}

		/// <summary>
		/// For every server type.
		/// </summary>
		public IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr)
		{
			ArrayList list = new ArrayList();
			// Every ServerType member, Delivery included, is queried, and the system admin demand
			// runs again inside each call.
			foreach (ServerType serverType in Enum.GetValues(typeof(ServerType)))
				list.AddRange(GetCurrentlyBlockedIPs(sessionStr, serverType));
			return (IpBlockInfo[])list.ToArray(typeof(IpBlockInfo));
		}

		/// <summary>
		/// For every server type.
		/// </summary>
		public void UnblockIP(string sessionStr, string IP)
		{
			// The IP is removed from each server type's temporary block list; every inner call
			// demands system admin.
			foreach (ServerType serverType in Enum.GetValues(typeof(ServerType)))
				UnblockIP(sessionStr, IP, serverType);
		}

		#endregion
		#region System API Calls

		public string InitializeSession()
		{
			// The new session string is not logged in; Login receives it as initializationStr.
			return Sessions.Create().sessionStr;
		}

		/// <summary>
		/// The system admin's name, with the password as GlobalSettings stores it (encrypted);
		/// there is no key to hand out.
		/// </summary>
		public Credential GetCredentials()
		{
			// The first argument is empty, and the password is passed in the encrypted form the
			// settings keep.
			return new Credential("", mailman.settings.sysAdminUserName, mailman.settings.sysAdminPasswordEncrypted);
		}

		/// <summary>
		/// Sets the system admin's name and password, given the current ones and a valid licence
		/// key; false otherwise.
		/// </summary>
		public bool ChangeCredentials(string encryptedKey, byte[] currentName, byte[] currentPassword, byte[] newName, byte[] newPassword)
		{
			GlobalSettings settings = mailman.settings;
			// The key is checked first, so with an invalid key the current credentials are never
			// compared.
			if (!IsKeyValid(encryptedKey))
				return false;
			// The name is compared ignoring case and the password exactly. Both byte arrays are
			// decoded with Encoding.Default, the system's code page.
			if (string.Compare(Encoding.Default.GetString(currentName), settings.sysAdminUserName, true) != 0 || Encoding.Default.GetString(currentPassword) != settings.sysAdminPassword)
				return false;
			settings.sysAdminUserName = Encoding.Default.GetString(newName);
			settings.sysAdminPassword = Encoding.Default.GetString(newPassword);
			settings.Save();
			return true;
		}

		/// <summary>
		/// Name and password are text in the system code page. A failed login returns
		/// UserData.Empty.
		/// </summary>
		public UserData Login(string initializationStr, byte[] emailAddress, byte[] password)
		{
			User user = null;
			// A null session means the login failed. A session with no User belongs to the system
			// admin login.
			Sessions session = Sessions.Login(initializationStr, Encoding.Default.GetString(emailAddress), Encoding.Default.GetString(password), out user);
			if (session == null)
				return UserData.Empty;
			// Without a User, the result gets system admin flags and the session's email address
			// as its user name.
			UserData data = (user == null) ? new UserData(new SecurityFlagsData(true, false), "", "", session.emailAddress, "", "") : ToUserData(user, session.domainName);
			data.sessionStr = session.sessionStr;
			return data;
		}

		/// <summary>
		/// The licence library reads the key; it must be for the licence key stored in the
		/// settings.
		/// </summary>
		public bool IsKeyValid(string key)
		{
			try
			{
				// Constructing License can throw on a key it cannot read; the catch turns that,
				// and any other exception, into false.
				License license = new License(key);
				return license.LicenseKey == mailman.settings.licenseKey;
			}
			catch
			{
				return false;
			}
		}

		public bool IsSessionValid(string sessionStr)
		{
			try
			{
				// Only SessionTimeOutException from Sessions.Get gives false; any other exception
				// reaches the caller.
				Sessions.Get(sessionStr);
				return true;
			}
			catch (SessionTimeOutException)
			{
				return false;
			}
		}

		public SmtpKillItem[] GetSmtpKillItems(string sessionStr)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			ArrayList list = new ArrayList();
			foreach (KillListItem item in mailman.settings.killList)
				list.Add(new SmtpKillItem(item.CompareStr, (KillListCompareType)Enum.Parse(typeof(KillListCompareType), item.ComparisonType.ToString())));
			return (SmtpKillItem[])list.ToArray(typeof(SmtpKillItem));
		}

		/// <summary>
		/// Saving the settings rebuilds the kill list manager.
		/// </summary>
		public void SetSmtpKillItems(string sessionStr, SmtpKillItem[] items)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			ArrayList list = new ArrayList();
			foreach (SmtpKillItem item in items)
				list.Add(new KillListItem(item.SearchString, item.CompareType.ToString()));
			mailman.settings.killList = (KillListItem[])list.ToArray(typeof(KillListItem));
			mailman.settings.Save();
		}

		/// <summary>
		/// The DomainSettings field a global update sets.
		/// </summary>
		private static FieldInfo GetGlobalUpdateField(GlobalUpdateFieldType fieldType)
		{
			// The field name is the enum member's name with its first letter lowercased. The two
			// members whose field is spelled differently are renamed first:
			// IsSmtpAuthenticationRequired gives isSmtpAuthRequired, AlternateSmtpPort gives
			// altSmtpPort.
			string name = fieldType.ToString();
			if (fieldType == GlobalUpdateFieldType.IsSmtpAuthenticationRequired)
				name = "isSmtpAuthRequired";
			else if (fieldType == GlobalUpdateFieldType.AlternateSmtpPort)
				name = "altSmtpPort";
			return typeof(DomainSettings).GetField(char.ToLower(name[0]) + name.Substring(1));
		}

		public GlobalUpdateField[] ListGlobalUpdateFields(string sessionStr)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			ArrayList list = new ArrayList();
			foreach (GlobalUpdateFieldType fieldType in Enum.GetValues(typeof(GlobalUpdateFieldType)))
			{
				GlobalUpdateField field = new GlobalUpdateField();
				field.name = fieldType.ToString();
				field.type = GetGlobalUpdateField(fieldType).FieldType.Name;
				// The default shown to the client is the value in DomainSettings.defaultSettings,
				// turned into text.
				field.defaultValue = GetGlobalUpdateField(fieldType).GetValue(DomainSettings.defaultSettings).ToString();
				list.Add(field);
			}
			return (GlobalUpdateField[])list.ToArray(typeof(GlobalUpdateField));
		}

		/// <summary>
		/// Starts setting the items on every domain, one domain after another on a thread of its
		/// own; GetGlobalUpdateStatus follows it.
		/// </summary>
		public void UpdateAllDomainSettings(string sessionStr, GlobalUpdate[] updateItems)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			ArrayList domains = mailman.DomainsArr;
			// The fields are resolved once, before the thread starts, and shared by every domain
			// it updates.
			FieldInfo[] fields = new FieldInfo[updateItems.Length];
			for (int i = 0; i < updateItems.Length; i++)
				fields[i] = GetGlobalUpdateField(updateItems[i].field);
			lock (globalUpdateLockObj)
			{
				// The test and the new status happen under one lock, so a second call during a
				// running update throws instead of starting a parallel one.
				if (globalUpdateStatus.isRunning)
					throw new Exception("A global update is already running.");
				globalUpdateStatus = new GlobalUpdateStatus(true, domains.Count, 0);
			}
			// The thread works on this captured status object, not on the static field.
			GlobalUpdateStatus status = globalUpdateStatus;
			new Thread(delegate()
			{
				try
				{
					foreach (Domain domain in domains)
					{
						string oldCommandAddress = domain.settings.listCommandAddress;
						for (int i = 0; i < fields.Length; i++)
							fields[i].SetValue(domain.settings, fields[i].FieldType == typeof(int) ? (object)updateItems[i].intValue : fields[i].FieldType == typeof(bool) ? (object)updateItems[i].boolValue : updateItems[i].strValue);
						domain.SaveSettings();
						// The command address hash is updated for each domain right after its
						// save, in case the update changed the list command address.
						mailman.UpdateListCommandAddressHash(domain.name, domain.settings.listCommandAddress, oldCommandAddress);
						// finishedCount rises by one per saved domain, up to domains.Count, which
						// is how a GetGlobalUpdateStatus caller follows progress.
						status.finishedCount++;
					}
				}
				finally
				{
					// isRunning is cleared even when a domain throws, so a later update can start;
					// domains after the failing one are left unchanged.
					status.isRunning = false;
				}
			}).Start();
		}

		public GlobalUpdateStatus GetGlobalUpdateStatus(string sessionStr)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			return globalUpdateStatus;
		}

		#region Skins

		public SkinSettingsData GetSkinSettings(string domainName)
		{
			SkinSettingsData data = new SkinSettingsData();
			// Every public GlobalSettings field whose name matches a field of the skin data is
			// copied; domainName does not affect the result.
			CopyFields(mailman.settings, data);
			return data;
		}

		#endregion
		#region Mailing Lists

		public string[] GetMailListSubscribers(string sessionStr, string listAddress)
		{
			return FindList(sessionStr, listAddress).GetSubscribers();
		}

		public void SetMailListSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			FindList(sessionStr, listAddress).SetSubscribers(subscribers);
		}

		public void AddMailListSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			FindList(sessionStr, listAddress).AddSubscribers(subscribers);
		}

		public void RemoveMailListSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			FindList(sessionStr, listAddress).RemoveSubscribers(subscribers);
		}

		public string[] GetMailListDigestSubscribers(string sessionStr, string listAddress)
		{
			return FindList(sessionStr, listAddress).GetDigestSubscribers();
		}

		public void SetMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			FindList(sessionStr, listAddress).SetDigestSubscribers(subscribers);
		}

		public void AddMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			FindList(sessionStr, listAddress).AddDigestSubscribers(subscribers);
		}

		public void RemoveMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			FindList(sessionStr, listAddress).RemoveDigestSubscribers(subscribers);
		}

		public void AddMailList(string sessionStr, string domainName, string listName, string moderator, string description)
		{
			Domain domain = FindDomain(sessionStr, domainName);
			if (domain.MailingListCount >= domain.settings.maxLists)
				throw new DomainLimitExceededException();
			if (!mailman.AddList(domain.name, listName, moderator, description))
				throw new Exception(string.Format("The mailing list {0} could not be added.", listName));
		}

		public void DeleteMailList(string sessionStr, string listAddress)
		{
			List list = FindList(sessionStr, listAddress);
			// FindList has already checked rights and existence; the list is then removed through
			// its domain by its bare name.
			FindDomain(sessionStr, listAddress.Split('@')[1]).DeleteList(list.name);
		}

		/// <summary>
		/// MailListPostOptions and PostPermissionType name the same three choices differently.
		/// </summary>
		public MailListBaseSettings GetMailListMainSettings(string sessionStr, string listAddress)
		{
			List list = FindList(sessionStr, listAddress);
			MailListBaseSettings data = new MailListBaseSettings();
			// postingPermissions is skipped because its two enums name the same choices
			// differently, so CopyFields cannot map it.
			CopyFields(list.settings, data, "postingPermissions");
			// Anyone keeps its name, and any other member X is parsed as "XOnly".
			data.postingPermissions = (MailListPostOptions)Enum.Parse(typeof(MailListPostOptions), list.settings.postingPermissions + (list.settings.postingPermissions == PostPermissionType.Anyone ? "" : "Only"));
			data.moderator = list.moderator;
			data.description = list.description;
			return data;
		}

		public void SetMailListMainSettings(string sessionStr, string listAddress, MailListBaseSettings settings)
		{
			List list = FindList(sessionStr, listAddress);
			CopyFields(settings, list.settings, "postingPermissions");
			// The reverse mapping: "Only" is removed from the member name before parsing, so
			// "XOnly" becomes X.
			list.settings.postingPermissions = (PostPermissionType)Enum.Parse(typeof(PostPermissionType), settings.postingPermissions.ToString().Replace("Only", ""));
			list.moderator = settings.moderator;
			list.description = settings.description;
			list.Save();
		}

		/// <summary>
		/// digestSize is the size of the pending digest, as the digest processor measures it.
		/// </summary>
		public MailListDigestSettings GetMailListDigestSettings(string sessionStr, string listAddress)
		{
			MailListDigestSettings data = new MailListDigestSettings();
			CopyFields(FindList(sessionStr, listAddress).digestSettings, data);
			// The digest processor is built with null and used only to measure the pending digest
			// of this list address.
			data.digestSize = new ListDigestProcessor(null).GetDigestSize(listAddress);
			return data;
		}

		public void SetMailListDigestSettings(string sessionStr, string listAddress, MailListDigestSettings settings)
		{
			List list = FindList(sessionStr, listAddress);
			CopyFields(settings, list.digestSettings);
			list.Save();
		}

		public MailListListingItem[] GetMailListNames(string sessionStr, string domainName)
		{
			ArrayList items = new ArrayList();
			// An empty filter lists all of the domain's mailing lists.
			foreach (List list in FindDomain(sessionStr, domainName).ListMailingLists(""))
				items.Add(new MailListListingItem(list.name, list.description, list.moderator));
			return (MailListListingItem[])items.ToArray(typeof(MailListListingItem));
		}

		public void SetMailListFile(string sessionStr, string listAddress, MailListFileType fileType, string text)
		{
			// The file type crosses between enums by member name, case-sensitively.
			FindList(sessionStr, listAddress).SetFileText((ListFileType)Enum.Parse(typeof(ListFileType), fileType.ToString()), text);
		}

		public string GetMailListFile(string sessionStr, string listAddress, MailListFileType fileType)
		{
			return FindList(sessionStr, listAddress).GetFileText((ListFileType)Enum.Parse(typeof(ListFileType), fileType.ToString()));
		}

		public string[] GetMailListPosterList(string sessionStr, string listAddress)
		{
			return FindList(sessionStr, listAddress).posterList;
		}

		public void SetMailListPosterList(string sessionStr, string listAddress, string[] posterList)
		{
			List list = FindList(sessionStr, listAddress);
			// The client's array replaces the poster list as a whole and is saved right away.
			list.posterList = posterList;
			list.Save();
		}

		public string[] GetMailListKillList(string sessionStr, string listAddress)
		{
			return FindList(sessionStr, listAddress).killList;
		}

		public void SetMailListKillList(string sessionStr, string listAddress, string[] killList)
		{
			List list = FindList(sessionStr, listAddress);
			// As with the poster list, the whole array is replaced and saved.
			list.killList = killList;
			list.Save();
		}

		#endregion
		#region Public Folder

		public MailboxInformation GetMailboxInformation(string sessionStr, string email)
		{
			MailboxManager mailboxManager = null;
			// Mailbox access is demanded first. A user whose mailbox manager cannot be found gets
			// an exception instead of size 0.
			Sessions.Get(sessionStr).DemandUser(email);
			if (!mailman.GetMailboxManager(email, out mailboxManager))
				throw new Exception(string.Format("The mailbox {0} does not exist.", email));
			MailboxInformation information = new MailboxInformation();
			// Only the size in bytes is filled in.
			information.SizeInBytes = mailboxManager.Size;
			return information;
		}

		#endregion

		#endregion
	}
}
