/*
 * Holds one mailbox row: its name, subscription flag and boxid as uidvv; only the second
 * constructor sets path.
 */
namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	public class Mailbox
	{
		private string path;
		public string name;
		public uint uidvv;
		public bool subscribed;

		public Mailbox()
		{

		}

		public Mailbox(string path, string name, uint uidvv, bool subscribed)
		{
			this.path = path;
			this.name = name;
			this.uidvv = uidvv;
			this.subscribed = subscribed;
		}
	}
}
