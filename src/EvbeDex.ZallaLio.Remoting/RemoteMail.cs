using System;
using System.Collections;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;
using System.Net.Sockets;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// This is the remote client class for ZallaLio.  You must connect to the remote server created by the
	/// web server.  This will give you access to whatever port is specified to use.
	/// </summary>
	public class RemoteMail
	{
		/// <summary>
		/// This value is replaced in the static constructor when the local host name resolves to at
		/// least one address.
		/// </summary>
		static private string localIP = "203.0.113.10";

		/// <summary>
		/// Indicates if a connection to the remote web server has been made.
		/// </summary>
		static private bool IsConnected
		{
			get
			{
				// "Connected" here means only that a proxy has been created. It says nothing about
				// whether the server answers, so a call can still fail with a remoting or socket
				// exception after this returns true.
				if(mail != null)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// This is shared by every caller in the AppDomain and stays null until a Connect call gets
		/// a proxy back. Calling Connect again replaces it for all callers, with no locking.
		/// </summary>
		static private IMail mail = null;

		/// <summary>
		/// Static constructor.  Initializes the local IP string and loads the tcp channel.
		/// </summary>
		static RemoteMail()
		{
			// This runs once per AppDomain, before any Connect call, so the tcp scheme in the
			// Connect URL has a client channel to use. Registering another channel with the same
			// default name elsewhere in the AppDomain makes RegisterChannel throw.
			ChannelServices.RegisterChannel(new TcpClientChannel());
			try
			{
				// If DNS lookup fails or returns no addresses, localIP keeps its initial value,
				// because the catch block swallows every exception.
				string name = Dns.GetHostName();
				IPHostEntry host = Dns.GetHostByName(name);
				IPAddress[] ipArr = host.AddressList;
				// Only the first entry of the address list is taken. On a multi-homed host this is
				// whichever address the resolver lists first.
				if(ipArr.Length >  0)
					localIP = ipArr[0].ToString();
			}
			catch{}
		}

		/// <summary>
		/// Connects to the remote web server that has the remoting server created.  Must call this before using any other
		/// methods.
		/// </summary>
		/// <param name="webServerAddress"></param>
		static public void Connect(string webServerAddress)
		{
			try
			{
				mail = (IMail)Activator.GetObject(typeof(IMail), "tcp://" + webServerAddress + ":17001/Mail");
			}catch{}
		}

		/// <summary>
		/// Unblocked an IP that has been blocked from login or disabled out due to multiple login errors.
		/// </summary>
		/// <param name="sessionStr"></param>
		/// <param name="IP"></param>
		static public void UnblockIP(string sessionStr, string IP)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.UnblockIP(sessionStr, IP);
		}

		/// <summary>
		/// Adds the user.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">Name of the domain the user is being added to.</param>
		/// <param name="userData">User data.</param>
		static public void AddUser(string sessionStr, string domainName, UserData userData)
		{
			// Every forwarding method repeats this guard so a call made before Connect fails with
			// one plain Exception. Without it, the null proxy would throw NullReferenceException.
			// The guard does not catch a server that is down.
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// All arguments, including the session string, are forwarded unchanged. Any permission
			// or validation rules are applied by the server.
			mail.AddUser(sessionStr, domainName, userData);
		}

		/// <summary>
		/// Updates the user.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">Email address of the user being updated.</param>
		/// <param name="userData">User data to be updated with.</param>
		static public void UpdateUser(string sessionStr, string email, UserData userData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.UpdateUser(sessionStr, email, userData);
		}

		static public MessageInfo GetMessageInfo(string sessionStr, string emailAddress, string folder, uint uid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The uid identifies the message within the given folder, so the same uid in another
			// folder means a different message.
			return mail.GetMessageInfo(sessionStr, emailAddress, folder, uid);
		}

		static public FolderInfo GetFolderInfo(string sessionStr, string emailAddress, string folder)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetFolderInfo(sessionStr, emailAddress, folder);
		}

		/// <summary>
		/// Deletes a user.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain the user belongs to.</param>
		/// <param name="userName">The user to delete.</param>
		static public void DeleteUser(string sessionStr, string domainName, string userName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.DeleteUser(sessionStr, domainName, userName);
		}

		/// <summary>
		/// Gets a user's data.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user to get information for.</param>
		/// <returns></returns>
		static public UserData GetUser(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetUser(sessionStr, email);
		}

		/// <summary>
		/// Gets a domain's primary admin.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">Name of the domain to get the primary admin for.</param>
		/// <returns></returns>
		static public UserData GetPrimaryDomainAdmin(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetPrimaryDomainAdmin(sessionStr, domainName);
		}

		/// <summary>
		/// Sets a domain's primary admin account.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain to set the primary admin of.</param>
		/// <param name="adminUserName">The admin user name.</param>
		static public void SetPrimaryDomainAdmin(string sessionStr, string domainName, string adminUserName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetPrimaryDomainAdmin(sessionStr, domainName, adminUserName);
		}

		/// <summary>
		/// Sets a user's password.  Domain admins can set user's passwords without a correct oldPassword
		/// submitted.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user to set the password for.</param>
		/// <param name="oldPassword">The user's current password.</param>
		/// <param name="newPassword">The new password to set.</param>
		static public void SetPassword(string sessionStr, string email, string oldPassword, string newPassword)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// A domain admin session may pass an old password that does not match. The server
			// decides who is exempt.
			mail.SetPassword(sessionStr, email, oldPassword, newPassword);
		}

		/// <summary>
		/// Sets security privileges for a given user. Server admins can set the level of any user.  Admins and domain admins
		/// can set the level of any user on their domain.
		/// </summary>
		/// <param name="sessionStr"></param>
		/// <param name="email"></param>
		/// <param name="securityFlagsData"></param>
		static public void SetSecurityLevel(string sessionStr, string email, SecurityFlagsData securityFlagsData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// Which users a session may change is decided by the server, per the summary.
			mail.SetSecurityLevel(sessionStr, email, securityFlagsData);
		}

		/// <summary>
		/// Gets the default domain path.  This doesn't include the trailing "domains"
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain to get the default path for.</param>
		/// <returns>Error or the path.</returns>
		static public string GetDefaultDomainPath(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The returned path leaves out the trailing "domains". The server may return an error
			// string instead of a path.
			return mail.GetDefaultDomainPath(sessionStr, domainName);
		}

		/// <summary>
		/// Adds a domain with settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainData">Domain data.</param>
		static public void AddDomain(string sessionStr, DomainData domainData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddDomain(sessionStr, domainData);
		}

		/// <summary>
		/// Deletes a domain.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="name">Name of the domain to delete.</param>
		/// <param name="deleteFiles">Delete the physical files as well.</param>
		static public void DeleteDomain(string sessionStr, string name, bool deleteFiles)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// When deleteFiles is false, only the domain's configuration is removed, per the
			// parameter description.
			mail.DeleteDomain(sessionStr, name, deleteFiles);
		}

		/// <summary>
		/// Gets a domain's data.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="name">The domain to get information about.</param>
		/// <returns></returns>
		static public DomainData GetDomain(string sessionStr, string name)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetDomain(sessionStr, name);
		}

		/// <summary>
		/// Renames a domain.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="oldName">Name of the domain to rename.</param>
		/// <param name="newName">New name for the domain.</param>
		static public void RenameDomain(string sessionStr, string oldName, string newName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The rename is done by the server. Both names are passed unchecked.
			mail.RenameDomain(sessionStr, oldName, newName);
		}

		/// <summary>
		/// Updates a domain with domain data.
		/// </summary>
		/// <param name="sessionStr"></param>
		/// <param name="domainName"></param>
		/// <param name="data"></param>
		static public void UpdateDomain(string sessionStr, string domainName, DomainData data)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.UpdateDomain(sessionStr, domainName, data);
		}

		/// <summary>
		/// Reloads a domain's configuration.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="name">The domain to reload.</param>
		static public void ReloadDomain(string sessionStr, string name)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This reloads an already loaded domain's configuration. LoadDomain below loads one
			// that is not yet loaded.
			mail.ReloadDomain(sessionStr, name);
		}

		/// <summary>
		/// Loads a domain.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="name">The domain to load.</param>
		static public void LoadDomain(string sessionStr, string name)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.LoadDomain(sessionStr, name);
		}

		/// <summary>
		/// Gets a list of domain aliases for a given domain.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">Name of domain to get aliases for.</param>
		/// <returns></returns>
		static public DomainAliasData[] GetDomainAliases(string sessionStr, string domainName)
		{
			if(! IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetDomainAliases(sessionStr, domainName);
		}

		/// <summary>
		/// Adds a new domain alias.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="aliasName">The name of the alias to add.</param>
		/// <param name="domainName">The domain the alias will be a part of.</param>
		/// <param name="checkMx">Indicate if ZallaLio will check the mail exchangers for the specified alias name to ensure
		/// it will route to your domain.</param>
		static public void AddDomainAlias(string sessionStr, string aliasName, string domainName, bool checkMx)
		{
			if(! IsConnected)
				throw new Exception("Not connected to remote server.");

			// When checkMx is true, the server verifies that the alias name's mail exchangers
			// route to this domain before adding it.
			mail.AddDomainAlias(sessionStr, aliasName, domainName, checkMx);
		}

		/// <summary>
		/// Deletes a domain alias.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="aliasName">The entire alias domain (ie. alias.domain.com).</param>
		static public void DeleteDomainAlias(string sessionStr, string aliasName)
		{
			if(! IsConnected)
				throw new Exception("Not connected to remote server.");

			// This takes the full alias domain name, not just the leading label.
			mail.DeleteDomainAlias(sessionStr, aliasName);
		}

		/// <summary>
		/// Retrieves a list of domains that the session has access to.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <returns>A list of the domains that match the search parameter.</returns>
		static public DomainData[] ListDomains(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.ListDomains(sessionStr);
		}

		/// <summary>
		/// Searches for domains that contain the search string passed in.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="searchStr">The search string.</param>
		/// <returns>A list of the domains that match the search parameter.</returns>
		static public DomainData[] ListDomains(string sessionStr, string searchStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.ListDomains(sessionStr, searchStr);
		}

		/// <summary>
		/// Gets a list of users for a given domain.  Returns an array of user data.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">Name of the domain.</param>
		/// <returns></returns>
		static public UserData[] ListUsers(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.ListUsers(sessionStr, domainName);
		}

		/// <summary>
		/// Gets a list of users for a given domain that have usernames that contain the string passed in.  An empty string
		/// for the search string will return all of the users. Returns an array of user data.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">Name of the domain.</param>
		/// <param name="searchStr">The search string to use.</param>
		/// <returns>Returns an array of users that match the search criteria.</returns>
		static public UserData[] ListUsers(string sessionStr, string domainName, string searchStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// An empty search string returns all users, the same as the two-argument overload.
			return mail.ListUsers(sessionStr, domainName, searchStr);
		}

		/// <summary>
		/// Tries to log the user in with the email and password and initializes what is necessary to run a session.
		/// You can pass in a empty initializationStr to start a new session or pass in the current session
		/// string and next time an integrity check will be performed.  If it is the same user you will get the same session
		/// string, otherwise, you will get a new one. It is recommended to use this method to get logged in.
		/// </summary>
		/// <param name="initializationStr"></param>
		/// <param name="email"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		static public UserData Login(string initializationStr, byte[] email, byte[] password)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Email and password travel as byte arrays rather than strings. Their encoding is
			// whatever the caller chose and the server expects. The initialization string may be
			// empty to start a new session.
			return mail.Login(initializationStr, email, password);
		}

		/// <summary>
		/// Lists all the folders for a given user.
		/// </summary>
		/// <param name="sessionStr">The session string.</param>
		/// <param name="email">The user.</param>
		/// <returns></returns>
		static public Folder[] ListFolders(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.ListFolders(sessionStr, email);
		}

		/// <summary>
		/// Adds a folder.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user to add the folder for.</param>
		/// <param name="folderName">The folder name.</param>
		static public void AddFolder(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddFolder(sessionStr, email, folderName);
		}

		/// <summary>
		/// Deletes a folder.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user to delee the folder for.</param>
		/// <param name="folderName">The folder name.</param>
		static public void DeleteFolder(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.DeleteFolder(sessionStr, email, folderName);
		}

		/// <summary>
		/// Renames a folder.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user to rename the folder for.</param>
		/// <param name="folderName">The original folder name.</param>
		/// <param name="newFolderName">The new folder name.</param>
		static public void RenameFolder(string sessionStr, string email, string folderName, string newFolderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.RenameFolder(sessionStr, email, folderName, newFolderName);
		}

		/// <summary>
		/// Gets a list of the messages in a given folder.  Since messages have unique UIDs, this isn't
		/// idempotent and should be resubmitted each time.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user you are trying to get the messages for.</param>
		/// <param name="folderName">The folder to get the list of messages for.</param>
		/// <returns></returns>
		static public MessageInfo[] GetRecentMessageList(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The public name ends in "List", but the remote method called is
			// GetRecentMessageListing.
			return mail.GetRecentMessageListing(sessionStr, email, folderName);
		}

		static public MessageListing GetMessageList(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This overload leaves sorting to the server's defaults.
			return mail.GetMessageListing(sessionStr, email, folderName);
		}

		static public MessageListing GetMessageList(string sessionStr, string email, string folderName, MessageSortType sortBy, bool sortAscending)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This overload returns the whole folder listing, ordered by the chosen sort key and
			// direction.
			return mail.GetMessageListing(sessionStr, email, folderName, sortBy, sortAscending);
		}

		/// <summary>
		/// This returns a page of the sorted listing. startIndex and count are passed as given, so
		/// out-of-range values are handled by the server.
		/// </summary>
		static public MessageListing GetMessageList(string sessionStr, string email, string folderName, int startIndex, int count, MessageSortType sortBy, bool sortAscending)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMessageListing(sessionStr, email, folderName, startIndex, count, sortBy, sortAscending);
		}

		/// <summary>
		/// This returns a window around the message with startingUID: up to 'back' entries before
		/// it and 'forward' entries after it, in the chosen sort order.
		/// </summary>
		static public CenteredMessageListing GetMessageList(string sessionStr, string emailAddress, string folderName, uint startingUID, int back, int forward, MessageSortType sortBy, bool sortAscending)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMessageListing(sessionStr, emailAddress, folderName, startingUID, back, forward, sortBy, sortAscending);
		}

		/// <summary>
		/// Expunges the messages in a given folder.  Be careful with this command, the messages can't be recovered, and you have to move
		/// them to the deleted items folder first.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user to get the messages for.</param>
		/// <param name="folderName">The folder to get the messages for.</param>
		static public void ExpungeMessages(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Expunging cannot be undone. Per the summary above, the messages must already be in
			// the deleted items folder.
			mail.ExpungeMessages(sessionStr, email, folderName);
		}

		/// <summary>
		/// Moves of the messages to the deleted items folder.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user to move the messages for.</param>
		/// <param name="folder">The folder to move the messages for.</param>
		static public void MoveMessagesToDeletedItems(string sessionStr, string email, string folder)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This acts on the folder passed in, not on a list of UIDs.
			mail.MoveMessagesToDeletedItems(sessionStr, email, folder);
		}

		/// <summary>
		/// Sets message flags on a given message.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email of the user.</param>
		/// <param name="folderName">Folder to save message in.</param>
		/// <param name="uid">UID of the message to update.</param>
		/// <param name="messageFlags">Message flag data.</param>
		static public void StoreMessageFlags(string sessionStr, string email, string folderName, uint uid, MessageFlagsUpdateData messageFlags)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Only the message named by uid in folderName is changed.
			mail.StoreMessageFlags(sessionStr, email, folderName, uid, messageFlags);
		}

		/// <summary>
		/// Gets a given message.  This returns a data holder that has an empty array for the attachments.  You must call GetMessagePart to
		/// retrieve an attachment and it's data and headers.  Make sure if you are storing the data anywhere that isn't on the local machine
		/// that you send it to the client.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user to get the message for.</param>
		/// <param name="folderName">The folder to get the message from.</param>
		/// <param name="uid">The message's unique ID.</param>
		/// <returns></returns>
		static public MessageData GetMessage(string sessionStr, string email, string folderName, uint uid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The returned attachments array is empty. Fetch each part with GetMessagePart using
			// its part ID.
			return mail.GetMessage(sessionStr, email, folderName, uid);
		}

		static public string GetFullMessageText(string sessionStr, string emailAddress, string folderName, uint messageUid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This returns the whole raw message as one string, so large messages are transferred
			// in full in a single call.
			return mail.GetFullMessageText(sessionStr, emailAddress, folderName, messageUid);
		}

		/// <summary>
		/// Gets mailbox information.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email of the user to get the information for.</param>
		/// <returns></returns>
		static public MailboxInformation GetMailboxInformation(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailboxInformation(sessionStr, email);
		}

		/// <summary>
		/// Copies a message.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email of the user the action is being done on.</param>
		/// <param name="destFolder">The folder to copy to.</param>
		/// <param name="folder">The folder the message is in to be copied.</param>
		/// <param name="uid">The message's uniqueID.</param>
		static public void CopyMessage(string sessionStr, string email, string destFolder, string folder, uint uid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The destination folder comes before the source folder in the argument order, which
			// is easy to swap by mistake.
			mail.CopyMessage(sessionStr, email, destFolder, folder, uid);
		}

		/// <summary>
		/// Gets a part of a message (most likely an attachment.)  Currently only returns the size of the data.  We are stil in beta so the
		/// entire data is transmitted for now.  In the future, we will only send a portion of the text and have to iterate to get the entire
		/// block of text.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email of the user to get the part of a message for.</param>
		/// <param name="folderName">The folder to save the message in.</param>
		/// <param name="uid">The message's unique ID.</param>
		/// <param name="partID">The ID of the part to get.</param>
		/// <returns></returns>
		static public MessagePartData GetMessagePart(string sessionStr, string email, string folderName, uint uid, int partID)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// partID is passed unchecked. An invalid ID is reported by the server.
			return mail.GetMessagePart(sessionStr, email, folderName, uid, partID);
		}

		/// <summary>
		/// Sends the message.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">Given email address.</param>
		/// <param name="recipientsArr">Recipient array.</param>
		/// <param name="messageText">Message text.</param>
		static public void SendMessage(string sessionStr, string email, string[] recipientsArr, string messageText)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This check runs after the connection check. A whitespace-only sender is rejected
			// because it is trimmed first. A null recipient array or null sender throws
			// NullReferenceException here instead of this message. Null or empty entries inside a
			// non-empty recipient array are passed through.
			if(recipientsArr.Length == 0 || email.Trim().Length == 0)
				throw new Exception("The from address and recipient list cannot be empty.");

			// The message text is sent as given, with no local checks on its content or length.
			mail.SendMessage(sessionStr, email, recipientsArr, messageText);
		}

		/// <summary>
		/// Gets the users forwarding list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="emailAddress">The user to get the forward list of.</param>
		/// <returns></returns>
		static public MailboxForwardList GetForwardList(string sessionStr, string emailAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetForwardList(sessionStr, emailAddress);
		}

		/// <summary>
		/// Sets a user's forward list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="emailAddress">The user to set the forward list for.</param>
		/// <param name="forwardList"></param>
		static public void SetForwardList(string sessionStr, string emailAddress, MailboxForwardList forwardList)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetForwardList(sessionStr, emailAddress, forwardList);
		}

		/// <summary>
		/// Gets an alias' data.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain the user belongs to.</param>
		/// <param name="forwardName">The forward nameof the alias to get the info for.</param>
		/// <returns></returns>
		static public AliasData GetAlias(string sessionStr, string domainName, string forwardName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The server's result, including null, is returned unchanged.
			return mail.GetAlias(sessionStr, domainName, forwardName);
		}

		/// <summary>
		/// Adds a new alias.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain to add alias for.</param>
		/// <param name="aliasData">Alias data.</param>
		static public void AddAlias(string sessionStr, string domainName, AliasData aliasData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddAlias(sessionStr, domainName, aliasData);
		}

		/// <summary>
		/// Deletes an alias.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain the alias belongs to.</param>
		/// <param name="forwardName">The alias's forward name.</param>
		static public void DeleteAlias(string sessionStr, string domainName, string forwardName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.DeleteAlias(sessionStr, domainName, forwardName);
		}

		/// <summary>
		/// Updates an alias.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName"></param>
		/// <param name="aliasData"></param>
		static public void UpdateAlias(string sessionStr, string domainName, AliasData aliasData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.UpdateAlias(sessionStr, domainName, aliasData);
		}

		/// <summary>
		/// Lists the aliases created for a particular domain.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain to list the aliases for.</param>
		/// <returns></returns>
		static public ArrayList ListAliass(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The public name differs from the remote GetAliasList. The ArrayList is untyped, so
			// its element type is fixed by the server.
			return mail.GetAliasList(sessionStr, domainName);
		}

		/// <summary>
		/// Gets the user's mail settings such as time zone, signature, etc.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email for the user's settings.</param>
		/// <returns></returns>
		static public UserMailSettingsData GetUsersMailSettings(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetUsersMailSettings(sessionStr, email);
		}

		/// <summary>
		/// Sets the user's mail settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email of the user to set the settings for.</param>
		/// <param name="settings">The mail settings.</param>
		static public void SetUsersMailSettings(string sessionStr, string email, UserMailSettingsData settings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetUsersMailSettings(sessionStr, email, settings);
		}

		/// <summary>
		/// Gets the user's auto-response settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The user's email to get.</param>
		/// <returns></returns>
		static public UserAutoResponseData GetUsersAutoResponseSettings(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetUsersAutoResponseSettings(sessionStr, email);
		}

		/// <summary>
		/// Sets a user's auto-response settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email of the user to set the autoresponse for.</param>
		/// <param name="responseData">The response data.</param>
		static public void SetUsersAutoResponseSettings(string sessionStr, string email, UserAutoResponseData responseData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetUsersAutoResponseSettings(sessionStr, email, responseData);
		}

		/// <summary>
		/// Gets a contacts list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email of the user you want to get the address book for.</param>
		/// <returns></returns>
		static public ContactData[] GetAddressBook(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetAddressBook(sessionStr, email);
		}

		/// <summary>
		/// Gets just the address book entries where isFavorite is true.
		/// </summary>
		/// <param name="sessionStr"></param>
		/// <param name="email"></param>
		/// <returns></returns>
		static public ContactData[] GetAddressBookFavorites(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetAddressBookFavorites(sessionStr, email);
		}

		/// <summary>
		/// Sets a contact list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email to set the address book for.</param>
		/// <param name="addressBook">Contacts.</param>
		static public void SetAddressBook(string sessionStr, string email, ContactData[] addressBook)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetAddressBook(sessionStr, email, addressBook);
		}

		/// <summary>
		/// Gets a list of items that can be global updated.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <returns></returns>
		static public GlobalUpdateField[] ListGlobalUpdateFields(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.ListGlobalUpdateFields(sessionStr);
		}

		/// <summary>
		/// Runs a global update of the passed in settings against every user in the system.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="updateItems">An array of global update settings to globally apply.</param>
		static public void UpdateAllDomainSettings(string sessionStr, GlobalUpdate[] updateItems)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This applies every item to every user in the system. The call starts the update.
			// Progress and outcome are read through GetGlobalUpdateStatus.
			mail.UpdateAllDomainSettings(sessionStr, updateItems);
		}

		/// <summary>
		/// Retrieves the status of the most recent global update operation.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <returns></returns>
		static public GlobalUpdateStatus GetGlobalUpdateStatus(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This reports only the most recent global update.
			return mail.GetGlobalUpdateStatus(sessionStr);
		}

		/// <summary>
		/// Adds the mail list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">Name of the domain the mail list will be on.</param>
		/// <param name="listName">Name of the list.</param>
		/// <param name="moderator">The moderator.</param>
		/// <param name="description">The description.</param>
		static public void AddMailList(string sessionStr, string domainName, string listName, string moderator, string description)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddMailList(sessionStr, domainName, listName, moderator, description);
		}

		/// <summary>
		/// Deletes the mail list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address.</param>
		static public void DeleteMailList(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.DeleteMailList(sessionStr, listAddress);
		}

		/// <summary>
		/// Gets the mail list base settings (Normal mail list settings.)
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to get the settings for.</param>
		/// <returns></returns>
		static public MailListBaseSettings GetMailListMainSettings(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailListMainSettings(sessionStr, listAddress);
		}

		/// <summary>
		/// Sets the mail list main settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to get the settings for.</param>
		/// <param name="settings">The mail list base settings.</param>
		static public void SetMailListMainSettings(string sessionStr, string listAddress, MailListBaseSettings settings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetMailListMainSettings(sessionStr, listAddress, settings);
		}

		/// <summary>
		/// Gets the mail list digest settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to get the digest settings for.</param>
		/// <returns></returns>
		static public MailListDigestSettings GetMailListDigestSettings(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailListDigestSettings(sessionStr, listAddress);
		}

		/// <summary>
		/// Sets the mail list digest settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to get the settings for.</param>
		/// <param name="settings">The digest settings.</param>
		static public void SetMailListDigestSettings(string sessionStr, string listAddress, MailListDigestSettings settings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetMailListDigestSettings(sessionStr, listAddress, settings);
		}

		/// <summary>
		/// Gets a list of mail list names for a domain.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain name to use to search.</param>
		/// <returns></returns>
		static public MailListListingItem[] GetMailListNames(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailListNames(sessionStr, domainName);
		}

		/// <summary>
		/// Gets a standard mail list's subscribers list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to use to search.</param>
		/// <returns></returns>
		static public string[] GetMailListSubscribers(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailListSubscribers(sessionStr, listAddress);
		}

		/// <summary>
		/// Sets the mail list subscribers.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to use to search.</param>
		/// <param name="subscribers">The subscribers.</param>
		static public void SetMailListSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Set replaces the whole subscriber list, while Add and Remove change only the
			// addresses passed in.
			mail.SetMailListSubscribers(sessionStr, listAddress, subscribers);
		}

		/// <summary>
		/// Adds mail list subscribers.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address.</param>
		/// <param name="subscribers">The subscribers.</param>
		static public void AddMailListSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddMailListSubscribers(sessionStr, listAddress, subscribers);
		}

		/// <summary>
		/// Removes the mail list subscribers.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to use to search.</param>
		/// <param name="subscribers">The subscribers.</param>
		static public void RemoveMailListSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.RemoveMailListSubscribers(sessionStr, listAddress, subscribers);
		}

		/// <summary>
		/// Gets a mail list's digest subscribers list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to use to search.</param>
		/// <returns></returns>
		static public string[] GetMailListDigestSubscribers(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailListDigestSubscribers(sessionStr, listAddress);
		}

		/// <summary>
		/// Sets the mail list digest subscribers.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to use to search.</param>
		/// <param name="subscribers">The subscribers.</param>
		static public void SetMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This replaces the whole digest subscriber list. Use the Add or Remove calls for
			// partial changes.
			mail.SetMailListDigestSubscribers(sessionStr, listAddress, subscribers);
		}

		/// <summary>
		/// Adds mail list digest subscribers.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address.</param>
		/// <param name="subscribers">The subscribers.</param>
		static public void AddMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddMailListDigestSubscribers(sessionStr, listAddress, subscribers);
		}

		/// <summary>
		/// Removes the mail list digest subscribers.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to use to search.</param>
		/// <param name="subscribers">The subscribers.</param>
		static public void RemoveMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.RemoveMailListDigestSubscribers(sessionStr, listAddress, subscribers);
		}

		/// <summary>
		/// Sets the mail list file.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to use.</param>
		/// <param name="fileType">Type of the file.</param>
		/// <param name="text">The text.</param>
		static public void SetMailListFile(string sessionStr, string listAddress, MailListFileType fileType, string text)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Which list file is written is chosen by fileType. The text is stored as given.
			mail.SetMailListFile(sessionStr, listAddress, fileType, text);
		}

		/// <summary>
		/// Gets the mail list file.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list address to use.</param>
		/// <param name="fileType">Type of the file.</param>
		/// <returns></returns>
		static public string GetMailListFile(string sessionStr, string listAddress, MailListFileType fileType)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailListFile(sessionStr, listAddress, fileType);
		}

		/// <summary>
		/// Gets a mail list's poster list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list to get the poster list info for.</param>
		/// <returns>String array of email addresses</returns>
		static public string[] GetMailListPosterList(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailListPosterList(sessionStr, listAddress);
		}

		/// <summary>
		/// Sets a new poster list for a specified mail list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress"></param>
		/// <param name="posterList"></param>
		static public void SetMailListPosterList(string sessionStr, string listAddress, string[] posterList)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The whole poster list is replaced by the array given.
			mail.SetMailListPosterList(sessionStr, listAddress, posterList);
		}

		/// <summary>
		/// Gets a mail list's kill list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list to get the kill list info for.</param>
		/// <returns>String array of email addresses</returns>
		static public string[] GetMailListKillList(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailListKillList(sessionStr, listAddress);
		}

		/// <summary>
		/// Sets a mail list's kill list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="listAddress">The list addres s to set the kill list info for.</param>
		/// <param name="killList">String array of email addresses.</param>
		static public void SetMailListKillList(string sessionStr, string listAddress, string[] killList)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The whole kill list is replaced by the array given.
			mail.SetMailListKillList(sessionStr, listAddress, killList);
		}
	
		/// <summary>
		/// Allows you to search the currently logged in user's mailbox.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="email">The email of the user to search.</param>
		/// <param name="folderName">The folder to search.</param>
		/// <param name="type">The type of search to perform.</param>
		/// <param name="searchStr">Search text to search based on.</param>
		/// <returns>An array of message info for only the messages that match the search criteria.</returns>
		static public MessageInfo[] SearchMailbox(string sessionStr, string email, string folderName, MailboxSearchType type, string searchStr)
		{
			// The array has two slots: a search keyword, then the caller's text passed through
			// unchanged. The keywords are IMAP SEARCH keys. Date and size values reach the server
			// exactly as the caller formatted them.
			string[] parameters = new string[2];

			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Each recognised search type maps to exactly one keyword. For example, Subject with
			// "invoice" sends { "SUBJECT", "invoice" }.
			switch(type)
			{
				case MailboxSearchType.From:
					parameters[0] = "FROM";
					parameters[1] = searchStr;
					break;
				case MailboxSearchType.GreaterThanDate:
					parameters[0] = "SENTSINCE";
					parameters[1] = searchStr;
					break;
				case MailboxSearchType.GreaterThanSize:
					parameters[0] = "LARGER";
					parameters[1] = searchStr;
					break;
				case MailboxSearchType.LessThanDate:
					parameters[0] = "SENTBEFORE";
					parameters[1] = searchStr;
					break;
				case MailboxSearchType.LessThanSize:
					parameters[0] = "SMALLER";
					parameters[1] = searchStr;
					break;
				case MailboxSearchType.OnDate:
					parameters[0] = "SENTON";
					parameters[1] = searchStr;
					break;
				case MailboxSearchType.Subject:
					parameters[0] = "SUBJECT";
					parameters[1] = searchStr;
					break;
				case MailboxSearchType.Body:
					parameters[0] = "BODY";
					parameters[1] = searchStr;
					break;
				// An unrecognised search type returns an empty array without calling the server.
				// This happens only after the connection check, so an unconnected client still
				// gets the exception.
				default:
					return new MessageInfo[0];
			}

			// The mapped keyword pair is the only search input sent. The type value itself is
			// never passed to the server.
			return mail.SearchMailbox(sessionStr, email, folderName, parameters);
		}

		static public System.Collections.ArrayList SystemStatSearchByDomain(string sessionStr, System.DateTime dateStart, System.DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The untyped ArrayList is returned as received. Both dates go to the server as given,
			// with no check that the start date is before the end date.
			return mail.SystemStatSearchByDomain(sessionStr, dateStart, dateEnd);
		}

		static public StatisticData DomainStatSearch(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This returns a single aggregate for the domain over the date range.
			return mail.DomainStatSearch(sessionStr, domainName, dateStart, dateEnd);
		}

		static public ArrayList DomainStatSearchByUser(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This is a per-user breakdown. The element type is fixed by the server.
			return mail.DomainStatSearchByUser(sessionStr, domainName, dateStart, dateEnd);
		}

		static public ArrayList DomainStatSearchByAlias(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This is a per-alias breakdown. The element type is fixed by the server.
			return mail.DomainStatSearchByAlias(sessionStr, domainName, dateStart, dateEnd);
		}

		static public ArrayList DomainStatSearchByList(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This is a per-list breakdown. The element type is fixed by the server.
			return mail.DomainStatSearchByList(sessionStr, domainName, dateStart, dateEnd);
		}

		static public ArrayList DomainStatSearchByUserType(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This is a breakdown by user type. The element type is fixed by the server.
			return mail.DomainStatSearchByUserType(sessionStr, domainName, dateStart, dateEnd);
		}

		static public ArrayList DomainStatSearchByOther(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// These are the remaining statistics not covered by the other breakdowns. The element
			// type is fixed by the server.
			return mail.DomainStatSearchByOther(sessionStr, domainName, dateStart, dateEnd);
		}

		static public StatisticData StatSearch(string sessionStr, string email, System.DateTime dateStart, System.DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The public name is StatSearch, but the remote method called is UserStatSearch, with
			// an email address rather than a domain.
			return mail.UserStatSearch(sessionStr, email, dateStart, dateEnd);
		}

		/// <summary>
		/// Gets the global mail settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <returns></returns>
		static public GlobalMailSettingsData GetGlobalMailSettings(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetGlobalMailSettings(sessionStr);
		}

		/// <summary>
		/// Sets the global mail settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="globalSettings"></param>
		static public void SetGlobalMailSettings(string sessionStr, GlobalMailSettingsData globalSettings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetGlobalMailSettings(sessionStr, globalSettings);
		}

		/// <summary>
		/// Gets a list of IP blocks (denies/allow)
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="serverType">The server type that you want IP blocks returned for (SMTP/IMAP/POP3)</param>
		/// <returns></returns>
		static public IPAccessData[] GetIpAccess(string sessionStr, ServerType serverType)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Blocks are kept separately per server type, so SMTP, IMAP and POP3 each need their
			// own call.
			return mail.GetIpAccess(sessionStr, serverType);
		}

		/// <summary>
		/// Sets new IPAccess blocks/allows.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="ipAccessDataArr">The IP Access Blocks</param>
		/// <param name="serverType">The server type that you want IP blocks set for (SMTP/IMAP/POP3)</param>
		static public void SetIpAccess(string sessionStr, IPAccessData[] ipAccessDataArr, ServerType serverType)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This replaces the set for the given server type with the array passed in.
			mail.SetIpAccess(sessionStr, ipAccessDataArr, serverType);
		}

		/// <summary>
		/// Enables/Disables temporary IP blocking.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="serverType">The server type</param>
		/// <param name="tbd">The temporary IP blocking data</param>
		static public void SetTemporaryIPBlocking(string sessionStr, ServerType serverType, TemporaryIPBlockingData tbd)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetTemporaryIPBlocking(sessionStr, serverType, tbd);
		}

		/// <summary>
		/// Gets the temporary IP blocking settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="serverType">The server type</param>
		/// <returns></returns>
		static public TemporaryIPBlockingData GetTemporaryIPBlocking(string sessionStr, ServerType serverType)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetTemporaryIPBlocking(sessionStr, serverType);
		}

		/// <summary>
		/// Unblocks an IP
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="IP">The IP to unblock.</param>
		/// <param name="serverType">The server type</param>
		static public void UnblockIP(string sessionStr, string IP, ServerType serverType)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Unblocking applies only to the given server type.
			mail.UnblockIP(sessionStr, IP, serverType);
		}

		/// <summary>
		/// Gets a currently blocked IP list.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="serverType">The server type</param>
		/// <returns></returns>
		static public IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr, ServerType serverType)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The result is limited to the given server type.
			return mail.GetCurrentlyBlockedIPs(sessionStr, serverType);
		}

		/// <summary>
		/// Gets a currently blocked IP list.
		/// </summary>
		/// <returns></returns>
		static public IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetCurrentlyBlockedIPs(sessionStr);
		}

		/// <summary>
		/// Gets a list of availble spam checks and their information.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <returns></returns>
		static public SpamCheckData[] GetAvailableSpamChecks(string sessionStr)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetAvailableSpamChecks(sessionStr);
		}

		/// <summary>
		/// Gets the global spam settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <returns></returns>
		static public SpamSettingsData GetGlobalSpamSettings(string sessionStr)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetGlobalSpamSettings(sessionStr);
		}

		/// <summary>
		/// Sets the global spam settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="spamSettingsData"></param>
		static public void SetGlobalSpamSettings(string sessionStr, SpamSettingsData spamSettingsData)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetGlobalSpamSettings(sessionStr, spamSettingsData);
		}

		/// <summary>
		/// Gets skin settings for a particular domain.  This does not return the file path to the skin itself.
		/// </summary>
		/// <param name="domainName"></param>
		/// <returns></returns>
		static public SkinSettingsData GetSkinSettings(string domainName)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This is the one settings call with no session string. Only the domain name is sent.
			return mail.GetSkinSettings(domainName);
		}

		/// <summary>
		/// Gets the domain mail settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain to get settings for.</param>
		/// <returns></returns>
		static public DomainSettingsData GetDomainSettings(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetDomainSettings(sessionStr, domainName);
		}

		/// <summary>
		/// Sets the domain settings.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="domainName">The domain name to set settings for.</param>
		/// <param name="settings"></param>
		static public void SetDomainSettings(string sessionStr, string domainName, DomainSettingsData settings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetDomainSettings(sessionStr, domainName, settings);
		}

		/// <summary>
		/// Gets a new session string.  Do not use this as a substitute for login.  Call login and pass an empty session string to
		/// initialize a new session, this is only if you need to create a session.
		/// </summary>
		/// <returns></returns>
		static public string InitializeSession()
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This takes no session string, so it can be called before any login.
			return mail.InitializeSession();
		}

		/// <summary>
		/// Gets the credentials for login.
		/// </summary>
		/// <returns></returns>
		static public Credential GetCredentials()
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This takes no session string. The only precondition checked here is that a proxy
			// exists.
			return mail.GetCredentials();
		}

		/// <summary>
		/// Changes the credentials for ZallaLio.
		/// </summary>
		/// <param name="encryptedKey">Encrypted license key string.</param>
		/// <param name="currentName"></param>
		/// <param name="currentPassword"></param>
		/// <param name="newName"></param>
		/// <param name="newPassword"></param>
		/// <returns></returns>
		static public bool ChangeCredentials(string encryptedKey, byte[] currentName, byte[] currentPassword, byte[] newName, byte[] newPassword)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The credentials are byte arrays, passed as given. The result comes straight from the
			// server. False is a normal answer, not an error.
			return mail.ChangeCredentials(encryptedKey, currentName, currentPassword, newName, newPassword);
		}

		/// <summary>
		/// Determines if a key is valid for the licensed version of ZallaLio.
		/// </summary>
		/// <param name="key">The encrypted key.  The key has to have its first 4
		/// unencrypted bytes appended to the front of the encrypted string, so that
		/// we can find the correct decryption pass phrase.</param>
		/// <returns></returns>
		static public bool IsKeyValid(string key)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The key string goes to the server unchanged. Any prefix handling described in the
			// summary happens on the server.
			return mail.IsKeyValid(key);
		}

		/// <summary>
		/// Indicates if a session string is valid.
		/// </summary>
		/// <param name="sessionStr">The session string to check.</param>
		/// <returns></returns>
		static public bool IsSessionValid(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// An expired or unknown session string comes back as false from the server rather than
			// as an exception here.
			return mail.IsSessionValid(sessionStr);
		}

		/// <summary>
		/// Gets the SMTP kill items.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <returns></returns>
		static public SmtpKillItem[] GetSmtpKillItems(string sessionStr)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This returns the current SMTP kill items from the server.
			return mail.GetSmtpKillItems(sessionStr);
		}

		/// <summary>
		/// Sets the SMTP kill items.
		/// </summary>
		/// <param name="sessionStr">The session string to use.</param>
		/// <param name="items"></param>
		static public void SetSmtpKillItems(string sessionStr, SmtpKillItem[] items)
		{
			if (!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// The array passed in is sent as the complete set.
			mail.SetSmtpKillItems(sessionStr, items);
		}

		static public void ClearFolder(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This forwards to the server's ClearFolder for the named folder.
			mail.ClearFolder(sessionStr, email, folderName);
		}

		static public void AttachMailboxFolders(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This forwards to the server's AttachMailboxFolders for the given user.
			mail.AttachMailboxFolders(sessionStr, email);
		}
	}
}
