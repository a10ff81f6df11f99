using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Search key holding a list of ids and a flag for whether they are uids; a message matches
	/// when its uid is in the list.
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
			foreach (MessageID id in uidList)
				if (id.Uid == message.Uid)
					return true;
			return false;
		}
	}
}
