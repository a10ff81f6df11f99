using System;
using System.Collections;
using System.Threading;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.RelayServer;
using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.SmartMailSocketLib
{
	/// <summary>
	/// Holds one server object per ServerType and starts them under the licence: a server starts
	/// only when its run flag (runSmtp, runPop, runImap) is set and Mailman.IsActivated is true.
	/// Also samples the statistics while the program runs.
	/// </summary>
	public static class ServerControl
	{
		public const int SampleSeconds = 10;
		private const int SamplesPerDay = 24 * 60 * 60 / SampleSeconds;
		private static Hashtable servers = new Hashtable();
		private static DateTime startTime = DateTime.Now;
		private static Timer statTimer = null;
		/// <summary>
		/// The last day's samples, oldest first, each int[5]: SMTP, IMAP, POP, relay threads and
		/// spool messages; sinceStart holds the sums of all samples.
		/// </summary>
		private static Queue samples = new Queue();
		private static long[] sinceStart = new long[5];
		private static int sinceStartCount = 0;

		static ServerControl()
		{
			Register(new SmtpServer());
			Register(new Pop3Server());
			Register(new ImapServer());
		}

		/// <summary>
		/// Makes server the object for its type, replacing any earlier one.
		/// </summary>
		public static void Register(MailServer server)
		{
			lock (servers.SyncRoot)
				servers[server.Type] = server;
		}

		/// <summary>
		/// The server object of a type, or null when none is registered.
		/// </summary>
		public static MailServer GetServer(ServerType type)
		{
			lock (servers.SyncRoot)
				return (MailServer)servers[type];
		}

		/// <summary>
		/// Whether the settings and the licence let a server of this type run.
		/// </summary>
		public static bool IsAllowed(ServerType type)
		{
			Mailman mailman = Mailman.Get();
			bool runFlag = (type == ServerType.Smtp && mailman.settings.runSmtp) || (type == ServerType.Pop && mailman.settings.runPop) || (type == ServerType.Imap && mailman.settings.runImap);
			return runFlag && mailman.IsActivated;
		}

		/// <summary>
		/// Called once by the program's start: starts the statistics sampling and every allowed
		/// server.
		/// </summary>
		public static void StartAll()
		{
			startTime = DateTime.Now;
			if (statTimer == null)
				statTimer = new Timer(new TimerCallback(Sample), null, 0, SampleSeconds * 1000);
			foreach (ServerType type in Enum.GetValues(typeof(ServerType)))
				Start(type);
		}

		public static void StopAll()
		{
			if (statTimer != null)
				statTimer.Dispose();
			statTimer = null;
			foreach (ServerType type in Enum.GetValues(typeof(ServerType)))
				Stop(type);
		}

		/// <summary>
		/// Starts a server when IsAllowed; returns whether it is running.
		/// </summary>
		public static bool Start(ServerType type)
		{
			MailServer server = GetServer(type);
			if (server == null || !IsAllowed(type))
				return false;
			return server.Start();
		}

		public static void Stop(ServerType type)
		{
			MailServer server = GetServer(type);
			if (server != null)
				server.Stop();
		}

		public static bool IsRunning(ServerType type)
		{
			MailServer server = GetServer(type);
			return server != null && server.IsRunning;
		}

		/// <summary>
		/// Current connections of a server type grouped by client IP, most first.
		/// </summary>
		public static ServerConnection[] GetConnections(ServerType type)
		{
			MailServer server = GetServer(type);
			return server == null ? new ServerConnection[0] : server.GetConnections();
		}

		public static ServerStatInfoGroup GetStats()
		{
			ServerStatInfoGroup stats = new ServerStatInfoGroup();
			stats.LastServiceStart = startTime;
			stats.CurrentStats = ToStatInfo(Current(), 1);
			lock (samples.SyncRoot)
			{
				if (sinceStartCount == 0)
					stats.StatAvgLast5Min = stats.StatAvgLastHour = stats.StatAvgLastDay = stats.StatAvgSinceUp = stats.CurrentStats;
				else
				{
					stats.StatAvgLast5Min = Average(5 * 60 / SampleSeconds);
					stats.StatAvgLastHour = Average(60 * 60 / SampleSeconds);
					stats.StatAvgLastDay = Average(SamplesPerDay);
					stats.StatAvgSinceUp = ToStatInfo(sinceStart, sinceStartCount);
				}
			}
			return stats;
		}

		private static int SessionCount(ServerType type)
		{
			MailServer server = GetServer(type);
			return server == null ? 0 : server.SessionCount;
		}

		private static int[] Current()
		{
			DeliveryManager deliveryManager = DeliveryManager.Get();
			return new int[] { SessionCount(ServerType.Smtp), SessionCount(ServerType.Imap), SessionCount(ServerType.Pop), deliveryManager.ThreadCount, deliveryManager.GetMessageCount(false) };
		}

		private static void Sample(object state)
		{
			try
			{
				int[] current = Current();
				lock (samples.SyncRoot)
				{
					samples.Enqueue(current);
					if (samples.Count > SamplesPerDay)
						samples.Dequeue();
					for (int i = 0; i < current.Length; i++)
						sinceStart[i] += current[i];
					sinceStartCount++;
				}
			}
			catch {}
		}

		/// <summary>
		/// The average of the newest count samples (or all there are); called under the samples lock.
		/// </summary>
		private static ServerStatInfo Average(int count)
		{
			long[] sums = new long[5];
			object[] all = samples.ToArray();
			int first = Math.Max(0, all.Length - count);
			for (int i = first; i < all.Length; i++)
				for (int j = 0; j < sums.Length; j++)
					sums[j] += ((int[])all[i])[j];
			return ToStatInfo(sums, all.Length - first);
		}

		private static ServerStatInfo ToStatInfo(IList values, int count)
		{
			ServerStatInfo info = new ServerStatInfo();
			info.SmtpThreadCount = (int)Math.Round(Convert.ToDouble(values[0]) / count);
			info.ImapThreadCount = (int)Math.Round(Convert.ToDouble(values[1]) / count);
			info.PopThreadCount = (int)Math.Round(Convert.ToDouble(values[2]) / count);
			info.RelayThreadCount = (int)Math.Round(Convert.ToDouble(values[3]) / count);
			info.SpoolMessageCount = (int)Math.Round(Convert.ToDouble(values[4]) / count);
			return info;
		}
	}
}
