/*
 * Holds one mail exchanger, a host name with a preference, whose addresses are resolved the first
 * time they are read, and looks up a domain's MX records sorted by ascending preference. IP and
 * IPs resolve exchange when first read and cache the result. Setting IP directly lets a record
 * stand for a bare address that has no exchange name.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.SmtpClient
{
	public class MXRecord : IComparable
	{
		/// <summary>
		/// -1 and "" are what the parameterless constructor leaves; such records are given an
		/// address through the IP setter instead.
		/// </summary>
		public int preference = -1;
		public string exchange = "";	

		private string ip = "";
		public string IP
		{
			get
			{
				// A failed lookup leaves ip empty, so the next read tries to resolve again.
				if(ip.Length == 0)
				{
					try
					{
						System.Net.IPHostEntry h = System.Net.Dns.Resolve(exchange);
						if(h.AddressList.Length > 0)
							ip = h.AddressList[0].ToString();
					}
					catch{}
				}
				return ip;
			}
			set{ip = value;}
		}

		private string[] ipArr = null;
		public string[] IPs
		{
			get
			{
				if(ipArr == null)
				{
					// A record that was given only an address returns that address without a DNS
					// lookup.
					if(exchange.Length == 0 && ip.Length > 0)
					{
						ipArr = new string[]{ip};
						return ipArr;
					}

					ArrayList ipList = new ArrayList();
					try
					{
						System.Net.IPHostEntry h = System.Net.Dns.Resolve(exchange);
						foreach(System.Net.IPAddress ipEntry in h.AddressList)
							ipList.Add(ipEntry.ToString());
					}
					catch{}

					// Even an empty result is cached, so a failed resolution is not retried
					// through IPs.
					ipArr = (string[])ipList.ToArray(typeof(string));
					// Fills ip from the first address, so IP and IPs agree afterwards.
					if(ip.Length == 0 && ipArr.Length > 0)
						ip = ipArr[0];
				}
				return ipArr;
			}
		}

		public MXRecord()
		{
		}

		public MXRecord(string exchange, int preference)
		{
			this.exchange = exchange;
			this.preference = preference;
		}

		public override string ToString()
		{
			return "Preference : " + this.preference + " Exchange : " + this.exchange;
		}

		public int CompareTo(object obj)
		{
			MXRecord mxr = (MXRecord)obj;
			// Sorts ascending by preference; for example, 10 against 20 gives -10, so the
			// preference-10 host is tried first. Passing an object that is not an MXRecord throws.
			return this.preference-mxr.preference;
		}
	}

	public class MXLookupBackup
	{
		public static MXRecord[] GetMXRecords(string domainName)
		{
			MXRecord mxrecord;
			DnsApiWrapper.DNS_MX_DATA data;
			DnsApiWrapper.DNS dnsWrapper = new DnsApiWrapper.DNS();
			ArrayList wrapperArray;
			ArrayList mxlist = new ArrayList();

			try
			{
				wrapperArray = dnsWrapper.LookupMX(domainName);
				foreach(DnsApiWrapper.DNS_WRAPPER wrapper in wrapperArray)
					if(wrapper.dnsType == DnsApiWrapper.DNSTypes.DNS_TYPE_MX)
					{
						data = (DnsApiWrapper.DNS_MX_DATA)wrapper.dnsData;
						mxrecord = new MXRecord(data.pNameExchange,data.wPreference);
						mxlist.Add(mxrecord);
					}
			}
			catch{}

			// ArrayList.Sort orders the records through MXRecord.CompareTo.
			mxlist.Sort();
			return (MXRecord[])mxlist.ToArray(typeof(MXRecord));
		}
	}
}
