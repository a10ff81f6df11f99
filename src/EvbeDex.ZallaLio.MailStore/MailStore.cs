using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Security.Cryptography;

using EvbeDex.Common;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// provides methods that are used for interacting with ZallaLio Administrator.
    /// </summary>
    public class DataManager
    {
        static private string mailRootPath = "";
        public GlobalSettings mailConfigSettings = null;

        /// <summary>
        /// initializes the root path used to get and save ZallaLio information
        /// </summary>

        static DataManager()
        {
            // The root is the folder holding this assembly, not the working directory, so the
            // global files are always read and written beside the program file. It is set once per
            // process, before any static member is used.
            mailRootPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        #region Get DataSets
        /// <summary>
        /// Gets global mail configuration settings
        /// </summary>
        /// <returns>mail configuration dataset</returns>
        public static DataSets.MailConfigDataSet GetGlobalSettingsData()
        {
            string filePath = System.IO.Path.Combine(mailRootPath, "mailConfig.xml");

            DataSets.MailConfigDataSet mailConfigDS = new DataSets.MailConfigDataSet();
            // If the file is missing or unreadable, the data set comes back empty rather than
            // throwing. Callers treat an empty result as "no settings".
            if (File.Exists(filePath))
            {
                try
                {
                    mailConfigDS.ReadXml(filePath);
                }
                catch 
                {}
            }

            return mailConfigDS;
        }

        /// <summary>
        /// Saves mail configuration information in the filepath
        /// </summary>
        /// <param name="mailConfigDS"></param>
        /// <returns></returns>
        public static bool Save(DataSets.MailConfigDataSet mailConfigDS)
        {
            string filePath = System.IO.Path.Combine(mailRootPath, "mailConfig.xml");

            try
            {
                // WriteSchema stores the schema with the data so a later ReadXml restores typed
                // columns and constraints. The whole file is overwritten; any failure, such as
                // access denied, shows up only as a false return.
                mailConfigDS.WriteXml(filePath, XmlWriteMode.WriteSchema);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets domains data
        /// </summary>
        /// <returns>domains dataset</returns>
        public static DataSets.DomainsDataSet GetDomainsData()
        {
            string filePath = System.IO.Path.Combine(mailRootPath, "domainList.xml");

            DataSets.DomainsDataSet domainsDS = new DataSets.DomainsDataSet();

            // When the file is missing, an empty domain list is written straight away so later
            // reads find a file. A missing file therefore always turns into an empty list on disk,
            // and the result of that save is ignored.
            if (File.Exists(filePath))
            {
                Stream inputStream = null;

                try
                {
                    // FileShare.Read lets other readers open the file at the same time, but the
                    // open fails while another process holds it for writing. That failure is
                    // caught, and the method then returns the empty data set.
                    inputStream = new BufferedStream(new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read));
                    domainsDS.ReadXml(inputStream);
                }
                catch
                { }
                finally
                {
                    // The finally block closes the stream on both success and failure, so a bad
                    // file does not stay locked for later saves. The stream is null only when the
                    // open itself threw.
                    if (inputStream != null)
                        inputStream.Close();
                }


            }
            else
            {
                // Save an empty data set since the file doesnt exist
                Save(domainsDS);
            }
            return domainsDS;
        }

        /// <summary>
        /// Saves domaindata in the filepath
        /// </summary>
        /// <param name="domainsDS"></param>
        /// <returns></returns>
        public static bool Save(DataSets.DomainsDataSet domainsDS)
        {
            string filePath = System.IO.Path.Combine(mailRootPath, "domainList.xml");

            try
            {
                domainsDS.WriteXml(filePath, XmlWriteMode.WriteSchema);
            }
            catch
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// gets a domain dataset that contains all the domain configuration for the passed directory
        /// </summary>
        /// <param name="directory">directory path for the domain</param>
        /// <returns>domain dataset that represents the domain configurations</returns>
        public static DataSets.DomainConfigDataSet GetDomainConfigDataSet(string directory)
        {
            DataSets.DomainConfigDataSet domainConfigDS = new DataSets.DomainConfigDataSet();

            string filePath = System.IO.Path.Combine(directory, "domainConfig.xml");
            Stream inputStream = null;
            try
            {
                // There is no existence check here. A missing file throws on open, the error is
                // caught, and the caller gets an empty data set, the same as for a new domain.
                inputStream = new BufferedStream(new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read));
                // If the XML fails partway through, any rows read before the error stay in the
                // data set. The caller cannot tell an empty file from a damaged one.
                domainConfigDS.ReadXml(inputStream);
            }
            catch
            {
            }
            finally
            {
                if (inputStream != null)
                    inputStream.Close();
            }
            return domainConfigDS;
        }

        /// <summary>
        /// saves a domain config data set into the passed directory
        /// </summary>
        /// <param name="domainDS">data set that contains the domain configuration information</param>
        /// <param name="directory">path of the directory to save the dataset in</param>
        /// <returns>if the save was successful</returns>
        public static bool Save(DataSets.DomainConfigDataSet domainDS, string directory)
        {
            string filePath = System.IO.Path.Combine(directory, "domainConfig.xml");
            try
            {
                // The folder is created first so that saving into a new domain or mailbox
                // directory works. CreateDirectory also creates any missing parent folders.
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);
                // Directory creation and the write share one try, so a failure in either returns
                // false.
                domainDS.WriteXml(filePath, XmlWriteMode.WriteSchema);
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// gets a addresses dataset that contains all the account information for the passed domain directory
        /// </summary>
        /// <param name="directory">directory path for the domain</param>
        /// <returns>addresses dataset that represents the domain accounts</returns>
        public static DataSets.AddressesDataSet GetAddressesDataSet(string directory)
        {
            DataSets.AddressesDataSet accountsDS = new DataSets.AddressesDataSet();

            string filePath = System.IO.Path.Combine(directory, "accountList.xml");
            // This file is optional. A missing file yields an empty account list and nothing is
            // written back to disk.
            if (File.Exists(filePath))
            {
                try
                {
                    // Unlike the stream-based reads, this overload opens the file with the
                    // framework's default sharing.
                    accountsDS.ReadXml(filePath);
                }
                catch 
                { }
            }
            return accountsDS;
        }

        /// <summary>
        /// saves a addresses data set into the passed directory
        /// </summary>
        /// <param name="addressesDS">data set that contains the addresses information</param>
        /// <param name="directory">path of the directory to save the dataset in</param>
        /// <returns>if the save was successful</returns>
        public static bool Save(DataSets.AddressesDataSet addressesDS, string directory)
        {
            string filePath = System.IO.Path.Combine(directory, "accountList.xml");
            try
            {
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);
                addressesDS.WriteXml(filePath, XmlWriteMode.WriteSchema);
            }
            catch
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// gets a user dataset that contains all the user configuration for the passed directory
        /// </summary>
        /// <param name="directory">directory path for the mailbox</param>
        /// <returns>user dataset that represents the configurations</returns>
        public static DataSets.UserDataSet GetUserDataSet(string directory)
        {
            DataSets.UserDataSet userDS = new DataSets.UserDataSet();

            string filePath = System.IO.Path.Combine(directory, "userConfig.xml");
            Stream inputStream = null;
            try
            {
                // A missing userConfig.xml is reported the same way as an unreadable one, by
                // returning an empty data set.
                inputStream = new BufferedStream(new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read));
                userDS.ReadXml(inputStream);
            }
            catch
            {
            }
            finally
            {
                if (inputStream != null)
                    inputStream.Close();
            }
            return userDS;
        }

        /// <summary>
        /// saves a user configuration data set into the passed directory
        /// </summary>
        /// <param name="userDS">data set that contains the configuration information</param>
        /// <param name="directory">path of the directory to save the dataset in</param>
        /// <returns>if the save was successful</returns>
        public static bool Save(DataSets.UserDataSet userDS, string directory)
        {
            string filePath = System.IO.Path.Combine(directory, "userConfig.xml");
            try
            {
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);
                userDS.WriteXml(filePath, XmlWriteMode.WriteSchema);
            }
            catch
            {
                return false;
            }
            return true;
        }
        

        /// <summary>
        /// gets a list dataset that contains all the list information for the passed directory
        /// </summary>
        /// <param name="directory">directory path for the list</param>
        /// <returns>list dataset that represents the list entries</returns>
        public static DataSets.ListDataSet GetListDataSet(string directory)
        {
            DataSets.ListDataSet listDS = new DataSets.ListDataSet();

            string filePath = System.IO.Path.Combine(directory, "list.xml");
            Stream inputStream = null;
            try
            {
                inputStream = new BufferedStream(new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read));
                listDS.ReadXml(inputStream);
            }
            catch
            {
            }
            finally
            {
                if (inputStream != null)
                    inputStream.Close();
            }
            return listDS;
        }

        /// <summary>
        /// saves a list data set into the passed directory
        /// </summary>
        /// <param name="listDS">data set that contains the entries information</param>
        /// <param name="directory">path of the directory to save the dataset in</param>
        /// <returns>if the save was successful</returns>
        public static bool Save(DataSets.ListDataSet listDS, string directory)
        {
            string filePath = System.IO.Path.Combine(directory, "list.xml");
            try
            {
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);
                listDS.WriteXml(filePath, XmlWriteMode.WriteSchema);
            }
            catch
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// gets a alias dataset that contains all the alias information for the passed domain directory
        /// </summary>
        /// <param name="directory">directory path for the domain</param>
        /// <returns>alias dataset that represents the domain aliases</returns>
        public static DataSets.AliasDataSet GetAliasDataSet(string directory)
        {
            DataSets.AliasDataSet aliasDS = new DataSets.AliasDataSet();

            string filePath = System.IO.Path.Combine(directory, "aliasList.xml");
            Stream inputStream = null;
            try
            {
                inputStream = new BufferedStream(new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read));
                aliasDS.ReadXml(inputStream);
            }
            catch
            {
            }
            finally
            {
                if (inputStream != null)
                    inputStream.Close();
            }
            return aliasDS;
        }

        /// <summary>
        /// saves a alias data set into the passed directory
        /// </summary>
        /// <param name="aliasDS">data set that contains the addresses information</param>
        /// <param name="directory">path of the directory to save the dataset in</param>
        /// <returns>if the save was successful</returns>
        public static bool Save(DataSets.AliasDataSet aliasDS, string directory)
        {
            string filePath = System.IO.Path.Combine(directory, "aliasList.xml");
            try
            {
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);
                aliasDS.WriteXml(filePath, XmlWriteMode.WriteSchema);
            }
            catch
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// gets a address book dataset that contains all the entry information for the passed directory
        /// </summary>
        /// <param name="directory">directory path for the domain</param>
        /// <returns>address book dataset that represents the address book entries</returns>
        public static DataSets.AddressBookDataSet  GetAddressBookDataSet (string directory)
        {
            DataSets.AddressBookDataSet addressBookDS = new DataSets.AddressBookDataSet();

            string filePath = System.IO.Path.Combine(directory, "addressBook.xml");
            // A missing address book gives an empty book and is not created on disk until Save is
            // called.
            if (File.Exists(filePath))
            {
                try
                {
                    addressBookDS.ReadXml(filePath);
                }
                catch 
                {}
            }
            return addressBookDS;
        }

        /// <summary>
        /// saves a address book entry data set into the passed directory
        /// </summary>
        /// <param name="addressBookDS">data set that contains the address book information</param>
        /// <param name="directory">path of the directory to save the dataset in</param>
        /// <returns>if the save was successful</returns>
        public static bool Save(DataSets.AddressBookDataSet  addressBookDS, string directory)
        {
            string filePath = System.IO.Path.Combine(directory, "addressBook.xml");
            try
            {
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);
                addressBookDS.WriteXml(filePath, XmlWriteMode.WriteSchema);
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

    }


    /// <summary>
    /// represents a mailbox manager
    /// </summary>
    public class MailboxManagerInfo
    {
        string name = "";
        /// <summary>
        /// The size is a long so mailbox sizes above the int range (about 2 GB in bytes) do not
        /// overflow.
        /// </summary>
        long size = 0;

        public String Name
        {
            get
            {
                return name;
            }
        }
      
        public long Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        /// <summary>
        /// initializes a new manager info
        /// </summary>
        /// <param name="name">name of the manager</param>
        /// <param name="size">size of the mailbox</param>
        public MailboxManagerInfo(string name, long size)
        {
            // Names are trimmed and lower-cased so equal names compare alike; for example, " Admin
            // " is stored as "admin". A null name throws here.
            this.name = name.Trim().ToLower();
            this.size = size;
        }

        /// <summary>
        /// The normalized name is returned so list controls show the same text that comparisons
        /// use.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// represents a domain alias information
    /// </summary>
    public class DomainAlias
    {
        /// <summary>
        /// name of the alias
        /// </summary>
        public string name = "";

        /// <summary>
        /// name of the domain the alias points to
        /// </summary>
        public string domainName = "";

        ///<summary>
        ///creates a domain alias with no attributes initialized
        ///</summary>
        public DomainAlias() {}

        ///<summary>
        ///creates a domain alias
        ///</summary>
        ///<param name="name">name of the alias</param>
        ///<param name="domainName">name of the domain the alias points to</param>
        public DomainAlias(string name, string domainName)
        {
            this.name = name;
            this.domainName = domainName;
        }

        /// <summary>
        /// Gets hashingkey given the aliasname
        /// </summary>
        /// <param name="aliasName"></param>
        /// <returns></returns>
        public static string GetHashKey(string aliasName)
        {
            // Keys are upper-cased so alias lookups ignore case; "Mail.Example" and "mail.example"
            // both give "MAIL.EXAMPLE". A null aliasName throws.
            return aliasName.ToUpper();
        }
        public string GetHashKey()
        {
            // This must give the same key as the static overload for the same name, or entries
            // stored by instance will not be found by name.
            return name.ToUpper ();
        }
    }
    

    /// <summary>
    /// represents the domain settings to be used for new domains that are created
    /// </summary>
    public class DomainSettings
    {
        /// <summary>
        /// This single shared instance is handed out by reference, so changing a field changes the
        /// defaults for every later reader in the process.
        /// </summary>
        public static DomainSettings defaultSettings = new DomainSettings ();

        #region public variables
        // [d:isEnabled]
        /// <summary>
        /// true if the domain is enabled
        /// </summary>
        public bool isEnabled = true;

        // [d:maxMailboxSize] - maxsize in bytes for the mailbox.
        /// <summary>
        /// maximum mailbox size allowed
        /// </summary>
        public int maxMailboxSize = Int32.MaxValue;

        // [d:maxMessages] - Maximum amount of messages for the domain.
        /// <summary>
        /// maximum amount of messages allowed in domain
        /// </summary>
        public int maxMessages = Int32.MaxValue;

        // [d:maxSize] - Maximum stored mail size for the domain in bytes.
        /// <summary>
        /// maximum amount of mail size allowed
        /// </summary>
        public int maxSize = Int32.MaxValue;

        // [d:maxMessageSize] - Maximum message size for the domain in bytes.
        /// <summary>
        /// maximum message size allowed
        /// </summary>
        public int maxMessageSize = Int32.MaxValue;

        // [d:maxRecipients] - Maximum recipients per message for the domain.
        /// <summary>
        /// maximum amount of recipients allowed
        /// </summary>
        public int maxRecipients = 100;

        // [d:maxDomainAliases] - Maximum amount of domain a alias that can be added.
        /// <summary>
        /// maximum amount of domain aliases allowed
        /// </summary>
        public int maxDomainAliases = 10;

        // [d:showSpamMenu] - true if the spam menu should be shown
        /// <summary>
        /// true if the spam menu should be shown
        /// </summary>
        public bool showSpamMenu = true;

        // [d:showContentFilteringMenu] - true if the content filter menu should be shown.
        /// <summary>
        /// true if the content filter menu should be shown.
        /// </summary>
        public bool showContentFilteringMenu = true;

        // [d:showStatMenu] - true if the statistics menu should be shown.
        /// <summary>
        /// true if the statistics menu should be shown.
        /// </summary>
        public bool showStatMenu = true;

        // [d:showDomainAliasMenu] - true if the domain alias menu should be shown.
        /// <summary>
        /// true if the domain alias menu should be shown.
        /// </summary>
        public bool showDomainAliasMenu = true;

        // [d:showListMenu] - true if the list manager items should be shown.
        /// <summary>
        /// true if the list manager items should be shown.
        /// </summary>
        public bool showListMenu = false;

        // [d:serverIP] - optional IP of the server for server farm configurations.
        /// <summary>
        /// IP of the server for server farm configurations.
        /// </summary>
        public string serverIP = "";

        // [d:smtpPort] - SMTP server port for the domain.
        /// <summary>
        /// SMTP server port for the domain.
        /// </summary>
        public int smtpPort = 25;

        // [d:altSmtpPort] - Alternate SMTP server port - used only for downloader - if zero, alternate port not used.
        /// <summary>
        /// Alternate SMTP server port - used only for downloader - if zero, alternate port not used.
        /// </summary>
        public int altSmtpPort = 0;

        // [d:popPort] - POP3 server port.
        /// <summary>
        /// POP3 server port.
        /// </summary>
        public int popPort = 110;

        // [d:imapPort] - IMAP4 server port.
        /// <summary>
        /// IMAP4 server port.
        /// </summary>
        public int imapPort = 143;

        // [d:mainDomainAdmin] - Name of the domain administrator mailbox.
        /// <summary>
        /// Name of the domain administrator mailbox
        /// </summary>
        public string mainDomainAdmin = "";
        
        // [d:catchAll] - Catchall address for the domain.
        /// <summary>
        /// Catchall address for the domain
        /// </summary>
        public string catchAll = "";

        // [d:listCommandAddress] - Command email address for list commands - defaults to "stserv".  Note that this is just the name of the
        // account and does not include the domain portion.
        /// <summary>
        /// Command email address for list commands - defaults to "stserv".  Note that this is just the name of the account and does not
        /// include the domain portion
        /// </summary>
        public string listCommandAddress = "stserv";

        /// <summary>
        /// access manager for this domain with global settings information
        /// </summary>
        public AccessManager accessManager = new AccessManager();

        /// <summary>
        /// Ip access list used to restrict access to this domain
        /// </summary>
        public ArrayList ipAccessList = new ArrayList();

        /// <summary>
        /// Content Filter being used for all mailboxes in this domain
        /// </summary>
        public ContentFilter[] contentFilters = new ContentFilter[0];

        /// <summary>
        /// Spam Filter being used for all mailboxes in this domain
        /// </summary>
        public SpamFilter[] spamFilters = new SpamFilter[0];

        /// <summary>
        /// requires authentication on SMTP port for this domain if true
        /// </summary>
        public bool isSmtpAuthRequired = false;

        /// <summary>
        /// Limits the number of users that can be on this domain
        /// </summary>
        public int maxUsers = Int32.MaxValue;

        /// <summary>
        /// Limits the number of aliases that can be on this domain
        /// </summary>
        public int maxAliases = Int32.MaxValue;

        /// <summary>
        /// Limits the number of lists that can be on this domain
        /// </summary>
        public int maxLists = 0;
        #endregion
    }
}
