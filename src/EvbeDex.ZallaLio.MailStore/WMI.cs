using System;
using System.Collections.Generic;
using System.Management;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// Provides static methods for working with server WMI
    /// </summary>
    public class WMI
    {
        /// <summary>
        /// Attempts to retrieve the a list of local DNS servers
        /// </summary>
        /// <returns>Array of local DNS servers</returns>
        public static string[] GetDns()
        {
            List<string> arrReturn = new List<string>();
			try
			{
				ObjectQuery query = new ObjectQuery("select dnsserversearchorder from win32_networkadapterconfiguration where ipenabled = 'true'");
				// Queries the local machine by name.
				ManagementScope scope = new ManagementScope(@"\\" + System.Environment.MachineName + @"\root\cimv2");
				ManagementObjectSearcher searcher =  new ManagementObjectSearcher(scope, query);
				foreach (ManagementObject adapter in searcher.Get())
				{
					// Adapters with no DNS servers configured return null here, so they are
					// skipped.
					string[] dnsServers = (string[]) adapter["dnsserversearchorder"];
					if (dnsServers != null)
					{
						foreach (string dnsServer in dnsServers)
						{
							// Servers listed on several adapters are kept once, in first-seen
							// order.
							if (!arrReturn.Contains(dnsServer))
								arrReturn.Add(dnsServer);
						}
					}
				}
			}
			catch { }
            return arrReturn.ToArray();
        }
    }
}
