using System;

namespace EvbeDex.ZallaLio.Utilities
{
	/// <summary>
	/// Splits email addresses and header values into their parts.
	/// </summary>
	public class Parser
	{
		/// <summary>
		/// Returns the text before the '@', or the whole string when it has no '@'.
		/// </summary>
		public static string StripUserName(string email)
		{
			int pos = email.IndexOf('@');
			if(pos != -1)
				return email.Substring(0, pos);
			return email;
		}

		/// <summary>
		/// Returns the text after the '@'; the same rule as DeliveryManager.StripDomain.
		/// </summary>
		public static string StripDomain(string email)
		{
			return RelayServer.DeliveryManager.StripDomain(email);
		}

		/// <summary>
		/// Gives the display form of a From or To value: the name of "Name &lt;a@b&gt;" without
		/// quotes, else the address without angle brackets. Never returns null.
		/// </summary>
		public static string GetFriendlyEmail(string email)
		{
			if(email == null)
				return "";

			int pos = email.IndexOf('<');
			if(pos != -1)
			{
				string name = email.Substring(0, pos).Trim().Trim('"').Trim();
				if(name.Length > 0)
					return name;
			}
			return email.Replace("<", "").Replace(">", "").Trim();
		}
	}
}
