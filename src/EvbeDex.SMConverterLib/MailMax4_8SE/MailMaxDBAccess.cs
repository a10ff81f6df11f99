/*
 * Wraps a single static OleDb connection to a MailMax .mdb file. SetDataBase must be called before
 * anything else; every other method throws if the connection was never set. Each getter reopens
 * the connection if it is closed and fills a DataSet from one SELECT. It then maps the rows into
 * objects and returns a typed array, which is empty when no rows match. The connection stays open
 * between calls until Close is called, and Domain and User call these getters to load their lazy
 * collections.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Data;

namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	public class MailMaxDBAccess
	{
		/// <summary>
		/// Shared by every caller in the process; each call to SetDataBase replaces it with a new,
		/// unopened connection.
		/// </summary>
		private static OleDbConnection oleDbConn = null;

		/// <summary>
		/// sets the path to the .mdb file to open
		/// </summary>
		public static void SetDataBase(string filePath)
		{
			string connStr = String.Format("Provider=Microsoft.Jet.OLEDB.4.0; Data Source={0}", filePath);
			oleDbConn = new OleDbConnection(connStr);
		}

		/// <summary>
		/// opens a connection to the .mdb database
		/// </summary>
		public static void Open()
		{
			if (oleDbConn == null)
			{
				throw new Exception("Database connection has not been initialized");
			}
			// OleDbConnection.Open throws if the connection is already open, so the getters call
			// this only when State is Closed.
			oleDbConn.Open();
		}

		/// <summary>
		/// closes connection
		/// </summary>
		public static void Close()
		{
			// Does nothing when there is no connection or it is already closed, so it can be
			// called more than once.
			if (oleDbConn == null || oleDbConn.State == ConnectionState.Closed)
			{
				return;
			}
			oleDbConn.Close();
		}

		/// <summary>
		/// gets a list of domains
		/// </summary>
		public static Domain[] GetDomains()
		{
			if (oleDbConn == null)
			{
				throw new Exception("Database connection has not been initialized");
			}
			if (oleDbConn.State == ConnectionState.Closed)
			{
				Open();
			}
			ArrayList domains = new ArrayList();
			Domain currDomain;

			OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT * FROM [Domain]", oleDbConn);
			DataSet ds = new DataSet();
			// Fill leaves the connection in the state it found it, so the connection opened above
			// stays open after the query.
			adapter.Fill(ds);

			DataTable t = ds.Tables[0];
			// Fill creates the table even when no rows match, in which case the loop adds nothing
			// and an empty array is returned.
			if (t != null)
			{
				foreach(DataRow row in t.Rows)
				{
					currDomain = new Domain();
					// The unboxing cast needs the id column to hold an Int32. A DBNull in
					// emailLimit2 makes Convert.ToInt32 throw, which aborts the whole list.
					currDomain.id = (int) row["id"];
					currDomain.name = row["name"].ToString();
					currDomain.directory = row["Dir"].ToString();
					currDomain.ip = row["ip"].ToString();
					// Unlike the user disk limit, the domain limit is copied as stored.
					currDomain.sizeLimit = Convert.ToInt32(row["emailLimit2"]);

					domains.Add(currDomain);
				}
			}

			// ToArray with the element type gives a Domain[] rather than object[], so the cast
			// succeeds.
			return (Domain[])domains.ToArray(typeof(Domain));
		}

		/// <summary>
		/// gets array of domains that are aliases to given domain id
		/// </summary>
		/// <param name="domainId">domain id to get aliases for</param>
		/// <returns>string array of domain aliases</returns>
		public static string[] GetDomainAliases(int domainId)
		{

			if (oleDbConn == null)
			{
				throw new Exception("Database connection has not been initialized");
			}
			if (oleDbConn.State == ConnectionState.Closed)
			{
				Open();
			}
			ArrayList domainAliases = new ArrayList();

			// The integer id is formatted straight into the SQL text, so no quoting is needed.
			OleDbDataAdapter adapter = new OleDbDataAdapter(String.Format("SELECT * FROM DomainAlias WHERE DomainID = {0}", domainId), oleDbConn);
			DataSet ds = new DataSet();
			adapter.Fill(ds);

			DataTable t = ds.Tables[0];
			if (t != null)
			{
				foreach(DataRow row in t.Rows)
				{
					// Returns only the AliasName column of each matching row.
					domainAliases.Add(row["AliasName"].ToString());
				}
			}
			return (string[])domainAliases.ToArray(typeof(string));
		}

		/// <summary>
		/// gets a list of users
		/// </summary>
		public static User[] GetUsers(int domainID)
		{
			if (oleDbConn == null)
			{
				throw new Exception("Database connection has not been initialized");
			}
			if (oleDbConn.State == ConnectionState.Closed)
			{
				Open();
			}
			ArrayList users = new ArrayList();
			User currUser;

			OleDbDataAdapter adapter = new OleDbDataAdapter(String.Format("SELECT * FROM Users WHERE domainID = {0}", domainID), oleDbConn);
			DataSet ds = new DataSet();
			adapter.Fill(ds);

			DataTable t = ds.Tables[0];
			if (t != null)
			{
				foreach(DataRow row in t.Rows)
				{
					currUser = new User();
					currUser.id = (int) row["id"];
					currUser.firstName = row["FirstName"].ToString();
					currUser.lastName = row["LastName"].ToString();
					currUser.userName = row["UserName"].ToString();
					currUser.password = row["Password"].ToString();
					currUser.autoResponderSubject = row["RespondSubject"].ToString();
					currUser.autoResponderBody = row["RespondIntro"].ToString();
					// Any positive value counts as enabled, and zero or a negative value as
					// disabled; this applies to ForwardMail as well.
					currUser.useAutoResponse = (Convert.ToInt32(row["AutoRespond"]) > 0 ? true : false);
					currUser.useForward = (Convert.ToInt32(row["ForwardMail"]) > 0 ? true : false);
					currUser.sizeLimit = Convert.ToInt32(row["disklimit"]);
					if (currUser.sizeLimit > 0)
					{
						// Positive limits are divided by 1024 and then increased by one: 5000
						// gives 4 + 1 = 5, and 2048 gives 2 + 1 = 3, so even exact multiples go up
						// by one. Zero and negative values stay unchanged.
						currUser.sizeLimit = currUser.sizeLimit/1024 + 1;
					}

					users.Add(currUser);
				}
			}

			return (User[])users.ToArray(typeof(User));
		}

		/// <summary>
		/// gets array of mailboxes for specified user ID
		/// </summary>
		public static Mailbox[] GetMailboxes(int userID)
		{
			if (oleDbConn == null)
			{
				throw new Exception("Database connection has not been initialized");
			}
			if (oleDbConn.State == ConnectionState.Closed)
			{
				Open();
			}
			ArrayList mailboxes = new ArrayList();
			Mailbox currMailbox;

			// Returns every mailbox of the user at any depth; the overload below narrows the
			// result to the children of one parent.
			OleDbDataAdapter adapter = new OleDbDataAdapter(String.Format("SELECT * FROM Mailboxes WHERE userID = {0}", userID), oleDbConn);
			DataSet ds = new DataSet();
			adapter.Fill(ds);

			DataTable t = ds.Tables[0];
			if (t != null)
			{
				foreach(DataRow row in t.Rows)
				{
					currMailbox = new Mailbox();
					currMailbox.name = row["name"].ToString();
					currMailbox.subscribed = (Convert.ToInt32(row["subscribed"]) > 0);
					// boxid becomes the mailbox's UID validity value, and Convert.ToUInt32 throws
					// for a negative boxid.
					currMailbox.uidvv = Convert.ToUInt32(row["boxid"]);

					mailboxes.Add(currMailbox);
				}
			}

			return (Mailbox[])mailboxes.ToArray(typeof(Mailbox));
		}

		/// <summary>
		/// gets mailboxes owned by user id
		/// </summary>
		/// <param name="userID">user id of mailboxes to get</param>
		/// <param name="parentID">parent id of the mailboxes to get</param>
		/// <returns>array of mailboxes</returns>
		public static Mailbox[] GetMailboxes(int userID, uint parentID)
		{
			if (oleDbConn == null)
			{
				throw new Exception("Database connection has not been initialized");
			}
			if (oleDbConn.State == ConnectionState.Closed)
			{
				Open();
			}
			ArrayList mailboxes = new ArrayList();
			Mailbox currMailbox;

			OleDbDataAdapter adapter = new OleDbDataAdapter(String.Format("SELECT * FROM Mailboxes WHERE userID = {0} AND parent = {1}",
				userID, parentID), oleDbConn);
			DataSet ds = new DataSet();
			adapter.Fill(ds);

			DataTable t = ds.Tables[0];
			if (t != null)
			{
				foreach(DataRow row in t.Rows)
				{
					currMailbox = new Mailbox();
					currMailbox.name = row["name"].ToString();
					currMailbox.subscribed = (Convert.ToInt32(row["subscribed"]) > 0);
					currMailbox.uidvv = Convert.ToUInt32(row["boxid"]);

					mailboxes.Add(currMailbox);
				}
			}
			return (Mailbox[])mailboxes.ToArray(typeof(Mailbox));
		}

		/// <summary>
		/// gets aliases for the specified user account
		/// </summary>
		public static string[] GetAliases(int userId)
		{
			if (oleDbConn == null)
			{
				throw new Exception("Database connection has not been initialized");
			}
			if (oleDbConn.State == ConnectionState.Closed)
			{
				Open();
			}

			ArrayList aliases = new ArrayList();
			// Matches UserAlias rows whose id column equals the user's id, and returns their alias
			// column.
			OleDbDataAdapter adapter = new OleDbDataAdapter(String.Format("SELECT * FROM UserAlias WHERE [id] = {0}", userId), oleDbConn);
			DataSet ds = new DataSet();
			adapter.Fill(ds);

			DataTable t = ds.Tables[0];
			if (t != null)
			{
				foreach(DataRow row in t.Rows)
				{
					aliases.Add(row["alias"].ToString());
				}
			}

			return (string[])aliases.ToArray(typeof(string));
		}

		public static string[] GetForwards(int userId)
		{
			if (oleDbConn == null)
			{
				throw new Exception("Database connection has not been initialized");
			}
			if (oleDbConn.State == ConnectionState.Closed)
			{
				Open();
			}

			ArrayList forwards = new ArrayList();
			// Matches Forwards rows on the user's id, just like the alias lookup, and returns
			// their EmailAddr column.
			OleDbDataAdapter adapter = new OleDbDataAdapter(String.Format("SELECT * FROM Forwards WHERE [id] = {0}", userId), oleDbConn);
			DataSet ds = new DataSet();
			adapter.Fill(ds);

			DataTable t = ds.Tables[0];
			if (t != null)
			{
				foreach(DataRow row in t.Rows)
				{
					forwards.Add(row["EmailAddr"].ToString());
				}
			}

			return (string[])forwards.ToArray(typeof(string));
		}
	}
}
