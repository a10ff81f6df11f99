using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.SmartMailSocketLib
{
	/// <summary>
	/// Frame shared by the SMTP, POP3 and IMAP servers: one listener per distinct (serverIP, port)
	/// of the loaded domains (an empty serverIP listens on all addresses), one session thread per
	/// connection, and the table of open sessions.
	/// </summary>
	public abstract class MailServer
	{
		protected Mailman mailman = Mailman.Get();
		private ServerType type;
		private ArrayList listeners = new ArrayList();
		private ArrayList sessions = new ArrayList();
		private bool isRunning = false;
		private Log log;

		protected MailServer(ServerType type, string logName, int logLevel)
		{
			this.type = type;
			log = new Log(Path.Combine(mailman.settings.logPath, logName), logLevel);
		}

		public ServerType Type { get { return type; } }
		public bool IsRunning { get { return isRunning; } }
		public Log Log { get { return log; } }
		public int SessionCount { get { lock (sessions.SyncRoot) return sessions.Count; } }

		/// <summary>
		/// The ports a domain's settings give this server; zero means unused.
		/// </summary>
		protected abstract int[] GetPorts(DomainSettings settings);
		protected internal abstract int MaxSessions { get; }
		/// <summary>
		/// The server's own access list, checked after the server-wide one.
		/// </summary>
		protected internal abstract AccessManager AccessManager { get; }
		protected abstract MailSession CreateSession(Socket socket);

		/// <summary>
		/// Starts listening; true when at least one endpoint could be bound. An endpoint that fails
		/// (bad serverIP, port in use) is logged and skipped. The licence check is not here but in
		/// ServerControl.
		/// </summary>
		public bool Start()
		{
			lock (listeners.SyncRoot)
			{
				if (isRunning)
					return true;
				Hashtable endPoints = new Hashtable();
				foreach (Domain domain in mailman.DomainsArr)
				{
					foreach (int port in GetPorts(domain.settings))
					{
						try
						{
							string ip = domain.settings.serverIP.Trim();
							if (port > 0)
								endPoints[new IPEndPoint(ip.Length == 0 ? IPAddress.Any : IPAddress.Parse(ip), port)] = null;
						}
						catch (Exception ex)
						{
							log.Add(string.Format("Bad serverIP '{0}' of {1}: {2}", domain.settings.serverIP, domain.name, ex.Message), LogLevels.Exception);
						}
					}
				}
				foreach (IPEndPoint endPoint in endPoints.Keys)
				{
					try
					{
						TcpListener listener = new TcpListener(endPoint);
						listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
						listener.Start();
						listeners.Add(listener);
						Thread thread = new Thread(new ParameterizedThreadStart(Listen));
						thread.Name = type.ToString().ToLower() + "Listener_" + endPoint.ToString();
						thread.IsBackground = true;
						thread.Start(listener);
						log.Add(string.Format("{0} server listening on {1}", type, endPoint), LogLevels.Normal);
					}
					catch (Exception ex)
					{
						log.Add(string.Format("{0} server cannot listen on {1}: {2}", type, endPoint, ex.Message), LogLevels.Exception);
					}
				}
				isRunning = listeners.Count > 0;
				return isRunning;
			}
		}

		/// <summary>
		/// Stops listening and closes the open sessions.
		/// </summary>
		public void Stop()
		{
			lock (listeners.SyncRoot)
			{
				isRunning = false;
				foreach (TcpListener listener in listeners)
					listener.Stop();
				listeners.Clear();
			}
			ArrayList sessionsClone;
			lock (sessions.SyncRoot)
				sessionsClone = (ArrayList)sessions.Clone();
			foreach (MailSession session in sessionsClone)
				session.Close();
		}

		/// <summary>
		/// The open sessions grouped by client IP, most first.
		/// </summary>
		public ServerConnection[] GetConnections()
		{
			Hashtable byIP = new Hashtable();
			lock (sessions.SyncRoot)
			{
				foreach (MailSession session in sessions)
				{
					ServerConnection connection = (ServerConnection)byIP[session.ClientIP];
					if (connection == null)
					{
						connection = new ServerConnection();
						connection.connectedName = session.ClientIP;
						byIP.Add(session.ClientIP, connection);
					}
					connection.count++;
				}
			}
			ArrayList list = new ArrayList(byIP.Values);
			list.Sort();
			return (ServerConnection[])list.ToArray(typeof(ServerConnection));
		}

		/// <summary>
		/// The server-wide and this server's access lists; each call counts as a connection for
		/// temporary blocking.
		/// </summary>
		protected internal bool IsAllowed(string ip)
		{
			return mailman.settings.accessManager.Check(ip) && AccessManager.Check(ip);
		}

		protected internal void Remove(MailSession session)
		{
			lock (sessions.SyncRoot)
				sessions.Remove(session);
		}

		private void Listen(object state)
		{
			TcpListener listener = (TcpListener)state;
			while (true)
			{
				Socket socket;
				try
				{
					socket = listener.AcceptSocket();
				}
				catch
				{
					lock (listeners.SyncRoot)
					{
						if (!listeners.Contains(listener))
							return;
					}
					continue;
				}
				try
				{
					MailSession session = CreateSession(socket);
					lock (sessions.SyncRoot)
						sessions.Add(session);
					Thread thread = new Thread(new ThreadStart(session.Run));
					thread.Name = type.ToString().ToLower() + "Session_" + session.ClientIP;
					thread.IsBackground = true;
					thread.Start();
				}
				catch (Exception ex)
				{
					log.Add(string.Format("{0} session failed to start: {1}", type, ex.Message), LogLevels.Exception);
					socket.Close();
				}
			}
		}
	}
}
