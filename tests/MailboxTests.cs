/*
 * Tests the mail store through Mailman. Each test creates a fresh user in one test domain and
 * delivers messages from temporary .eml files. It then builds a second MailboxManager over the
 * same path, so the assertions check what was written to disk rather than what is held in memory.
 * The tests cover delivery sizes, uids, flags and dates, folder create, rename and delete with
 * subscriptions, expunge, message-set parsing, and rebuilding a folder whose mailbox.cfg was
 * removed. The "program" collection keeps xunit from running these tests in parallel with other
 * classes in that collection, which share Mailman's global state.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Xunit;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.Tests
{
	[Collection("program")]
	public class MailboxTests
	{
		/// <summary>
		/// Every test here uses this one domain. NewStore adds it only when Mailman lacks it, so
		/// later calls reuse the existing domain.
		/// </summary>
		private const string DomainName = "mailboxtest.local";

		/// <summary>
		/// A new user of the test domain and its store, as Mailman hands it out.
		/// </summary>
		private static MailboxManager NewStore(string userName)
		{
			Mailman mailman = Mailman.Get();
			Domain domain;
			// An absolute path: under MONO_IOMAP, '\' in a relative path is mapped for files but
			// not for new directories, which would split the domain in two.
			if (!mailman.GetDomain(DomainName, out domain))
				Assert.True(mailman.AddDomain(DomainName, Path.GetFullPath(Path.Combine(mailman.settings.rootMailPath, "Domains", DomainName))));
			// AddUser has to succeed, so each test passes its own user name; the five tests use
			// five different names.
			Assert.True(mailman.AddUser(DomainName, userName, "secret", "Box", "Test", SecurityFlags.BasicUser, false));
			MailboxManager mm;
			Assert.True(mailman.GetMailboxManager(DomainName, userName, out mm));
			return mm;
		}

		/// <summary>
		/// The same store loaded again from disk.
		/// </summary>
		private static MailboxManager Reload(MailboxManager mm)
		{
			// This builds a new instance from the address and path, which reads folders and
			// messages from disk again. Comparing it with the original store shows which state was
			// persisted.
			return new MailboxManager(mm.Address, mm.Path);
		}

		/// <summary>
		/// Writes a message with 8-bit text and CRLF lines and returns its path.
		/// </summary>
		private static string WriteMessage(string subject)
		{
			// The GUID gives each call its own file, so deliveries never overwrite one another.
			string path = Path.Combine(Path.GetTempPath(), "mailboxtest_" + Guid.NewGuid().ToString("N") + ".eml");
			// Encoding.Default writes the non-ASCII characters as the platform's bytes. The tests
			// compare sizes with the file's byte length, not its character count, so they hold
			// whatever that encoding produces.
			File.WriteAllBytes(path, Encoding.Default.GetBytes("From: <a@" + DomainName + ">\r\nSubject: " + subject + "\r\n\r\ncaf\u00e9 \u00ff " + subject + "\r\n"));
			return path;
		}

		/// <summary>
		/// Returns the byte length of the delivered file, which the tests compare with Size. The
		/// temp file is deleted after AddMessage, and later tests still read msg.FilePath, so the
		/// store must keep its own copy.
		/// </summary>
		private static long Deliver(MailboxManager mm, string folder, string subject)
		{
			string path = WriteMessage(subject);
			mm.AddMessage(new MimeReader(path), folder);
			long length = new FileInfo(path).Length;
			File.Delete(path);
			return length;
		}

		/// <summary>
		/// Matches names exactly. Listed names use '\\' between levels, so callers pass "Jobs\\Sub"
		/// rather than "Jobs/Sub". Returns null when no entry matches.
		/// </summary>
		private static MailboxInfo Listed(MailboxManager mm, string name)
		{
			foreach (MailboxInfo info in mm.MailboxNames)
				if (info.name == name)
					return info;
			return null;
		}

		[Fact]
		public void DeliveredMessagesReadBackAfterReload()
		{
			MailboxManager mm = NewStore("deliver");
			// The before/after pair brackets both deliveries, so each InternalDate must fall
			// inside that interval.
			DateTime before = DateTime.Now;
			long first = Deliver(mm, "Inbox", "one");
			// "INBOX" differs from "Inbox" only in case and must reach the same folder.
			long second = Deliver(mm, "INBOX", "two");
			DateTime after = DateTime.Now;
			// Read from the live store so that its InternalDate can be compared with the reloaded
			// one, showing that the date is stored rather than set again at load.
			MailMessage delivered = mm.Inbox.GetMessage(2);

			MailboxManager loaded = Reload(mm);
			Mailbox inbox = loaded.GetMailbox("inbox");
			// A lookup in any case returns the very object exposed as Inbox.
			Assert.Same(inbox, loaded.Inbox);
			Assert.Equal(2, inbox.MessageArr.Count);
			long[] sizes = { first, second };
			for (int i = 1; i <= 2; i++)
			{
				MailMessage msg = inbox.GetMessage(i);
				// Uids start at 1 and follow delivery order.
				Assert.Equal((uint)i, msg.Uid);
				Assert.Equal(sizes[i - 1], msg.Size);
				Assert.Equal(sizes[i - 1], new FileInfo(msg.FilePath).Length);
				Assert.True(msg.Flags.isRecent && !msg.Flags.isSeen && !msg.Flags.isDeleted);
				Assert.InRange(msg.InternalDate, before, after);
			}
			Assert.Equal(delivered.InternalDate, inbox.GetMessage(2).InternalDate);
			Assert.Equal("two", inbox.GetMessage(2).Header["subject"]);
			// Folder size and store size are each the sum of the two delivered byte lengths.
			Assert.Equal(first + second, inbox.Size);
			Assert.Equal(first + second, loaded.Size);
			// The files lie in the directory of the folder as listed, whatever the case asked for.
			Assert.True(File.Exists(Path.Combine(Path.Combine(mm.Path, "Inbox"), Path.GetFileName(inbox.GetMessage(2).FilePath))));
		}

		[Fact]
		public void FoldersAndSubscriptionsAreKeptInRootConfig()
		{
			MailboxManager mm = NewStore("folders");
			string reason;
			Assert.True(mm.CreateMailbox("Work"));
			Assert.True(mm.CreateMailbox("Work/Sub"));
			Assert.True(mm.CreateMailbox("Workshop"));
			// "WORK" differs from the existing "Work" only in case, so creating it fails.
			Assert.False(mm.CreateMailbox("WORK"));
			long size = Deliver(mm, "work/sub", "sub");

			// Renaming the parent carries the child and its message along; later the message is
			// found under Jobs/Sub.
			Assert.True(mm.RenameMailbox("Work", "Jobs", out reason));
			// Renaming onto an existing folder fails even when only the case differs.
			Assert.False(mm.RenameMailbox("Jobs", "workshop", out reason));
			Assert.True(mm.DeleteMailbox("Workshop", out reason));
			Assert.False(mm.DeleteMailbox("Workshop", out reason));

			// CreateMailbox subscribes, and the rename takes the subscriptions along.
			Assert.False(mm.Unsubscribe("Work", out reason));
			Assert.True(mm.Unsubscribe("Jobs", out reason));
			Assert.False(mm.Unsubscribe("Jobs", out reason));
			// Subscribing to a folder that does not exist fails.
			Assert.False(mm.Subscribe("Nothing", out reason));
			Assert.True(mm.Subscribe("Jobs", out reason));
			// Jobs is already subscribed, and the name is compared without regard to case.
			Assert.False(mm.Subscribe("JOBS", out reason));
			// '/' and '\\' both separate levels.
			Assert.False(mm.Subscribe("Jobs/Sub", out reason));
			Assert.True(mm.Unsubscribe("Jobs/Sub", out reason));
			Assert.True(mm.Subscribe("Jobs/Sub", out reason));

			MailboxManager loaded = Reload(mm);
			string[] names = new string[loaded.MailboxNames.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = loaded.MailboxNames[i].ToString();
			// Names come back with '\\' whatever separator created them; they are sorted because
			// the listing order is not asserted.
			Array.Sort(names);
			Assert.Equal(new[] { "Inbox", "Jobs", "Jobs\\Sub" }, names);
			// This order is asserted as is. Jobs was unsubscribed and subscribed again before
			// Jobs/Sub was, so the re-added entries end up as Jobs, then Jobs\Sub.
			Assert.Equal(new[] { "Jobs", "Jobs\\Sub" }, (string[])loaded.SubscribedList.ToArray(typeof(string)));
			Mailbox sub = loaded.GetMailbox("Jobs/Sub");
			Assert.Equal(1, sub.MessageArr.Count);
			Assert.Equal("sub", sub.GetMessage(1).Header["subject"]);
			// The size in the folder listing equals the bytes delivered through the old path
			// "work/sub".
			Assert.Equal(size, Listed(loaded, "Jobs\\Sub").size);
			Assert.Equal(0, loaded.GetMailbox("Jobs").MessageArr.Count);

			// The static pair reads back the non-ASCII names it writes.
			string dir = Path.Combine(Path.GetTempPath(), "rootcfg_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The static pair works on any directory, with no user or domain. A name written with
			// '/' reads back with '\\'.
			MailboxManager.Serialize(dir, new[] { new MailboxInfo("Caf\u00e9/\u00dcber", 5) }, new[] { "Caf\u00e9" });
			MailboxInfo[] infos;
			string[] subscribed;
			MailboxManager.Deserialize(dir, out infos, out subscribed);
			Assert.Equal("Caf\u00e9\\\u00dcber", infos[0].name);
			Assert.Equal(new[] { "Caf\u00e9" }, subscribed);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ExpungeRemovesDeletedMessages()
		{
			MailboxManager mm = NewStore("expunge");
			long[] sizes = { Deliver(mm, "Inbox", "a"), Deliver(mm, "Inbox", "b"), Deliver(mm, "Inbox", "c") };
			Mailbox inbox = mm.Inbox;
			string firstPath = inbox.GetMessage(1).FilePath;
			inbox.GetMessage(1).Flags.isDeleted = true;
			inbox.GetMessage(3).Flags.isDeleted = true;
			ArrayList expunged = new ArrayList();
			// The list receives positions as they stand at each removal. Removing position 1 moves
			// the old third message to position 2, so the list reads 1, 2 rather than 1, 3.
			inbox.Expunge(expunged);

			Assert.Equal(new object[] { 1, 2 }, expunged.ToArray());
			Assert.False(File.Exists(firstPath));
			Mailbox loaded = Reload(mm).Inbox;
			Assert.Equal(1, loaded.MessageArr.Count);
			// The survivor keeps uid 2; uids are never renumbered after an expunge.
			Assert.Equal(2u, loaded.GetMessage(1).Uid);
			Assert.Equal(sizes[1], loaded.Size);
		}

		[Fact]
		public void MessageSetsHandleStarRangesAndRepeats()
		{
			MailboxManager mm = NewStore("sets");
			Assert.True(mm.CreateMailbox("Empty"));
			Mailbox empty = mm.GetMailbox("Empty");
			// On an empty folder, "*" and "1:*" yield no ids rather than an error.
			Assert.Empty(empty.GetMessageSet("*", false));
			Assert.Empty(empty.GetMessageSet("1:*", true));
			for (int i = 0; i < 4; i++)
				Deliver(mm, "Inbox", "m" + i);
			Mailbox inbox = mm.Inbox;
			inbox.GetMessage(2).Flags.isDeleted = true;
			inbox.Expunge();
			// Positions 1..3 now hold uids 1, 3, 4.

			Assert.Equal("4:3", Ids(inbox.GetMessageSet("*", false)));
			Assert.Equal("4:3", Ids(inbox.GetMessageSet("*", true)));
			// Repeats are dropped and first-seen order is kept: "1:3,2" gives positions 1, 2, 3,
			// and the second 2 adds nothing.
			Assert.Equal("1:1 3:2 4:3", Ids(inbox.GetMessageSet("1:3,2", false)));
			Assert.Equal("3:2 4:3", Ids(inbox.GetMessageSet("2:*,3", false)));
			// The range running past the end is cut to the existing messages, the repeated 4 is
			// dropped, and 1 comes last as asked.
			Assert.Equal("3:2 4:3 1:1", Ids(inbox.GetMessageSet("2:9,4,1", true)));
		}

		/// <summary>
		/// "uid:position" of each id, in order.
		/// </summary>
		private static string Ids(MessageID[] ids)
		{
			StringBuilder sb = new StringBuilder();
			foreach (MessageID id in ids)
				sb.AppendFormat("{0}{1}:{2}", sb.Length > 0 ? " " : "", id.Uid, id.Position);
			return sb.ToString();
		}

		[Fact]
		public void RebuildWithoutIndexKeepsSizesAndUids()
		{
			MailboxManager mm = NewStore("rebuild");
			string reason;
			// Created again after a delete, the folder starts a new uid validity.
			Assert.True(mm.CreateMailbox("Archive"));
			Assert.True(mm.DeleteMailbox("Archive", out reason));
			Assert.True(mm.CreateMailbox("Archive"));
			uint validity = mm.GetMailbox("Archive").UidValidityValue;
			// A created folder has a nonzero validity and can be selected.
			Assert.True(validity > 0);
			Assert.False(mm.GetMailbox("Archive").NoSelect);
			long size = Deliver(mm, "Archive", "one") + Deliver(mm, "Archive", "two");
			// The folder's directory is taken from a message file's location, which is where
			// mailbox.cfg and the message_*.eml files lie.
			string dir = Path.GetDirectoryName(mm.GetMailbox("Archive").GetMessage(1).FilePath);
			// Created again over an index that still holds messages, the folder keeps them.
			Mailbox again;
			// Create over the existing directory succeeds and reuses the stored validity and
			// messages instead of starting empty.
			Assert.True(Mailbox.Create(dir, "Archive", out again));
			Assert.Equal(validity, again.UidValidityValue);
			Assert.Equal("two", again.GetMessage(2).Header["subject"]);
			// With mailbox.cfg gone, only the message files remain, so the reload below has to
			// rebuild the folder from them.
			File.Delete(Path.Combine(dir, "mailbox.cfg"));

			MailboxManager loaded = Reload(mm);
			Mailbox archive = loaded.GetMailbox("archive");
			// Validity, last uid, per-message uids and total size are all recovered from the files
			// alone.
			Assert.Equal(validity, archive.UidValidityValue);
			Assert.Equal(2u, archive.LastUid);
			Assert.Equal(1u, archive.GetMessage(1).Uid);
			Assert.Equal(2u, archive.GetMessage(2).Uid);
			Assert.Equal(size, archive.Size);
			Assert.Equal(size, Listed(loaded, "Archive").size);

			// A third message takes the next uid, and a full rebuild does not count sizes twice.
			size += Deliver(loaded, "Archive", "three");
			Assert.Equal(3u, archive.GetMessage(3).Uid);
			// Each delivered message is one message_*.eml file in the folder directory.
			Assert.Equal(3, Directory.GetFiles(dir, "message_*.eml").Length);
			loaded.Rebuild();
			Assert.Equal(size, Listed(loaded, "Archive").size);
			// A fresh reload after Rebuild still finds the three messages on disk.
			Assert.Equal(3, Reload(loaded).GetMailbox("Archive").MessageArr.Count);
		}
	}
}
