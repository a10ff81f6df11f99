namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	/// <summary>
	/// Row from the Users table; sizeLimit is the converted value from GetUsers, not the raw
	/// column.
	/// </summary>
	public class User
	{
		public int id;
		public string userName;
		public string firstName;
		public string lastName;
		public string password;
		public bool useAutoResponse = false;
		public string autoResponderSubject;
		public string autoResponderBody;
		public bool useForward = false;
		public int sizeLimit = 0;
	
		private string[] aliases = null;
		private Mailbox[] mailboxes = null;

		/// <summary>
		/// aliases for this user
		/// </summary>
		public string[] Aliases
		{
			get
			{
				if (aliases == null)
				{
					LoadAliases();
				}
				return aliases;
			}
		}

		/// <summary>
		/// mailboxes owned by this user
		/// </summary>
		public Mailbox[] Mailboxes
		{
			get
			{
				if (mailboxes == null)
				{
					LoadMailboxes();
				}
				return mailboxes;
			}
		}

		/// <summary>
		/// loads mailboxes from database
		/// </summary>
		private void LoadMailboxes()
		{
			mailboxes = MailMaxDBAccess.GetMailboxes(id);
		}

		/// <summary>
		/// loads aliases from database
		/// </summary>
		private void LoadAliases()
		{
			aliases = MailMaxDBAccess.GetAliases(id);
		}
	}
}
