using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Search key holding a list of ids and a flag for whether they are uids; its Match always
	/// returns false.
	/// </summary>
	public class MessageIDKey : SearchKey
	{
		private ArrayList uidList;
		private bool byUid = false;

		public MessageIDKey(ArrayList uidList, bool byUid)
		{
			this.uidList = uidList;
			this.byUid = byUid;
		}

		public override bool Match(MailMessage message)
		{
			return false;
		}
	}
}
