/*
 * Gives remoting clients control of the SMTP, POP3 and IMAP servers, their statistics, the local
 * IP list and the licence data, forwarding each call to ServerControl or to the settings of the
 * Mailman singleton. Only the statistics and connection calls check a session, and they demand the
 * system admin. Licence changes are saved to the settings at once.
 */
using System;
using System.Net;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Remoting;
using EvbeDex.ZallaLio.SmartMailSocketLib;

namespace EvbeDex.ZallaLio.Service
{
	/// <summary>
	/// The remoting object "Servers": starts and stops the SMTP, POP3 and IMAP servers through
	/// ServerControl (a start needs the run flag and the licence), statistics, connections, the
	/// IP list and the licence.
	/// </summary>
	public partial class Servers : MarshalByRefObject, IServers
	{
		public override object InitializeLifetimeService()
		{
			// A null lease never expires, so the remoting singleton stays alive however long
			// clients go without calling.
			return null;
		}

		public bool IsSMTPRunning() { return ServerControl.IsRunning(ServerType.Smtp); }
		public bool IsPOPRunning() { return ServerControl.IsRunning(ServerType.Pop); }
		public bool IsIMAPRunning() { return ServerControl.IsRunning(ServerType.Imap); }

		public void StartSMTPServer() { ServerControl.Start(ServerType.Smtp); }
		public void StopSMTPServer() { ServerControl.Stop(ServerType.Smtp); }
		public void StartPOPServer() { ServerControl.Start(ServerType.Pop); }
		public void StopPOPServer() { ServerControl.Stop(ServerType.Pop); }
		public void StartIMAPServer() { ServerControl.Start(ServerType.Imap); }
		public void StopIMAPServer() { ServerControl.Stop(ServerType.Imap); }

		public ServerStatInfoGroup GetStats(string sessionStr)
		{
			// An unknown or idle session throws SessionTimeOutException first; a session that is
			// not the system admin's then throws UnauthorizedAccessException.
			Sessions.Get(sessionStr).DemandSystemAdmin();
			return ServerControl.GetStats();
		}

		public ServerConnection[] GetConnectionInfoByIP(string sessionStr, ServerType serverType)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			return ServerControl.GetConnections(serverType);
		}

		public IPAddress[] GetIpList()
		{
			return Mailman.Get().settings.LocalIpList;
		}

		public LicenseData GetLicenseInfo()
		{
			Mailman mailman = Mailman.Get();
			LicenseData license = new LicenseData();
			license.licenseKey = mailman.settings.licenseKey;
			license.activationString = mailman.settings.Activation;
			license.machineName = Environment.MachineName;
			license.isActivated = mailman.IsActivated;
			license.domainLicenses = mailman.settings.maxDomains;
			license.userLicenses = mailman.settings.maxUsers;
			return license;
		}

		/// <summary>
		/// The stored activation is checked again against the new key.
		/// </summary>
		public void SetLicenseKey(string licenseKey)
		{
			GlobalSettings settings = Mailman.Get().settings;
			settings.licenseKey = licenseKey;
			// The key must be set before this self-assignment, so the Activation setter runs again
			// with the new key in place.
			settings.Activation = settings.Activation;
			settings.Save();
		}

		public void SetActivationKey(string activationKey)
		{
			GlobalSettings settings = Mailman.Get().settings;
			// The key is set before Save, so the saved settings file holds the new activation.
			settings.Activation = activationKey;
			settings.Save();
		}
	}
}
