using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Mailbox update event arguments
	/// </summary>
	public class MailboxUpdateArgs
	{
		/// <summary>
		/// Type of mailbox update that has occurred
		/// </summary>
		public MailboxUpdateType updateType;

		/// <summary>
		/// The list of UIDs affected by the update operation
		/// </summary>
		public ArrayList uids;
	}
}
