using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Constains the mail settings for a user, such as page sizes, and client behavior
	/// </summary>
	public class MailSettings
	{
		public bool isEnabled = true;
		public string replyMessageIndicator = ">";
		public string signature = "";
		public bool embedReplies = true;
		public int composeRows = 0;
		public MessageSortingOptions sortBy = MessageSortingOptions.InternalDate;
		public string folderSortBy = "";
		public bool folderSortDescending = false;
		public bool sortDescending = true;
		public bool saveCopyAsSent = true;
		public DeleteOptions deleteOption = DeleteOptions.MoveToDeletedFolder;
		public HeaderDisplayOptions headerDisplay = HeaderDisplayOptions.Basic;
		public ContentFilter[] contentFilters = new ContentFilter[] {};
		public bool deleteMailOnForward = false;
		public string replyToAddress = "";
		public int messagesPerPage = 20;
		public bool useAutoResponse = false;
		public AutoResponder autoResponder = new AutoResponder();
		public bool autoExpunge = false;
		public bool hideDeletedItems = false;
		public int messagesPageRefreshRate = 0;
		public bool allowForeignCharacterSets = false;
	}

	/// <summary>
	/// The settings of a user's auto responder. 
	/// </summary>
	public class AutoResponder
	{
		public AutoResponseRestrictionOptions restriction = AutoResponseRestrictionOptions.OncePerDayPerSender;
		public string name = "";
		public string subject = "";
		public string body = "";

		/// <summary>
		/// Q-encodes the subject only when it has a character above 127. A plain ASCII subject is
		/// returned unchanged. The charset is ISO-8859-1, or UTF-8 when a character is above 255.
		/// </summary>
		public string Get7bitSubject()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder(subject.Length * 3);
			bool isExtended = false;
			System.Text.Encoding charset = System.Text.Encoding.GetEncoding(28591);

			for (int ix = 0; ix < subject.Length; ix++)
				if (subject[ix] > 255)
					charset = System.Text.Encoding.UTF8;

			for (int ix = 0; ix < subject.Length; ix++)
			{
				if (subject[ix] == '=' || subject[ix] == '_' || subject[ix] == '?')
					result.AppendFormat("={0:X2}", (int)subject[ix]);
				else if (subject[ix] > 127)
				{
					isExtended = true;
					// Each byte of the character in the charset is written, and a surrogate pair
					// is taken whole.
					int length = char.IsSurrogatePair(subject, ix) ? 2 : 1;
					foreach (byte b in charset.GetBytes(subject.Substring(ix, length)))
						result.AppendFormat("={0:X2}", b);
					ix += length - 1;
				}
				else if (subject[ix] == ' ')
					result.Append('_');
				else
					result.Append(subject[ix]);
			}

			if (isExtended)
				return String.Format("=?{0}?Q?{1}?=", charset.WebName.ToUpper(), result.ToString());
			else
				return this.subject;
		}
	}

	/// <summary>
	/// A simple contact class that stores all of the contact information for a user.
	/// </summary>
	public class Contact : IComparable
	{
		/// <summary>
		/// Orders contacts by favoriteRating, lowest first. Passing anything other than a Contact
		/// throws an invalid cast exception.
		/// </summary>
		public int CompareTo(Object obj)
		{
			int otherRating = ((Contact)obj).favoriteRating;

			if (favoriteRating == otherRating)
				return 0;
			else if (favoriteRating < otherRating)
				return -1;
			else
				return 1;
		}

		public string id = "";
		public string firstName = "";
		public string lastName = "";
		public string jobTitle = "";
		public string company = "";
		public string busPhone = "";
		public string homePhone = "";
		public string mobilePhone = "";
		public string email = "";
		public string im = "";
		public string webPage = "";
		public string birthDate = "";
		public string homeCountry = "";
		public string homeState = "";
		public string homeCity = "";
		public string homeStreet = "";
		public string homeZip = "";
		public string busCountry = "";
		public string busState = "";
		public string busCity = "";
		public string busStreet = "";
		public string busZip = "";
		public int favoriteRating = -1;
	}
}
