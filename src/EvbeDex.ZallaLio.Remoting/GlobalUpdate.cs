/*
 * Serializable carriers for a server-wide settings update: GlobalUpdateStatus reports progress as
 * a finished count against a total, GlobalUpdateField describes a setting with all its values as
 * strings, and GlobalUpdate names one setting through its field member with separate int, string
 * and bool slots.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Summary description for GlobalUpdateStatus.
	/// </summary>
	[Serializable]
	public class GlobalUpdateStatus
	{
		public bool isRunning = false;
		public int totalUpdateCount = 0;
		public int finishedCount = 0;

		public GlobalUpdateStatus()
		{ }

		public GlobalUpdateStatus(bool isRunning, int totalUpdateCount, int finishedCount)
		{
			this.isRunning = isRunning;
			this.totalUpdateCount = totalUpdateCount;
			this.finishedCount = finishedCount;
		}
	}

	[Serializable]
	public class GlobalUpdateField
	{
		public String name = "";
		public String description = "";
		public String type = "";
		public String defaultValue = "";

		public GlobalUpdateField()
		{ }
	}

	/// <summary>
	/// Summary description for GlobalUpdate
	/// </summary>
	[Serializable]
	public class GlobalUpdate
	{
		/// <summary>
		/// Defaults to ImapPort when left unset.
		/// </summary>
		public GlobalUpdateFieldType field = GlobalUpdateFieldType.ImapPort;
		public int intValue = 0;
		public String strValue = "";
		public bool boolValue = false;

		public GlobalUpdate()
		{ }
	}
}
