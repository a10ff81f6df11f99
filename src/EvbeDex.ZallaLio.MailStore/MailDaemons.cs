using System;
using System.Net.Sockets;
using EvbeDex.ZallaLio.Shared;

namespace EvbeDex.ZallaLio.MailStore
{
	#region Filtering

	/// <summary>
	///  Options for the type of filtering applied
	/// </summary>
	public enum ContentFilterType
	{
		/// <summary> Tests to see if the target exactly equals the value</summary>
		Equals,
		/// <summary> Tests to see if the target does not exactly equal the value</summary>
		DoesntEqual,
		/// <summary> Tests to see if the target begins with the value </summary>
		BeginsWith,
		/// <summary> Tests to see if the target ends with the value </summary>
		EndsWith,
		/// <summary> Tests to see if the target contains the value </summary>
		Contains,
		/// <summary> Tests to see if the target does not contain the value </summary>
		DoesntContain
	}

	/// <summary>
	/// Components of a message to filter against or process
	/// </summary>
	public enum ContentFilterFieldType
	{
		/// <summary> Tests the filter against the subject of the message </summary>
		Subject,
		/// <summary> Tests the filter against the FROM address of the message </summary>
		FromAddress,
		/// <summary> Tests the filter against the body of the message </summary>
		BodyText,				
		/// <summary> Tests the filter against the TO address of the message </summary>
		ToAddress,
		/// <summary> Tests the filter against the SENDER address of the message </summary>
		Sender,
		/// <summary> Tests the filter against the header of the message </summary>
		HeaderText,
		/// <summary> Tests the sending server IP address. (CIDR format for IPv4, Short IPv6 format) </summary>
		SendingServerIP,
		/// <summary> Tests the relative spam weight. Weights use a similar scale as rspamd. (0 and lower indicates less-likely spam. 4 and higher indicates more-likely spam.) </summary>
		SpamWeight
	}

	/// <summary>
	/// Options specifying an action to apply when matching a filter
	/// </summary>
	public enum ContentFilterActionType
	{
		/// <summary> No action will be taken - Used for special filters only </summary>
		None,
		/// <summary> The message will be deleted from the server </summary>
		DeleteMessage,
		/// <summary> The message will be forwarded to the specified address </summary>
		ForwardMessage,
		/// <summary> The message will be returned to the sender </summary>
		BounceMessageToSender,
		/// <summary> The message will be moved from the inbox to the specified folder </summary>
		MoveToFolder
	}

	/// <summary>
	/// Options for auto-response rules
	/// </summary>
	public enum AutoResponseRestrictionOptions
	{
		/// <summary>Always respond.</summary>
		None,
		/// <summary>Once per day per sender.</summary>
		OncePerDayPerSender
	}

	#endregion

	#region Mailing Lists

	/// <summary>
	/// Digest send interval options
	/// </summary>
	public enum DigestSendTriggerType
	{
		/// <summary> Send digests daily </summary>
		Daily,
		/// <summary> Send digests Weekly </summary>
		Weekly,
		/// <summary> Send digests every two weeks starting the last Sunday of the year </summary>
		Biweekly,
		/// <summary> Send digests monthly </summary>
		Monthly,
		/// <summary> Send digests when size is exceeded </summary>
		SizeExceeds,
		/// <summary> Send digests by a user specified Cron value (Not supported currently) </summary>
		UserDefined,
		/// <summary> Send digests only when initiated by a list manager </summary>
		Manual
	}

	/// <summary>
	/// Types of files that can be managed on a server managed list
	/// </summary>
	public enum ListFileType
	{
		/// <summary> Header inserted into each non-digest message</summary>
		Header,
		/// <summary> Footer inserted into each non-digest message</summary>
		Footer,
		/// <summary> Inserted between each non-digest message</summary>
		Separator,
		/// <summary> Header inserted into each digest</summary>
		DigestHeader,
		/// <summary> Footer inserted into each digest</summary>
		DigestFooter,
		/// <summary> Separtor inserted between each message in a digest</summary>
		DigestSeparator,
		/// <summary> Sent as a response when a user subscribes</summary>
		SubscribeResponse,
		/// <summary> Sent as a response when a user sends an email to list+help@domain</summary>
		HelpResponse
	}

	/// <summary>
	/// Defines restrictions on who can post to the server managed list
	/// </summary>
	public enum PostPermissionType
	{
		/// <summary> Any email address can send to the list </summary>
		Anyone,
		/// <summary> Only those subscribed to the list may send to the list </summary>
		Subscribers,
		/// <summary> Only those named as moderators may send to the list </summary>
		Moderator
	}

	/// <summary>
	/// Erorr handling options when delivery fails
	/// </summary>
	public enum DoubleBounceOption
	{
		/// <summary> Delete the list subscriber </summary>
		Delete,
		/// <summary> Forward to the channel postmaster address </summary>
		SendToPostmaster
	}

	/// <summary>
	/// Delegate for responding to a subset of subscribers being loaded from a list datasource subscriber query
	/// </summary>
	public delegate void ListSubcriberFeederDelegate(string[] subscribersSubset);

	#endregion

	#region Daemon events

	/// <summary>
	/// Delegate for receiving session ping events
	/// </summary>
	public delegate void SessionPingDelegate(object sender, SessionPingEventArgs e);

	#endregion

	#region Mailbox

	/// <summary>
	/// Reply type for a locked mailbox
	/// </summary>
	public enum MailboxAccessReplyType
	{
		/// <summary> User was provided a key for the lock </summary>
		Accessed,
		/// <summary> User does not have the lock and did not provide the key for the lock </summary>
		Locked,
		/// <summary> Mailbox file does not exist </summary>
		NotFound,
		/// <summary> Mailbox locked but already has a key for the lock </summary>
		OK
	}

	/// <summary>
	/// Access types for retrieving the lock
	/// </summary>
	public enum MailboxAccessType {
		/// <summary> Only one entity can have access to a locked file </summary>
		Exclusive,
		/// <summary> Multiple entities can access the sme locked file </summary>
		Shared,
		/// <summary> Do not lock the file upon access </summary>
		None
	}

	/// <summary>
	/// Delegate for updating the size of a mailbox
	/// </summary>
	public delegate void MailboxSizeUpdateDelegate(string name, long size);
	/// <summary>
	/// Delegate for updating the size of a user mailbox that is associated with a folder manager
	/// </summary>
	public delegate void MailboxManagerSizeUpdateDelegate(string address, long size);

	#region Mailbox related events

	/// <summary>
	/// Types of mailbox events
	/// </summary>
	public enum MailboxUpdateType {
		/// <summary> Messages have been deleted from a mailbox </summary>
		MessagesDeleted,
		/// <summary> Messages have been added to a mailbox </summary>
		MessagesAdded
	}

	#endregion

	#endregion

	#region Messages

	/// <summary>
	/// options for retrieving a message list in a sorted order
	/// </summary>
	public enum MessageSortingOptions
	{
		/// <summary> Sorts by the message FROM address </summary>
		From,
		/// <summary> Sorts by the message subject </summary>
		Subject,
		/// <summary> Sorts by the message date </summary>
		Date,
		/// <summary> Sorts by the message size </summary>
		Size,
		/// <summary> Sorts by the message internal date </summary>
		InternalDate
	}

	/// <summary>
	/// Options for displaying message headers
	/// </summary>
	public enum HeaderDisplayOptions
	{
		/// <summary> Show the basic headers </summary>
		Basic,
		/// <summary> Show all headers </summary>
		Full
	}

	#endregion

	#region IMAP

	/// <summary>
	/// Types of activity types for IMAP
	/// </summary>
	public enum StatisticDataType
	{
		/// <summary> The type of statstic is to quantify bytes received from the user </summary>
		BytesReceived = 1,
		/// <summary> The type of statstic is to quantify bytes sent to the user</summary>
		BytesSent = 2,
		/// <summary> The type of statstic is to quantify messages received from the user</summary>
		MessagesReceived = 3,
		/// <summary> The type of statstic is to quantify messages sent to the user</summary>
		MessagesSent = 4
	}

	#endregion

	#region SMTP

	/// <summary>
	/// Used in advanced domain/user settings to determine if we are allowing relaying
	/// </summary>
	public enum RelayOption
	{
		/// <summary> No one can relay </summary>
		Noone,
		/// <summary> Anyone can relay </summary>
		Anyone,
		/// <summary> Local hosts can relay </summary>
		LocalHosts,
		/// <summary> Local users can relay </summary>
		LocalUsers
	}

	#endregion

	#region Kill List

	/// <summary>
	/// Used in advanced domain/user settings to determine how to process kill list comparisons
	/// </summary>
	public enum KillListComparisonType
	{
		/// <summary> Use the begins with comparison type </summary>
		BeginsWith,
		/// <summary> Use the ends with comparison type </summary>
		EndsWith,
		/// <summary> Use the equal comparison type </summary>
		Equals
	}

	#endregion

	#region Delete Options

	/// <summary>
	/// User deletion options
	/// </summary>
	public enum DeleteOptions {
		/// <summary> Purge the user and all components </summary>
		AutoPurge,
		/// <summary> Flag the user as deleted and keep all content </summary>
		MarkDeleted,
		/// <summary> Flag the user as deleted, hide the user, and keep all content </summary>
		MarkDeletedAndHide,
		/// <summary> Move the user and all files to a special directory </summary>
		MoveToDeletedFolder
	}
	#endregion

	#region Security

	/// <summary>
	/// Actions to take when virus detected
	/// </summary>
	public enum VirusActionOption
	{
		/// <summary> Delete the message </summary>
		Delete,
		/// <summary> Inform the sender </summary>
		InformSender
	}

	/// <summary>
	/// Virus scanners available for scanning messages
	/// </summary>
	public enum VirusScannerType
	{
		/// <summary> No virus scanner </summary>
		None,
		/// <summary> Trend Micro virus scanner </summary>
		TrendMicro
	}

	/// <summary>
	/// Security exclusions for server/user/domain
	/// </summary>
	public enum IPAccessType
	{
		/// <summary> IP's in this list are blocked, all other IP's are allowed </summary>
		BlackList,
		/// <summary> IP's in this list are allowed, all other IP's are blocked </summary>
		WhiteList
	}

	#endregion

	#region Logging

	/// <summary>
	/// Log levels used when logging events
	/// </summary>
	public enum LogLevels {
		/// <summary> Error log </summary>
		Exception = 1000,
		/// <summary> Normal daemon logging </summary>
		Normal = 100,
		/// <summary> Detailed daemon level log </summary>
		Detailed = 10,

		/// <summary> Light debugging log </summary>
		LightDebug = -10,
		/// <summary> Normal debugging log </summary>
		NormalDebug = -100,
		/// <summary> Detailed debugging log </summary>
		DetailedDebug = -1000
	}
	#endregion

}
