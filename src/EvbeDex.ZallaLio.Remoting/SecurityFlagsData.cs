/*
 * Serializable pair of administrator flags with value equality over both. Three shared presets
 * cover the plain user, domain administrator and system administrator cases.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	[Serializable]
	public class SecurityFlagsData
	{
		/// <summary>
		/// The constructor takes isSystemAdmin first, so BasicDomainAdmin passes (false, true); the
		/// presets are mutable through the setters and shared by all users.
		/// </summary>
		public static SecurityFlagsData BasicUser = new SecurityFlagsData (false, false);
		public static SecurityFlagsData BasicDomainAdmin = new SecurityFlagsData (false, true);
		public static SecurityFlagsData SystemAdmin = new SecurityFlagsData (true, false);

		private bool isDomainAdmin	= false;
		private bool isSystemAdmin	= false;

		public bool IsDomainAdmin
		{
			get { return isDomainAdmin; }
			set { isDomainAdmin = value; }
		}

		public bool IsSystemAdmin
		{
			get { return isSystemAdmin; }
			set { isSystemAdmin = value; }
		}

		public SecurityFlagsData()
		{ }

		public SecurityFlagsData(bool isSystemAdmin, bool isDomainAdmin)
		{
			this.isSystemAdmin = isSystemAdmin;
			this.isDomainAdmin = isDomainAdmin;
		}

		public override bool Equals(object obj)
		{
			SecurityFlagsData sfObj = obj as SecurityFlagsData;

			if(sfObj == null) return false;

			if (	sfObj.isDomainAdmin == isDomainAdmin &&
					sfObj.isSystemAdmin == isSystemAdmin)

				return true;

			return false;
		}

		public override int GetHashCode()
		{
			// Concatenates the two flag texts, e.g. "TrueFalse" for a domain administrator, giving
			// four possible hashes.
			string result = isDomainAdmin.ToString() + isSystemAdmin.ToString();
			return result.GetHashCode();
		}


		public static bool operator ==(SecurityFlagsData lhs, SecurityFlagsData rhs)
		{

			// Same instance or both null gives true; one null gives false.
			if((object)rhs == (object)lhs)return true;
			if((object)rhs == null || (object)lhs == null)return false;

			if(	lhs.isDomainAdmin == rhs.isDomainAdmin &&
				lhs.isSystemAdmin == rhs.isSystemAdmin)

				return true;

			return false;
		}

		public static bool operator !=(SecurityFlagsData lhs, SecurityFlagsData rhs)
		{
			return !(lhs == rhs);
		}
	}
}
