using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Generic spam check settings.  This is for use in user interface only.  For actual spam testing,
	/// see SpamAnalyzer.cs
	/// </summary>
	public class SpamCheck
	{
		public string name = "";
		public string description = "";

		public SpamCheck(string name, string description)
		{
			this.name = name;
			this.description = description;
		}
	}

	public class SpamFilter
	{
		public SpamCheck check = null;
		public int weight = 0;

		public SpamFilter(SpamCheck check, int weight)
		{
			this.check = check;
			this.weight = weight;
		}

		/// <summary>
		/// Sums the weight of each failed check whose name matches a filter, ignoring case and
		/// surrounding spaces. A failed name with no matching filter adds nothing; only the first
		/// matching filter counts.
		/// </summary>
		public static int GetSpamWeight(SpamFilter[] checks, string[] failedChecks)
		{
			int sum = 0;
			string checkName = "";

			for (int ix = 0; ix < failedChecks.Length; ix++)
			{
				// Normalized once per failed check so the inner loop only has to normalize the
				// filter names.
				checkName = failedChecks[ix].Trim().ToUpper();
				for (int ix2 = 0; ix2 < checks.Length; ix2++)
				{
					if (checks[ix2].check.name.Trim().ToUpper() == checkName)
					{
						sum += checks[ix2].weight;
						break;
					}
				}
			}

			return sum;
		}
	}

	/// <summary>
	/// Generic spam check for IP lookups.  This is for use in user interface only.
	/// For actual spam testing, see SpamAnalyzer.cs
	/// </summary>
	public class Ip4rLookup : SpamCheck
	{
		/// <summary>
		/// The DNS zone to query, appended after the reversed sender address.
		/// </summary>
		public string lookupDomain = "";

		public Ip4rLookup(string name, string lookupDomain, string description) : base(name, description)
		{
			this.lookupDomain = lookupDomain;
		}
	}
}
