/*
 * Reads a domain list XML file into a DomainsDataSet and returns every domain name trimmed and
 * lower-cased; a missing file yields an empty array, and any exception is swallowed rather than
 * thrown.
 */
using System;
using System.Collections;
using System.IO;
using EvbeDex.ZallaLio.MailStore.DataSets;

namespace EvbeDex.SMConverterLib
{
	public class Utility
	{
		public static string[] GetDomainsFromDomainList(string domainListXmlPath)
		{
			ArrayList domains = new ArrayList();
			try
			{
				DomainsDataSet ds = new DomainsDataSet();

				// read the domainList.xml file and get the list of domains
				if ( File.Exists(domainListXmlPath) )
				{
					Stream fs = null;
					try
					{
						fs = new BufferedStream(new FileStream(domainListXmlPath, FileMode.Open, FileAccess.Read, FileShare.Read));
						ds.ReadXml(fs);
					}
					catch{}
					finally
					{
						// Closing in finally releases the file handle even when ReadXml throws and
						// its exception is discarded.
						if ( fs != null )
							fs.Close();
					}
				}

				// go through the rows
				foreach ( DomainsDataSet.DomainRow domainRow in ds.Domain )
				{
					domains.Add(domainRow.name.Trim().ToLower());
				}
			}
			catch{}
			
			return (string[])domains.ToArray(typeof(string));
		}
	}
}
