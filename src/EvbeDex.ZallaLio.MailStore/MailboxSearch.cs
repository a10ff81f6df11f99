namespace EvbeDex.ZallaLio.MailStore
{
	public abstract class SearchKey
	{
		public abstract bool Match(MailMessage message);

		protected SearchKey()
		{
		}
	}

	public class OrKey : SearchKey
	{
		private SearchKey	searchKey1 = null;
		private SearchKey	searchKey2 = null;

		public OrKey(SearchKey searchKey1, SearchKey searchKey2)
		{
			this.searchKey1 = searchKey1;
			this.searchKey2 = searchKey2;
		}

		/// <summary>
		/// True when either stored key matches.
		/// </summary>
		public override bool Match(MailMessage message)
		{
			return searchKey1.Match(message) || searchKey2.Match(message);
		}
	}

	public class NotKey : SearchKey
	{
		private SearchKey	searchKey = null;

		public NotKey(SearchKey searchKey)
		{
			this.searchKey = searchKey;
		}

		/// <summary>
		/// True when the inner key does not match.
		/// </summary>
		public override bool Match(MailMessage message)
		{
			return !searchKey.Match(message);
		}
	}
}
