using System;
using System.Net;

namespace EvbeDex.ZallaLio.Utilities
{
	/// <summary>
	/// Facts about the machine the server runs on.
	/// </summary>
	public class LocalEnvironment
	{
		/// <summary>
		/// The machine's DNS name, or its plain host name when that cannot be resolved.
		/// </summary>
		public static string DnsName
		{
			get
			{
				try
				{
					return Dns.GetHostEntry(Dns.GetHostName()).HostName;
				}
				catch
				{
					return Environment.MachineName;
				}
			}
		}
	}
}
