using System;
using System.Data;
using System.IO;
using System.Security;
using EvbeDex;

namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// This class will create an aliasList.xml file without loading up the entire
	/// file in memory.  This is necessary because we don't want to hold everything in memory
	/// and the aliasList.xml will passing a DataSet to the WriteXml function will be slow
	/// and it would have to be an extrememly large DataSet to hold all the aliases.
	/// </summary>
	public class AliasListXmlWriter
	{
		/// <summary>
		/// Set once by the constructor and reopened by every write, so no stream stays open between
		/// calls.
		/// </summary>
		private string filePath = "";
		private bool isHeaderWritten = false;
		private Object writeLockObj = new Object();
		private bool isClosed = false;

		public AliasListXmlWriter(string directory)
		{
			if ( !Directory.Exists(directory) )
				Directory.CreateDirectory(directory);
			
			filePath = Path.Combine(directory, "aliasList.xml");
	
		}

		public void Open()
		{
			// A closed file only needs its closing tag, so reopening would truncate the finished
			// file back to a header.
			if ( isClosed )
				throw new Exception("Can't open aliasList.xml.  The file has already been closed.");

			lock(this.writeLockObj)
			{
				// Only the first call writes the header; FileMode.Create truncates, so a second
				// call would wipe written addresses.
				if ( isHeaderWritten == true )
					return;

				using ( StreamWriter sw = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read)) )
				{
					sw.WriteLine("<?xml version=\"1.0\" standalone=\"yes\"?>");
					sw.WriteLine("<AliasDataSet xmlns=\"http://tempuri.org/AliasDataSet.xsd\">");
				}
				
				isHeaderWritten = true;
			}
		}

		public void AddAddress(string name)
		{
			if ( isClosed )
				throw new Exception("Can't add an address to aliasList.xml.  The file has already been closed.");

			// The header check runs outside the lock, but Open repeats it inside, so a racing
			// second caller writes no second header.
			if ( isHeaderWritten == false )
				Open();

			lock(this.writeLockObj)
			{
				// Appends one line per call, so memory use stays flat however many aliases there
				// are.
				using ( StreamWriter sw = new StreamWriter(filePath, true) )
				{
					// The name goes into the attribute with XML escaping.
					sw.WriteLine(string.Format("<Address d2p1:address=\"{0}\" xmlns:d2p1=\"http://tempuri.org/AliasDataSet.xsd\" />", SecurityElement.Escape(name)));
				}
			}
		}

		public void Close()
		{
			// Closing before any address still yields a header followed by the closing tag.
			if ( isHeaderWritten == false )
				Open();

			lock(this.writeLockObj)
			{
				using ( StreamWriter sw = new StreamWriter(filePath, true) )
				{
					sw.WriteLine("</AliasDataSet>");
				}
				isClosed = true;
			}
		}		
	}
}
