/*
 * Serializable data holders for mailbox views: FolderInfo carries per-folder counts, MessageFlags
 * holds the current state of a message's five flags, and MessageFlagsUpdateData mirrors the same
 * five flags as change requests of type MessageFlagUpdateType. The update type lets a caller touch
 * only some flags, since each starts at Leave.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	[Serializable]
	public class FolderInfo
	{
		protected string _Name					= string.Empty;
		protected int _DeletedMessages			= 0;
		protected int _TotalMessages			= 0;
		protected int _UnreadCount				= 0;


		/// <summary>
		/// UnreadCount is not taken here and stays 0 until its setter is called.
		/// </summary>
		public FolderInfo(string name, int deletedMessages, int totalMessages)
		{
			_Name = name;
			_DeletedMessages = deletedMessages;
			_TotalMessages = totalMessages;
		}


		/// <summary>
		/// Leaves the name empty and all counts at 0, for the setters to fill in.
		/// </summary>
		public FolderInfo()
		{
		}


		public string Name
		{ get { return _Name; } set { _Name = value; } }


		public int DeletedMessages
		{ get { return _DeletedMessages; } set { _DeletedMessages = value; } }


		public int TotalMessages
		{ get { return _TotalMessages; } set { _TotalMessages = value; } }

		public int UnreadCount
		{ get { return _UnreadCount; } set { _UnreadCount = value; } }
	}


	/// <summary>
	/// Summary description for MessageFlagsUpdateData.
	/// </summary>
	[Serializable]
	public class MessageFlagsUpdateData
	{
		/// <summary>
		/// Every flag defaults to Leave, so an update built with the parameterless constructor
		/// requests no change until a property is set.
		/// </summary>
		private MessageFlagUpdateType isSeen		= MessageFlagUpdateType.Leave;
		private MessageFlagUpdateType isAnswered	= MessageFlagUpdateType.Leave;
		private MessageFlagUpdateType isFlagged		= MessageFlagUpdateType.Leave;
		private MessageFlagUpdateType isDeleted		= MessageFlagUpdateType.Leave;
		private MessageFlagUpdateType isDraft		= MessageFlagUpdateType.Leave;

		public MessageFlagUpdateType IsSeen
		{ get { return isSeen; } set { isSeen = value; } }

		public MessageFlagUpdateType IsAnswered
		{ get { return isAnswered; } set { isAnswered = value; } }

		public MessageFlagUpdateType IsFlagged
		{ get { return isFlagged; } set { isFlagged = value; } }

		public MessageFlagUpdateType IsDeleted
		{ get { return isDeleted; } set { isDeleted = value; } }

		public MessageFlagUpdateType IsDraft
		{ get { return isDraft; } set { isDraft = value; } }

		public MessageFlagsUpdateData()
		{ }
	}

	/// <summary>
	/// Summary description for MessageFlags.
	/// </summary>
	[Serializable]
	public class MessageFlags
	{
		/// <summary>
		/// All flags start false, so a new instance describes an unseen, unflagged, undeleted
		/// message.
		/// </summary>
		private bool isSeen			= false;
		private bool isAnswered		= false;
		private bool isFlagged		= false;
		private bool isDeleted		= false;
		private bool isDraft		= false;

		public bool IsSeen
		{ get { return isSeen; } set { isSeen = value; } }

		public bool IsAnswered
		{ get { return isAnswered; } set { isAnswered = value; } }

		public bool IsFlagged
		{ get { return isFlagged; } set { isFlagged = value; } }

		public bool IsDeleted
		{ get { return isDeleted; } set { isDeleted = value; } }

		public bool IsDraft
		{ get { return isDraft; } set { isDraft = value; } }

		public MessageFlags()
		{ }
	}
}
