/*
 * Declares the server-side enums, the IServers contract and the serializable TicketResult.
 * IServers starts, polls and aborts long-running processes by ticket string. It also starts and
 * stops the SMTP, POP and IMAP servers, checks whether each is running, and reports statistics,
 * connections, IP addresses and licensing.
 */
using System;
using System.Net;

namespace EvbeDex.ZallaLio.Remoting
{
    /// <summary>
    /// Enum members take the values 0, 1, 2 and so on in declaration order. Reordering or inserting
    /// members changes the numbers that serialized or stored values map to.
    /// </summary>
    public enum KillListCompareType
    {
        BeginsWith,
        EndsWith,
        Equals,
    }

    public enum MessageFlagUpdateType
    {
        Leave,
        True,
        False,
    }

    public enum MessageSortType
    {
        Date,
        Size,
        Subject,
        From,
        To,
        InternalDate,
    }

    public enum RelayOptionType
    {
        Noone,
        Anyone,
        LocalHosts,
        LocalUsers,
    }

    public enum UserType
    {
        Mailbox,
        Alias,
        List,
        None,
    }

	public enum ServerType
	{
		Smtp,
		Imap,
		Pop,
		Delivery
	}

    public enum IPAccessDataType
    {
        WhiteList,
        BlackList
    }

    public enum VirusActionOption
    {
        Delete,
        InformSender,
    }

    public enum VirusScannerType
    {
        None,
        TrendMicro,
    }

    public interface IServers
	{
		/// <summary>
		/// Only StartTickettedProcess yields a string in this group. The two members after it are
		/// keyed by a ticket string.
		/// </summary>
		string StartTickettedProcess(string processname, string options);
		TicketResult GetTicketResults(string ticket, bool includeResultBody);
		void AbortTickettedProcess(string ticket);

		/// <summary>
		/// The running checks and the start and stop members take no session string, unlike
		/// GetStats and GetConnectionInfoByIP.
		/// </summary>
		bool IsSMTPRunning();
		bool IsPOPRunning();
		bool IsIMAPRunning();

		void StartSMTPServer();
		void StopSMTPServer();
		void StartPOPServer();
		void StopPOPServer();
		void StartIMAPServer();
		void StopIMAPServer();

        /// <summary>
        /// Suppresses code-analysis rule CA1720 for GetStats only.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
		ServerStatInfoGroup GetStats(string sessionStr);
		ServerConnection[] GetConnectionInfoByIP(string sessionStr, ServerType serverType);
        IPAddress[] GetIpList();
        LicenseData GetLicenseInfo();
        void SetLicenseKey(string licenseKey);
        void SetActivationKey(string activationKey);
    }

    /// <summary>
    /// A serializable value type, so each copy, including a returned one, carries its own fields.
    /// It echoes the process name, options and ticket alongside overall and per-task progress,
    /// results and a comment.
    /// </summary>
    [Serializable]
	public struct TicketResult
		{
		public string processname;
		public string options;
		public string ticket;
		public int percentCompleteOverall;
		public int numTasks;
		public int currentTask;
		public int percentCompleteTask;
		public string results;
		public string currentComment;
		}
}
