/*
 * Pairs a system-admin flag with a domain-admin flag and offers three shared presets: a basic
 * user, a domain admin and a system admin.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// The user flags, which resemble roughly the old enumeration.
	/// </summary>
	public class SecurityFlags
	{
		#region Public Data Members
		public bool isSystemAdmin = false;
		public bool isDomainAdmin = false;

		/// <summary>
		/// The presets are shared instances with writable fields, so changing a field on one
		/// changes it for every user of that preset.
		/// </summary>
		public static SecurityFlags BasicUser = new SecurityFlags(false, false);
		public static SecurityFlags BasicDomainAdmin = new SecurityFlags(false, true);
		public static SecurityFlags SystemAdmin = new SecurityFlags(true, false);
		#endregion

		#region Constructors and Destructors
		public SecurityFlags() {}
		public SecurityFlags(bool isSystemAdmin, bool isDomainAdmin)
		{
			this.isDomainAdmin = isDomainAdmin;
			this.isSystemAdmin = isSystemAdmin;
		}
		#endregion
	}
}
