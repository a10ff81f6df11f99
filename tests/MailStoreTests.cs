/*
 * Integration tests drive the running program's Mailman and its GlobalSettings: they add domains,
 * users, aliases, lists and domain aliases, unload and reload them, and check what comes back from
 * disk. Settings tests go through WithSavedSettings, which snapshots the touched fields, saves the
 * change, runs the checks and then restores and saves again. The xUnit collection keeps these
 * tests from running in parallel with others in the same collection.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Xunit;
using EvbeDex.SMConverterLib;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.MailStore.DataSets;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.Tests
{
	/// <summary>
	/// The MailStore jobs through the running program's Mailman and settings. Each test uses
	/// its own domain; global settings changed here are put back.
	/// </summary>
	[Collection("program")]
	public class MailStoreTests
	{
		/// <summary>
		/// Every use goes back to Mailman.Get(), so the tests act on whatever instance is current
		/// rather than a cached one.
		/// </summary>
		private static Mailman mailman { get { return Mailman.Get(); } }

		/// <summary>
		/// AddDomain returns false for a name that already exists, so each domain name here can be
		/// created only once per program run.
		/// </summary>
		private static Domain NewDomain(string name)
		{
			Domain domain;
			Assert.True(mailman.AddDomain(name, "Default"));
			Assert.True(mailman.GetDomain(name, out domain));
			return domain;
		}

		/// <summary>
		/// Applies change to the live settings and saves them (Save rebuilds the managers), runs
		/// check, then restores the lists and values the tests touch and saves again.
		/// </summary>
		private static void WithSavedSettings(Action<GlobalSettings> change, Action<GlobalSettings> check)
		{
			// The settings object is changed in place; the IP lists are cloned because change adds
			// to them directly, while the arrays are only referenced since the tests replace them
			// with new arrays.
			GlobalSettings s = mailman.settings;
			ArrayList ip = (ArrayList)s.ipAccessList.Clone(), smtp = (ArrayList)s.smtpIPAccessList.Clone();
			ArrayList imap = (ArrayList)s.imapIPAccessList.Clone(), pop = (ArrayList)s.popIPAccessList.Clone();
			KillListItem[] kill = s.killList;
			string[] bypass = s.smtpAuthBypassList;
			Ip4rLookup[] lookups = s.spamIp4rLookups;
			bool verifySender = s.spamCheckVerifySenderEnabled;
			int maxAliases = s.defaultMaxAliases, watch = s.smtpTempBlockWatchPeriod, block = s.smtpTempBlockPeriod, threshold = s.smtpTempBlockConnectionThreshold;
			string skin = s.defaultSkin;
			try
			{
				change(s);
				s.Save();
				check(s);
			}
			finally
			{
				// Restoring runs even when check throws, and the second Save rebuilds the managers
				// from the restored values so later tests see the original state.
				s.ipAccessList = ip; s.smtpIPAccessList = smtp; s.imapIPAccessList = imap; s.popIPAccessList = pop;
				s.killList = kill; s.smtpAuthBypassList = bypass; s.spamIp4rLookups = lookups;
				s.spamCheckVerifySenderEnabled = verifySender; s.defaultMaxAliases = maxAliases; s.defaultSkin = skin;
				s.smtpTempBlockWatchPeriod = watch; s.smtpTempBlockPeriod = block; s.smtpTempBlockConnectionThreshold = threshold;
				s.Save();
			}
		}

		/// <summary>
		/// Copies into an ArrayList and back, so the property gets a new array one longer and the
		/// original array held for restoring is left unchanged; an empty array yields a one-item
		/// result.
		/// </summary>
		private static T[] Append<T>(T[] items, T item)
		{
			ArrayList list = new ArrayList(items);
			list.Add(item);
			return (T[])list.ToArray(typeof(T));
		}

		[Fact]
		public void GlobalSettingsKeepEveryTableAcrossSaveAndReload()
		{
			WithSavedSettings(delegate(GlobalSettings s)
			{
				s.ipAccessList.Add(new IPAccess("127.0.10.1", IPAccessType.BlackList));
				s.ipAccessList.Add(new IPAccess("127.0.9.0-127.0.9.255", IPAccessType.WhiteList));
				s.smtpIPAccessList.Add(new IPAccess("127.0.11.1", IPAccessType.BlackList));
				s.imapIPAccessList.Add(new IPAccess("127.0.12.0-127.0.12.9", IPAccessType.BlackList));
				s.popIPAccessList.Add(new IPAccess("127.0.13.1", IPAccessType.WhiteList));
				s.killList = Append(s.killList, new KillListItem("@junk.storetest.local", KillListComparisonType.EndsWith));
				s.smtpAuthBypassList = Append(s.smtpAuthBypassList, "127.0.14.1");
				s.spamIp4rLookups = Append(s.spamIp4rLookups, new Ip4rLookup("StoreTest", "bl.storetest.local", "test list"));
				s.spamCheckVerifySenderEnabled = !s.spamCheckVerifySenderEnabled;
				s.defaultMaxAliases = 77;
				s.defaultSkin = "StoreTest";
			}, delegate(GlobalSettings s)
			{
				// A new GlobalSettings reads the saved settings, so each assertion checks that a
				// field survived the save rather than the in-memory object.
				GlobalSettings r = new GlobalSettings();
				// The server-wide list is loaded by the constructor, not only after a Save.
				Assert.Equal(s.ipAccessList.Count, r.ipAccessList.Count);
				Assert.False(r.accessManager.Check("127.0.10.1"));
				Assert.True(r.accessManager.CheckWhiteList("127.0.9.200"));
				Assert.False(r.smtpAccessManager.Check("127.0.11.1"));
				Assert.False(r.imapAccessManager.Check("127.0.12.5"));
				Assert.True(r.imapAccessManager.Check("127.0.12.10"));
				Assert.True(r.popAccessManager.CheckWhiteList("127.0.13.1"));
				// The kill list matches without regard to case: the mixed-case address ends with
				// the entry '@junk.storetest.local'.
				Assert.True(r.killListManager.IsInList("Bob@JUNK.storetest.local"));
				Assert.True(r.smtpAuthBypassManager.Check("127.0.14.1"));
				Assert.Contains(r.spamIp4rLookups, l => l.name == "StoreTest" && l.lookupDomain == "bl.storetest.local" && l.description == "test list");
				Assert.Equal(s.spamCheckVerifySenderEnabled, r.spamCheckVerifySenderEnabled);
				Assert.Equal(77, r.defaultMaxAliases);
				Assert.Equal("StoreTest", r.defaultSkin);
				// The admin password, which change never touches, must also survive the save.
				Assert.Equal(s.sysAdminPassword, r.sysAdminPassword);
			});
		}

		[Fact]
		public void DomainUserAliasListAndDomainAliasAreFoundAgainAfterAFreshLoad()
		{
			const string name = "storetest.local";
			Domain domain = NewDomain(name);
			// The new domain's list command address is taken at once, before any reload.
			Assert.True(mailman.ValidateRecipient(domain.settings.listCommandAddress + "@" + name, false));
			User user;
			Assert.True(mailman.AddUser(name, "bob", "Se-cret1", "Bob", "Builder", SecurityFlags.BasicDomainAdmin, true));
			Assert.True(mailman.GetUser(name, "bob", out user));
			user.ForwardList.Add("bob@elsewhere.storetest.local");
			user.maxMailboxSize = 25;
			user.Settings.useAutoResponse = true;
			user.Settings.autoResponder.subject = "Away";
			user.Settings.autoResponder.restriction = AutoResponseRestrictionOptions.None;
			user.Settings.sortBy = MessageSortingOptions.Subject;
			// Save must succeed so the changes reach disk before the unload below discards the
			// in-memory user.
			Assert.True(user.Save());
			Assert.True(mailman.AddAlias(name, "info", new ArrayList(new string[] { "bob@" + name })));
			Assert.True(mailman.AddList(name, "news", "bob@" + name, "Store news"));
			Assert.True(mailman.AddDomainAlias("alias-" + name, name));

			// Unloading and loading drops the cached Domain, so every check after this reads from
			// disk; NotSame confirms a new object was built.
			mailman.UnloadDomain(name);
			mailman.LoadDomain(name);
			Domain reloaded;
			Assert.True(mailman.GetDomain(name, out reloaded));
			Assert.NotSame(domain, reloaded);

			// Looking up 'BOB' finds the user stored as 'bob', so user names match without regard
			// to case while the stored name keeps its own case.
			Assert.True(mailman.GetUser(name, "BOB", out user));
			Assert.Equal("bob", user.UserName);
			Assert.Equal("Se-cret1", user.Password);
			Assert.Equal("Builder", user.lastName);
			Assert.True(user.securityFlags.isDomainAdmin && !user.securityFlags.isSystemAdmin && user.lockPassword);
			Assert.Equal(new object[] { "bob@elsewhere.storetest.local" }, user.ForwardList.ToArray());
			Assert.Equal(25, user.maxMailboxSize);
			Assert.True(user.Settings.useAutoResponse);
			Assert.Equal("Away", user.Settings.autoResponder.subject);
			Assert.Equal(AutoResponseRestrictionOptions.None, user.Settings.autoResponder.restriction);
			Assert.Equal(MessageSortingOptions.Subject, user.Settings.sortBy);
			// The auto-response subject is Q-encoded byte by byte in a charset that holds it.
			AutoResponder responder = new AutoResponder();
			responder.subject = "Caf\u00e9 ok?";
			// é is 0xE9 in ISO-8859-1, giving =E9; the space becomes '_' and '?' becomes =3F
			// because both are special inside an encoded word.
			Assert.Equal("=?ISO-8859-1?Q?Caf=E9_ok=3F?=", responder.Get7bitSubject());
			responder.subject = "Price 5\u20ac";
			// € has no ISO-8859-1 byte, so UTF-8 is chosen and each of its three bytes E2 82 AC is
			// written as =XX.
			Assert.Equal("=?UTF-8?Q?Price_5=E2=82=AC?=", responder.Get7bitSubject());
			Assert.True(File.Exists(Path.Combine(user.MailboxPath, "root.cfg")));

			Alias alias;
			Assert.True(mailman.GetAlias(name, "info", out alias));
			Assert.Equal(new object[] { "bob@" + name }, alias.AliasList.ToArray());
			// The prefix 'in' selects exactly one alias, 'info'.
			Assert.Single(reloaded.ListAlias("in"));
			List list;
			Assert.True(mailman.GetList(name, "news", out list));
			Assert.Equal("bob@" + name, list.moderator);
			Assert.Equal("Store news", list.description);
			// With relaying off, the list and the list command address are taken as recipients.
			Assert.False(mailman.settings.relay);
			// Angle brackets and a capitalised list name are still accepted.
			Assert.True(mailman.ValidateRecipient("<News@" + name + ">", false));
			Assert.True(mailman.ValidateRecipient(reloaded.settings.listCommandAddress + "@" + name, false));
			// An address that is no user, alias or list is refused since relaying is off.
			Assert.False(mailman.ValidateRecipient("nobody@" + name, false));

			// The domain alias is one row in the domains data set, and GetDomain on the alias name
			// resolves to the real domain.
			Assert.Single(DataManager.GetDomainsData().Alias.Select("name = 'alias-storetest.local' and domain = 'storetest.local'"));
			Assert.True(mailman.GetDomain("alias-" + name, out reloaded));
			Assert.Equal(name, reloaded.name);
		}

		[Fact]
		public void ConverterOutputIsLoadedAndItsUsersLogIn()
		{
			const string name = "storeconv.local";
			// The converted domain lives under rootMailPath/Converted/<domain> and is added to the
			// domainList.xml in the program's base directory before LoadDomain is called.
			string dir = Path.Combine(Path.Combine(mailman.settings.rootMailPath, "Converted"), name);
			new DomainListXmlWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "domainList.xml"), false).AddDomain(name, dir);
			ZallaLioXmlWriter.WriteDomainConfigXml(dir, "127.0.0.1", "conv", 50);
			AccountListXmlWriter accounts = new AccountListXmlWriter(dir);
			accounts.AddUser("conv");
			// The account list writer is closed before the domain is loaded.
			accounts.Close();
			// The user directory as the converter builds it (DomainConverter).
			ZallaLioXmlWriter.WriteUserConfigXml(Path.Combine(dir, "Users\\conv\\"), "conv", "Conv-Pw1", "Con", "Verted",
				"domainAdmin", true, "conv@elsewhere.storetest.local", true, "Gone", "Back soon", 20);

			mailman.LoadDomain(name);
			Domain domain;
			Assert.True(mailman.GetDomain(name, out domain));
			Assert.Equal("conv", domain.settings.mainDomainAdmin);
			User user;
			// A lower-case variant of the password is refused, so converted users' passwords are
			// compared case-sensitively.
			Assert.False(mailman.Login("conv@" + name, "conv-pw1", out user));
			Assert.True(mailman.Login("conv@" + name, "Conv-Pw1", out user));
			Assert.Equal("Verted", user.lastName);
			Assert.True(user.securityFlags.isDomainAdmin);
			Assert.Equal(20, user.maxMailboxSize);
			Assert.Equal(new object[] { "conv@elsewhere.storetest.local" }, user.ForwardList.ToArray());
			Assert.True(user.Settings.deleteMailOnForward && user.Settings.useAutoResponse && user.Settings.isEnabled);
			Assert.Equal("Gone", user.Settings.autoResponder.subject);
			Assert.Equal("Back soon", user.Settings.autoResponder.body);
			// No restriction is passed to WriteUserConfigXml, so this value comes from how the
			// converted configuration is read.
			Assert.Equal(AutoResponseRestrictionOptions.OncePerDayPerSender, user.Settings.autoResponder.restriction);
		}

		[Fact]
		public void LoginNeedsTheExactPassword()
		{
			const string name = "storelogin.local";
			NewDomain(name);
			User user;
			Assert.True(mailman.AddUser(name, "ann", "Open-Sesame", "Ann", "Smith", SecurityFlags.BasicUser, false));
			Assert.True(mailman.Login("ann@" + name, "Open-Sesame", out user));
			Assert.Equal("ann", user.UserName);
			// An upper-case user name and a 'mail.' host part on the domain still log in to the
			// same account.
			Assert.True(mailman.Login("ANN@mail." + name, "Open-Sesame"));
			Assert.False(mailman.Login("ann@" + name, "open-sesame", out user));
			// A failed login leaves the out user null.
			Assert.Null(user);
			Assert.False(mailman.Login("ann@" + name, ""));
			Assert.False(mailman.Login("nobody@" + name, "Open-Sesame"));
			// An address with no domain part is refused.
			Assert.False(mailman.Login("ann", "Open-Sesame"));
			Assert.True(mailman.GetUser(name, "ann", out user));
			// The password must not appear as plain text in the user's configuration file.
			Assert.DoesNotContain("Open-Sesame", File.ReadAllText(Path.Combine(user.MailboxPath, "userConfig.xml")));
		}

		[Fact]
		public void IpAccessWhiteListBlackListAndTemporaryBlock()
		{
			WithSavedSettings(delegate(GlobalSettings s)
			{
				// The same address is put on both the white and black lists to show which one
				// takes precedence.
				s.smtpIPAccessList.Add(new IPAccess("127.0.30.1", IPAccessType.WhiteList));
				s.smtpIPAccessList.Add(new IPAccess("127.0.30.1", IPAccessType.BlackList));
				s.smtpIPAccessList.Add(new IPAccess("127.0.31.0-127.0.31.255", IPAccessType.BlackList));
				// Small watch and block periods with a threshold of 3 let the test trip the
				// temporary block within a few calls.
				s.smtpTempBlockWatchPeriod = 1;
				s.smtpTempBlockPeriod = 1;
				s.smtpTempBlockConnectionThreshold = 3;
			}, delegate(GlobalSettings s)
			{
				AccessManager access = s.smtpAccessManager;
				Assert.False(access.Check("127.0.31.200"));
				for (int i = 0; i < 4; i++)
					Assert.True(access.Check("127.0.30.1"));	// the white list wins over the black list and the rate limit
				Assert.True(access.Check("127.0.32.1"));
				Assert.True(access.Check("127.0.32.1"));
				Assert.False(access.Check("127.0.32.1"));	// third connection within the watch period
				Assert.False(access.Check("127.0.32.1"));
				Assert.Contains("127.0.32.1", access.TemporaryBlockList.ToArray());
				// A manual block of 200 ms, which the 300 ms sleep below outlasts.
				access.AddTemporaryIPBlock("127.0.33.1", new TimeSpan(0, 0, 0, 0, 200));
				Assert.False(access.Check("127.0.33.1"));
				Thread.Sleep(300);
				Assert.True(access.Check("127.0.33.1"));	// the block has run out
			});
		}

		[Fact]
		public void KillListMatchesAsItsEntriesSay()
		{
			WithSavedSettings(delegate(GlobalSettings s)
			{
				// Comparison types are given as strings; 'endswith' shows they are read without
				// regard to case.
				s.killList = new KillListItem[] {
					new KillListItem("spammer@storetest.local", "Equals"),
					new KillListItem("bulk-", "BeginsWith"),
					new KillListItem("@junk.storetest.local", "endswith"),
					new KillListItem("odd@storetest.local", "Sometimes") };
			}, delegate(GlobalSettings s)
			{
				KillListManager kill = s.killListManager;
				// Addresses are trimmed and compared without regard to case, while Equals does not
				// match a longer address.
				Assert.True(kill.IsInList(" Spammer@StoreTest.local "));
				Assert.False(kill.IsInList("spammer@storetest.local.example"));
				Assert.True(kill.IsInList("BULK-mail@storetest.local"));
				Assert.True(kill.IsInList("x@junk.storetest.local"));
				Assert.True(kill.IsInList("odd@storetest.local"));	// an unknown comparison means Equals
				Assert.False(kill.IsInList("friend@storetest.local"));
			});
		}

		[Fact]
		public void SmtpAuthBypassCoversListedAddressesAndRanges()
		{
			WithSavedSettings(delegate(GlobalSettings s)
			{
				s.smtpAuthBypassList = new string[] { "127.0.20.1", "127.0.21.10-127.0.21.20", "127.0.22.1-bad" };
			}, delegate(GlobalSettings s)
			{
				Assert.True(s.smtpAuthBypassManager.Check("127.0.20.1"));
				Assert.True(s.smtpAuthBypassManager.Check("127.0.21.15"));
				Assert.False(s.smtpAuthBypassManager.Check("127.0.21.21"));
				Assert.False(s.smtpAuthBypassManager.Check("127.0.20.2"));
				Assert.Equal(new string[] { "127.0.20.1", "127.0.21.10-127.0.21.20" }, s.smtpAuthBypassList);
			});
		}

		[Fact]
		public void TrafficStatsAreWrittenAndReadBack()
		{
			Domain domain = NewDomain("storestats.local");
			// start bounds the reads below so only counts from this run are summed.
			DateTime start = DateTime.Now;
			domain.LogMessageTraffic("carl@storestats.local", 1200, true, 1);
			domain.LogMessageTraffic("carl@storestats.local", 300, false, 1);
			domain.LogMessageTraffic("dora@storestats.local", 50, true, 1);
			domain.WriteStats();
			domain.WriteStats();	// the counters were reset by the first write

			// The boolean picks received (true) or sent (false): received is 1200 + 50 = 1250
			// bytes in 2 messages, sent is 300 bytes in 1.
			StatData total = StatReader.ReadRange(domain.directory, start, DateTime.Now);
			Assert.Equal(1250, total.bytesReceived);
			Assert.Equal(2, total.messagesReceived);
			Assert.Equal(300, total.bytesSent);
			Assert.Equal(1, total.messagesSent);
			// Per-user counts are kept under Stats\carl in the domain directory, holding only that
			// user's 1200 received and 300 sent.
			StatData carl = StatReader.ReadRange(Path.Combine(domain.Path, "Stats\\carl"), start, DateTime.Now);
			Assert.Equal(1200, carl.bytesReceived);
			Assert.Equal(300, carl.bytesSent);

			// A month file that is not there yet (as at the start of a month) is made with the counts.
			string dir = Path.Combine(domain.Path, "Stats\\month");
			StatWriter writer = new StatWriter(dir);
			writer.MessagesReceived(70, 1);
			// After the only file is deleted, the file made by the next write holds the writer's
			// running totals, which the assertions compare with Traffic.
			File.Delete(Directory.GetFiles(dir)[0]);
			writer.MessagesReceived(30, 1);
			writer.MessagesSent(20, 1);
			// The test month's file is made with its own layout and leaves the current file alone.
			writer.WriteTest();
			// Sent counts are 20 before WriteTest and 5 after, giving 25 bytes in 2 messages, so
			// WriteTest left the current file's counts intact.
			writer.MessagesSent(5, 1);
			StatData month = StatReader.ReadRange(dir, start, DateTime.Now);
			Assert.Equal(writer.Traffic.bytesReceived, month.bytesReceived);
			Assert.Equal(writer.Traffic.messagesReceived, month.messagesReceived);
			Assert.Equal(25, month.bytesSent);
			Assert.Equal(2, month.messagesSent);
			// The file written by WriteTest answers a query for its own fixed hour with 1000
			// received bytes.
			Assert.Equal(1000, StatReader.ReadRange(dir, new DateTime(2003, 2, 3, 4, 0, 0), new DateTime(2003, 2, 3, 4, 0, 0)).bytesReceived);
		}

		[Fact]
		public void ContentFiltersDecideByTheFirstMatch()
		{
			const string name = "storefilter.local";
			NewDomain(name);
			User user;
			Assert.True(mailman.AddUser(name, "eve", "pw", "Eve", "", SecurityFlags.BasicUser, false));
			Assert.True(mailman.GetUser(name, "eve", out user));
			// Filters are tried in order and the first match decides; the third matches a spam
			// weight equal to 5.
			user.Settings.contentFilters = new ContentFilter[] {
				new ContentFilter("boss@storetest.local", 0, "Sender", "Equals", "MoveToFolder", "Boss"),
				new ContentFilter("offer", 0, "Subject", "Contains", "DeleteMessage", ""),
				new ContentFilter("", 5, "SpamWeight", "Equals", "ForwardMessage", "quarantine@storetest.local") };
			Assert.True(user.Save());
			// A new User read from the mailbox path shows the filters survive Save and Load.
			User fresh = new User(user.MailboxPath, "eve");
			fresh.Load();
			ContentFilter[] filters = fresh.Settings.contentFilters;

			// The sender filter matches without regard to case and wins even though the subject
			// and weight would also match later filters.
			ContentFilterAction action = Decide(filters, "Boss@StoreTest.local", "Special OFFER", 9);
			Assert.Equal(ContentFilterActionType.MoveToFolder, action.type);
			Assert.Equal("Boss", action.target);
			Assert.Equal(ContentFilterActionType.DeleteMessage, Decide(filters, "other@storetest.local", "Special OFFER", 9).type);
			action = Decide(filters, "other@storetest.local", "Hello", 5);
			Assert.Equal(ContentFilterActionType.ForwardMessage, action.type);
			// The forward action does not bypass the inbox.
			Assert.False(action.bypassInbox);
			// A weight of 4 matches no filter, so the action type is None.
			Assert.Equal(ContentFilterActionType.None, Decide(filters, "other@storetest.local", "Hello", 4).type);
		}

		private static ContentFilterAction Decide(ContentFilter[] filters, string returnPath, string subject, int spamWeight)
		{
			// Writes a minimal message with the sender in both Return-Path and From to one fixed
			// file in the working directory, overwritten by each call.
			string path = Path.GetFullPath("storefilter.eml");
			File.WriteAllText(path, "Return-Path: <" + returnPath + ">\r\nFrom: " + returnPath + "\r\nTo: eve@storefilter.local\r\nSubject: " + subject + "\r\n\r\nHello\r\n");
			return ContentFilter.GetContentFilterAction(new MimeReader(path), filters, spamWeight);
		}

		[Fact]
		public void LicenceStandInLeavesTheServerUnactivated()
		{
			// An arbitrary activation string must leave both the settings and Mailman reporting
			// not activated, and the old value is put back afterwards.
			GlobalSettings s = mailman.settings;
			string activation = s.Activation;
			s.Activation = "STORETEST-ACTIVATION";
			Assert.False(s.isActivated);
			Assert.False(mailman.IsActivated);
			s.Activation = activation;
		}

		[Fact]
		public void MendedSlipsInDomainAliasesListsAndDomainSize()
		{
			const string name = "storeslips.local";
			Domain domain = NewDomain(name);
			// A domain.cfg that lists no mailbox keeps the "size not computed" marker.
			using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(domain.directory, "domain.cfg"))))
			{
				bw.Write(1144920696791929707);
				bw.Write(0);
			}
			// Reloading makes the domain read the rewritten domain.cfg, and Size stays -1.
			mailman.UnloadDomain(name);
			mailman.LoadDomain(name);
			Assert.True(mailman.GetDomain(name, out domain));
			Assert.Equal(-1, domain.Size);

			// A name the domain refuses (already in accountList.xml, not loaded) is reported as not added.
			AddressesDataSet accounts = DataManager.GetAddressesDataSet(domain.directory);
			AddressesDataSet.AddressRow row = accounts.Address.NewAddressRow();
			row.name = "taken";
			row.type = "alias";
			accounts.Address.AddAddressRow(row);
			// The name is taken only in the saved account list, so AddList must fail and no list
			// is registered under it.
			Assert.True(DataManager.Save(accounts, domain.directory));
			Assert.False(mailman.AddList(name, "taken", "", ""));
			Assert.False(mailman.IsList("taken@" + name));

			Assert.True(mailman.AddDomainAlias("one-" + name, name));
			Assert.True(mailman.AddDomainAlias("two-" + name, name));
			// Deleting by the target domain removes every alias pointing to it, and a removed
			// alias name then resolves to an empty string, not null.
			mailman.DeleteDomainAliasByDomain(name);
			Assert.Empty(mailman.GetDomainAliases(name));
			Assert.Equal("", mailman.GetDomainNameFromAlias("one-" + name));
		}
	}
}
