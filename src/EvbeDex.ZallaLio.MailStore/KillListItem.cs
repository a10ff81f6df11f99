using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Represents what is checked when a kill list is used.
	/// </summary>
	public class KillListItem
	{
		private string compareStr							= "";
		private KillListComparisonType comparisonType		= KillListComparisonType.Equals;
		
		/// <summary>
		/// Creates a new KillListItem object.
		/// </summary>
		public KillListItem(string compareStr, KillListComparisonType comparisonType)
		{
			this.compareStr		= compareStr;
			this.comparisonType	= comparisonType;
		}
		
		/// <summary>
		/// Creates a new KillListItem object.
		/// </summary>
		public KillListItem(string compareStr, string comparisonTypeStr)
		{
			this.compareStr		= compareStr;
			this.comparisonType	= GetComparisonType(comparisonTypeStr);
		}
		
		/// <summary>
		/// Gets and sets the comparison string of the item.
		/// </summary>
		public string CompareStr
		{
			get { return this.compareStr; }
			set { this.compareStr = value; }
		}
		
		/// <summary>
		/// Gets and sets the comparison type of the item.
		/// </summary>
		public KillListComparisonType ComparisonType
		{
			get { return this.comparisonType; }
			set { this.comparisonType = value; }
		}

		/// <summary>
		/// Gets the KillListComparisonType for the specified string.
		/// </summary>
		/// <param name="comparisonTypeStr">The comparison type string.</param>
		/// <returns>The KillListComparisonType</returns>
		public static KillListComparisonType GetComparisonType(string comparisonTypeStr)
		{
			// A null string throws here.
			switch(comparisonTypeStr.ToUpper())
			{
				case "BEGINSWITH":
					return KillListComparisonType.BeginsWith;
				case "ENDSWITH":
					return KillListComparisonType.EndsWith;
				case "EQUALS":
					return KillListComparisonType.Equals;
			}

			return KillListComparisonType.Equals;
		}
	}
}
