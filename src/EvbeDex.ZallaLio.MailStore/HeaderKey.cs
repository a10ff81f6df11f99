/*
 * Search key matching a message whose named header field, upper-cased, contains the upper-cased
 * search string as a substring, so letter case is ignored.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	public class HeaderKey : SearchKey
	{
		private string searchStr = "";
		private string headerField = "";

		public HeaderKey(string headerField, string searchStr)
		{
			this.headerField = headerField;
			this.searchStr = searchStr.ToUpper();
		}

		public override bool Match(MailMessage message)
		{
			string header = message.Header[headerField].ToUpper();

			if (header.IndexOf(searchStr) != -1)
				return true;
			return false;
		}
	}
}
