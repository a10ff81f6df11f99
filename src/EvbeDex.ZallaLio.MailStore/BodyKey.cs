/*
 * Search key that matches a message when MailMessage.Contains finds the search string, which is
 * upper-cased first.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	public class BodyKey : SearchKey
	{
		private string searchStr = "";

		public BodyKey(string searchStr)
		{
			this.searchStr = searchStr.ToUpper();
		}

		public override bool Match(MailMessage message)
		{
			if (message.Contains(searchStr))
				return true;
			return false;
		}
	}
}
