namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// IMAP FETCH item and section names; items are upper-cased before they are compared
	/// </summary>
	public class ImapKeywords
	{
		public const string BODYSTRUCTURE = "BODYSTRUCTURE";
		public const string BODY = "BODY";
		public const string ENVELOPE = "ENVELOPE";
		public const string RFC822 = "RFC822";
		public const string FLAGS = "FLAGS";
		public const string INTERNALDATE = "INTERNALDATE";
		public const string UID = "UID";
		public const string NIL = "NIL";
		public const string HEADER = "HEADER";
		public const string TEXT = "TEXT";
		public const string MIME = "MIME";
	}

	/// <summary>
	/// IMAP list and section delimiters
	/// </summary>
	public class ImapConstants
	{
		public const char StartParen = '(';
		public const char EndParen = ')';
		public const char StartSquare = '[';
		public const char EndSquare = ']';
	}
}
