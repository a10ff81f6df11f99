/*
 * Inclusive IPv4 address range given as two dotted strings, each parsed into four integer parts,
 * with a test that tells whether an address falls inside it.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	public class IPRange
	{
		private int[]   ipLowArr = new int[4];
		private String  ipLow = "";
		private int[]   ipHighArr = new int[4];
		private String  ipHigh = "";

		/// <summary>
		/// Throws unless both ends have exactly four dot-separated parts that convert to integers;
		/// the original strings are kept only for ToString.
		/// </summary>
		public IPRange(String ipLow, String ipHigh)
		{
			this.ipLow = ipLow;
			this.ipHigh = ipHigh;

			String[] ipLowStrArr = ipLow.Split('.');
			String[] ipHighStrArr = ipHigh.Split('.');
			
			if(ipLowStrArr.Length != 4 || ipHighStrArr.Length != 4)
				throw new Exception("Invalid ip address");
			
			try
			{
				for (int i = 0 ; i < 4 ; i++)
				{
					ipLowArr[i]  = Convert.ToInt32(ipLowStrArr[i]);
					ipHighArr[i] = Convert.ToInt32(ipHighStrArr[i]);
				}
			}
			catch
			{
				throw new Exception("Invalid ip address");
			}
		}

		public override String ToString()
		{
			return this.ipLow + " to " + this.ipHigh;
		}

		/// <summary>
		/// Malformed input, meaning not four parts or a non-numeric part, returns false instead of
		/// throwing.
		/// </summary>
		public bool CheckIP(String ip)
		{
			String[]    octetTexts = ip.Split('.');
			int[]   octets = new int[4];
            
			if(octetTexts.Length != 4)
				return false;

			try
			{
				for (int i = 0; i < 4; i++)
					octets[i] = Convert.ToInt32(octetTexts[i]);
			}
			catch
			{
				return false;
			}

			return CheckIP(octets);
		}
		public bool CheckIP(int[] ipCheckArr)
		{
			if(ipCheckArr.Length != 4)
				return false;

			long valLow  = ipLowArr[0];
			long valHigh = ipHighArr[0];
			long check   = ipCheckArr[0];

			for (int i = 1 ; i < 4 ; i++)
			{
				valLow  *= 1000;
				valLow  += ipLowArr[i];
				valHigh *= 1000;
				valHigh += ipHighArr[i];
				check   *= 1000;
				check   += ipCheckArr[i];
			}

			if(check >= valLow && check <= valHigh)
				return true;

			return false;
		}
		
	}
}
