using System.Collections;
using EvbeDex.ZallaLio.MailStore;

namespace EvbeDex.ZallaLio.RelayServer
{
	///<summary>
	///Collection used for Recipient objects
	///</summary>
	///<remarks>Used because it has a defined item type to improve 
	///type safety</remarks>
	public class RecipientCollection : System.Collections.CollectionBase
	{
		public int Add(Recipient recipient)
		{
			return List.Add(recipient);
		}

		public void Insert(int index, Recipient recipient)
		{
			List.Insert(index, recipient);
		}

		public void Remove(Recipient recipient)
		{
			List.Remove(recipient);
		}

		public bool Contains(Recipient recipient)
		{
			return List.Contains(recipient);
		}

		public int IndexOf(Recipient recipient)
		{
			return List.IndexOf(recipient);
		}

		public void CopyTo(Recipient[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public Recipient this[int index]
		{
			get
			{
				// The setter only accepts Recipient, so this cast holds for items set through this
				// class.
				return (Recipient)List[index];
			}
			set
			{
				List[index] = value;
			}
		}
	}

	///<summary>
	///Object contains all relevant recipient information
	///</summary>
	///<remarks>Base class, isn't used as a stand-alone object</remarks>
	public abstract class Recipient
	{
		protected string recipientAddress = "";
		private string domainName = "";
		public string DomainName
		{
			get
			{
				if (this.domainName.Length == 0)
				{
					string[] tmpStr = this.recipientAddress.Split('@');
					// Without exactly one '@', the first piece is used: "b.com" gives "b.com", and
					// "a@b@c" gives "a".
					if (tmpStr.Length == 2)
						this.domainName = tmpStr[1];
					else
						this.domainName = tmpStr[0];
				}
				return this.domainName;
			}
		}
		public string RecipientAddress
		{
			get
			{
				return this.recipientAddress;
			}
		}

		public Recipient(string recipientAddress)
		{
			this.recipientAddress = recipientAddress.Replace("<", "");
			this.recipientAddress = this.recipientAddress.Replace(">", "");
			this.recipientAddress = this.recipientAddress.Trim();
		}
	}

	///<summary>
	///Object that contains information about recipients local to the server
	///</summary>
	public class LocalRecipient : Recipient
	{
		/// <summary>
		/// One instance is shared by all local recipients and fetched when the type is first
		/// initialised.
		/// </summary>
		private static Mailman mailman = Mailman.Get();
		private Domain domain = null;
		private User user = null;
		private MailboxManager mailboxManager = null;

		public Domain Domain
		{
			get
			{
				if (domain == null)
				{
					// A failed domain lookup throws, unlike User and MailboxManager. A found
					// domain is cached.
					if (!mailman.GetDomain(DomainName, out domain))
						throw new System.Exception(System.String.Format("Domain {0} does not exist.", DomainName));
				}
				return domain;
			}
		}
		public User User
		{
			get
			{
				// While the field stays null, each access repeats the lookup.
				if (user == null)
					mailman.GetUser(recipientAddress, out user);
				return user;
			}
		}
		public MailboxManager MailboxManager
		{
			get
			{
				if (mailboxManager == null)
					mailman.GetMailboxManager(recipientAddress, out mailboxManager);
				return mailboxManager;
			}
		}

		public LocalRecipient(string recipientAddress)
			: base(recipientAddress)
		{
		}

	}

	///<summary>
	///Object containing information for recipients that are not on the local server
	///</summary>
	public class RemoteRecipient : Recipient
	{
		public RemoteRecipient(string recipientAddress)
			: base(recipientAddress)
		{
		}

	}

	
	///<summary>
	///Object containing information for recipient that has been completed.
	///Either successfull or have an error.
	///</summary>
	public class CompletedRecipient : Recipient
	{
		CompletionResult completionResult;
		public CompletionResult CompletionResult
		{
			get
			{
				return this.completionResult;
			}
		}

		public CompletedRecipient(string recipientAddress, CompletionResult completionResult)
			: base(recipientAddress)
		{
			this.completionResult = completionResult;
		}

	}
}
