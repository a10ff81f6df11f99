/*
 * Builds a small source database with Mono.Data.Sqlite, fills it with domains, users, aliases,
 * forwards and nested mailboxes, and writes message files under each domain's Dir. It then starts
 * the import through RemoteServers as a ticketed process and reads its TicketResult. The first
 * test checks the imported data both over a RemoteMail session and directly through Mailman.Get.
 * The second locks the database so that an abort arrives while the import is still running. The
 * third checks that a missing file and an unknown process name end with an error instead of
 * hanging.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.Tests
{
	/// <summary>
	/// The MailMax 4.8 SE import, run as the running program's ticketed process. A MailMax database
	/// is a SQLite file (ids declared INT) whose Dir column points at the test's message files.
	/// </summary>
	[Collection("program")]
	public class ConverterTests
	{
		/// <summary>
		/// The folder under the base directory where the server keeps one folder per domain; the
		/// abort test uses it to check that the last domain was never created.
		/// </summary>
		private static readonly string domainsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZallaLio", "Domains");

		/// <summary>
		/// xunit builds a new instance for every test, so both clients are connected before each
		/// one.
		/// </summary>
		public ConverterTests()
		{
			// RemoteMail's static constructor registers the client channel RemoteServers needs.
			RemoteMail.Connect("127.0.0.1");
			RemoteServers.Connect("127.0.0.1");
		}

		private static string NewFolder(string name)
		{
			// Each test has its own folder, deleted and recreated first, so a database or message
			// files from an earlier run cannot change the counts.
			string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mailmax", name);
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
			Directory.CreateDirectory(dir);
			return dir;
		}

		private static DbConnection Open(string mdb)
		{
			// The factory is found by its invariant name, so Mono.Data.Sqlite must be registered
			// with DbProviderFactories; opening a path that has no file yet creates the database
			// there.
			DbConnection c = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
			c.ConnectionString = "Data Source=" + mdb;
			c.Open();
			return c;
		}

		private static void Exec(DbConnection c, string sql, params object[] values)
		{
			using (DbCommand cmd = c.CreateCommand())
			{
				cmd.CommandText = sql;
				// Values bind by position to @p0, @p1 and so on, so Exec(c, "... @p0, @p1 ...", 1,
				// "x") sets @p0 to 1 and @p1 to "x", and paths need no quoting in the SQL.
				for (int i = 0; i < values.Length; i++)
				{
					DbParameter p = cmd.CreateParameter();
					p.ParameterName = "@p" + i;
					p.Value = values[i];
					cmd.Parameters.Add(p);
				}
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The tables and columns MailMaxDBAccess reads.
		/// </summary>
		private static DbConnection CreateDatabase(string mdb)
		{
			// Returns the open connection with empty tables; the caller inserts its rows and
			// disposes it before the import starts.
			DbConnection c = Open(mdb);
			Exec(c, "CREATE TABLE [Domain] (id INT, name TEXT, Dir TEXT, ip TEXT, emailLimit2 INT)");
			Exec(c, "CREATE TABLE DomainAlias (DomainID INT, AliasName TEXT)");
			Exec(c, "CREATE TABLE Users (id INT, domainID INT, FirstName TEXT, LastName TEXT, UserName TEXT, Password TEXT, RespondSubject TEXT, RespondIntro TEXT, AutoRespond INT, ForwardMail INT, disklimit INT)");
			Exec(c, "CREATE TABLE Mailboxes (userID INT, parent INT, name TEXT, subscribed INT, boxid INT)");
			Exec(c, "CREATE TABLE UserAlias (id INT, alias TEXT)");
			Exec(c, "CREATE TABLE Forwards (id INT, EmailAddr TEXT)");
			return c;
		}

		private static void WriteFile(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		private static TicketResult WaitForEnd(string ticket)
		{
			// Polls every 100 ms up to 200 times, about 20 s, and stops once
			// percentCompleteOverall reaches 100; an unfinished result is still returned, so the
			// caller's assert on 100 reports the timeout.
			TicketResult r = RemoteServers.GetTicketResults(ticket, true);
			for (int i = 0; i < 200 && r.percentCompleteOverall < 100; i++)
			{
				Thread.Sleep(100);
				r = RemoteServers.GetTicketResults(ticket, true);
			}
			return r;
		}

		[Fact]
		public void ConvertsMailMaxDatabaseIntoRunningServer()
		{
			string dir = NewFolder("convert");
			// Each domain row's Dir points at its own store folder, so the files written under
			// store1 are the ones imported for domain 1.
			string store1 = Path.Combine(dir, "mmconv1.local"), store2 = Path.Combine(dir, "mmconv2.local");
			string mdb = Path.Combine(dir, "mailmax.mdb");
			using (DbConnection c = CreateDatabase(mdb))
			{
				Exec(c, "INSERT INTO [Domain] VALUES (1, 'mmconv1.local', @p0, '127.0.0.1', 100)", store1);
				Exec(c, "INSERT INTO [Domain] VALUES (2, 'mmconv2.local', @p0, '127.0.0.1', 0)", store2);
				Exec(c, "INSERT INTO Users VALUES (10, 1, 'Post', 'Master', 'postmaster', 'pm', '', '', 0, 0, 0)");
				// Columns follow the Users table order; user 11 has ForwardMail 1 and a disk
				// limit, and user 12 has AutoRespond 1 with '&' and '<' in its text for the
				// escaping checks.
				Exec(c, "INSERT INTO Users VALUES (11, 1, 'Bob', 'Smith', 'Bob', 'Secret1', '', '', 0, 1, 5000)");
				Exec(c, "INSERT INTO Users VALUES (12, 1, 'Carol', 'Jones & Co', 'carol', 'Secret2', 'Away', 'Back on <Monday> & later', 1, 0, 0)");
				Exec(c, "INSERT INTO Users VALUES (21, 2, 'Dave', 'Brown', 'dave', 'Secret3', '', '', 0, 0, 0)");
				// UserAlias and Forwards rows refer to Users.id, so user 11 gets the alias robert
				// and one forward, and user 12 an alias containing '&'.
				Exec(c, "INSERT INTO UserAlias VALUES (11, 'robert')");
				Exec(c, "INSERT INTO UserAlias VALUES (12, 'c&j')");
				Exec(c, "INSERT INTO Forwards VALUES (11, 'bob@elsewhere.local')");
				// Parent 0 puts Work at the top; the next row's parent 501 is Work's boxid, so Old
				// is nested under Work.
				Exec(c, "INSERT INTO Mailboxes VALUES (11, 0, 'Work', 1, 501)");
				Exec(c, "INSERT INTO Mailboxes VALUES (11, 501, 'Old', 0, 502)");
			}
			// Root messages go to the inbox; IMAP file names are 2 digits of flags and 7 of uid.
			WriteFile(Path.Combine(store1, "Bob", "000000001.msg"), "From: a@b.local\r\nSubject: Root one\r\n\r\nHello\r\n");
			// The name 010000005 splits into flags 01 and uid 0000005, so this message is expected
			// with uid 5 in Work.
			WriteFile(Path.Combine(store1, "Bob", "imap", "Work", "010000005.msg"), "From: a@b.local\r\nSubject: In Work\r\n\r\nWork body\r\n");
			// The uidl.txt value 9 is expected to become Work's LastUid even though its highest
			// message uid is 5.
			WriteFile(Path.Combine(store1, "Bob", "imap", "Work", "uidl.txt"), "9\r\n");
			WriteFile(Path.Combine(store1, "Bob", "imap", "Work", "Old", "000000002.msg"), "From: a@b.local\r\nSubject: Old one\r\n\r\nOld body\r\n");

			TicketResult r = WaitForEnd(RemoteServers.StartTickettedProcess("MailMax4_8SE", mdb));
			Assert.Equal(100, r.percentCompleteOverall);
			// Passing results as the message shows the import's error text when the assert fails.
			Assert.True(r.results == "", r.results);
			Assert.Equal(2, r.numTasks);

			// The account name is stored as "Bob", but the test logs in with a lower-case address
			// and expects it to succeed.
			UserData login = RemoteMail.Login("", Encoding.ASCII.GetBytes("bob@mmconv1.local"), Encoding.ASCII.GetBytes("Secret1"));
			Folder[] folders = RemoteMail.ListFolders(login.sessionStr, "bob@mmconv1.local");
			// The nested folder is named by its path with a backslash, and the inbox is expected
			// last.
			Assert.Equal(new[] { "Work", "Work\\Old", "inbox" }, Array.ConvertAll(folders, f => f.Name));
			MessageListing listing = RemoteMail.GetMessageList(login.sessionStr, "bob@mmconv1.local", "Work");
			Assert.Equal(5u, listing.MessageInfoList[0].Uid);
			Assert.Equal("In Work", RemoteMail.GetMessage(login.sessionStr, "bob@mmconv1.local", "Work", 5).subject);

			// The alias, forward, auto-responder, uidl.txt and second domain came across too.
			Mailman mailman = Mailman.Get();
			Alias alias;
			User user;
			MailboxManager mm;
			Assert.True(mailman.GetAlias("robert@mmconv1.local", out alias));
			// The alias target is expected to keep the user name's original case.
			Assert.Equal("Bob@mmconv1.local", alias.AliasList[0]);
			Assert.True(mailman.GetUser("bob@mmconv1.local", out user));
			Assert.Equal("bob@elsewhere.local", user.ForwardList[0]);
			Assert.True(mailman.GetUser("carol@mmconv1.local", out user));
			Assert.True(user.Settings.useAutoResponse);
			// Text with '&' and '<' is escaped in the written XML and read back as it was.
			Assert.Equal("Jones & Co", user.lastName);
			Assert.Equal("Back on <Monday> & later", user.Settings.autoResponder.body);
			Assert.True(mailman.GetAlias("c&j@mmconv1.local", out alias));
			Assert.True(mailman.GetMailboxManager("bob@mmconv1.local", out mm));
			Assert.Equal(9u, mm.GetMailbox("Work").LastUid);
			// A login to the second domain shows that its users were imported as well.
			Assert.True(mailman.Login("dave@mmconv2.local", "Secret3"));
		}

		[Fact]
		public void AbortStopsConversion()
		{
			// Enough domains that the conversion is still running when the test holds the database.
			string mdb = Path.Combine(NewFolder("abort"), "mailmax.mdb");
			using (DbConnection c = CreateDatabase(mdb))
			{
				// One transaction around the 200 inserts keeps the setup fast.
				Exec(c, "BEGIN");
				for (int i = 0; i < 200; i++)
					Exec(c, "INSERT INTO [Domain] VALUES (@p0, @p1, '', '127.0.0.1', 0)", i + 1, "mmabort" + i + ".local");
				Exec(c, "COMMIT");
			}
			string ticket;
			using (DbConnection gate = Open(mdb))
			{
				// The process is started before the lock is taken, so it has already begun reading
				// when it blocks.
				ticket = RemoteServers.StartTickettedProcess("MailMax4_8SE", mdb);
				// Holding the database makes the conversion wait at its next query.
				Exec(gate, "BEGIN EXCLUSIVE");
				// The abort is sent while the import waits on the lock; the rollback then releases
				// it so the import can see the abort.
				RemoteServers.AbortTickettedProcess(ticket);
				Exec(gate, "ROLLBACK");
			}
			TicketResult r = RemoteServers.GetTicketResults(ticket, true);
			Assert.Equal("Aborted", r.currentComment);
			Assert.True(r.percentCompleteOverall < 100);
			// The last domain was never reached, and the first one is expected to have been
			// removed again rather than left half imported.
			Assert.False(Directory.Exists(Path.Combine(domainsDir, "mmabort199.local")));
			Domain domain;
			Assert.False(Mailman.Get().GetDomain("mmabort0.local", out domain));
		}

		[Fact]
		public void MissingDatabaseAndUnknownProcessEndWithError()
		{
			// A path to a file that does not exist is expected to end at once at 100% with a
			// message, not leave the ticket running.
			TicketResult r = RemoteServers.GetTicketResults(RemoteServers.StartTickettedProcess("MailMax4_8SE", Path.Combine(NewFolder("missing"), "none.mdb")), true);
			Assert.Equal(100, r.percentCompleteOverall);
			Assert.Contains("does not exist", r.results);
			// The trailing underscore makes the name unknown to the ticket runner.
			r = RemoteServers.GetTicketResults(RemoteServers.StartTickettedProcess("MailMax4_8SE_", ""), true);
			Assert.Equal(100, r.percentCompleteOverall);
			Assert.Contains("Unknown process", r.results);
		}
	}
}
