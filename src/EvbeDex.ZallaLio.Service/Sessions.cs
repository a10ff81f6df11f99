using System;
using System.Collections;

using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.Service
{
	/// <summary>
	/// The remoting sessions. Each instance is one session: who logged in on it (the system admin
	/// of GlobalSettings or a mailbox user) and what that allows. The static members hold every
	/// session by its string; a session unused for longer than idleTimeout is gone.
	/// </summary>
	public class Sessions
	{
		/// <summary>
		/// How long a session lives without a call.
		/// </summary>
		public static TimeSpan idleTimeout = new TimeSpan(0, 20, 0);
		private static Hashtable sessionHash = new Hashtable();
		private static Mailman mailman = Mailman.Get();

		public string sessionStr = Guid.NewGuid().ToString("N");
		/// <summary>
		/// user@domain of a mailbox user, the system admin's name, or empty before Login.
		/// </summary>
		public string emailAddress = "";
		public string domainName = "";
		public bool isSystemAdmin = false;
		public bool isDomainAdmin = false;
		private DateTime lastAccess = DateTime.Now;

		/// <summary>
		/// Starts a session nobody has logged in on yet; expired sessions are dropped on the way.
		/// </summary>
		public static Sessions Create()
		{
			Sessions session = new Sessions();
			lock (sessionHash.SyncRoot)
			{
				foreach (Sessions old in new ArrayList(sessionHash.Values))
					if (old.lastAccess + idleTimeout < DateTime.Now)
						sessionHash.Remove(old.sessionStr);
				sessionHash.Add(session.sessionStr, session);
			}
			return session;
		}

		/// <summary>
		/// The session for sessionStr, which counts as a use of it; an unknown or idle one throws
		/// SessionTimeOutException.
		/// </summary>
		public static Sessions Get(string sessionStr)
		{
			lock (sessionHash.SyncRoot)
			{
				Sessions session = (sessionStr == null) ? null : (Sessions)sessionHash[sessionStr];
				if (session == null || session.lastAccess + idleTimeout < DateTime.Now)
				{
					if (session != null)
						sessionHash.Remove(sessionStr);
					throw new SessionTimeOutException();
				}
				session.lastAccess = DateTime.Now;
				return session;
			}
		}

		/// <summary>
		/// Checks the system admin's name and password, then the mailbox users'. On success the
		/// session of initializationStr is kept if it is still valid and has nobody else logged in
		/// on it; otherwise a new one is started. Returns null when the credentials are wrong.
		/// </summary>
		public static Sessions Login(string initializationStr, string email, string password, out User user)
		{
			Domain domain = null;
			string address = "";
			user = null;

			bool isSysAdmin = string.Compare(email, mailman.settings.sysAdminUserName, true) == 0 && password == mailman.settings.sysAdminPassword;
			if (isSysAdmin)
				address = mailman.settings.sysAdminUserName;
			else if (mailman.Login(email, password, out user) && mailman.GetDomain(email.Split('@')[1], out domain))
				address = string.Format("{0}@{1}", user.UserName, domain.name);
			else
				return null;

			Sessions session = null;
			try
			{
				if (initializationStr != null && initializationStr.Length > 0)
					session = Get(initializationStr);
			}
			catch (SessionTimeOutException)
			{
			}
			if (session == null || (session.emailAddress.Length > 0 && string.Compare(session.emailAddress, address, true) != 0))
				session = Create();

			session.emailAddress = address;
			session.domainName = (domain == null) ? "" : domain.name;
			session.isSystemAdmin = isSysAdmin || user.securityFlags.isSystemAdmin;
			session.isDomainAdmin = !isSysAdmin && user.securityFlags.isDomainAdmin;
			return session;
		}

		/// <summary>
		/// True for the system admin, and for a domain admin when domainName (or an alias of it)
		/// is his domain.
		/// </summary>
		public bool IsDomainAdmin(string domainName)
		{
			Domain domain = null;
			if (isSystemAdmin)
				return true;
			return isDomainAdmin && mailman.GetDomain(domainName, out domain) && string.Compare(domain.name, this.domainName, true) == 0;
		}

		public void DemandSystemAdmin()
		{
			if (!isSystemAdmin)
				throw new UnauthorizedAccessException("Access denied.");
		}

		public void DemandDomainAdmin(string domainName)
		{
			if (!IsDomainAdmin(domainName))
				throw new UnauthorizedAccessException("Access denied.");
		}

		/// <summary>
		/// A user may use his own mailbox and settings; the admins of its domain may too.
		/// </summary>
		public void DemandUser(string email)
		{
			Domain domain = null;
			string[] parts = email.Split('@');
			if (parts.Length == 2 && IsDomainAdmin(parts[1]))
				return;
			if (parts.Length != 2 || !mailman.GetDomain(parts[1], out domain) || string.Compare(string.Format("{0}@{1}", parts[0], domain.name), emailAddress, true) != 0)
				throw new UnauthorizedAccessException("Access denied.");
		}
	}
}
