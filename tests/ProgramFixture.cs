using System;
using System.IO;
using Xunit;
using EvbeDex.ZallaLio.Service;

namespace EvbeDex.ZallaLio.Tests
{
	/// <summary>
	/// Starts the program once per test process, from a clean data folder beside the program.
	/// </summary>
	public class ProgramFixture
	{
		public ProgramFixture()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			if (Directory.Exists(Path.Combine(dir, "ZallaLio")))
				Directory.Delete(Path.Combine(dir, "ZallaLio"), true);
			File.Delete(Path.Combine(dir, "domainList.xml"));
			MailService.Start();
			// RemoteMail registers the "tcp" client channel in its static constructor; it must run
			// before RemoteServers or RemoteSpool make Mono register a default one.
			EvbeDex.ZallaLio.Remoting.RemoteMail.Connect("127.0.0.1");
		}
	}

	[CollectionDefinition("program")]
	public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
