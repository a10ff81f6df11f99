/*
 * Serializable data holders for mail settings, messages, contacts, statistics, spool entries,
 * domain settings and mailing lists, and most of them only carry public fields with defaults. The
 * real logic is message decoding. MessageData walks its tree of MessagePartData to pick an HTML or
 * plain-text body, and each part turns its raw text into bytes (base64 with padding retries, or
 * quoted-printable) and then into characters through its charset. Other types add behaviour of
 * their own: value equality on settings and messages, summing of StatisticData, splitting a
 * CenteredMessageListing around a seed index, and ServerConnection ordering by count. The only
 * shared state is the static Empty instances.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Collections;

namespace EvbeDex.ZallaLio.Remoting {
	public enum AutoResponseRestrictionType {
		None,
		OncePerDayPerSender
	}
	
	/// <summary>
	/// The three-argument constructor fixes the restriction at OncePerDayPerSender, which matches
	/// the field initializer, and the four-argument constructor takes it from the caller. There is
	/// no parameterless constructor, so every instance created in code starts from values the
	/// caller supplies.
	/// </summary>
	[Serializable]
	public class UserAutoResponseData	{
		
		protected bool _Enabled = false;
		protected string _Subject = String.Empty;
		protected string _Body = String.Empty;
		protected AutoResponseRestrictionType _Restriction = AutoResponseRestrictionType.OncePerDayPerSender;
		
		public UserAutoResponseData(bool enabled, string subject, string body){
			_Restriction = AutoResponseRestrictionType.OncePerDayPerSender;
			_Enabled = enabled;
			_Subject = subject;
			_Body = body;
		}
		
		public UserAutoResponseData(bool enabled, string subject, string body, AutoResponseRestrictionType restriction){
			_Restriction = restriction;
			_Enabled = enabled;
			_Subject = subject;
			_Body = body;
		}
		
		public bool Enabled{
			get{ return _Enabled; }
			set{ _Enabled = value; }
		}
		
		public string Subject{
			get{ return _Subject; }
			set{ _Subject = value; }
		}
		
		public string Body{
			get{ return _Body; }
			set{ _Body = value; }
		}

		public AutoResponseRestrictionType Restriction {
			get { return _Restriction; }
			set {
				_Restriction = value;
			}
		}

	}

	public enum DeleteOptionType {
		AutoPurge,
		MarkDeleted,
		MarkDeletedAndHide,
		MoveToDeletedFolder
	}

	/// <summary>
	/// Holds one user's mail preferences as public fields with the defaults shown. Equality covers
	/// only the eight fields compared in Equals, so instances that differ only in, for example,
	/// hideDeletedItems or contentFilterRules still compare equal.
	/// </summary>
	[Serializable]
	public class UserMailSettingsData {
		public bool isEnabled = true;
		/// <summary>
		/// Built through the private constructor with the literal "Empty" in replyMessageIndicator,
		/// headerDisplay, sortBy and signature. All four are compared by ==, so a new default
		/// instance never equals Empty.
		/// </summary>
		public static UserMailSettingsData Empty = new UserMailSettingsData("Empty", "Empty", "Empty", "Empty");
		public string replyMessageIndicator = ">";
		public string headerDisplay = "BASIC";
		public int messagesPerPage = 20;
		public bool embedReplies = true;
		public bool saveCopyAsSent = true;
		public string signature = "";
		public bool hideDeletedItems = false;
		public string folderSortBy = "name";
		public bool folderSortDescending = false;
		public string sortBy = "INTERNALDATE";
		public bool sortDescending = true;
		public int maxSize = int.MaxValue;
		public bool autoPurgeOnDelete = false;
		public int messageRefreshRateInSeconds = 0;
		public bool allowForeignCharacterSets = false;
		public DeleteOptionType deleteOption = DeleteOptionType.MoveToDeletedFolder;
		public int composeRows = 0;
		public string replyToAddress = String.Empty;
		public ContentFilterRule[] contentFilterRules = new ContentFilterRule[0];

		public UserMailSettingsData() {
		}

		private UserMailSettingsData(string replyMessageIndicator, string headerDisplay, string sortBy, string signature){
			this.replyMessageIndicator = replyMessageIndicator;
			this.headerDisplay = headerDisplay;
			this.sortBy = sortBy;
			this.signature = signature;
		}

        /// <summary>
        /// With folderSortBy "name" and folderSortDescending true this returns "name desc". With
        /// false it returns just "name".
        /// </summary>
        public string GetFolderSortString() {
            return folderSortBy + (folderSortDescending ? " desc" : "");
        }

        /// <summary>
        /// The defaults give "INTERNALDATE desc", because sortDescending starts as true.
        /// </summary>
        public string GetMessageSortString() {
            return sortBy + (sortDescending ? " desc" : "");
        }

        public override bool Equals(object obj) {
            UserMailSettingsData usd = (UserMailSettingsData)obj;
            // usd == null goes through the overloaded operator, whose reference check returns true
            // when both sides are null, so a null argument ends here with false.
            if (usd == null)
                return false;
            if ((usd.replyMessageIndicator == this.replyMessageIndicator) && 
                (usd.headerDisplay == this.headerDisplay) && 
                (usd.sortBy == this.sortBy) && 
                (usd.messagesPerPage == this.messagesPerPage) && 
                (usd.embedReplies == this.embedReplies) && 
                (usd.saveCopyAsSent == this.saveCopyAsSent) && 
                (usd.signature == this.signature) &&
                (usd.maxSize == this.maxSize))
                return true;
            return false;
        }

        /// <summary>
        /// The key joins seven of the fields that Equals compares and leaves out maxSize. Instances
        /// that Equals calls equal therefore build the same key and hash alike.
        /// </summary>
        public override int GetHashCode() {
            string key = this.replyMessageIndicator + this.headerDisplay + sortBy + signature + this.messagesPerPage.ToString() + this.embedReplies.ToString() + this.saveCopyAsSent.ToString();
            return key.GetHashCode();
        }

        public static bool operator ==(UserMailSettingsData lhs, UserMailSettingsData rhs){
			// Casting to object compares references without calling this operator again. Identical
			// references, including two nulls, are equal.
			if ((object)rhs == (object)lhs)
				return true;
			// Exactly one side is null at this point, so the two differ.
			if ((object)rhs == null || (object)lhs == null)
				return false;
			if ((lhs.replyMessageIndicator == rhs.replyMessageIndicator) && 
                (lhs.headerDisplay == rhs.headerDisplay) && 
                (lhs.sortBy == rhs.sortBy) && 
                (lhs.messagesPerPage == rhs.messagesPerPage) && 
                (lhs.embedReplies == rhs.embedReplies) && 
                (lhs.saveCopyAsSent == rhs.saveCopyAsSent) && 
                (lhs.signature == rhs.signature) &&
                (lhs.maxSize == rhs.maxSize))
				return true;
			return false;
		}

		public static bool operator !=(UserMailSettingsData lhs, UserMailSettingsData rhs){
			return !(lhs == rhs);
		}
    }

	/// <summary>
	/// Holds one message's header fields, flags and MIME part tree. GetHTML and GetPlainText walk
	/// mainPart to extract a body.
	/// </summary>
	[Serializable]
	public class MessageData {
		/// <summary>
		/// Built through the private constructor with "Empty" in header, from, to, subject and
		/// date, so it is equal by == only to messages with that header and uid 0.
		/// </summary>
		public static MessageData Empty = new MessageData("Empty", "Empty", "Empty", "Empty", "Empty");

		public uint uid = 0;
		public string header = "";
		public string from = "";
		public string to = "";
		public string subject = "";
		public string date = "";
		public string cc = "";
		public string replyTo = "";
		/// <summary>
		/// A new message starts with an empty part whose type and child list are empty, so GetHTML
		/// and GetPlainText return an empty string rather than throwing.
		/// </summary>
		public MessagePartData mainPart = new MessagePartData();
		public DateTime internalDate = DateTime.MinValue;
		public bool isDeleted = false;
		public bool isSeen = false;
		public bool isRecent = false;
		public bool isDraft = false;
		public bool isFlagged = false;
		public bool isAnswered = false;
		public uint lastMessageUid = uint.MaxValue;
		public uint nextMessageUid = uint.MaxValue;
		public int size = 0;
		
		public MessageData() {
		}

		private MessageData(string header, string from, string to, string subject, string date){
			this.header = header;
			this.from = from;
			this.to = to;
			this.subject = subject;
			this.date = date;
		}

		/// <summary>
		/// Compares header, internalDate and the six flags, but not uid. The == operator compares
		/// only header and uid, so a pair can be equal by one test and not by the other.
		/// </summary>
		public override bool Equals(object obj) {
			MessageData md = (MessageData)obj;
			if (md == null)
				return false;
			if ((md.header == this.header) && 
				(md.internalDate == this.internalDate) && 
				(md.isDeleted == this.isDeleted) && 
				(md.isSeen == this.isSeen) && 
				(md.isRecent == this.isRecent) && 
				(md.isDraft == this.isDraft) && 
				(md.isFlagged == this.isFlagged) && 
				(md.isAnswered == this.isAnswered))
				return true;
			return false;
		}

		public override int GetHashCode() {
			// The key joins header with the short date and time text of internalDate. Equals
			// requires header and internalDate to match exactly, so equal messages build the same
			// key.
			string key = this.header + this.internalDate.ToShortDateString() + this.internalDate.ToShortTimeString();
			return key.GetHashCode();
		}

		public static bool operator ==(MessageData lhs, MessageData rhs){
			if ((object)rhs == (object)lhs)
				return true;
			if ((object)rhs == null || (object)lhs == null)
				return false;
			// Only the header text and uid decide equality here. Flags, dates and body parts are
			// ignored.
			if ((lhs.header == rhs.header) && (lhs.uid == rhs.uid))
				return true;
			return false;
		}

		public static bool operator !=(MessageData lhs, MessageData rhs){
			return !(lhs == rhs);
		}

		/// <summary>
		/// Walks the part tree depth-first, parent before children, so text parts are concatenated
		/// in document order. The type and the "html" and "plain" subtypes are matched
		/// case-insensitively as substrings.
		/// </summary>
		private void ProcessPartsRecursive(MessagePartData part, System.Text.StringBuilder sbText, System.Text.StringBuilder sbHTML){
			if(part.type.ToLower().IndexOf("text") > -1){
				if(part.subType.ToLower().IndexOf("html") > -1)
					sbHTML.Append(part.GetDecodedString());
				else if(part.subType.ToLower().IndexOf("plain") > -1)
					sbText.Append(part.GetDecodedString());
			}
			foreach(MessagePartData childpart in part.MessageParts){
				ProcessPartsRecursive(childpart, sbText, sbHTML);
			}
		}

		/// <summary>
		/// Unlike GetBytesFromQP, this decodes straight to characters: each escaped byte value
		/// becomes the char with that code, so multibyte charsets are not reassembled. The text is
		/// split on '=', and every piece after the first is treated as starting with an escape.
		/// </summary>
		public static string TranslateFromQuotedPrintable(string original){
			// Soft line breaks are joined first, so "ab=\r\ncd" becomes "abcd" before any
			// splitting.
			original = original.Replace("=\r\n", ""); //<--new line
			
			// Any failure, such as a non-hex pair after '=', abandons the whole decode. The catch
			// then returns original with only the soft breaks removed, because original was
			// reassigned above.
			try {
				System.Text.StringBuilder buffer = new System.Text.StringBuilder();
				string[] chunks = original.Split(new char[] {'='});
				for(int i = 0; i < chunks.Length;i ++) {
					string data = chunks[i];
					// The first chunk is what came before any '=', so it is copied as literal
					// text.
					if (i == 0)
						buffer.Append(data); 
					else {
						// For "A=3DB" the chunks are "A" and "3DB", so the result is 'A', the char
						// with code 0x3D, then "B". A chunk shorter than two characters, as in
						// "a=b" or "a==b", is appended as is, which drops the '=' in front of it.
						if (data.Length > 2) {
							string hex = data.Substring(0, 2);
							char c = Convert.ToChar(Convert.ToInt32(hex, 16));
							buffer.Append(c);
							buffer.Append(data.Substring(2));
						} else if (data.Length == 2) {
							char c = Convert.ToChar(Convert.ToInt32(data, 16));
							buffer.Append(c);
						} else
							buffer.Append(data);
					}
				}
				return buffer.ToString();
			} catch {
				return original;
			}
		}

		/// <summary>
		/// Will get a message HTML. If no HTML is available it will return plain text.
		/// </summary>
		public string GetHTML(){
			System.Text.StringBuilder sbText = new System.Text.StringBuilder();
			System.Text.StringBuilder sbHTML = new System.Text.StringBuilder();

			// One walk fills both builders. HTML wins whenever any html part produced text; an
			// html part that decodes to nothing counts as absent, and the plain text is returned
			// instead.
			ProcessPartsRecursive(this.mainPart, sbText, sbHTML);
			if(sbHTML.Length > 0)
				return sbHTML.ToString();
			else
				return sbText.ToString();
		}

		/// <summary>
		/// Will get the plain text body of the message, unless this message only contains HTML.
		/// In the case where a message contains only HTML this will get the HTML version.
		/// </summary>
		public string GetPlainText(){
			System.Text.StringBuilder sbText = new System.Text.StringBuilder();
			System.Text.StringBuilder sbHTML = new System.Text.StringBuilder();

			// Mirrors GetHTML with the preference reversed: plain text wins if any plain part
			// produced text, otherwise the HTML is returned, possibly empty.
			ProcessPartsRecursive(this.mainPart, sbText, sbHTML);
			if(sbText.Length > 0)
				return sbText.ToString();
			else
				return sbHTML.ToString();
		}
	}
	
	/// <summary>
	/// One MIME part. text holds the raw, still-encoded body, encoding and charSet say how to turn
	/// it into bytes and then characters, and MessageParts holds the child parts.
	/// </summary>
	[Serializable]
	public class MessagePartData {
		/// <summary>
		/// The list is untyped, but the foreach in MessageData.ProcessPartsRecursive casts each
		/// element to MessagePartData. Only that type can be walked without an
		/// InvalidCastException.
		/// </summary>
		public ArrayList MessageParts = new ArrayList();
		public int partID = -1;
		public string text = "";
		public string type = "";
		public string subType = "";
		public string encoding = "";
		public string charSet = "";
		public string fileName = "";
		public string name = "";
		public string boundary = "";
		public string disposition = "";
		public string contentId = "";

		public MessagePartData() {
		}

		/// <summary>
		/// Gets the binary content from the message part, encoded to the charset.
		/// </summary>
		public byte[] GetBytes() {
			//Base-64 Encoding
			if(encoding.ToLower().IndexOf("base64") > -1){
				// Encoding names are matched case-insensitively as substrings, so "BASE64" or
				// "quoted-printable" both match. Base64 text whose length is not a multiple of
				// four makes FromBase64String throw, so each failure appends one '=' and retries,
				// up to four attempts. For example, a 10-character body fails, fails again at 11
				// characters, and decodes at 12.
				try {
					string strPadBase64 = text;
					for (int i = 0; i < 4; i++) {
						try {
							return Convert.FromBase64String(strPadBase64);
						} catch (FormatException) {
							strPadBase64 += "=";
						}
					}
				}
				catch{}
				// Reached when all four attempts fail, for example on characters outside the
				// base64 alphabet. It returns the bytes of a readable notice instead of throwing;
				// any encoding that matches neither branch yields the text's Encoding.Default
				// bytes unchanged.
				return System.Text.Encoding.Default.GetBytes("Unable to decode this message part.");
			}
			//Quoted-Printable Encoding
			else if(encoding.ToLower().IndexOf("quoted") > -1)
				return GetBytesFromQP(text, charSet);
			//No Encoding
			else
				return System.Text.Encoding.Default.GetBytes(text);
		}

		/// <summary>
		/// Gets the string from the message part by converting the binary to the proper charset.
		/// </summary>
		public string GetDecodedString(){
			// This path returns text untouched only when the charset is empty or iso-8859-1 and no
			// transfer encoding is named. Every other case decodes the bytes produced by GetBytes.
			if(charSet.Trim().Length == 0 || charSet.ToLower() == "iso-8859-1")
				if(encoding.Trim().Length == 0)
					return text;
			//else we know they are using alternate charset

			System.Text.Encoding encDef = System.Text.Encoding.Default;
			// GetEncoding throws on a name it does not know, including an empty one, and the catch
			// keeps Encoding.Default. An unencoded part with a named charset such as utf-8 is
			// turned into bytes with Encoding.Default in GetBytes and read back with that charset.
			try {
				encDef = System.Text.Encoding.GetEncoding(charSet);
			} catch {}
			return encDef.GetString(GetBytes());
		}

		/// <summary>
		/// Soft line breaks, "=\r\n" or "=\n", are removed first so that they are not read as hex
		/// escapes. After that, each '=' takes the next two characters as a hex byte. Text between
		/// escapes is written with Encoding.Default. For example, "A=3DB" gives the bytes 0x41, 0x3D,
		/// 0x42. A '=' ending the text is a soft line break too; a '=' not followed by two hex digits
		/// is kept as text.
		/// </summary>
		private static byte[] GetBytesFromQP(string text, string charset){
			text = text.Replace("=\r\n", string.Empty).Replace("=\n", string.Empty);
			if(text.EndsWith("="))
				text = text.Substring(0, text.Length - 1);
			System.IO.MemoryStream mem = new MemoryStream();
			System.Text.Encoding encDef = System.Text.Encoding.Default;
			// origPtr marks the start of the literal run not yet written. Each escape flushes the
			// run before it, writes its own byte, and then moves origPtr past its two hex digits.
			int origPtr = 0;
			int len = 0;
			for(int i = 0; i < text.Length; i++){
				//Find beginning of Quoted-Printable sequence
				if(text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2])){
					//The house keeping as to where we were before we found this Quoted-Printable sequence
					len = i - origPtr;
					// The run is zero characters long when escapes sit side by side, as in
					// "=41=42", which writes an empty array.
					if(len >= 0){
						byte[] buf = encDef.GetBytes(text.Substring(origPtr, len));
						mem.Write(buf, 0, buf.Length);
					}
					//Get the hex code and write it out
					string hex = text[++i].ToString() + text[++i].ToString();
					// Both digits were checked with Uri.IsHexDigit before entering this branch, so
					// the conversion gets a valid two-digit hex value between 0 and 255.
					byte ascii = Convert.ToByte(Convert.ToInt32(hex, 16));
					mem.WriteByte(ascii);
					//Unadvertised, but important - Set starting pointer to the next character following the Quoted-Printable sequence
					origPtr = i+1;
				}
			}
			//Write out the remaining bytes of the line
			len = text.Length - origPtr;
			// Flushes the literal tail after the last escape, or the whole text when there was no
			// escape.
			if(len >= 0){
				byte[] buf = encDef.GetBytes(text.Substring(origPtr, len));
				mem.Write(buf, 0, buf.Length);
			}
			return mem.ToArray();
		}
	}
	
	[Serializable]
	public class ContactData {
		/// <summary>
		/// Joins the two names with one space: with both empty the result is a single space, and
		/// with only a first name it ends in a space.
		/// </summary>
		public string FullName{
			get{
				return this.firstName + " " + this.lastName;
			}
		}
        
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
		
		public int index = -1;
		public string guid = string.Empty;

	}

	[Serializable]
	public class StatisticUserData {
		public string email = "";
		public UserType userType = UserType.None;
		public StatisticData statData = new StatisticData();
		
		public StatisticUserData(string email, UserType userType, StatisticData statData){
			this.email = email;
			this.userType = userType;
			this.statData = statData;
		}
	}

	/// <summary>
	/// Size has a setter, but the four traffic counters can be set only through the five-argument
	/// constructor. Changing them means building a new instance, as the + operator does.
	/// </summary>
	[Serializable]
	public class StatisticData {
		public long Size{
			get{
				return this.size;
			}
			set{
				this.size = value;
			}
		}
        
		public long BytesReceived{
			get{
				return this.bytesReceived;
			}
		}

		public long BytesSent{
			get{
				return this.bytesSent;
			}
		}
        
		public long MessagesReceived{
			get{
				return this.messagesReceived;
			}
		}

		public long MessagesSent{
			get{
				return this.messagesSent;
			}
		}

		private long size = 0;
		private long bytesReceived = 0;
		private long bytesSent = 0;
		private long messagesReceived = 0;
		private long messagesSent = 0;

		public StatisticData(long bytesReceived, long bytesSent, long messagesReceived, long messagesSent, long size){
			this.bytesReceived = bytesReceived;
			this.bytesSent = bytesSent;
			this.messagesReceived = messagesReceived;
			this.messagesSent = messagesSent;
			this.size = size;
		}
		
		public StatisticData() {
		}
		
		/// <summary>
		/// Adds each of the five counters into a new instance and leaves both operands unchanged.
		/// For example, sizes 100 and 250 give 350.
		/// </summary>
		public static StatisticData operator +(StatisticData a, StatisticData b){
			return new StatisticData(
				a.bytesReceived + b.bytesReceived,
				a.bytesSent + b.bytesSent,
				a.messagesReceived + b.messagesReceived,
				a.messagesSent + b.messagesSent,
				a.Size + b.Size);
		}
}

/// <summary>
/// Read-only pairing of a domain name with its statistics. StatData hands out the held
/// StatisticData reference, so setting its Size changes what this object reports.
/// </summary>
[Serializable]
	public class DomainStatistics{
		private string name;
		private StatisticData statData;

		public string Name{
			get{return this.name;}
		}

		public StatisticData StatData{
			get{return this.statData;}
		}

		public DomainStatistics(string name, StatisticData statData){
			this.name = name;
			this.statData = statData;
		}
	}

	/// <summary>
	/// Same shape as DomainStatistics, keyed by an email address instead of a domain name.
	/// </summary>
	[Serializable]
	public class UserStatistics{
		private string email;
		private StatisticData statData;

		public string Email{
			get{return this.email;}
		}

		public StatisticData StatData{
			get{return this.statData;}
		}

		public UserStatistics(string email, StatisticData statData){
			this.email = email;
			this.statData = statData;
		}
	}

	[Serializable]
	public class Credential {
        public string encryptStr = "";
        public string name = "";
        public string password = "";
        
		public Credential(string encryptStr, string name, string password){
			this.encryptStr = encryptStr;
			this.name = name;
			this.password = password;
		}
	}

	/// <summary>Holder for spool message information</summary>
	[Serializable]
	public class SpoolListData {
		/// <summary>
		/// messageCount is a separate field from messages.Length, and nothing in this class keeps
		/// the two in step.
		/// </summary>
		public int messageCount = 0;
		public SpoolMessageData[] messages = new SpoolMessageData[0];

		public SpoolListData(){}
	}

	/// <summary>Holder for spool message recipient data</summary>
	[Serializable]
	public class SpoolMessageRecipient {
		public string address;
		public SpoolMessageRecipientStatus status = SpoolMessageRecipientStatus.Pending;

		public SpoolMessageRecipient(string address, SpoolMessageRecipientStatus status) {
			this.address = address;
			this.status = status;
		}
	}

	/// <summary>
	/// Holder for spool message information
	/// </summary>
    [Serializable]
    public class SpoolMessageData
    {
        public string from = "";        // The address from
        public string fileName = "";
        public SpoolMessageStatus status = SpoolMessageStatus.Writing;  // The state of the message in the delivery process
        public bool isProcessing = false;
        public int size = 0;            // The size in bytes of the email
        public int deliveryAttempts = 0;    // the number of delivery attempts
        /// <summary>
        /// Both dates default to DateTime.Now read when each instance is constructed.
        /// </summary>
        public DateTime nextDeliveryAttempt = DateTime.Now; // The date of the next delivery attempt
        public DateTime creationDate = DateTime.Now;    // The creation date of the spooled item
        public int completed = 0;       // the number of recipients that have been delivered to
        public int pending = 0;         // the number of recipients that are still pending

        public SpoolMessageData()
        {
        }

        /// <summary>
        /// Sums the delivered and pending counts, so a message with 2 delivered and 3 pending
        /// reports 5.
        /// </summary>
        public int TotalRecipients{
            get{
                return this.completed + this.pending; 
            }
        }
    }

	/// <summary>
	/// Holder class for global mail settings information
	/// </summary>
	[Serializable]
	public class GlobalMailSettingsData {
		public string rootMailPath = @"c:\ZallaLio\Domains";
		public string dns1 = "";
		public string dns2 = "";
		public bool relay = true;
		public bool sideBarHelpEnabled = true;
		public RelayOptionType relayOption = RelayOptionType.LocalUsers;
		public int relayRetryWait1 = 30;
		public int relayRetryWait2 = 30;
		public int relayRetryWait3 = 30;
		public int relayRetryWait4 = 30;
		public string spoolPath = "";
		public string logPath = "";
		public string hostName = "";

		public int maxSmtpThreads = 0;
		public int maxPopThreads = 0;
		public int maxImapThreads = 0;
		public int smtpSessionIdleTimeout = 0;
		public int smtpCommandIdleTimeout = 0;
		public int smtpMaxBadCommands = 0;
		public bool smtpEnableVrfy = false;
		public bool smtpEnableExpn = false;
		public string smtpHelloMessage = "";
		public int popSessionIdleTimeout = 0;
		public int popCommandIdleTimeout = 0;
		public int popMaxBadCommands = 0;
		public string popHelloMessage = "";
		public string postMasterMailbox = "";
		public int imapSessionIdleTimeout = 0;
		public int imapCommandIdleTimeout = 0;
		public int imapMaxBadCommands = 0;
		public string imapHelloMessage = "";
		public int maxRelayThreads = 0;
		public int relayInterval = 0;
		public int relayToGatewayOnRetry = -1;
		public string relayGateway = "";
		public int logLevel = 1000;
		public int smtpLogLevel = 1000;
		public int imapLogLevel = 1000;
		public int popLogLevel = 1000;
		public int deliveryLogLevel = 1000;
		public bool logFlushEveryLine = true;
		public int spamCheckTimeout = 2;
		public DoubleBounceOptionType doubleBounceOption = DoubleBounceOptionType.Delete;
		public int timeBetweenRetriesInMinutes = 30;
		public int mailboxCacheTimeout = 10;
		public int messageCacheTimeout = 5;
		public string virusQuarentineDirectory = "";
		public VirusActionOption virusAction = VirusActionOption.InformSender;
		public VirusScannerType virusScanner = VirusScannerType.None;
		public bool runExecutableOnSpoolMessages = false;
		public string spoolExecutableCmdLine = "";
		public int logCleaningInterval = 0;
		public bool autoSpamNotificationEnabled = false;
		public int autoSpamNotificationCountThreshold = 0;
		public int autoSpamNotificationMonitorTimeInMinutes = 0;
		public string autoSpamNotificationAddress = "";

		/// <summary>
		/// The list fields start as empty arrays rather than null, so a new instance can be
		/// enumerated directly.
		/// </summary>
		public IPAccessData[] ipAccessList = new IPAccessData[0];
		public string[] smtpAuthBypassList = new string[0];
		public int tempBlockConnectionThreshold = 0;
		public int tempBlockPeriod = 0;
		public int tempBlockWatchPeriod = 0;
		public bool defaultSmtpAuthenticationRequired = false;
		public int defaultImapPort = 143;
		public string defaultIp = "";
		public int defaultSmtpPort = 25;
		public int defaultAltSmtpPort = 0;
		public int defaultPopPort = 110;
		public int defaultMaxRecipients = 0;
		public int defaultMaxMessageSize = 0;
		public int defaultMaxMailboxSize = 0;
		public int defaultMaxDomainUsers = 0;
		public int defaultMaxDomainSize = 0;
		public int defaultMaxAliases = 0;
		public int defaultMaxDomainAliases = 0;
		public int defaultMaxLists = 0;
		public bool defaultShowDomainAliasMenu = true;
		public bool defaultShowSpamMenu = true;
		public bool defaultShowContentFilteringMenu = true;
		public bool defaultShowStatsMenu = true;
		public bool defaultShowListMenu = false;
		public string defaultSkin = "Default";
		public bool allowSkinSettingForDomains = false;
		public bool spamCheckReverseDnsEnabled = true;
		public bool spamCheckVerifySenderEnabled = true;
	}

	/// <summary>
	/// Holder class for skin setting information
	/// </summary>
	[Serializable]
	public class SkinSettingsData {
		/// <summary>
		/// Carries the same two fields, with the same defaults, as defaultSkin and
		/// allowSkinSettingForDomains in GlobalMailSettingsData.
		/// </summary>
		public string defaultSkin = "Default";
		public bool allowSkinSettingForDomains = false;
	}

	/// <summary>
	/// Holds information for domain settings
	/// </summary>
	[Serializable]
	public class DomainSettingsData {
		public int maxMailboxSize = 0;
		public int maxMessages = 0;
		public int maxMessageSize = 0;
		public int maxRecipients = 0;
		public int maxSize = 0;
		public int maxUsers = 0;
		public int maxAliases = 0;
		public int maxDomainAliases = 0;
		public int maxLists = 0;
		public bool isEnabled = true;
		public bool requireSmtpAuthentication = false;
		public bool showDomainAliasMenu = true;
		public bool showSpamMenu = true;
		public bool showContentFilteringMenu = true;
		public bool showStatsMenu = true;
		public bool showListMenu = false;

		public string catchAll = "";
		public string serverIP = "";
		public int smtpPort = 25;
		public int altSmtpPort = 0;
		public int popPort = 110;
		public int imapPort = 143;
		public string listCommandAddress = string.Empty;

		public ContentFilterRule[] contentFilterRules = new ContentFilterRule[0];
		public IPAccessData[] ipAccessList = new IPAccessData[0];
		public SpamCheckData[] spamChecks = new SpamCheckData[0];
	}

	/// <summary>Holds data for a domain alias</summary>
	[Serializable]
	public class DomainAliasData {
		protected string name = "";
		protected string domainName = "";

		/// <summary>Creates a ne DomainAliasData</summary>
		public DomainAliasData(){
		}

		/// <summary>Creates a ne DomainAliasData</summary>
		public DomainAliasData(string name, string domainName){
			this.name = name;
			this.domainName = domainName;
		}

		/// <summary>The name of the alias</summary>
		public string Name{
			get{ return name; }
			set{ name = value; }
		}

		/// <summary>The domain name that has the alias</summary>
		public string DomainName{
			get{ return domainName; }
			set{ domainName = value; }
		}
	}

	public enum GlobalUpdateFieldType {
		MaxMailboxSize,
		MaxMessageSize,
		MaxRecipients,
		MaxSize,
		MaxAliases,
		MaxLists,
		MaxDomainAliases,
		MaxUsers,
		ShowSpamMenu,
		ShowContentFilteringMenu,
		ShowStatMenu,
		ShowDomainAliasMenu,
		ShowListMenu,
		ServerIP,
		SmtpPort,
		ImapPort,
		PopPort,
		ListCommandAddress,
		IsSmtpAuthenticationRequired,
		AlternateSmtpPort
	}
	
	public enum DoubleBounceOptionType {
		Delete,
		SendToPostmaster
	}

	[Serializable]
	public class IPAccessData {

		protected string _address = "";
		protected IPAccessDataType _type = IPAccessDataType.BlackList;

		public IPAccessData(string Address, IPAccessDataType Type){
			_address = Address;
			_type = Type;
		}

		public IPAccessData(){}

		public string address {
			get{ return _address; }
			set{_address = value;}
		}

		public IPAccessDataType type {
			get{ return _type;}
			set{ _type = value;}
		}

		/// <summary>
		/// Only BlackList is labelled deny; every other IPAccessDataType value prints as allow,
		/// after the address text.
		/// </summary>
		public override string ToString(){
			if(this.type == IPAccessDataType.BlackList)
				return this.address + " (deny)";
			else
				return this.address + " (allow)";
		}
	}

	[Serializable]
	public class TemporaryIPBlockingData {
		public int tempBlockConnectionThreshold = 0;
		public int tempBlockPeriod = 0;
		public int tempBlockWatchPeriod = 0;
	}
	
	[Serializable]
	public class IpBlockInfo {
		public string IP = String.Empty;
		public int Count = 0;
		public IpBlockInfo(string ip, int count){
			this.IP = ip;
			this.Count = count;
		}
        public IpBlockInfo() { }
	}

	/// <summary>
	/// Splits Messages around the entry at SeedMessageIndex, which belongs to neither half.
	/// </summary>
	[Serializable]
	public class CenteredMessageListing {
		public MessageInfo[] Messages = new MessageInfo[0];
		public int SeedMessageIndex = -1;

		public CenteredMessageListing(MessageInfo[] Messages, int SeedMessageIndex){
			this.Messages = Messages;
			this.SeedMessageIndex = SeedMessageIndex;
		}

		public CenteredMessageListing(){}

		/// <summary>
		/// With five messages and a seed of 2, this returns entries 0 and 1. A seed of 0 or below
		/// returns an empty array.
		/// </summary>
		public MessageInfo[] GetPreviousMessages(){
			if(this.SeedMessageIndex <= 0)
				return new MessageInfo[0];

			MessageInfo[] miList = new MessageInfo[this.SeedMessageIndex];
			for(int i = 0; i < this.SeedMessageIndex; i ++)
				miList[i] = this.Messages[i];
			return miList;
		}

		/// <summary>
		/// Returns the same entries as GetPreviousMessages, last first: for a seed of 2 that is
		/// entry 1, then entry 0.
		/// </summary>
		public MessageInfo[] GetPreviousMessagesReversed(){
			MessageInfo[] miList = GetPreviousMessages();
			MessageInfo[] miReversed = new MessageInfo[miList.Length];
			for(int i = 0; i < miList.Length; i ++)
				miReversed[i] = miList[miList.Length - 1  - i];
			return miReversed;
		}

		/// <summary>
		/// With five messages and a seed of 2, the length is 5 - 2 - 1 = 2 and the result is
		/// entries 3 and 4. With the default seed of -1, the length is 5 - (-1) - 1 = 5, so all
		/// five are returned while GetPreviousMessages returns none.
		/// </summary>
		public MessageInfo[] GetNextMessages(){
			if(this.SeedMessageIndex >= this.Messages.Length-1)
				return new MessageInfo[0];
			
			MessageInfo[] miList = new MessageInfo[this.Messages.Length - this.SeedMessageIndex-1];
			for(int i = 0; i < miList.Length; i ++)
				miList[i] = this.Messages[i+1+this.SeedMessageIndex];
			return miList;
		}
	}

	[Serializable]
	public class ServerStatInfoGroup {
		/// <summary>
		/// _LastServiceStart defaults to the construction time. The five ServerStatInfo fields stay
		/// null until assigned.
		/// </summary>
		protected DateTime _LastServiceStart = DateTime.Now;
		public ServerStatInfo CurrentStats;
		public ServerStatInfo StatAvgLast5Min;
		public ServerStatInfo StatAvgLastHour;
		public ServerStatInfo StatAvgLastDay;
		public ServerStatInfo StatAvgSinceUp;

		public DateTime LastServiceStart{
			get{ return _LastServiceStart;}
			set{ _LastServiceStart = value; }
		}
	}
	
	[Serializable]
	public class ServerStatInfo {
	
		protected int _SmtpThreadCount = 0;
		protected int _ImapThreadCount = 0;
		protected int _PopThreadCount = 0;
		protected int _RelayThreadCount = 0;
		protected int _SpoolMessageCount = 0;

		public int SmtpThreadCount{
			get{ return _SmtpThreadCount;}
			set{_SmtpThreadCount = value;}
		}

		public int ImapThreadCount{
			get{ return _ImapThreadCount;}
			set{ _ImapThreadCount = value;}
		}

		public int PopThreadCount{
			get{ return _PopThreadCount;}
			set{_PopThreadCount = value;}
		}                

		public int RelayThreadCount{
			get{ return _RelayThreadCount;}
			set{_RelayThreadCount = value;}
		}

		public int SpoolMessageCount{
			get{ return _SpoolMessageCount;}
			set{_SpoolMessageCount = value;}
		}
	}

	[Serializable]
	public class LicenseData {
		public string licenseKey = "";
		public string activationString = "";
		public string machineName = "";
		public string masterProductName = "ZallaLio";
		public string masterProductVersion = "1";
		public bool isActivated = false;
		public int domainLicenses = 1;
		public int userLicenses = 10;
	}

	[Serializable]
	public class MailListListingItem {
		public string name = "";
		public string description = "";
		public string moderator = "";

		public MailListListingItem(string name, string description, string moderator) {
			this.name = name;
			this.description = description;
			this.moderator = moderator;
		}
	}

	[Serializable]
	public class MailListBaseSettings {
		public string moderator = "";
		public string description = "";
		public MailListPostOptions postingPermissions = MailListPostOptions.SubscribersOnly;
		public int maxMessageSize = 0;
		public int recipientsPerMessage = 0;
		public bool allowUnsubscribeViaSubject = false;
		public bool disableListCommand = false;
		public bool disableSubscriptions = false;
		public bool enableDigest = false;
		public bool enablePosterList = false;
		public bool prependSubject = false;
		public bool replyToList = false;
		public bool requirePassword = false;
		public string password = ""; 
		public string subject = "";
		public bool useHeader = false;
		public bool useTrailer = false;
	}

	[Serializable]
	public class MailListDigestSettings {
		public bool stripNonTextAttachments = true;
		public bool useHeader = false;
		public bool useSeparator = false;
		public bool useTrailer = false;
		public DateTime lastSendDate = DateTime.Now;
		public DateTime nextSendDate = DateTime.MaxValue;
		public MailListDigestSendTriggerType sendTriggerType = MailListDigestSendTriggerType.Weekly;
		public int sendTriggerSize = 0;
		public string subject = "";
		public string mailbox = "";
		public long digestSize = 0;
	}

    [Serializable]
    public class ServerConnection : IComparable {

        /// <summary>
        /// Negating the comparison reverses the order, so a sort puts the highest count first. For
        /// counts 3 and 7, 3.CompareTo(7) is -1, negated to 1, which places 3 after 7. The argument
        /// must be a non-null ServerConnection, since it is cast and its count is read.
        /// </summary>
        public int CompareTo(object obj) {
            return (-count.CompareTo(((ServerConnection)obj).count));
        }

        public string connectedName = "";
        public int count = 0;
    }

}
