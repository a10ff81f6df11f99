/*
 * Converts one domain into its destination folder. It first writes the domain config, which
 * triggers the lazy load of the domain's users from the database. Then it converts each user
 * except postmaster and root, adding each user and each of their aliases to the account list.
 * Every user alias also gets its own alias folder pointing at user@domain. A failure on one user
 * is reported through errorEvent and the loop moves on to the next user.
 */
using System;
using System.IO;
using EvbeDex.ZallaLio;

namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	public class DomainConverter
	{
		public event ErrorDelegate errorEvent = null;

		private Domain domain;
		private string domainDestPath;

		public DomainConverter(Domain domain, string domainDestPath)
		{
			this.domain = domain;
			this.domainDestPath = domainDestPath;
		}

		/// <summary>
		/// converts the given domain
		/// </summary>
		public void Convert()
		{
			WriteDomainConfig(domain, domainDestPath);

			AccountListXmlWriter userListWriter = new AccountListXmlWriter(domainDestPath);

			UserConverter userConverter;
			string userName;
			foreach (User user in domain.Users)
			{
				// Names are trimmed and lowercased only for this test; the untrimmed name is used
				// for folders and lists below.
				userName = user.userName.Trim().ToLower();
				if (userName == "postmaster" || userName == "root")
				{
					continue;
				}
				try
				{
					// Users\<name>\ and Alias\<name>\ as Domain.GetUserDirectory and GetAliasDirectory
					// build them, so the server finds them on every platform.
					userConverter = new UserConverter(user, Path.Combine(domainDestPath, String.Format("Users\\{0}\\", user.userName)), domain.directory);
					// Errors raised inside the user converter reach this class's subscribers
					// through userConverter_errorEvent, prefixed with the domain name.
					userConverter.errorEvent += new ErrorDelegate(userConverter_errorEvent);
					userConverter.Convert();
					// The user is listed only after its conversion returns without throwing.
					userListWriter.AddUser(user.userName);
					foreach (string userAlias in user.Aliases)
					{
						WriteAliasList(userAlias, new string[] {String.Format("{0}@{1}", user.userName, domain.name)});
						userListWriter.AddAlias(userAlias);
					}
				}
				catch (Exception err)
				{
					if (errorEvent != null)
					{
						// The source here is "domain user", with a space, while errors forwarded
						// from UserConverter use " - ".
						errorEvent(domain.name + " " + user.userName, err.Message, err.StackTrace);
					}
				}
			}
			// Close runs after the loop, so the list includes every user that converted
			// successfully.
			userListWriter.Close();
		}

		/// <summary>
		/// Creates Alias\&lt;aliasName&gt;\ under the domain folder, with one address line per
		/// entry.
		/// </summary>
		private void WriteAliasList(string aliasName, string[] addresses)
		{
			AliasListXmlWriter aliasListWriter = new AliasListXmlWriter(Path.Combine(domainDestPath, String.Format("Alias\\{0}\\", aliasName)));
			foreach (string address in addresses)
			{
				aliasListWriter.AddAddress(address);
			}
			aliasListWriter.Close();
		}

		private void WriteDomainConfig(Domain domain, string domainDestPath)
		{
			// The postmaster is the first user who is neither root nor postmaster; if there is no
			// such user, it stays empty.
			string postmasterName = "";
			foreach (User u in domain.Users)
			{
				string check = u.userName.ToLower();
				if (check != "root" && check != "postmaster")
				{
					postmasterName = u.userName;
					break;
				}
			}
			ZallaLioXmlWriter.WriteDomainConfigXml(domainDestPath, domain.ip, postmasterName, domain.sizeLimit);
		}

		private void userConverter_errorEvent(string name, string errorMessage, string errorDetails)
		{
			if (errorEvent != null)
			{
				errorEvent(domain.name + " - " + name, errorMessage, errorDetails);
			}
		}
	}
}
