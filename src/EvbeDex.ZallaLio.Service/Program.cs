using System;
using System.IO;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.RelayServer;
using EvbeDex.ZallaLio.SmartMailSocketLib;

namespace EvbeDex.ZallaLio.Service
{
	/// <summary>
	/// The program's start: loads settings and domains, runs the delivery engine, hosts the remoting
	/// objects on tcp port 17001 and runs the SMTP, POP3 and IMAP servers until it is stopped.
	/// </summary>
	public class MailService
	{
		public const int RemotingPort = 17001;
		private static bool isStarted = false;
		private static ManualResetEvent stopEvent = new ManualResetEvent(false);

		public static int Main(string[] args)
		{
			Start();
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) { e.Cancel = true; stopEvent.Set(); };
			AppDomain.CurrentDomain.ProcessExit += delegate { stopEvent.Set(); };
			Console.WriteLine("ZallaLio started; Ctrl+C stops it.");
			stopEvent.WaitOne();
			Stop();
			return 0;
		}

		/// <summary>
		/// Starts every part once per process. The settings' relative paths are taken from the folder
		/// of the program, where mailConfig.xml and domainList.xml live.
		/// </summary>
		public static void Start()
		{
			lock (stopEvent)
			{
				if (isStarted)
					return;
				Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

				Mailman mailman = Mailman.Get();
				GlobalSettings settings = mailman.settings;
				// Relative paths (as in the shipped mailConfig.xml) are fixed to the program folder, so
				// the paths built from them are the same for every part.
				settings.rootMailPath = Path.GetFullPath(settings.rootMailPath);
				settings.spoolPath = Path.GetFullPath(settings.spoolPath);
				settings.logPath = Path.GetFullPath(settings.logPath);
				Mailman.log = new Log(Path.Combine(settings.logPath, "mailman.log"), settings.LogLevel);

				DeliveryManager.Get().Start();

				ChannelServices.RegisterChannel(new TcpServerChannel("ZallaLioServer", RemotingPort), false);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(Mail), "Mail", WellKnownObjectMode.Singleton);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(Servers), "Servers", WellKnownObjectMode.Singleton);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(Spool), "Spool", WellKnownObjectMode.Singleton);

				ServerControl.StartAll();
				isStarted = true;
			}
		}

		public static void Stop()
		{
			lock (stopEvent)
			{
				if (!isStarted)
					return;
				ServerControl.StopAll();
				DeliveryManager.Get().Stop();
				isStarted = false;
			}
		}
	}
}
