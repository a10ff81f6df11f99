/*
 * Tests the administration side of RemoteMail and the spool view of RemoteSpool against the
 * running program. Most tests log in as system admin through AdminLogin, make a fresh domain with
 * NewDomain, change something through RemoteMail and read it back from the data set files through
 * DataManager, from the live Mailman objects or through another call. Tests that change global
 * settings save the current values first and write them back in finally, because the Mailman
 * settings object is shared by every test in the process. Waits on background work, such as global
 * updates and spool loading, are short polling loops with a fixed limit.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Remoting;
using EvbeDex.ZallaLio.Service;

namespace EvbeDex.ZallaLio.Tests
{
	/// <summary>
	/// The remoting host: RemoteMail and RemoteSpool against the program's Mail and Spool objects
	/// on 127.0.0.1, each group written through one call and read back through the files or
	/// another call.
	/// </summary>
	[Collection("program")]
	public class RemotingTests
	{
		/// <summary>
		/// The one Mailman of the program; its settings are changed and restored by several tests.
		/// </summary>
		private static readonly Mailman mailman = Mailman.Get();
		/// <summary>
		/// First day of the current month, the start for stat searches over traffic that is logged
		/// now.
		/// </summary>
		private static readonly DateTime monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

		public RemotingTests()
		{
			// Both clients connect before each test, since xUnit builds a new instance for each
			// one.
			RemoteMail.Connect("127.0.0.1");
			RemoteSpool.Connect("127.0.0.1");
		}

		/// <summary>
		/// Login takes names and passwords as bytes in Encoding.Default.
		/// </summary>
		private static byte[] B(string text) { return Encoding.Default.GetBytes(text); }

		/// <summary>
		/// Logs in as the system admin under test credentials, then puts the real ones back.
		/// </summary>
		private static UserData AdminLogin(string initializationStr)
		{
			GlobalSettings settings = mailman.settings;
			string name = settings.sysAdminUserName, password = settings.sysAdminPassword;
			// The system admin login is swapped for known test values. The name is sent as
			// RemoteAdmin, which shows it is matched without case while the password is matched
			// exactly. The finally puts the real values back even when Login throws.
			settings.sysAdminUserName = "remoteadmin";
			settings.sysAdminPassword = "Adm1n!";
			try { return RemoteMail.Login(initializationStr, B("RemoteAdmin"), B("Adm1n!")); }
			finally { settings.sysAdminUserName = name; settings.sysAdminPassword = password; }
		}

		private static string Admin() { return AdminLogin("").sessionStr; }

		/// <summary>
		/// A fresh domain with user bob (password pw), flagged as given.
		/// </summary>
		private static Domain NewDomain(string admin, string name, bool bobIsDomainAdmin)
		{
			Domain domain;
			if (mailman.GetDomain(name, out domain))
				RemoteMail.DeleteDomain(admin, name, true);
			RemoteMail.AddDomain(admin, new DomainData(name));
			// The second SecurityFlagsData flag makes bob a domain admin; the same form sets ann
			// to domainAdmin in UsersAreAddedUpdatedAndDeleted.
			RemoteMail.AddUser(admin, name, new UserData(new SecurityFlagsData(false, bobIsDomainAdmin), "Bob", "Smith", "bob", name, "pw"));
			Assert.True(mailman.GetDomain(name, out domain));
			return domain;
		}

		private static string Login(string email, string password)
		{
			return RemoteMail.Login("", B(email), B(password)).sessionStr;
		}

		[Fact]
		public void LoginChecksPasswordsAndSessionsExpire()
		{
			UserData admin = AdminLogin("");
			Assert.Equal("SystemAdmin", admin.GetRoleString());
			Assert.True(RemoteMail.IsSessionValid(admin.sessionStr));
			NewDomain(admin.sessionStr, "rt-login.local", false);

			// The same user keeps his session string; another one gets a new one.
			UserData bob = RemoteMail.Login("", B("bob@rt-login.local"), B("pw"));
			Assert.Equal("bob@rt-login.local", bob.EmailAddress);
			Assert.Equal("User", bob.GetRoleString());
			// Logging in again with his own session string and an upper-case address returns the
			// same session.
			Assert.Equal(bob.sessionStr, RemoteMail.Login(bob.sessionStr, B("BOB@rt-login.local"), B("pw")).sessionStr);
			Assert.NotEqual(bob.sessionStr, AdminLogin(bob.sessionStr).sessionStr);
			// The password differs only in case and is refused, which comes back as UserData.Empty
			// rather than as an exception.
			Assert.True(RemoteMail.Login("", B("bob@rt-login.local"), B("PW")) == UserData.Empty);
			// AdminLogin has put the real credentials back, so the test ones no longer work.
			Assert.True(RemoteMail.Login("", B("remoteadmin"), B("Adm1n!")) == UserData.Empty);

			// A bare session is valid but may do nothing; unknown and idle sessions are refused.
			string bare = RemoteMail.InitializeSession();
			Assert.True(RemoteMail.IsSessionValid(bare));
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.GetGlobalMailSettings(bare));
			Assert.False(RemoteMail.IsSessionValid("no-such-session"));
			Assert.Throws<SessionTimeOutException>(() => RemoteMail.ListDomains("no-such-session"));
			TimeSpan timeout = Sessions.idleTimeout;
			// With a zero idle timeout, 20 ms of idling is enough to expire bob's session. The
			// timeout is put back in finally.
			Sessions.idleTimeout = TimeSpan.Zero;
			try
			{
				Thread.Sleep(20);
				Assert.False(RemoteMail.IsSessionValid(bob.sessionStr));
			}
			finally { Sessions.idleTimeout = timeout; }
			// The expired session stays refused after the timeout is put back.
			Assert.Throws<SessionTimeOutException>(() => RemoteMail.GetUser(bob.sessionStr, "bob@rt-login.local"));

			// The credentials stay behind the licence check, which the stand-in refuses.
			Assert.Equal(mailman.settings.sysAdminUserName, RemoteMail.GetCredentials().name);
			// The key is not accepted, so ChangeCredentials returns false and leaves the admin
			// name unchanged.
			Assert.False(RemoteMail.IsKeyValid("ABCDkey"));
			Assert.False(RemoteMail.ChangeCredentials("ABCDkey", B(mailman.settings.sysAdminUserName), B(mailman.settings.sysAdminPassword), B("x"), B("y")));
			Assert.NotEqual("x", mailman.settings.sysAdminUserName);
		}

		[Fact]
		public void DomainsAreAddedRenamedAliasedAndDeleted()
		{
			string admin = Admin();
			Domain domain;
			// A domain already named rt-domains2.local would block the rename below, so it is
			// deleted first.
			if (mailman.GetDomain("rt-domains2.local", out domain))
				RemoteMail.DeleteDomain(admin, "rt-domains2.local", true);
			domain = NewDomain(admin, "rt-domains.local", false);
			Assert.Equal(mailman.settings.rootMailPath, RemoteMail.GetDefaultDomainPath(admin, "rt-domains.local"));
			// The filter matches part of the name: t-domains finds rt-domains.local.
			Assert.Equal(new[] { "rt-domains.local" }, Array.ConvertAll(RemoteMail.ListDomains(admin, "t-domains"), d => d.name));

			RemoteMail.UpdateDomain(admin, "rt-domains.local", new DomainData("rt-domains.local", "Default") { IsEnabled = false });
			// Disabling is written to domainConfig.xml, and the rename carries both the flag and
			// the users over.
			Assert.False(DataManager.GetDomainConfigDataSet(domain.Path).DomainConfig[0].isEnabled);
			RemoteMail.RenameDomain(admin, "rt-domains.local", "rt-domains2.local");
			Assert.False(RemoteMail.GetDomain(admin, "rt-domains2.local").IsEnabled);
			Assert.Equal("bob", RemoteMail.ListUsers(admin, "rt-domains2.local", "b")[0].userName);

			// With checkMx, only a name whose mail exchanger resolves to the domain's server.
			string zone = Path.GetTempFileName();
			File.WriteAllText(zone, "rt-mx-alias.local MX 10 127.0.0.1\n");
			Environment.SetEnvironmentVariable("ZALLALIO_DNS_ZONE", zone);
			Domain renamed;
			Assert.True(mailman.GetDomain("rt-domains2.local", out renamed));
			// The domain's serverIP is set to that address, so with checkMx only rt-mx-alias.local
			// passes; rt-alias.local has no record and throws.
			renamed.settings.serverIP = "127.0.0.1";
			Assert.Throws<Exception>(() => RemoteMail.AddDomainAlias(admin, "rt-alias.local", "rt-domains2.local", true));
			RemoteMail.AddDomainAlias(admin, "rt-mx-alias.local", "rt-domains2.local", true);
			RemoteMail.DeleteDomainAlias(admin, "rt-mx-alias.local");
			// With the variable cleared and the file gone, the alias is added with checkMx off.
			Environment.SetEnvironmentVariable("ZALLALIO_DNS_ZONE", null);
			File.Delete(zone);
			RemoteMail.AddDomainAlias(admin, "rt-alias.local", "rt-domains2.local", false);
			Assert.Equal("rt-alias.local", RemoteMail.GetDomainAliases(admin, "rt-domains2.local")[0].Name);
			// Looking up the alias name returns the domain it points to.
			Assert.Equal("rt-domains2.local", RemoteMail.GetDomain(admin, "rt-alias.local").name);
			RemoteMail.DeleteDomainAlias(admin, "rt-alias.local");
			Assert.Empty(RemoteMail.GetDomainAliases(admin, "rt-domains2.local"));

			// Deleting without the files removes the domain and its settings, not its mailboxes.
			RemoteMail.ReloadDomain(admin, "rt-domains2.local");
			// Passing false removes the domain from the list and its domainConfig.xml, but its
			// Users folder stays. The test deletes the folder itself afterwards.
			RemoteMail.DeleteDomain(admin, "rt-domains2.local", false);
			Assert.Empty(RemoteMail.ListDomains(admin, "rt-domains2"));
			Assert.True(Directory.Exists(Path.Combine(domain.Path, "Users")));
			Assert.False(File.Exists(Path.Combine(domain.Path, "domainConfig.xml")));
			Directory.Delete(domain.Path, true);
		}

		[Fact]
		public void UsersAreAddedUpdatedAndDeleted()
		{
			string admin = Admin();
			Domain domain = NewDomain(admin, "rt-users.local", false);
			// BOB clashes with bob, so user names are compared without case. The full name picks
			// the Remoting NameInUseException.
			Assert.Throws<EvbeDex.ZallaLio.Remoting.NameInUseException>(() => RemoteMail.AddUser(admin, "rt-users.local", new UserData(new SecurityFlagsData(), "B", "S", "BOB", "", "x")));
			RemoteMail.AddUser(admin, "rt-users.local", new UserData(new SecurityFlagsData(), "Ann", "Lee", "ann", "", "a1"));
			// Users are listed in name order, ann before bob.
			Assert.Equal(new[] { "ann", "bob" }, Array.ConvertAll(RemoteMail.ListUsers(admin, "rt-users.local"), u => u.userName));

			string bob = Login("bob@rt-users.local", "pw");
			// bob changes his own names with an empty password field. SetPassword with old
			// password pw succeeds below, so the password was left unchanged.
			RemoteMail.UpdateUser(bob, "bob@rt-users.local", new UserData(new SecurityFlagsData(), "Robert", "Smyth", "bob", "", ""));
			Assert.Equal("Robert", DataManager.GetUserDataSet(domain.GetUserDirectory("bob")).UserConfig[0].firstName);
			Assert.Equal("Smyth", RemoteMail.GetUser(admin, "bob@rt-users.local").lastName);
			// A user must give the right old password. The admin in the next lines sets ann's with
			// an empty one.
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.SetPassword(bob, "bob@rt-users.local", "wrong", "pw2"));
			RemoteMail.SetPassword(bob, "bob@rt-users.local", "pw", "pw2");
			RemoteMail.SetPassword(admin, "ann@rt-users.local", "", "a2");
			Assert.Equal("bob@rt-users.local", RemoteMail.Login("", B("bob@rt-users.local"), B("pw2")).EmailAddress);
			Assert.Equal("ann@rt-users.local", RemoteMail.Login("", B("ann@rt-users.local"), B("a2")).EmailAddress);

			RemoteMail.SetSecurityLevel(admin, "ann@rt-users.local", new SecurityFlagsData(false, true));
			// The security level is stored in the user file as the string domainAdmin.
			Assert.Equal("domainAdmin", DataManager.GetUserDataSet(domain.GetUserDirectory("ann")).UserConfig[0].securityLevel);
			RemoteMail.SetPrimaryDomainAdmin(admin, "rt-users.local", "ann");
			Assert.True(RemoteMail.GetPrimaryDomainAdmin(admin, "rt-users.local").securityFlags.IsDomainAdmin);
			// bob has no mail, so his mailbox size is zero.
			Assert.Equal(0, RemoteMail.GetMailboxInformation(bob, "bob@rt-users.local").SizeInBytes);

			RemoteMail.DeleteUser(admin, "rt-users.local", "bob");
			// DeleteUser removes the user's folder, and a later GetUser throws.
			Assert.False(Directory.Exists(domain.GetUserDirectory("bob")));
			Assert.Throws<Exception>(() => RemoteMail.GetUser(admin, "bob@rt-users.local"));
		}

		[Fact]
		public void DomainAdminAndUserAreRefusedOutsideTheirRights()
		{
			string admin = Admin();
			// bob is domain admin of rt-own.local only; rt-other.local has its own bob, a plain
			// user.
			NewDomain(admin, "rt-own.local", true);
			NewDomain(admin, "rt-other.local", false);
			RemoteMail.AddUser(admin, "rt-own.local", new UserData(new SecurityFlagsData(), "Ann", "Lee", "ann", "", "a1"));
			string domainAdmin = Login("bob@rt-own.local", "pw");
			string ann = Login("ann@rt-own.local", "a1");

			// His own domain he runs, without old passwords; the other one he cannot touch.
			RemoteMail.SetPassword(domainAdmin, "ann@rt-own.local", "", "a2");
			Assert.Single(RemoteMail.ListUsers(domainAdmin, "rt-own.local", "an"));
			// He sees only his own domain in the domain list.
			Assert.Equal(new[] { "rt-own.local" }, Array.ConvertAll(RemoteMail.ListDomains(domainAdmin), d => d.name));
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.ListUsers(domainAdmin, "rt-other.local"));
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.AddUser(domainAdmin, "rt-other.local", new UserData(new SecurityFlagsData(), "E", "F", "eve", "", "e")));
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.GetForwardList(domainAdmin, "bob@rt-other.local"));
			// Changing security levels is refused to him, even within his own domain.
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.SetSecurityLevel(domainAdmin, "ann@rt-own.local", new SecurityFlagsData(true, false)));
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.AddDomain(domainAdmin, new DomainData("rt-new.local")));

			// A user has his own mailbox only.
			Assert.Equal("ann", RemoteMail.GetUser(ann, "ann@rt-own.local").userName);
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.GetUser(ann, "bob@rt-own.local"));
			Assert.Throws<UnauthorizedAccessException>(() => RemoteMail.ListUsers(ann, "rt-own.local"));
		}

		[Fact]
		public void ForwardsAliasesSettingsAndAddressBookAreKept()
		{
			string admin = Admin();
			Domain domain = NewDomain(admin, "rt-user-settings.local", false);
			string bob = Login("bob@rt-user-settings.local", "pw");
			string userDir = domain.GetUserDirectory("bob");

			// The forward list and its DeleteOnForward flag are stored in the user's data set, one
			// address per ForwardList row.
			RemoteMail.SetForwardList(bob, "bob@rt-user-settings.local", new MailboxForwardList(new[] { "x@remote.local" }, true));
			Assert.Equal("x@remote.local", DataManager.GetUserDataSet(userDir).ForwardList.Rows[0]["address"]);
			Assert.True(RemoteMail.GetForwardList(bob, "bob@rt-user-settings.local").DeleteOnForward);

			RemoteMail.AddAlias(admin, "rt-user-settings.local", new AliasData("info", new ArrayList { "bob@rt-user-settings.local" }));
			// UpdateAlias replaces the list, leaving two addresses. The lookup as INFO shows alias
			// names match without case.
			RemoteMail.UpdateAlias(admin, "rt-user-settings.local", new AliasData("info", new ArrayList { "a@x.local", "b@x.local" }));
			Assert.Equal(2, RemoteMail.GetAlias(admin, "rt-user-settings.local", "INFO").aliasList.Count);
			Assert.Equal(2, DataManager.GetAliasDataSet(domain.GetAliasDirectory("info")).Address.Rows.Count);
			Assert.Equal("info", ((AliasData)RemoteMail.ListAliass(admin, "rt-user-settings.local")[0]).name);
			RemoteMail.DeleteAlias(admin, "rt-user-settings.local", "info");
			Assert.Empty(RemoteMail.ListAliass(admin, "rt-user-settings.local"));

			// String and enum settings map by name; the filter's action keeps its meaning.
			UserMailSettingsData settings = RemoteMail.GetUsersMailSettings(bob, "bob@rt-user-settings.local");
			// INTERNALDATE is the sort setting of a new user.
			Assert.Equal("INTERNALDATE", settings.sortBy);
			settings.sortBy = "SUBJECT";
			settings.headerDisplay = "FULL";
			settings.isEnabled = false;
			// The rule is built from its pipe-separated form, whose action MoveToFolder must come
			// back as the same enum value.
			settings.contentFilterRules = new[] { ContentFilterRule.FromHash("spam|Subject|Contains|MoveToFolder|Junk|-1") };
			RemoteMail.SetUsersMailSettings(bob, "bob@rt-user-settings.local", settings);
			User user;
			Assert.True(mailman.GetUser("bob@rt-user-settings.local", out user));
			// SUBJECT maps by name to MessageSortingOptions.Subject.
			Assert.Equal(MessageSortingOptions.Subject, user.Settings.sortBy);
			Assert.Equal(ContentFilterActionType.MoveToFolder, user.Settings.contentFilters[0].action.type);
			// isEnabled was sent as false in bob's own call, yet it stays true.
			Assert.True(user.Settings.isEnabled);
			Assert.Equal("FULL", RemoteMail.GetUsersMailSettings(admin, "bob@rt-user-settings.local").headerDisplay);
			settings.maxSize = 5;
			// The admin sets maxSize 5, which lands in the file as maxMailboxSize and reads back
			// as 5.
			RemoteMail.SetUsersMailSettings(admin, "bob@rt-user-settings.local", settings);
			Assert.Equal(5, DataManager.GetUserDataSet(userDir).UserConfig[0].maxMailboxSize);
			Assert.Equal(5, RemoteMail.GetUsersMailSettings(bob, "bob@rt-user-settings.local").maxSize);

			RemoteMail.SetUsersAutoResponseSettings(bob, "bob@rt-user-settings.local", new UserAutoResponseData(true, "Away", "Back soon", AutoResponseRestrictionType.None));
			// The restriction type is stored by name.
			Assert.Equal("None", DataManager.GetUserDataSet(userDir).AutoResponders[0].restriction);
			Assert.Equal("Back soon", RemoteMail.GetUsersAutoResponseSettings(bob, "bob@rt-user-settings.local").Body);

			// Emil has no email and Dora no rating.
			RemoteMail.SetAddressBook(bob, "bob@rt-user-settings.local", new[] {
				new ContactData { firstName = "Carl", email = "carl@x.local", favoriteRating = 5 },
				new ContactData { firstName = "Dora", email = "dora@x.local" },
				new ContactData { firstName = "Emil", favoriteRating = 1 } });
			Assert.True(File.Exists(Path.Combine(userDir, "addressBook.xml")));
			ContactData[] book = RemoteMail.GetAddressBook(bob, "bob@rt-user-settings.local");
			Assert.Equal(new[] { "Carl", "Dora", "Emil" }, Array.ConvertAll(book, c => c.firstName));
			// A contact gets a non-empty guid when it is saved.
			Assert.NotEqual("", book[1].guid);
			// Favorites come ordered with rating 1 before rating 5; Dora, with no rating set, is
			// left out.
			Assert.Equal(new[] { "Emil", "Carl" }, Array.ConvertAll(RemoteMail.GetAddressBookFavorites(bob, "bob@rt-user-settings.local"), c => c.firstName));
		}

		[Fact]
		public void StatisticsAreReadFromTheTrafficFiles()
		{
			string admin = Admin();
			Domain domain = NewDomain(admin, "rt-stats.local", false);
			// bob, a user, is logged with 300 bytes received; gone, who is no user of the domain,
			// with 200 bytes sent.
			domain.LogMessageTraffic("bob@rt-stats.local", 300, true, 1);
			domain.LogMessageTraffic("gone@rt-stats.local", 200, false, 1);
			// WriteStats writes the traffic files that the stat searches read.
			domain.WriteStats();
			// The end is an hour ahead, so entries logged just now fall inside the range.
			DateTime end = DateTime.Now.AddHours(1);

			StatisticData total = RemoteMail.DomainStatSearch(admin, "rt-stats.local", monthStart, end);
			Assert.Equal(300, total.BytesReceived);
			Assert.Equal(1, total.MessagesSent);
			StatisticUserData bob = (StatisticUserData)RemoteMail.DomainStatSearchByUser(admin, "rt-stats.local", monthStart, end)[0];
			Assert.Equal("bob@rt-stats.local", bob.email);
			Assert.Equal(1, bob.statData.MessagesReceived);
			// Addresses that are not users of the domain are reported by DomainStatSearchByOther.
			Assert.Equal("gone@rt-stats.local", ((StatisticUserData)RemoteMail.DomainStatSearchByOther(admin, "rt-stats.local", monthStart, end)[0]).email);
			Assert.Empty(RemoteMail.DomainStatSearchByAlias(admin, "rt-stats.local", monthStart, end));
			ArrayList byType = RemoteMail.DomainStatSearchByUserType(admin, "rt-stats.local", monthStart, end);
			// The by-type list is indexed by UserType; the None entry holds gone's 200 bytes.
			Assert.Equal(200, ((StatisticUserData)byType[(int)UserType.None]).statData.BytesSent);
			Assert.Equal(300, RemoteMail.StatSearch(Login("bob@rt-stats.local", "pw"), "bob@rt-stats.local", monthStart, end).BytesReceived);
			// Every domain is reported, but only this domain's figure is checked.
			foreach (DomainStatistics stats in RemoteMail.SystemStatSearchByDomain(admin, monthStart, end))
				if (stats.Name == "rt-stats.local")
					Assert.Equal(300, stats.StatData.BytesReceived);
		}

		[Fact]
		public void GlobalDomainSkinAndSpamSettingsAreSaved()
		{
			string admin = Admin();
			Domain domain = NewDomain(admin, "rt-settings.local", false);
			// Saved before any change, so finally can put back the global and spam settings.
			GlobalMailSettingsData saved = RemoteMail.GetGlobalMailSettings(admin);
			SpamSettingsData savedSpam = RemoteMail.GetGlobalSpamSettings(admin);
			try
			{
				GlobalMailSettingsData changed = RemoteMail.GetGlobalMailSettings(admin);
				changed.smtpHelloMessage = "rt hello";
				// The full name picks the Remoting VirusActionOption; the file stores its name,
				// Delete.
				changed.virusAction = EvbeDex.ZallaLio.Remoting.VirusActionOption.Delete;
				changed.defaultMaxDomainUsers = 77;
				RemoteMail.SetGlobalMailSettings(admin, changed);
				Assert.Equal("rt hello", DataManager.GetGlobalSettingsData().MailConfig[0].smtpHelloMessage);
				Assert.Equal("Delete", DataManager.GetGlobalSettingsData().MailConfig[0].virusAction);
				Assert.Equal(77, RemoteMail.GetGlobalMailSettings(admin).defaultMaxDomainUsers);

				SpamSettingsData spam = RemoteMail.GetGlobalSpamSettings(admin);
				spam.reverseDnsEnabled = true;
				spam.ip4rLookups = new[] { new SpamIp4rLookupData("RT list", "test list", "rbl.rt.local") };
				RemoteMail.SetGlobalSpamSettings(admin, spam);
				Assert.Equal("rbl.rt.local", RemoteMail.GetGlobalSpamSettings(admin).ip4rLookups[0].domainLookup);
				Assert.Contains("RT list", Array.ConvertAll(RemoteMail.GetAvailableSpamChecks(admin), c => c.Name));
			}
			finally
			{
				RemoteMail.SetGlobalMailSettings(admin, saved);
				RemoteMail.SetGlobalSpamSettings(admin, savedSpam);
			}
			// After the restore, the live settings match the saved ones.
			Assert.Equal(saved.smtpHelloMessage, mailman.settings.smtpHelloMessage);
			// GetSkinSettings takes a domain name and no session.
			Assert.Equal(mailman.settings.defaultSkin, RemoteMail.GetSkinSettings("rt-settings.local").defaultSkin);

			DomainSettingsData settings = RemoteMail.GetDomainSettings(admin, "rt-settings.local");
			settings.catchAll = "bob";
			settings.maxRecipients = 7;
			settings.showStatsMenu = false;
			settings.contentFilterRules = new[] { ContentFilterRule.FromHash("x|FromAddress|EndsWith|DeleteMessage||-1") };
			settings.ipAccessList = new[] { new IPAccessData("192.0.2.5", IPAccessDataType.BlackList) };
			settings.spamChecks = new[] { new SpamCheckData("Reverse Dns Lookup", 4) };
			RemoteMail.SetDomainSettings(admin, "rt-settings.local", settings);
			// The domain file keeps the content filter action and the IP access type by name.
			MailStore.DataSets.DomainConfigDataSet file = DataManager.GetDomainConfigDataSet(domain.Path);
			Assert.Equal("bob", file.DomainConfig[0].catchAll);
			Assert.False(file.DomainConfig[0].showStatMenu);
			Assert.Equal("DeleteMessage", file.ContentFilters.Rows[0]["action"]);
			Assert.Equal("BlackList", file.IPAccessList.Rows[0]["type"]);
			// The live access manager refuses the blacklisted address straight away.
			Assert.False(domain.settings.accessManager.Check("192.0.2.5"));
			DomainSettingsData read = RemoteMail.GetDomainSettings(admin, "rt-settings.local");
			Assert.Equal(7, read.maxRecipients);
			Assert.Equal(4, read.spamChecks[0].Weight);
			Assert.Equal(IPAccessDataType.BlackList, read.ipAccessList[0].type);
		}

		[Fact]
		public void IpAccessKillListAndTemporaryBlocksAreApplied()
		{
			string admin = Admin();
			// Saved before any change, so finally can restore them.
			IPAccessData[] savedAccess = RemoteMail.GetIpAccess(admin, ServerType.Smtp);
			TemporaryIPBlockingData savedBlocking = RemoteMail.GetTemporaryIPBlocking(admin, ServerType.Pop);
			SmtpKillItem[] savedKill = RemoteMail.GetSmtpKillItems(admin);
			try
			{
				// The two IP access enums are numbered in reverse.
				RemoteMail.SetIpAccess(admin, new[] { new IPAccessData("192.0.2.1", IPAccessDataType.BlackList), new IPAccessData("192.0.2.2", IPAccessDataType.WhiteList) }, ServerType.Smtp);
				Assert.Equal(IPAccessDataType.WhiteList, RemoteMail.GetIpAccess(admin, ServerType.Smtp)[1].type);
				Assert.Equal("BlackList", DataManager.GetGlobalSettingsData().SmtpIPAccessList.Rows[0]["type"]);
				// The live SMTP access manager applies the new list at once.
				Assert.False(mailman.settings.smtpAccessManager.Check("192.0.2.1"));
				Assert.True(mailman.settings.smtpAccessManager.Check("192.0.2.2"));

				RemoteMail.SetTemporaryIPBlocking(admin, ServerType.Pop, new TemporaryIPBlockingData { tempBlockConnectionThreshold = 2, tempBlockPeriod = 5, tempBlockWatchPeriod = 5 });
				// The values reach the live settings as popTempBlockConnectionThreshold and read
				// back through the remote call.
				Assert.Equal(2, mailman.settings.popTempBlockConnectionThreshold);
				Assert.Equal(5, RemoteMail.GetTemporaryIPBlocking(admin, ServerType.Pop).tempBlockPeriod);
				// With a threshold of 2, the first check of the address passes and the second is
				// refused, which puts the address on the blocked list.
				Assert.True(mailman.settings.popAccessManager.Check("192.0.2.9"));
				Assert.False(mailman.settings.popAccessManager.Check("192.0.2.9"));
				Assert.Equal("192.0.2.9", RemoteMail.GetCurrentlyBlockedIPs(admin, ServerType.Pop)[0].IP);
				Assert.Contains("192.0.2.9", Array.ConvertAll(RemoteMail.GetCurrentlyBlockedIPs(admin), b => b.IP));
				// Unblocking clears the list, and the address passes again.
				RemoteMail.UnblockIP(admin, "192.0.2.9");
				Assert.Empty(RemoteMail.GetCurrentlyBlockedIPs(admin, ServerType.Pop));
				Assert.True(mailman.settings.popAccessManager.Check("192.0.2.9"));

				RemoteMail.SetSmtpKillItems(admin, new[] { new SmtpKillItem("spammer@", KillListCompareType.BeginsWith) });
				Assert.Equal(KillListCompareType.BeginsWith, RemoteMail.GetSmtpKillItems(admin)[0].CompareType);
				// A BeginsWith item on spammer@ matches any address starting with it.
				Assert.True(mailman.settings.killListManager.IsInList("spammer@x.local"));
			}
			finally
			{
				RemoteMail.SetIpAccess(admin, savedAccess, ServerType.Smtp);
				RemoteMail.SetTemporaryIPBlocking(admin, ServerType.Pop, savedBlocking);
				RemoteMail.SetSmtpKillItems(admin, savedKill);
			}
		}

		[Fact]
		public void GlobalUpdateSetsEveryDomain()
		{
			string admin = Admin();
			Domain domain = NewDomain(admin, "rt-global.local", false);
			// Each field reports its type by name; MaxRecipients is Int32.
			Assert.Equal("Int32", Array.Find(RemoteMail.ListGlobalUpdateFields(admin), f => f.name == "MaxRecipients").type);
			DomainSettingsData settings = RemoteMail.GetDomainSettings(admin, "rt-global.local");
			settings.showStatsMenu = false;
			RemoteMail.SetDomainSettings(admin, "rt-global.local", settings);

			// Every domain gets the default back.
			RemoteMail.UpdateAllDomainSettings(admin, new[] { new GlobalUpdate { field = GlobalUpdateFieldType.ShowStatMenu, boolValue = true } });
			GlobalUpdateStatus status = RemoteMail.GetGlobalUpdateStatus(admin);
			// Polls up to 100 times, 100 ms apart.
			for (int i = 0; i < 100 && status.isRunning; i++)
			{
				Thread.Sleep(100);
				status = RemoteMail.GetGlobalUpdateStatus(admin);
			}
			Assert.False(status.isRunning);
			// Every domain of the program counts as finished, not only this test's domain.
			Assert.Equal(mailman.DomainsArr.Count, status.finishedCount);
			Assert.True(DataManager.GetDomainConfigDataSet(domain.Path).DomainConfig[0].showStatMenu);
		}

		[Fact]
		public void MailingListsAreManaged()
		{
			string admin = Admin();
			NewDomain(admin, "rt-lists.local", false);
			const string list = "news@rt-lists.local";
			// Before maxLists is raised to 1, the domain's limit refuses the list.
			Assert.Throws<DomainLimitExceededException>(() => RemoteMail.AddMailList(admin, "rt-lists.local", "news", "bob@rt-lists.local", "News"));
			DomainSettingsData settings = RemoteMail.GetDomainSettings(admin, "rt-lists.local");
			settings.maxLists = 1;
			RemoteMail.SetDomainSettings(admin, "rt-lists.local", settings);
			RemoteMail.AddMailList(admin, "rt-lists.local", "news", "bob@rt-lists.local", "News");
			Assert.Equal("News", RemoteMail.GetMailListNames(admin, "rt-lists.local")[0].description);
			List mailList;
			Assert.True(mailman.GetList(list, out mailList));

			// Set replaces the subscribers, add appends, remove drops one, leaving b and c in that
			// order.
			RemoteMail.SetMailListSubscribers(admin, list, new[] { "a@x.local", "b@x.local" });
			RemoteMail.AddMailListSubscribers(admin, list, new[] { "c@x.local" });
			RemoteMail.RemoveMailListSubscribers(admin, list, new[] { "a@x.local" });
			Assert.Equal(new[] { "b@x.local", "c@x.local" }, RemoteMail.GetMailListSubscribers(admin, list));
			// Subscribers are kept in subscribers.txt in the list's folder.
			Assert.Contains("c@x.local", File.ReadAllText(Path.Combine(mailList.directory, "subscribers.txt")));
			RemoteMail.SetMailListDigestSubscribers(admin, list, new[] { "d@x.local" });
			Assert.Equal(new[] { "d@x.local" }, RemoteMail.GetMailListDigestSubscribers(admin, list));

			// Post options and file types are named, not numbered, alike on both sides.
			MailListBaseSettings main = RemoteMail.GetMailListMainSettings(admin, list);
			// SubscribersOnly is the default. ModeratorOnly maps to PostPermissionType.Moderator
			// on the live list.
			Assert.Equal(MailListPostOptions.SubscribersOnly, main.postingPermissions);
			main.postingPermissions = MailListPostOptions.ModeratorOnly;
			main.subject = "[news]";
			RemoteMail.SetMailListMainSettings(admin, list, main);
			Assert.Equal(PostPermissionType.Moderator, mailList.settings.postingPermissions);
			Assert.Equal("[news]", RemoteMail.GetMailListMainSettings(admin, list).subject);
			MailListDigestSettings digest = RemoteMail.GetMailListDigestSettings(admin, list);
			digest.sendTriggerType = MailListDigestSendTriggerType.Manual;
			RemoteMail.SetMailListDigestSettings(admin, list, digest);
			// The digest trigger is stored by name in the list data set.
			Assert.Equal("Manual", DataManager.GetListDataSet(mailList.directory).DigestOptions.Rows[0]["sendTriggerType"]);
			RemoteMail.SetMailListFile(admin, list, MailListFileType.DigestHeader, "Digest top");
			Assert.Equal("Digest top", File.ReadAllText(Path.Combine(mailList.directory, "digestHeader.txt")));
			Assert.Equal("Digest top", RemoteMail.GetMailListFile(admin, list, MailListFileType.DigestHeader));
			RemoteMail.SetMailListPosterList(admin, list, new[] { "p@x.local" });
			RemoteMail.SetMailListKillList(admin, list, new[] { "k@x.local" });
			Assert.Equal(new[] { "p@x.local" }, RemoteMail.GetMailListPosterList(admin, list));
			Assert.Equal("k@x.local", DataManager.GetListDataSet(mailList.directory).KillList.Rows[0]["address"]);

			RemoteMail.DeleteMailList(admin, list);
			// A deleted list can no longer be found through Mailman.
			Assert.False(mailman.GetList(list, out mailList));
		}

		[Fact]
		public void SpoolListsRecipientsAndRemovesAMessage()
		{
			string admin = Admin();
			// The spool engine of the program is running.
			Assert.True(RemoteSpool.IsRunning(admin));
			// A message whose .hdr is still Writing: the engine loads it and leaves it alone.
			string name = mailman.GetUniqueSpoolFileName();
			string path = Path.Combine(mailman.settings.spoolPath, name);
			File.WriteAllText(path + ".eml", "From: a@rt-spool.local\r\nSubject: spooled\r\n\r\nbody\r\n");
			// The .hdr lines hold the state, the sender and the comma-separated recipients.
			File.WriteAllText(path + ".hdr", "Writing\r\na@rt-spool.local\r\nx@remote1.local,y@remote2.local\r\n");
			SpoolMessageData message = null;
			// Polls up to 100 times, 200 ms apart, until the engine has loaded the file.
			for (int i = 0; i < 100 && message == null; i++)
			{
				Thread.Sleep(200);
				message = Array.Find(RemoteSpool.GetSpoolMessages(admin).messages, m => m.fileName == name);
			}
			Assert.NotNull(message);
			Assert.Equal("a@rt-spool.local", message.from);
			Assert.Equal(SpoolMessageStatus.Writing, message.status);
			// Both recipients are still pending.
			Assert.Equal(2, message.pending);
			Assert.True(RemoteSpool.GetSpoolMessages(admin, 1).messageCount >= 1);
			SpoolMessageRecipient[] recipients = RemoteSpool.ListRecipients(admin, name);
			Assert.Equal(new[] { "x@remote1.local", "y@remote2.local" }, Array.ConvertAll(recipients, r => r.address));
			Assert.Equal(SpoolMessageRecipientStatus.Pending, recipients[0].status);
			Assert.Equal("spooled", RemoteSpool.GetSpoolMessage(admin, name).subject);

			// RemoveMessage deletes both the .eml and the .hdr, and the message drops out of the
			// spool list.
			RemoteSpool.RemoveMessage(admin, name);
			for (int i = 0; i < 100 && message != null; i++)
			{
				Thread.Sleep(200);
				message = Array.Find(RemoteSpool.GetSpoolMessages(admin).messages, m => m.fileName == name);
			}
			Assert.Null(message);
			Assert.False(File.Exists(path + ".hdr") || File.Exists(path + ".eml"));
			// A session without a user may not read the spool.
			Assert.Throws<UnauthorizedAccessException>(() => RemoteSpool.GetSpoolMessages(RemoteMail.InitializeSession()));
		}
	}
}
