/*
 * Serializable kill-list entry pairing a search string with a KillListCompareType, convertible to
 * and from a text form through CreateHash and FromHash.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Summary description for SmtpKillItem.
	/// </summary>
	[Serializable]
	public class SmtpKillItem
	{
		private KillListCompareType compareType	= KillListCompareType.Equals;
		private string _SearchString			= string.Empty;

		public SmtpKillItem(string searchString, KillListCompareType compareType)
		{
			_SearchString = searchString;
			this.compareType = compareType;
		}

		public SmtpKillItem()
		{ }

		public KillListCompareType CompareType
		{ get { return compareType; } set { compareType = value; } }

		public string SearchString
		{ get { return _SearchString; } set { _SearchString = value; } }

		public static SmtpKillItem FromHash(string hash)
		{
			// Splits at the first '|' only, so the search string may contain '|': "0|a|b" gives
			// type 0 and search "a|b"; text without '|' throws on hashSplit[1].
			String[]		hashSplit	=	hash.Split(new char[] { '|' }, 2);
			SmtpKillItem	newItem		=	new SmtpKillItem();

			newItem.CompareType	= (KillListCompareType)int.Parse(hashSplit[0]);
			newItem._SearchString = hashSplit[1];

			return newItem;
		}

		public string CreateHash()
		{ return string.Format("{0}|{1}", (int)CompareType, _SearchString); }

		public override string ToString()
		{ return string.Format("{0} \"{1}\"", compareType.ToString(), _SearchString); }
	}
}
