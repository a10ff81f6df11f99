using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Allows for checking to see if a specific entry is in the kill list
	/// </summary>
	public class KillListManager
	{
		private ArrayList killList	= new ArrayList();
		
		/// <summary>
		/// Creates a new KillListManager object.
		/// </summary>
		public KillListManager()
		{
		}

		/// <summary>
		/// Adds an item to the kill list.
		/// </summary>
		/// <param name="item">The item to add.</param>
		public void Add(KillListItem item)
		{
			this.killList.Add(item);
		}

		/// <summary>
		/// Checks to see if the specified string is in the kill list.
		/// </summary>
		/// <param name="address">The string to check.</param>
		/// <returns>true if in list, false otherwise</returns>
		public bool IsInList(string address)
		{
			string upperAddress	= address.Trim().ToUpper();
			
			foreach(KillListItem item in killList)
			{
				switch(item.ComparisonType)
				{
					case KillListComparisonType.BeginsWith:
						// An empty CompareStr matches every address under BeginsWith and EndsWith.
						if(upperAddress.StartsWith(item.CompareStr.ToUpper()))
							return true;
						break;
					case KillListComparisonType.EndsWith:
						if(upperAddress.EndsWith(item.CompareStr.ToUpper()))
							return true;
						break;
					case KillListComparisonType.Equals:
						if(upperAddress == item.CompareStr.ToUpper())
							return true;
						break;
				}
			}
			
			return false;
		}
	}
}
