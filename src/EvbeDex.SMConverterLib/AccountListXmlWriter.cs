using System;
using System.IO;
using System.Security;

namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// A utility class for writing account and list info to the ZallaLio xml format for import into a ZallaLio installation.
	/// </summary>
	public class AccountListXmlWriter
	{
		/// <summary>
		/// Builds accountList.xml by appending one Address element per call. The lock makes the
		/// header write and each append run one at a time.
		/// </summary>
		private string filePath = "";
		private bool isHeaderWritten = false;
		private object writeLockObj = new object();
		private bool isClosed = false;

		/// <summary>
		/// Opens an xml writer with a specified path to a domain installation.
		/// </summary>
		/// <param name="directory">The domain installation location.</param>
		public AccountListXmlWriter(string directory)
		{
			if ( !Directory.Exists(directory) )
				Directory.CreateDirectory(directory);
			this.filePath = Path.Combine(directory, "accountList.xml");
		}


		/// <summary>
		/// Begins writing address information to the file that initialized this class.
		/// </summary>
		public void Open()
		{
			// The isClosed check runs outside the lock. After Close, later adds fail instead of
			// writing past the closing tag.
			if ( isClosed )
				throw new Exception("Can't open accountList.xml.  The file has already been closed.");

			lock(writeLockObj)
			{
				// The flag is checked again inside the lock, so two threads cannot both write the
				// header.
				if ( isHeaderWritten )
					return;

				// FileMode.Create truncates any earlier accountList.xml, so the file only holds
				// addresses added through this instance.
				using ( StreamWriter sw = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))  )
				{
					sw.WriteLine(@"<?xml version=""1.0"" standalone=""yes""?>");
					sw.WriteLine(@"<AddressesDataSet xmlns=""http://tempuri.org/AddressesDataSet.xsd"">");
				}
				isHeaderWritten = true;
			}
		}
		/// <summary>
		/// Adds a user account to the file.
		/// </summary>
		/// <param name="userName">The username to add.</param>
		public void AddUser(string userName)
		{
			AddAddress(userName, "mailbox");
		}

		/// <summary>
		/// Adds a list account to the file.
		/// </summary>
		/// <param name="listName">The list account to add.</param>
		public void AddList(string listName)
		{
			AddAddress(listName, "list");
		}

		/// <summary>
		/// Adds an alias account to the file.
		/// </summary>
		/// <param name="aliasName">The alias name to add.</param>
		public void AddAlias(string aliasName)
		{
			AddAddress(aliasName, "alias");
		}

		/// <summary>
		/// Adds an address to the file.
		/// </summary>
		/// <param name="name">The name of the account to add.</param>
		/// <param name="type">The type of account (either alias, list, or mailbox).</param>
		public void AddAddress(string name, string type)
		{
			// The type must be "alias", "list" or "mailbox", as used by AddUser, AddList and
			// AddAlias.
			if ( isClosed )
				throw new Exception("Can't add an address to accountList.xml.  The file has already been closed.");
			if ( !isHeaderWritten )
				Open();

			lock(writeLockObj)
			{
				using ( StreamWriter sw = new StreamWriter(filePath, true) )
					sw.WriteLine(string.Format(@"<Address d2p1:name=""{0}"" d2p1:type=""{1}"" xmlns:d2p1=""http://tempuri.org/AddressesDataSet.xsd"" />", SecurityElement.Escape(name), type));
			}
		}

		/// <summary>
		/// Finishes writing and closes the file that is being written.
		/// </summary>
		/// <remarks>This method should be called when all data has been written to the file(s).  It is unusable after this method has been called.</remarks>
		public void Close()
		{
			if ( !isHeaderWritten )
				Open();

			lock(writeLockObj)
			{
				using ( StreamWriter sw = new StreamWriter(filePath, true) )
					sw.WriteLine(@"</AddressesDataSet>");
				isClosed = true;
			}
		}
	}
}
