/*
 * Serializable description of one mail folder: its name, UID validity value and byte size, fixed
 * at construction, plus settable flags and message counts. Folder.Empty is a shared placeholder
 * whose UID validity is uint.MaxValue and size 0. Equals, GetHashCode and the == and != operators
 * give value equality over the fields, though == checks fewer of them than Equals.
 */
namespace EvbeDex.ZallaLio.Remoting
{
	using System;

	/// <summary>
	/// Summary description for Folder.
	/// </summary>
	[Serializable]
	public class Folder
	{
		/// <summary>
		/// One shared, mutable instance; setting its Name, flags or counts changes it for every
		/// user of Folder.Empty.
		/// </summary>
		public static Folder Empty = new Folder("**/Empty/**", uint.MaxValue, 0);

		private uint	uidValidityValue	= uint.MaxValue;
		private string	name				= "";
		private long	size				= 0;
		private bool	isSubscribed		= false;
		private bool	isMarked			= false;
		private bool	noSelect			= false;
		private int		recent				= 0;
		private int		unRead				= 0;
		private int		totalMessages		= 0;


		public uint UidValidityValue
		{	get { return uidValidityValue; }	}


		public string Name
		{	get { return name;	}		set { name = value; } }


		public long Size
		{	get	{ return size; } }


		/// <summary>
		/// Whole kilobytes by integer division: 5000 bytes gives 4 k, and anything under 1024 shows
		/// 0 k.
		/// </summary>
		public string SizeFriendlyString
		{	get	{ if (size < 1024) return "0 k"; else return Convert.ToString(size/1024) + " k"; } }


		public bool IsSubscribed
		{	get {	return isSubscribed;	}		set { isSubscribed = value; } }


		public bool IsMarked
		{	get	{	return isMarked;	}			set	{ isMarked = value;	}			}


		public bool NoSelect
		{	get	{		return noSelect;	}		set	{ noSelect = value; }			}


		public int Recent
		{	get	{		return recent;	}		set	{ recent = value; }			}


		public int UnRead
		{ get { return unRead; }		set { unRead = value; } }

		public int TotalMessages
		{ get { return totalMessages; } set { totalMessages = value; } }


		public Folder(string name, uint uidValidityValue, long size)
		{
			this.name = name; this.uidValidityValue = uidValidityValue; this.size = size;
		}

		public override string ToString ()
		{	return this.name; }


		public override bool Equals(System.Object obj)
		{
			// If parameter is null return false.
			Folder	fObj = obj as Folder;

			if (fObj == null)	return false;

			// Compares all nine fields, so two folders differing only in a message count are
			// unequal.
			if( fObj.IsMarked == isMarked && fObj.IsSubscribed == isSubscribed &&
				fObj.Name == name && fObj.NoSelect == noSelect &&
				fObj.Recent == recent && fObj.Size == size && fObj.TotalMessages == totalMessages &&
				fObj.UidValidityValue == uidValidityValue && fObj.UnRead == unRead)

				return true;

			return false;
		}

		public override int GetHashCode()
		{
			// Built only from fields that Equals compares, so equal folders hash alike; the parts
			// are joined without separators.
			string result = name + uidValidityValue.ToString() + totalMessages.ToString() + size.ToString() + recent.ToString() + unRead.ToString();
			return result.GetHashCode();
		}

		public static bool operator ==(Folder lhs, Folder rhs)
		{

			if((object)rhs == (object)lhs)		return true;
			if((object)rhs == null || (object)lhs == null)				return false;

			// Leaves out TotalMessages and UnRead, so == can be true where Equals is false.
			if(lhs.IsMarked == rhs.IsMarked && lhs.IsSubscribed == rhs.IsSubscribed && lhs.Name == rhs.Name && lhs.NoSelect == rhs.NoSelect && lhs.Recent == rhs.Recent &&  lhs.Size == rhs.Size && lhs.uidValidityValue == rhs.UidValidityValue)
				return true;

			return false;
		}

		public static bool operator !=(Folder lhs, Folder rhs)
		{
			return !(lhs == rhs);
		}
	}
}
