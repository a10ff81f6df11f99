using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Simple class to hold basic info about the mailbox
	/// </summary>
	[Serializable]
	public class MailboxInfo
	{
		public string name = "";
		public long size = 0;

		public MailboxInfo(string name, long size)
		{
			this.name = name;
			this.size = size;
		}

		/// <summary>
		/// ToString returns the name so a mailbox shows by name in lists and text output.
		/// </summary>
		public override string ToString()
		{
			return name;
		}
	}
}
