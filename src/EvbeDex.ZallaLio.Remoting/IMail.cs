/*
 * Declares IMail, the contract for a mail server's administration and mailbox operations: users,
 * domains and domain aliases, folders and messages, forwards and aliases, per-user settings and
 * address books, statistics, global, domain and spam settings, IP access and blocking, mailing
 * lists, and mailbox information. Every member except InitializeSession, GetCredentials,
 * ChangeCredentials, Login, IsKeyValid and GetSkinSettings takes a session string as its first
 * parameter. Mailbox members name a mailbox by email address and a folder by name, and they
 * identify a message by a uint UID within that folder. The interface holds no state;
 * implementations decide how a session string is checked.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.Remoting
{
	public interface IMail
	{
		#region User

		/// <summary>
		/// Users are named in different forms: AddUser pairs a domain name with UserData,
		/// DeleteUser takes the domain and user name separately, and GetUser, UpdateUser,
		/// SetPassword and SetSecurityLevel take a full email address.
		/// </summary>
		void AddUser(string sessionStr, string domainName, UserData userData);
		UserData GetUser(string sessionStr, string emailAddress);
		void UpdateUser(string sessionStr, string email, UserData userData);
		void DeleteUser(string sessionStr, string domainName, string userName);
		UserData GetPrimaryDomainAdmin(string sessionStr, string domainName);
		void SetPrimaryDomainAdmin(string sessionStr, string domainName, string adminUserName);
		void SetPassword(string sessionStr, string email, string oldPassword, string newPassword);
		void SetSecurityLevel(string sessionStr, string email, SecurityFlagsData securityFlagsData);


		#endregion
		#region Domain

		string GetDefaultDomainPath(string sessionStr, string domainName);

		void AddDomain(string sessionStr, DomainData domainData);
		DomainData GetDomain(string sessionStr, string name);
		void DeleteDomain(string sessionStr, string name, bool deleteFiles);
		void RenameDomain(string sessionStr, string oldName, string newName);
		void UpdateDomain(string sessionStr, string domainName, DomainData data);
		void ReloadDomain(string sessionStr, string name);
		void LoadDomain(string sessionStr, string name);
		DomainAliasData[] GetDomainAliases(string sessionStr, string domainName);
		/// <summary>
		/// The alias name comes before the target domain. DeleteDomainAlias needs only the alias
		/// name.
		/// </summary>
		void AddDomainAlias(string sessionStr, string aliasName, string domainName, bool checkMx);
		void DeleteDomainAlias(string sessionStr, string aliasName);

		/// <summary>
		/// Each list call has an overload that adds a searchStr. The shorter overload has no such
		/// argument.
		/// </summary>
		DomainData[] ListDomains(string sessionStr);
		DomainData[] ListDomains(string sessionStr, string searchStr);
		UserData[] ListUsers(string sessionStr, string domainName);
		UserData[] ListUsers(string sessionStr, string domainName, string searchStr);

		#endregion
		#region Mailbox

		Folder[] ListFolders(string sessionStr, string emailAddress);
		void AddFolder(string sessionStr, string emailAddress, string folderName);
		void DeleteFolder(string sessionStr, string emailAddress, string folderName);
		void RenameFolder(string sessionStr, string emailAddress, string folderName, string newFolderName);

		/// <summary>
		/// The first three overloads add, in turn, a sort key with direction and then a startIndex
		/// with count. The overload at 54 has one more parameter: it takes a starting UID with back
		/// and forward counts and returns a CenteredMessageListing instead.
		/// </summary>
		MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName);
		MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, MessageSortType sortBy, bool sortAscending);
		MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, int startIndex, int count, MessageSortType sortBy, bool sortAscending);

		CenteredMessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, uint startingUID, int back, int forward, MessageSortType sortBy, bool sortAscending);

		MessageInfo GetMessageInfo(string sessionStr, string emailAddress, string folderName, uint uid);
		MessageInfo[] GetRecentMessageListing(string sessionStr, string emailAddress, string folderName);

		void ExpungeMessages(string sessionStr, string emailAddress, string folderName);
		void MoveMessagesToDeletedItems(string sessionStr, string email, string folder);
		void StoreMessageFlags(string sessionStr, string emailAddress, string folderName, uint uid, MessageFlagsUpdateData messageFlags);
		/// <summary>
		/// The destination folder comes before the source folder. Both are strings, so swapping
		/// them still compiles.
		/// </summary>
		void CopyMessage(string sessionStr, string email, string destFolder, string folder, uint uid);

		/// <summary>
		/// These three read one message by its UID. GetMessagePart further picks a part by an int
		/// partID.
		/// </summary>
		MessageData GetMessage(string sessionStr, string emailAddress, string folderName, uint messageUid);
		string GetFullMessageText(string sessionStr, string emailAddress, string folderName, uint messageUid);
		MessagePartData GetMessagePart(string sessionStr, string emailAddress, string folderName, uint messageUid, int partID);
		/// <summary>
		/// Recipients are passed as an array separate from the message text. Neither argument is
		/// derived from the other.
		/// </summary>
		void SendMessage(string sessionStr, string emailAddress, string[] recipientsArr, string messageText);

		#endregion
		#region Forwards

		/// <summary>
		/// Forward lists belong to one mailbox and are keyed by email address. Aliases belong to a
		/// domain: AddAlias and UpdateAlias take a whole AliasData, while DeleteAlias and GetAlias
		/// take the forward name.
		/// </summary>
		MailboxForwardList GetForwardList(string sessionStr, string emailAddress);
		void SetForwardList(string sessionStr, string emailAddress, MailboxForwardList forwardListData);
		void AddAlias(string sessionStr, string domainName, AliasData aliasData);
		void DeleteAlias(string sessionStr, string domainName, string forwardName);
		AliasData GetAlias(string sessionStr, string domainName, string forwardName);
		void UpdateAlias(string sessionStr, string domainName, AliasData aliasData);
		/// <summary>
		/// Returns a non-generic ArrayList, so the signature does not fix the element type and
		/// callers must cast each item. The stats searches below that return ArrayList work the
		/// same way.
		/// </summary>
		ArrayList GetAliasList(string sessionStr, string domainName);
		#endregion
		#region User Settings

		UserMailSettingsData GetUsersMailSettings(string sessionStr, string emailAddress);
		void SetUsersMailSettings(string sessionStr, string emailAddress, UserMailSettingsData settings);
		UserAutoResponseData GetUsersAutoResponseSettings(string sessionStr, string email);
		void SetUsersAutoResponseSettings(string sessionStr, string email, UserAutoResponseData responseData);

		ContactData[] GetAddressBook(string sessionStr, string emailAddress);
		ContactData[] GetAddressBookFavorites(string sessionStr, string emailAddress);
		/// <summary>
		/// Takes the whole address book as one array. GetAddressBookFavorites has no matching
		/// setter.
		/// </summary>
		void SetAddressBook(string sessionStr, string emailAddress, ContactData[] addressBook);

		#endregion

		MessageInfo[] SearchMailbox(string sessionStr, string emailAddress, string folderName, string[] searchArguments);

		FolderInfo GetFolderInfo(string sessionStr, string emailAddress, string folderName);

		#region Stats

		/// <summary>
		/// Each stats call takes a dateStart and dateEnd range. Breakdowns by domain, user type,
		/// user, alias, list or other return an ArrayList; single totals for a domain or user
		/// return a StatisticData.
		/// </summary>
		ArrayList SystemStatSearchByDomain(string sessionStr, DateTime dateStart, DateTime dateEnd);
		StatisticData DomainStatSearch(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd);
		ArrayList DomainStatSearchByUserType(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd);
		ArrayList DomainStatSearchByUser(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd);
		ArrayList DomainStatSearchByAlias(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd);
		ArrayList DomainStatSearchByList(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd);
		ArrayList DomainStatSearchByOther(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd);
		StatisticData UserStatSearch(string sessionStr, string emailAddress, DateTime dateStart, DateTime dateEnd);

		#endregion
		#region Settings

		GlobalMailSettingsData GetGlobalMailSettings(string sessionStr);
		void SetGlobalMailSettings(string sessionStr, GlobalMailSettingsData globalSettings);

		DomainSettingsData GetDomainSettings(string sessionStr, string domainName);
		void SetDomainSettings(string sessionStr, string domainName, DomainSettingsData settings);

		SpamCheckData[] GetAvailableSpamChecks(string sessionStr);
		SpamSettingsData GetGlobalSpamSettings(string sessionStr);
		void SetGlobalSpamSettings(string sessionStr, SpamSettingsData spamSettingsData);

		#endregion
		#region IP Access

		/// <summary>
		/// IP access rules are read and written per ServerType. The setter takes the full array for
		/// that server type.
		/// </summary>
		void SetIpAccess(string sessionStr, IPAccessData[] ipAccessDataArr, ServerType serverType);
		IPAccessData[] GetIpAccess(string sessionStr, ServerType serverType);

		void SetTemporaryIPBlocking(string sessionStr, ServerType serverType, TemporaryIPBlockingData tbd);
		TemporaryIPBlockingData GetTemporaryIPBlocking(string sessionStr, ServerType serverType);
		/// <summary>
		/// UnblockIP and GetCurrentlyBlockedIPs are also overloaded at 145 and 146 without a
		/// ServerType argument, so a call's overload depends on whether a ServerType is passed.
		/// </summary>
		void UnblockIP(string sessionStr, string IP, ServerType serverType);
		IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr, ServerType serverType);

		#endregion
		#region System API Calls

		/// <summary>
		/// InitializeSession takes no arguments. Login takes an initialization string rather than a
		/// session string, and it returns UserData.
		/// </summary>
		string InitializeSession();
		Credential GetCredentials();
		/// <summary>
		/// ChangeCredentials and Login pass names, addresses and passwords as byte arrays. The
		/// signature fixes no text encoding for them.
		/// </summary>
		bool ChangeCredentials(string encryptedKey, byte[] currentName, byte[] currentPassword, byte[] newName, byte[] newPassword);
		UserData Login(string initializationStr, byte[] emailAddress, byte[] password);
		bool IsKeyValid(string key);
		bool IsSessionValid(string sessionStr);

		//API - Junk Mail Settings
		SmtpKillItem[] GetSmtpKillItems(string sessionStr);
		void SetSmtpKillItems(string sessionStr, SmtpKillItem[] items);
		IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr);
		void UnblockIP(string sessionStr, string IP);

		//API - Global Data

		GlobalUpdateField[] ListGlobalUpdateFields(string sessionStr);
		/// <summary>
		/// Takes an array of GlobalUpdate items. GetGlobalUpdateStatus takes only the session
		/// string, so no handle ties its status to a particular call.
		/// </summary>
		void UpdateAllDomainSettings(string sessionStr, GlobalUpdate[] updateItems);
		GlobalUpdateStatus GetGlobalUpdateStatus(string sessionStr);

		#region Skins

		/// <summary>
		/// Takes only a domain name, with no session string.
		/// </summary>
		SkinSettingsData GetSkinSettings(string domainName);

		#endregion
		#region Mailing Lists

		/// <summary>
		/// Regular and digest subscribers each have a Get, Set, Add and Remove member. All of them
		/// name the list by its address.
		/// </summary>
		string[] GetMailListSubscribers(string sessionStr, string listAddress);
		void SetMailListSubscribers(string sessionStr, string listAddress, string[] subscribers);
		void AddMailListSubscribers(string sessionStr, string listAddress, string[] subscribers);
		void RemoveMailListSubscribers(string sessionStr, string listAddress, string[] subscribers);

		string[] GetMailListDigestSubscribers(string sessionStr, string listAddress);
		void SetMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers);
		void AddMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers);
		void RemoveMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers);

		/// <summary>
		/// Creating a list takes the domain name and list name separately. Every other list member
		/// except GetMailListNames takes the list address instead.
		/// </summary>
		void AddMailList(string sessionStr, string domainName, string listName, string moderator, string description);
		void DeleteMailList(string sessionStr, string listAddress);

		MailListBaseSettings GetMailListMainSettings(string sessionStr, string listAddress);
		void SetMailListMainSettings(string sessionStr, string listAddress, MailListBaseSettings settings);

		MailListDigestSettings GetMailListDigestSettings(string sessionStr, string listAddress);
		void SetMailListDigestSettings(string sessionStr, string listAddress, MailListDigestSettings settings);

		MailListListingItem[] GetMailListNames(string sessionStr, string domainName);

		/// <summary>
		/// MailListFileType selects which stored list text is written or read as a plain string.
		/// </summary>
		void SetMailListFile(string sessionStr, string listAddress, MailListFileType fileType, string text);
		string GetMailListFile(string sessionStr, string listAddress, MailListFileType fileType);

		string[] GetMailListPosterList(string sessionStr, string listAddress);
		void SetMailListPosterList(string sessionStr, string listAddress, string[] posterList);

		string[] GetMailListKillList(string sessionStr, string listAddress);
		void SetMailListKillList(string sessionStr, string listAddress, string[] killList);

		#endregion
		#region Public Folder

		/// <summary>
		/// These members name the mailbox by email address alone. ClearFolder also names one
		/// folder.
		/// </summary>
		MailboxInformation GetMailboxInformation(string sessionStr, string email);

		void ClearFolder(string sessionStr, string email, string folderName);

		void AttachMailboxFolders(string sessionStr, string email);

		#endregion

		#endregion
	}
}
