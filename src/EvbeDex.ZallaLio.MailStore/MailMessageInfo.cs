using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Metadata of a stored mail message.
	/// </summary>
	public class MailMessageInfo : IComparable
	{
		public uint uid = 0;
		public int size = 0;
		public DateTime internalDate = DateTime.Now;
		public MessageFlags flags = new MessageFlags(true, false, false, false, false, false);

		public MailMessageInfo()
		{
		}

		/// <summary>
		/// Compare the given object's UID with our UID
		/// </summary>
		public int CompareTo(object obj)
		{
			// Orders by uid alone, so sorting gives ascending uid order; obj must be a
			// MailMessageInfo or the cast throws.
			if ( uid > ( (MailMessageInfo)obj ).uid )
				return 1;
			else if ( uid < ( (MailMessageInfo)obj ).uid )
				return -1;
			else
				return 0;
		}
	}
}
