/*
 * Serializable account, alias, domain and forwarding records. UserData holds a user's names,
 * domain, password and a SecurityFlagsData whose two flags decide the role names returned by Roles
 * and joined by GetRoleString. AliasData and DomainData compare by name alone, while UserData's
 * Equals checks user name, domain and password and its == also checks names and flags.
 * MailboxForwardList carries forward addresses and a DeleteOnForward flag.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Summary description for UserData.
	/// </summary>
	[Serializable]
	public class UserData
	{
		public SecurityFlagsData	securityFlags;
		public string				firstName;
		public string				lastName;
		public string				domain;
		public string				password;
		public string				userName;
		public string				sessionStr		= string.Empty;
		public bool					isListModerator	= false;
		public bool					passwordLocked	= false;

		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		public string FullName
		{
			get
			{
				string fullName;

				fullName = firstName + " " + lastName;

				// Trim removes the joining space when either name is empty, so a user with only a
				// last name gets just that name.
				return fullName.Trim();
			}
		}

		public string[] Roles
		{
			get
			{
				ArrayList	rolesList = new ArrayList();

				// A system administrator gets only "SystemAdmin"; anyone else gets "User",
				// followed by "DomainAdmin" when that flag is set. securityFlags must not be null.
				if (securityFlags.IsSystemAdmin)
					rolesList.Add("SystemAdmin");
				else
				{
					rolesList.Add("User");
					if (securityFlags.IsDomainAdmin)
						rolesList.Add("DomainAdmin");
				}
				return (string[]) rolesList.ToArray(typeof(string));
			}
		}

		public string GetRoleString ()
		{
			System.Text.StringBuilder	roleString		= new System.Text.StringBuilder();
			string[]					roles			= this.Roles;

			foreach (string role in roles)
			{
				roleString.Append(role);
				// A comma follows every role except the one equal to the last; the role names are
				// distinct, so a domain administrator yields "User,DomainAdmin".
				if (role != roles[roles.Length-1])
					roleString.Append(",");
			}
			return roleString.ToString();
		}

		public string EmailAddress
		{
			// Joins user name and domain with '@'; no check is made that either is set.
			get { return string.Format("{0}@{1}", userName, domain); }
		}

		/// <summary>
		/// Shared placeholder with default flags and "Empty" in every text field.
		/// </summary>
		public static UserData Empty = new UserData(new SecurityFlagsData(), "Empty", "Empty", "Empty", "Empty", "Empty");


		public UserData()
		{
			securityFlags = new SecurityFlagsData ();
			// All five strings start as empty strings rather than null.
			userName		= domain	=	firstName		=	lastName		=	password		=	string.Empty;
		}

		/// <summary>
		/// Parameters come in the order first name, last name, user name, domain, password, which
		/// differs from the field order; sessionStr and the two bool fields keep their defaults.
		/// </summary>
		public UserData(SecurityFlagsData securityFlags, string firstName, string lastName, string userName, string domain, string password)
		{
			this.securityFlags	= securityFlags;
			this.firstName		= firstName;
			this.lastName		= lastName;
			this.userName		= userName;
			this.password		= password;
			this.domain			= domain;
		}

		public override bool Equals(object obj)
		{
			// A direct cast, so an argument of another type throws InvalidCastException, while
			// null passes through and returns false.
			UserData mObj = (UserData)obj;

			if(mObj == null) return false;

			if( mObj.userName == userName && mObj.domain == domain && mObj.password == password)
				return true;

			return false;
		}

		public override int GetHashCode()
		{
			string	result	= (userName + domain + password);
			return result.GetHashCode();
		}

		public static bool operator ==(UserData lhs, UserData rhs)
		{
			if((object)rhs == (object)lhs)		return true;
			if((object)rhs == null)				return false;

			// Compares names and both security flags as well as the three fields Equals uses, so
			// == is stricter than Equals.
			if(	lhs.userName == rhs.userName && lhs.domain == rhs.domain && lhs.password == rhs.password &&
				lhs.securityFlags.IsDomainAdmin == rhs.securityFlags.IsDomainAdmin && lhs.securityFlags.IsSystemAdmin == rhs.securityFlags.IsSystemAdmin &&
				lhs.firstName == rhs.firstName && lhs.lastName == rhs.lastName)

				return true;

			return false;
		}

		public static bool operator !=(UserData lhs, UserData rhs)
		{
			return !(lhs == rhs);
		}
	}

	[Serializable]
	public class AliasData
	{
		public string		name;
		/// <summary>
		/// An untyped ArrayList; nothing here fixes what its items are.
		/// </summary>
		public ArrayList	aliasList;

		public AliasData (string name, ArrayList aliasList)
		{
			this.name = name; this.aliasList = aliasList;
		}

		public static AliasData Empty = new AliasData ("Empty", new ArrayList());

		public override bool Equals(object obj)
		{
			AliasData mObj = (AliasData)obj;

			if(mObj == null) return false;

			// Only the name decides equality; two aliases with different lists compare equal.
			if(	mObj.name == name)
				return true;

			return false;
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public static bool operator ==(AliasData lhs, AliasData rhs)
		{
			if((object)rhs == (object)lhs)		return true;
			if((object)rhs == null)				return false;

			if(	lhs.name == rhs.name)

				return true;

			return false;
		}

		public static bool operator !=(AliasData lhs, AliasData rhs)
		{
			return !(lhs == rhs);
		}
	}

	/// <summary>
	/// Summary description for DomainData.
	/// </summary>
	[Serializable]
	public class DomainData
	{
		protected string	_name		= "";
		/// <summary>
		/// Path defaults to "Default" when the one-argument constructor is used.
		/// </summary>
		protected string	_path		= "Default";
		protected bool		_isEnabled	= true;

		public string name
		{	get {	return _name;	}
			set {	_name = value;	}		}

		public string path
		{	get	{	return _path;	}
			set	{	_path = value;	}		}

		public bool IsEnabled
		{	get {	return _isEnabled;	}
			set {	_isEnabled = value;	}		}

		public static DomainData Empty = new DomainData ("**Empty**");

		public DomainData(string name)
		{ _name = name; }

		public DomainData(string name, string path)
		{
			_name = name; _path = path;
		}

		public override bool Equals(object obj)
		{
			DomainData mObj = (DomainData)obj;

			if(mObj == null) return false;

			// Compares by name alone, ignoring path and IsEnabled.
			if(mObj.name == name) return true;

			return false;
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public static bool operator ==(DomainData lhs, DomainData rhs)
		{
			if((object)rhs == (object)lhs) return true;
			if((object)rhs == null) return false;

			if(lhs.name == rhs.name) return true;

			return false;
		}

		public static bool operator !=(DomainData lhs, DomainData rhs)
		{ return !(lhs == rhs); }
	}

	/// <summary>
	/// Summary description for MailboxForwardList.
	/// </summary>
	[Serializable]
	public class MailboxForwardList
	{
		/// <summary>
		/// Constructors
		/// </summary>
		public MailboxForwardList(string[] forwardList, bool DeleteOnForward)
		{
			// The field initializers run before this body, so _ForwardList is replaced by the
			// array given, even a null one.
			_ForwardList = forwardList;
			this.DeleteOnForward = DeleteOnForward;
		}

		public MailboxForwardList(string[] forwardList)
		{ _ForwardList = forwardList; }


		private string[] _ForwardList = new string[0];

		public string[] ForwardList
		{ get { return this._ForwardList; } set { this._ForwardList = value; } }

		/// <summary>
		/// Defaults to true, which the one-argument constructor leaves in place.
		/// </summary>
		protected bool _DeleteOnForward = true;

		public bool DeleteOnForward
		{ get { return this._DeleteOnForward; } set { this._DeleteOnForward = value; } }
	}
}
