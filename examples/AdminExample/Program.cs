using System;
using System.Text;
using EvbeDex.ZallaLio.Remoting;

namespace AdminExample
{
	/// <summary>
	/// Logs in to a running ZallaLio as the system admin, adds a domain with one user, then lists
	/// the domains and the domain's users.
	/// Usage: AdminExample.exe [server [admin name [admin password [domain]]]]
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			string server = (args.Length > 0) ? args[0] : "127.0.0.1";
			string name = (args.Length > 1) ? args[1] : "admin";
			string password = (args.Length > 2) ? args[2] : "admin";
			string domain = (args.Length > 3) ? args[3] : "example.local";

			RemoteMail.Connect(server);
			UserData admin = RemoteMail.Login("", Encoding.Default.GetBytes(name), Encoding.Default.GetBytes(password));
			if (admin == UserData.Empty)
			{
				Console.WriteLine("The login was refused.");
				return 1;
			}

			RemoteMail.AddDomain(admin.sessionStr, new DomainData(domain));
			RemoteMail.AddUser(admin.sessionStr, domain, new UserData(new SecurityFlagsData(false, false), "Jane", "Doe", "jane", domain, "secret"));

			foreach (DomainData domainData in RemoteMail.ListDomains(admin.sessionStr))
				Console.WriteLine("Domain {0} in {1}", domainData.name, domainData.path);
			foreach (UserData user in RemoteMail.ListUsers(admin.sessionStr, domain))
				Console.WriteLine("User {0} ({1})", user.EmailAddress, user.FullName);
			return 0;
		}
	}
}
