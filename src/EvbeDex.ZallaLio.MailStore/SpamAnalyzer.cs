/*
 * Runs DNS checks on the sender IP taken from the message header. IsInIp4rList reverses the four
 * octets once and caches them. It then looks up that name under the list domain. Any address
 * returned counts as listed, while a malformed IP or a failed lookup counts as not listed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

using EvbeDex.Utility;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for SpamAnalyzer.
	/// </summary>
	public class SpamAnalyzer
	{
		private MimeReader message = null;
		private string sendersIp = "";
		private string swappedIp = "";

		public SpamAnalyzer(MimeReader message)
		{
			this.message = message;
			sendersIp = message.Header.SendersIP;
		}

		public bool IsInIp4rList(string listUrl)
		{
			try
			{
				if (swappedIp.Length == 0)
					swappedIp = SwapIP(sendersIp);
				string dns = String.Format("{0}.{1}", swappedIp, listUrl);
				System.Net.IPHostEntry dnsEntry = System.Net.Dns.GetHostByName(dns);
				if (dnsEntry.AddressList.Length > 0)
					return true;
			}
			catch
			{ }
			return false;
		}

		/// <summary>
		/// An address without four dot-separated parts passes. The check fails only when resolution
		/// returns the IP text itself as the host name. Lookup errors also pass.
		/// </summary>
		public bool HasValidReverseDns()
		{
			if (this.sendersIp.Split('.').Length != 4)
				return true;

			System.Net.IPHostEntry dnsEntry;
			try
			{
				dnsEntry = Dns.Resolve(this.sendersIp);
				if (dnsEntry.HostName == this.sendersIp)
					return false;
			}
			catch
			{ }
			return true;
		}

		#region PRIVATE METHODS
		private string SwapIP(string ip)
		{
			string[] parts = ip.Split('.');
			if (parts.Length != 4)
				throw new Exception("Bad ip");
			return String.Format("{0}.{1}.{2}.{3}", parts[3], parts[2], parts[1], parts[0]);
		}
		#endregion
	}
}
