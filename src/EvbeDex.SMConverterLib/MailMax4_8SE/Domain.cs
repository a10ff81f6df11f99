using System;

namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	/// <summary>
	/// Represents a MailMax domain
	/// </summary>
	public class Domain : IComparable
	{
		public int id;
		public string name;
		public string directory;
		public string ip;
		public int sizeLimit = 0;
	
		private User[] users = null;
		private string[] aliases = null;

		/// <summary>
		/// Users associated to this domain
		/// </summary>
		public User[] Users
		{
			get
			{
				if (users == null)
				{
					LoadUsers();
				}
				return users;
			}
		}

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

		public override string ToString()
		{
			return name;
		}

		#region IComparable Members

		/// <summary>
		/// Throws if obj is not a Domain.
		/// </summary>
		public int CompareTo(object obj)
		{
			return name.CompareTo(((Domain)obj).name);
		}

		#endregion



		/// <summary>
		/// loads users from database
		/// </summary>
		private void LoadUsers()
		{
			users = MailMaxDBAccess.GetUsers(id);
		}

		/// <summary>
		/// loads domain aliases from database
		/// </summary>
		private void LoadAliases()
		{
			aliases = MailMaxDBAccess.GetDomainAliases(id);
		}
	}
}
