// Stand-in for System.Data.OleDb and the Jet provider (Mono does not implement OleDb, Linux has no
// Jet): the members that MailMaxDBAccess calls. The SQL goes unchanged to SQLite (Mono.Data.Sqlite)
// on the file named by the connection string's Data Source, so a MailMax database is a SQLite file
// with the tables and columns the queries read.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal SqliteConnection connection;

		public OleDbConnection(string connectionString)
		{
			DbConnectionStringBuilder given = new DbConnectionStringBuilder();
			given.ConnectionString = connectionString;
			SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
			sqlite.DataSource = (string)given["Data Source"];
			connection = new SqliteConnection(sqlite.ConnectionString);
		}

		public ConnectionState State { get { return connection.State; } }
		public void Open() { connection.Open(); }
		public void Close() { connection.Close(); }
	}

	public class OleDbDataAdapter
	{
		private SqliteDataAdapter adapter;

		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
		{
			adapter = new SqliteDataAdapter(selectCommandText, selectConnection.connection);
		}

		public int Fill(DataSet dataSet) { return adapter.Fill(dataSet); }
	}
}
