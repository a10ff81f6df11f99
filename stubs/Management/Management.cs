// Stand-in for System.Management (WMI), which Mono does not implement: only the members WMI.GetDns
// calls. It answers the one query WMI.GetDns makes, the DNS servers of the network adapters, with
// the nameserver lines of /etc/resolv.conf as one adapter; any other query throws, as on Mono.
using System;
using System.Collections;
using System.IO;

namespace System.Management
{
	public class ObjectQuery
	{
		public string QueryString;

		public ObjectQuery(string query)
		{
			QueryString = query;
		}
	}

	public class ManagementScope
	{
		public ManagementScope(string path)
		{
		}
	}

	public class ManagementObject
	{
		private Hashtable properties = new Hashtable(StringComparer.OrdinalIgnoreCase);

		public object this[string propertyName]
		{
			get { return properties[propertyName]; }
			set { properties[propertyName] = value; }
		}
	}

	public class ManagementObjectSearcher
	{
		private ObjectQuery query;

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
		{
			this.query = query;
		}

		/// <summary>
		/// dnsserversearchorder is null when resolv.conf lists no server, as for an adapter with none.
		/// </summary>
		public ManagementObject[] Get()
		{
			string text = query.QueryString.ToLower();
			if (text.IndexOf("dnsserversearchorder") == -1 || text.IndexOf("win32_networkadapterconfiguration") == -1)
				throw new NotImplementedException(query.QueryString);

			ArrayList servers = new ArrayList();
			if (File.Exists("/etc/resolv.conf"))
			{
				foreach (string line in File.ReadAllLines("/etc/resolv.conf"))
				{
					string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length > 1 && words[0] == "nameserver")
						servers.Add(words[1]);
				}
			}
			ManagementObject adapter = new ManagementObject();
			adapter["dnsserversearchorder"] = servers.Count > 0 ? (string[])servers.ToArray(typeof(string)) : null;
			return new ManagementObject[] { adapter };
		}
	}
}
