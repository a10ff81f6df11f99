using System;
using System.IO;
using System.Security;
using EvbeDex.ZallaLio.Utilities;

namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// A class containing helper methods to write config xml in the correct format and load new values into an existing ZallaLio Dotnet installation.
	/// </summary>
	public class ZallaLioXmlWriter
	{
		/// <summary>
		/// Overwrites the domainConfig.xml in the specified directory with the passed in values.
		/// </summary>
		/// <param name="directory">The directory to save the domainConfig.xml into.</param>
		/// <param name="ip">The IP address of the domain.</param>
		/// <param name="primaryDomainAdmin">The main domain admin to receive system emails.</param>
		/// <param name="sizeLimit">The size limit for the domain in MB.</param>
		public static void WriteDomainConfigXml(string directory, string ip, string primaryDomainAdmin, int sizeLimit)
		{
			// Defaults showListMenu to false.
			WriteDomainConfigXml(directory, ip, primaryDomainAdmin, sizeLimit, false);
		}

		/// <summary>
		/// Overwrites the domainConfig.xml in the specified directory with the passed in values.
		/// </summary>
		/// <param name="directory">The directory to save the domainConfig.xml into.</param>
		/// <param name="ip">The IP address of the domain.</param>
		/// <param name="primaryDomainAdmin">The main domain admin to receive system emails.</param>
		/// <param name="sizeLimit">The size limit for the domain in MB.</param>
		/// <param name="showListMenu">Show the mailing list menu to the domains users.</param>
		public static void WriteDomainConfigXml(string directory, string ip, string primaryDomainAdmin, int sizeLimit, bool showListMenu)
		{
			string filePath = Path.Combine(directory, "domainConfig.xml");
			if ( !Directory.Exists(directory) )
				Directory.CreateDirectory(directory);
			// FileMode.Create truncates any existing domainConfig.xml.
			FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
			using ( StreamWriter sw = new StreamWriter(fs) )
			{
				sw.WriteLine(@"<?xml version=""1.0"" standalone=""yes""?>");
				sw.WriteLine(@"<DomainConfigDataSet xmlns=""http://tempuri.org/DomainConfigDataSet.xsd"">");
				sw.WriteLine(@"<DomainConfig>");
				sw.WriteLine(string.Format(@"<serverIP>{0}</serverIP>", SecurityElement.Escape(ip)));
				sw.WriteLine(string.Format(@"<mainDomainAdmin>{0}</mainDomainAdmin>", SecurityElement.Escape(primaryDomainAdmin)));
				sw.WriteLine(string.Format(@"<maxSize>{0}</maxSize>", sizeLimit));
				// The bool is lowercased to "true" or "false" as the XML format expects.
				sw.WriteLine(string.Format(@"<showListMenu>{0}</showListMenu>", showListMenu.ToString().ToLower()));
				sw.WriteLine(@"</DomainConfig>");
				sw.WriteLine(@"</DomainConfigDataSet>");
			}
		}


		/// <summary>
		/// Overwrites the userConfig.xml in the specified directory with the passed in values.
		/// </summary>
		/// <param name="directory">The directory to save the userConfig.xml into.</param>
		/// <param name="userName">The users login name.</param>
		/// <param name="password">The users password.</param>
		/// <param name="firstName">The users first name.</param>
		/// <param name="lastName">The users last name.</param>
		/// <param name="securityLevel">The users security level.</param>
		/// <param name="deleteMailOnForward">True to delete mail after a forward or false to keep a copy.</param>
		/// <param name="forwardAddress">The address to forward mail to. To set no forwarding, pass in an empty string.</param>
		/// <param name="useAutoResponse">True to activate an auto responder or false to leave auto responders disabled.</param>
		/// <param name="autoResponderSubject">The subject of the Auto Responder</param>
		/// <param name="autoResponderBody">The body of the auto responder.</param>
		/// <param name="sizeLimit">The size limit in bytes for the users account.</param>
		public static void WriteUserConfigXml(string directory, string userName, string password, string firstName, 
			string lastName, string securityLevel, bool deleteMailOnForward, string forwardAddress, bool useAutoResponse, 
			string autoResponderSubject, string autoResponderBody, int sizeLimit)
		{
			string filePath = Path.Combine(directory, "userConfig.xml");
			// The password is encoded with this fixed key. The server must decode with the same
			// key for logins to work.
			string key = "YOUR_PASSWORD_KEY";
			string encodedPass = "";

			if ( !Directory.Exists(directory) )
				Directory.CreateDirectory(directory);


			// forwardAddress must not be null. The same applies to both auto-responder strings,
			// which are trimmed below.
			forwardAddress = forwardAddress.Trim();
			try
			{
				encodedPass = Cryptography.EncodeToBase64(0, key, password);
			}
			catch(Exception ex)
			{
				encodedPass = "";
			}
			using ( StreamWriter sw = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read)) )
			{
				sw.WriteLine(@"<?xml version=""1.0"" standalone=""yes""?>");
				sw.WriteLine(@"<UserDataSet xmlns=""http://tempuri.org/UserDataSet.xsd"">");
				sw.WriteLine(@"<UserConfig>");
				sw.WriteLine(string.Format(@"<firstName>{0}</firstName>", SecurityElement.Escape(firstName)));
				sw.WriteLine(string.Format(@"<lastName>{0}</lastName>", SecurityElement.Escape(lastName)));
				sw.WriteLine(string.Format(@"<userName>{0}</userName>", SecurityElement.Escape(userName)));
				sw.WriteLine(string.Format(@"<password>{0}</password>", encodedPass));
				sw.WriteLine(string.Format(@"<securityLevel>{0}</securityLevel>", SecurityElement.Escape(securityLevel)));
				sw.WriteLine(string.Format(@"<maxMailboxSize>{0}</maxMailboxSize>", sizeLimit));
				sw.WriteLine(@"</UserConfig>");
				if ( forwardAddress.Length > 0 )
					sw.WriteLine(string.Format(@"<ForwardList><address>{0}</address></ForwardList>", SecurityElement.Escape(forwardAddress)));
				// Auto-response is forced off when both the subject and the body are blank, so the
				// server never gets an enabled responder with no text.
				if ( autoResponderSubject.Trim().Length + autoResponderBody.Trim().Length > 0 )
					sw.WriteLine(string.Format(@"<AutoResponders><subject>{0}</subject><body>{1}</body></AutoResponders>", SecurityElement.Escape(autoResponderSubject), SecurityElement.Escape(autoResponderBody)));
				else
                    useAutoResponse = false;
				sw.WriteLine(@"<UserSettings>");
				sw.WriteLine(string.Format(@"<deleteMailOnForward>{0}</deleteMailOnForward>", deleteMailOnForward.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<useAutoResponse>{0}</useAutoResponse>", useAutoResponse.ToString().ToLower()));
				sw.WriteLine(@"</UserSettings>");
				sw.WriteLine(@"</UserDataSet>");
			}
		}
	}
}
