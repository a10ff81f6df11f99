/*
 * Gives static access to a remote IServers object at port 17001 under the object URI Servers. The
 * static constructor builds the proxy from the local host's first DNS address, and Connect can
 * later point it at another host. Every static member shares the one servers field. The
 * running-state properties and the start and stop calls swallow any exception, reporting false or
 * doing nothing. The ticket, license, IP and stats calls pass exceptions on to the caller,
 * including a NullReferenceException when no proxy was ever built.
 */
namespace EvbeDex.ZallaLio.Remoting
{
	using System;
	using System.Net;
	
	public class RemoteServers
	{
		public RemoteServers() {}

		/// <summary>
		/// Stays null if both the static constructor and Connect failed, and then the running-state
		/// properties report false.
		/// </summary>
		private static IServers servers = null;

		/// <summary>
		/// Any failure, including a null proxy or a remote error, is reported as not running
		/// instead of thrown.
		/// </summary>
		public static bool IsSMTPRunning { get { bool result = false; try { result = servers.IsSMTPRunning(); } catch {} return result; } }
		public static bool IsPOPRunning { get { bool result = false; try { result = servers.IsPOPRunning(); } catch {} return result; } }
		public static bool IsIMAPRunning { get { bool result = false; try { result = servers.IsIMAPRunning(); } catch {} return result; } }

		static RemoteServers()
		{
			try
			{
				// Kept only when the lookup returns no addresses; if the lookup throws, the catch
				// leaves servers null instead.
				string ipAddress = "203.0.113.10";
				string hostName = Dns.GetHostName();
				IPHostEntry host = Dns.GetHostByName( hostName );
				IPAddress[] addrList = host.AddressList;
				if ( addrList.Length > 0 )
					ipAddress = addrList[0].ToString(); 
				servers = (IServers) Activator.GetObject(typeof(IServers), "tcp://" + ipAddress + ":17001/Servers");
			}
			catch {}
		}

		/// <summary>
		/// If this throws, the assignment never happens, so the earlier proxy stays in use.
		/// </summary>
		public static void Connect(string webServerAddress)
		{
			try { servers = (IServers) Activator.GetObject(typeof(IServers), "tcp://" + webServerAddress + ":17001/Servers"); }
			catch {}
		}
		
		/// <summary>
		/// Returns the ticket that GetTicketResults and AbortTickettedProcess take.
		/// </summary>
		public static string StartTickettedProcess(string processname, string options) { return servers.StartTickettedProcess(processname, options); }

		/// <summary>
		/// Determines the completion or status of a process
		/// </summary>
		/// <param name="ticket">Ticket # retrieved from StartTickettedProcess</param>
		/// <param name="includeResultBody">Whether result body is expected back</param>
		public static TicketResult GetTicketResults(string ticket, bool includeResultBody) { return servers.GetTicketResults(ticket, includeResultBody); }

		public static void AbortTickettedProcess(string ticket) { servers.AbortTickettedProcess(ticket); }

		public static LicenseData GetLicenseInfo() { return servers.GetLicenseInfo(); }
		public static void SetLicenseKey(string licenseKey) { servers.SetLicenseKey(licenseKey); }
		public static void SetActivationKey(string activationKey) { servers.SetActivationKey(activationKey); }

		/// <summary>
		/// Failures are dropped silently, so success shows only through the matching running-state
		/// property.
		/// </summary>
		public static void StartSMTPServer() { try { servers.StartSMTPServer(); } catch {} }
		public static void StopSMTPServer() { try { servers.StopSMTPServer(); } catch {} }

		public static void StartIMAPServer() { try { servers.StartIMAPServer(); } catch {} }
		public static void StopIMAPServer() { try { servers.StopIMAPServer(); } catch {} }

		public static void StartPOPServer() { try { servers.StartPOPServer(); } catch {} }
		public static void StopPOPServer() { try { servers.StopPOPServer(); } catch {} }

		public static IPAddress[] GetIpList() { return servers.GetIpList(); }
		public static ServerStatInfoGroup GetStats(string sessionStr) { return servers.GetStats(sessionStr); }

		public static ServerConnection[] GetConnectionInfoByIP(string sessionStr, ServerType serverType) { return servers.GetConnectionInfoByIP(sessionStr, serverType); }
	}
}
