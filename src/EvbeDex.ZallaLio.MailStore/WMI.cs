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
				ManagementScope scope1 = new ManagementScope(@"\\" + System.Environment.MachineName + @"\root\cimv2");
				ManagementObjectSearcher searcher =  new ManagementObjectSearcher(scope1, query);
				foreach (ManagementObject oManagementObj in searcher.Get())
				{
					// Adapters with no DNS servers configured return null here, so they are
					// skipped.
					string[] s = (string[]) oManagementObj["dnsserversearchorder"];
					if (s != null)
					{
						foreach (string t in s)
						{
							// Servers listed on several adapters are kept once, in first-seen
							// order.
							if (!arrReturn.Contains(t))
								arrReturn.Add(t);
						}
					}
				}
			}
			catch { }
            return arrReturn.ToArray();
        }
    }
}
