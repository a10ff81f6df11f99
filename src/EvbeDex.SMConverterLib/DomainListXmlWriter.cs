/*
 * Keeps a domains XML file in step with two in-memory tables: domain name to directory, and domain
 * alias to domain. The constructor loads any existing file into the tables and then rewrites the
 * whole file from them. After that, a new name is appended by writing over the closing tag. A name
 * already present forces a full rewrite instead, because its old element cannot be edited where it
 * stands. writeLockObj serializes every write to the file.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using EvbeDex.ZallaLio.MailStore.DataSets;

namespace EvbeDex.SMConverterLib
{
    public class DomainListXmlWriter
    {
		private string filePath = "";
		private bool overwrite = true;
		private object writeLockObj = new object();
		/// <summary>
		/// Keys are trimmed, lowercased domain names and values are directories; on load the first
		/// entry for a name wins.
		/// </summary>
		private Hashtable domainHash = new Hashtable();
		/// <summary>
		/// Keys are trimmed, lowercased alias names and values are the target domain names.
		/// </summary>
		private Hashtable domainAliasHash = new Hashtable();
		/// <summary>
		/// Set when an existing name gets a new value, which makes the add method rewrite the whole
		/// file; Rewrite clears it.
		/// </summary>
		private bool rewrite = false;

        public DomainListXmlWriter(string filePath, bool overwrite)
        {
			this.overwrite = overwrite;
            this.filePath = filePath;

			LoadCurrentDomains();
			// Even when no file existed, this leaves one that ends exactly with the closing tag
			// the append paths seek back over.
			Rewrite();
        }

		private void LoadCurrentDomains()
		{
			try
			{
				DomainsDataSet ds = new DomainsDataSet();

				if ( File.Exists(filePath) )
				{
					Stream dataFile = null;
					// An unreadable or malformed file throws, so the rewrite never replaces it with
					// the entries read so far.
					try 
					{
						dataFile = new BufferedStream(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
						ds.ReadXml(dataFile);
					} 
					finally 
					{
						if (dataFile != null )
							dataFile.Close();
					}
				}

				string name;
				foreach ( DomainsDataSet.DomainRow domainRow in ds.Domain.Rows )
				{
					name = domainRow.name.Trim().ToLower();
					if ( !domainHash.Contains(name) )
						domainHash.Add(name, domainRow.directory);
				}
				foreach ( DomainsDataSet.AliasRow domainAliasRow in ds.Alias.Rows )
				{
					name = domainAliasRow.name.Trim().ToLower();
					if ( !domainAliasHash.Contains(name) )
						domainAliasHash.Add(name, domainAliasRow.domain);
				}
			}
			catch ( Exception ex )
			{
				throw new Exception(string.Format("Can't read {0}: {1}", filePath, ex.Message), ex);
			}
		}

		private void Rewrite()
		{
			lock(writeLockObj)
			{
				// Opening without append truncates the file, so every loaded or added entry is
				// written again.
				using ( StreamWriter sw = new StreamWriter(filePath, false) )
				{
					sw.WriteLine(@"<?xml version=""1.0"" standalone=""yes""?>");
					sw.WriteLine(@"<DomainsDataSet xmlns=""http://tempuri.org/DomainsDataSet.xsd"">");
					// The tables are enumerated under the locks AddDomain and AddDomainAlias change
					// them under.
					lock(domainHash.SyncRoot)
						foreach ( string domainName in domainHash.Keys )
							sw.WriteLine(string.Format(@"<Domain d2p1:name=""{0}"" d2p1:directory=""{1}"" xmlns:d2p1=""http://tempuri.org/DomainsDataSet.xsd"" />", 
								SecurityElement.Escape(domainName), SecurityElement.Escape((string)domainHash[domainName])));
					lock(domainAliasHash.SyncRoot)
						foreach ( string domainAliasName in domainAliasHash.Keys )
							sw.WriteLine(string.Format(@"<Alias><name>{0}</name><domain>{1}</domain></Alias>", SecurityElement.Escape(domainAliasName), SecurityElement.Escape((string)domainAliasHash[domainAliasName])));
					// Write rather than WriteLine, so the file ends with exactly these 17
					// characters and no line break.
					sw.Write(@"</DomainsDataSet>");
				}
				rewrite = false;
			}
		}

		public void AddDomain(string domainName, string domainPath)
		{
			// Normalized the same way as names loaded from the file, so " Example.COM " matches a
			// stored "example.com".
			domainName = domainName.Trim().ToLower();
			lock(domainHash.SyncRoot)
			{
				if ( domainHash.Contains(domainName) )
				{
					domainHash[domainName] = domainPath;
					rewrite = true;
				}
				else
				{
					domainHash.Add(domainName, domainPath);
				}
			}
			if ( rewrite )
			{
				Rewrite();
			}
			else
			{					
				lock(writeLockObj)
				{
					using ( StreamWriter sw = new StreamWriter(File.OpenWrite(filePath)) ) 
					{
						// "</DomainsDataSet>" is 17 characters, so seeking 17 back from the end
						// puts the new element over the closing tag, which is written again after
						// it.
						sw.BaseStream.Seek(-17, SeekOrigin.End);
						sw.WriteLine(string.Format(@"<Domain d2p1:name=""{0}"" d2p1:directory=""{1}"" xmlns:d2p1=""http://tempuri.org/DomainsDataSet.xsd"" />", 
							SecurityElement.Escape(domainName), SecurityElement.Escape(domainPath)));
						sw.Write(@"</DomainsDataSet>");
					}
				}
			}
		}

		public void AddDomainAlias(string domainAliasName, string domainName)
		{
			domainAliasName = domainAliasName.Trim().ToLower();
			lock(domainAliasHash.SyncRoot)
			{
				if ( domainAliasHash.Contains(domainAliasName) )
				{
					domainAliasHash[domainAliasName] = domainName;
					rewrite = true;
				}
				else
				{
					domainAliasHash.Add(domainAliasName, domainName);
				}
			}
			if ( rewrite )
			{
				Rewrite();
			}
			else
			{					
				lock(writeLockObj)
				{
					using ( StreamWriter sw = new StreamWriter(File.OpenWrite(filePath)) ) 
					{
						// Same 17-character seek as AddDomain; only the alias name is normalized,
						// and the target domain is stored as passed.
						sw.BaseStream.Seek(-17, SeekOrigin.End);
						sw.WriteLine(string.Format(@"<Alias><name>{0}</name><domain>{1}</domain></Alias>", SecurityElement.Escape(domainAliasName), SecurityElement.Escape(domainName)));
						sw.Write(@"</DomainsDataSet>");
					}
				}
			}
		}
    }
}
