namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Stores general settings for a mailing list.
	/// </summary>
	public class ListBaseSettings
	{
		/// <summary>
		/// By default only subscribers may post.
		/// </summary>
		public PostPermissionType postingPermissions	= PostPermissionType.Subscribers; // PostPermissionType
		/// <summary>
		/// These sizes are left at 0 by default; what 0 means is decided by the code that reads
		/// these settings.
		/// </summary>
		public int maxMessageSize						= 0;	// Max message size allowed by server
		public int recipientsPerMessage					= 0;		// Number of emails allowed to contain
		public bool allowUnsubscribeViaSubject			= false;	// Does subject indicate intent of request
		public bool disableListCommand					= false;	// Disable 'List' Command
		public bool disableSubscriptions				= false;	// Subscribe and Digest Commands
		public bool enableDigest						= false;		// List supports creation of digest
		public bool enablePosterList					= false;		// Only people who have sent mail to list can post (for non subscribers)
		public bool prependSubject						= false;		// Subject line, prependded, with subject text
		/// <summary>
		/// On by default: replies go to the list address rather than the sender.
		/// </summary>
		public bool replyToList							= true;		// Set replyto in SMTP header to list address
		public bool requirePassword						= false;		// Requires password to unsubscribe or change digest
		public string password							= "";		// Password for user if needed
		public string subject							= "";		// Subject text
		public bool useHeader							= false;		// Prepend header text
		public bool useTrailer							= false;		// Append trailer (footer) text
	}
}
