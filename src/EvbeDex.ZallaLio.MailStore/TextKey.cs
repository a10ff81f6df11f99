/*
 * Search key that matches when the upper-cased search string appears in the upper-cased text of
 * message.Header.ToString(), and otherwise when MailMessage.Contains finds it.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	public class TextKey : SearchKey
	{
		private string searchStr = "";

		public TextKey(string searchStr)
		{
			this.searchStr = searchStr.ToUpper();	
		}

		public override bool Match(MailMessage message)
		{
			if (message.Header.ToString().ToUpper().IndexOf(searchStr) != -1)
				return true;

			if (message.Contains(searchStr))
				return true;

			return false;
		}
	}
}
