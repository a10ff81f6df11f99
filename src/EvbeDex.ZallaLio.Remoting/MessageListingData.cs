/*
 * Serializable message summaries for listing a mailbox. MessageListing pairs an array of
 * MessageInfo with a mailbox message count kept apart from the array length. MessageInfo holds
 * header fields, flags and size with value equality on its identifying fields, and each
 * MessageInfoSort subclass adds IComparable on one field so arrays of that subclass sort by it,
 * ascending. The From and To orderings compare the strings returned by Parser.GetFriendlyEmail.
 */
using System;
using EvbeDex.ZallaLio.Utilities;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Summary description for MessageListing.
	/// </summary>
	[Serializable]
	public class MessageListing
	{
		/// <summary>
		/// The parameterless constructor replaces this null with an empty array; the other
		/// constructor stores whatever array it gets.
		/// </summary>
		private MessageInfo[]	messageInfoList		= null;
		private int				mailboxMessageCount	= 0;

		public MessageInfo[] MessageInfoList
		{	get { return messageInfoList; } 	}

		public int MailboxMessageCount
		{	get { return mailboxMessageCount; } }


		public MessageListing()
		{ messageInfoList = new MessageInfo[0]; }

		public MessageListing(MessageInfo[] messageInfoList, int mailboxMessageCount)
		{
			this.messageInfoList = messageInfoList;
			this.mailboxMessageCount = mailboxMessageCount;
		}
	}

	/// <summary>
	/// Summary description for MessageInfo.
	/// </summary>
	[Serializable]
	public class MessageInfo
	{
		/// <summary>
		/// Shared placeholder with uid and UID validity value both uint.MaxValue.
		/// </summary>
		public static MessageInfo Empty = new MessageInfo(uint.MaxValue, uint.MaxValue);

		protected string			subject				= "";
		protected string			from				= "";
		protected string[]			recipients			= new string[0];
		protected DateTime			dateSent			= DateTime.MinValue;
		/// <summary>
		/// Uid and UID validity value have no setters, so only the constructor fixes them.
		/// </summary>
		protected uint				uid					= uint.MaxValue;
		protected uint				uidValidityValue	= uint.MaxValue;
		protected int				size				= 0;
		protected DateTime			internalDate		= DateTime.MinValue;
		protected MessageFlags		messageFlags		= new MessageFlags();
		protected string			extraInfo			= "";
		protected bool				_HasAttachments		= false;

		public string From
		{	get { return from; }		set	{ from = value; } }

		/// <summary>
		/// The getter returns a copy, so changes to the returned array never reach the message; the
		/// setter keeps the array it is given.
		/// </summary>
		public string[] Recipients
		{	get { return (string[])recipients.Clone(); } set { recipients = value; } }

		public string Subject
		{	get { return subject; }		set	{ subject = value; }	}

		public int Size
		{	get	{ return size; }		set { size = value; }	}

		public uint Uid
		{ get { return uid; } }

		public uint UidValidityValue
		{ get { return uidValidityValue; } }

		public MessageFlags MessageFlags
		{ get { return messageFlags; } set { messageFlags = value; } }

		public string ExtraInfo
		{ get { return extraInfo; } set { extraInfo = value; } }

		public DateTime DateSent
		{	get { return dateSent; }	set	{ dateSent = value; }	}

		public DateTime InternalDate
		{ get { return internalDate; } set { internalDate = value; }	}


		public bool HasAttachments
		{ get { return _HasAttachments; } set { _HasAttachments = value; }			}

		/// <summary>
		/// Values under 1024 bytes show as 1 k; larger ones are whole kilobytes with group
		/// separators, e.g. 2,500,000 bytes gives 2441 and reads 2,441 k in a culture using commas.
		/// </summary>
		public string SizeFriendlyString
		{ get { if (size < 1024) return "1 k"; else return string.Format("{0:n0} k", size/1024); } }

		public MessageInfo(uint uid, uint uidValidityValue)
		{
			this.uid = uid; this.uidValidityValue = uidValidityValue;
		}


		public override string ToString ()
		{
			return string.Format("uid = {0}\r\ninternal date = {1}\r\nfrom = {2}\r\ndate = {3}\r\nsubject = {4}", uid, internalDate.ToShortDateString(), from, dateSent.ToShortDateString(), subject);
		}


		public override bool Equals(object obj)
		{
			// An object of another type becomes null and so is not equal.
			MessageInfo mObj = obj as MessageInfo;

			if(mObj == null) return false;

			// Size, recipients, flags and attachment state take no part, so messages differing
			// only in these compare equal.
			if(	mObj.uid == uid && mObj.uidValidityValue == uidValidityValue &&
				mObj.subject == subject && mObj.from == from &&
				mObj.dateSent == dateSent && mObj.internalDate == internalDate &&
				mObj.extraInfo == extraInfo)

				return true;

			return false;
		}


		public override int GetHashCode()
		{
			// Uses a subset of the fields Equals checks, so equal messages hash alike; the date
			// and time parts are formatted with the current culture.
			string result = uid + uidValidityValue.ToString() + from + subject + this.internalDate.ToShortDateString() + this.internalDate.ToShortTimeString();
			return result.GetHashCode();
		}


		public static bool operator ==(MessageInfo lhs, MessageInfo rhs)
		{

			if((object)rhs == (object)lhs)return true;
			if((object)rhs == null || (object)lhs == null)return false;

			// Checks the same seven fields as Equals.
			if( lhs.UidValidityValue == rhs.UidValidityValue && lhs.Uid == rhs.Uid && rhs.subject == lhs.subject && rhs.from == lhs.from &&
				rhs.dateSent == lhs.dateSent && rhs.internalDate == lhs.internalDate &&
				rhs.extraInfo == lhs.extraInfo)

				return true;

			return false;
		}


		public static bool operator !=(MessageInfo lhs, MessageInfo rhs)
		{
			return !(lhs == rhs);
		}
	}


	[Serializable]
	public class MessageInfoSortDate : MessageInfo, System.IComparable
	{
		public MessageInfoSortDate(uint uid, uint uidValidityValue) : base(uid, uidValidityValue)
		{}

		/// <summary>
		/// Casts obj to MessageInfo, so any MessageInfo subclass is accepted; an object of another
		/// type throws InvalidCastException and a null argument throws when its DateSent is read.
		/// </summary>
		public int CompareTo(object obj)
		{
			DateTime			cDate	= ((MessageInfo)obj).DateSent;

			// Ascending order: an earlier sent date sorts first, and equal dates give 0.
			if(DateSent == cDate)		return 0;
			else if(DateSent < cDate)	return -1;
			else						return 1;
		}
	}

	[Serializable]
	public class MessageInfoSortInternalDate : MessageInfo, System.IComparable
	{
		public MessageInfoSortInternalDate(uint uid, uint uidValidityValue) : base(uid, uidValidityValue)
		{}

		public int CompareTo(object obj)
		{
			DateTime			cDate	= ((MessageInfo)obj).InternalDate;

			if(InternalDate == cDate)		return 0;
			else if(InternalDate < cDate)	return -1;
			else							return 1;
		}
	}

	[Serializable]
	public class MessageInfoSortSize : MessageInfo, System.IComparable
	{
		public MessageInfoSortSize(uint uid, uint uidValidityValue) : base(uid, uidValidityValue)
		{}

		public int CompareTo(object obj)
		{
			int			cSize	= ((MessageInfo)obj).Size;

			if(Size == cSize)		return 0;
			else if(Size < cSize)	return -1;
			else					return 1;
		}
	}

	[Serializable]
	public class MessageInfoSortSubject : MessageInfo, System.IComparable
	{
		public MessageInfoSortSubject(uint uid, uint uidValidityValue) : base(uid, uidValidityValue)
		{}

		public int CompareTo(object obj)
		{
			string cSub = ((MessageInfo)obj).Subject;

			// Culture-sensitive ordering through String.CompareTo.
			return Subject.CompareTo(cSub);
		}
	}

	[Serializable]
	public class MessageInfoSortFrom  : MessageInfo, System.IComparable
	{
		public MessageInfoSortFrom(uint uid, uint uidValidityValue) : base(uid, uidValidityValue)
		{}

		public int CompareTo(object obj)
		{
			// Both sides go through the same Parser.GetFriendlyEmail call before comparing, so the
			// ordering follows its output rather than the raw From text.
			string cFrom	= Parser.GetFriendlyEmail(((MessageInfo)obj).From);
			string from		= Parser.GetFriendlyEmail(From);

			return from.CompareTo(cFrom);
		}
	}

	[Serializable]
	public class MessageInfoSortTo : MessageInfo, System.IComparable
	{
		public MessageInfoSortTo(uint uid, uint uidValidityValue) : base(uid, uidValidityValue)
		{}

		public int CompareTo(object obj)
		{
			string to, cTo;
			MessageInfo mcObj	= (MessageInfo)obj;
			// Only the first recipient counts; a message with no recipients is compared using the
			// friendly form of an empty string.
			string firstRcpt	= Recipients.Length>0 ? Recipients[0] : "";
			string cFirstRcpt	= mcObj.Recipients.Length > 0 ? mcObj.Recipients[0] : "";

			to	= Parser.GetFriendlyEmail(firstRcpt);
			cTo	= Parser.GetFriendlyEmail(cFirstRcpt);
			
			return to.CompareTo(cTo);
		}
	}
}
