using System;
using System.Diagnostics;
using System.Timers;
using System.Collections;
using Microsoft.Win32;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.SmtpClient;

/********************************
 * Filename: SpamCheckSessionAndMonitor.cs
 * Custom spam checker that runs in a single thread for a single message,
 *  running through the anti-spam checks for the message,
 *  and returning the results back to the main thread.
 ********************************/

namespace EvbeDex.ZallaLio.RelayServer
{
	/// <summary>
	/// Handles the spam checking needed for a given spool message
	/// </summary>
	public class SpamCheckSession
	{
		#region Events
		public event		SpamCheckResultsDelegate			resultsEvent;
		#endregion

		#region Static Objects
		private static Mailman								mailman					= Mailman.Get();
		#endregion

		#region Objects
		private SpoolMessage								spoolMessage			= null;
		private ArrayList									checkList				= new ArrayList();
		#endregion

		#region Object Properties
		private Log											m_log					= null;
		public Log Log
		{
			get{ return m_log; }
			set{ m_log = value; }
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="spoolMessage"></param>
		public SpamCheckSession(SpoolMessage spoolMessage)
		{
			this.spoolMessage	= spoolMessage;
			{
				// Builds one upper-cased, de-duplicated list of check names from the spam filters
				// of every local recipient's domain, so each check runs once per message however
				// many recipients share it.
				LocalRecipient	localRecipient;
				for(int loop=0; loop<spoolMessage.LocalRecipients.Count; loop++)
				{
					localRecipient = (LocalRecipient)spoolMessage.LocalRecipients[loop];
					foreach(SpamFilter spamFilter in localRecipient.Domain.settings.spamFilters)
						if(!checkList.Contains(spamFilter.check.name.ToUpper()))
							checkList.Add(spamFilter.check.name.ToUpper());
				}
			}
		}
		/// <summary>
		/// Controlling method for processing the checks
		/// </summary>
		public void Check()
		{
			ArrayList				blockedChecks	= new ArrayList();
			// A clone of the settings array is used, so the search below works on a fixed copy.
			SpamCheck[]				spamChecks		= (SpamCheck[])mailman.settings.SpamChecks.Clone();
			bool					foundCheck		= false;

			try
			{
				SpamAnalyzer			sa		= new SpamAnalyzer(spoolMessage.Message);

				foreach(string check in checkList)
				{
					// Each check has its own try block so one failing check is logged and the rest
					// still run.
					try
					{
						foundCheck = false;
						// A check named by a domain filter runs only if it is also among the
						// server-wide SpamChecks; unknown names are skipped.
						for(int loop=0; loop<spamChecks.Length; loop++)
							if(spamChecks[loop].name.ToUpper() == check)
							{
								foundCheck = true;
								break;
							}
						if(!foundCheck)
							continue;

						switch(check)
						{
							case "REVERSE DNS LOOKUP":
							{
								if(!sa.HasValidReverseDns())
									blockedChecks.Add(check);
								break;
							}
							case "VERIFY SENDER":
							{
								SmtpVerify		sv		= new SmtpVerify(mailman.settings.ResolvedDns1, mailman.settings.ResolvedDns2, "verify.example", mailman.settings.spamCheckTimeout);
								if(!sv.Verify(spoolMessage.HeaderFile.ReturnPath))
									blockedChecks.Add(check);
								break;
							}
							// Any other name is matched against the configured IP4R lookups; if
							// none has that name, the check does nothing and does not block.
							default:
							{
								Ip4rLookup		ip4rCheck	= null;
								foreach(Ip4rLookup spamIp4rLookup in mailman.settings.spamIp4rLookups)
									if(spamIp4rLookup.name.ToUpper() == check)
									{
										ip4rCheck	= spamIp4rLookup;
										break;
									}
								if(ip4rCheck != null && sa.IsInIp4rList(ip4rCheck.lookupDomain))
									blockedChecks.Add(check);
								break;
							}
						}
					}
					catch(Exception checkEx)
					{
						if(m_log != null)
							m_log.Add(string.Format("{0}\r\n{1}", checkEx.Message, checkEx.StackTrace), LogLevels.Exception);
					}
				}
			}
			catch(Exception ex)
			{
				if(m_log != null)
					m_log.Add(string.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
			}
			finally
			{
				// The results event always fires, with an empty array when nothing blocked or
				// everything failed.
				if(this.resultsEvent != null)
					this.resultsEvent(spoolMessage, (string[])blockedChecks.ToArray(typeof(string)));
			}
		}
	}



	/// <summary>
	/// Handles spam monitoring
	/// </summary>
	public partial class SpamMonitor
	{
		#region Events
		public event			SpamAlertDelegate			spamAlertEvent;
		#endregion

		#region Public Variables
		public	int					repeatThreshold		= 5;
		public	Hashtable			messageHash			= new Hashtable();
		/// <summary>
		/// Milliseconds; 300000 is five minutes.
		/// </summary>
		public	long				monitorTickLength	= 300000;
		#endregion

		#region Internal Variables
		private	long				lastStartTick		= Environment.TickCount;
		private long				lastNotification	= 0;
		private int oneHourInMilliseconds = 3600000;
		#endregion

		#region Properties
		/// <summary>
		/// Environment.TickCount is an int that wraps after about 24.9 days, so this difference can
		/// jump across a wrap.
		/// </summary>
		public long MonitoringLength{ get{ return Environment.TickCount - lastStartTick; } }
		public int MonitorLengthInMinutes
		{
			get
			{
				// Whole minutes only, e.g. 90000 ms gives 1.
				if(monitorTickLength > 0)
					return (int)(monitorTickLength / 60000);
				else
					return 0;
			}
			set
			{
				// Negative values are ignored; multiplying by 60000L keeps the result in long, so
				// large minute counts do not overflow int.
				if(value >= 0)
					monitorTickLength = value * 60000L;
			}
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="repeatThreshold">Number of messages before being considered spam</param>
		/// <param name="monitorTimeLengthInMinutes">Minutes to monitor for repeating messages</param>
		public SpamMonitor(int repeatThreshold, int monitorTimeLengthInMinutes)
		{
			this.repeatThreshold		= repeatThreshold;
			this.monitorTickLength		= (monitorTimeLengthInMinutes * 60000L);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="repeatThreshold">Number of messages before being considered spam</param>
		/// <param name="monitorTimeSpan">Specific timespan to monitor for repeating messages</param>
		public SpamMonitor(int repeatThreshold, TimeSpan monitorTimeSpan)
		{
			this.repeatThreshold		= repeatThreshold;
			this.monitorTickLength		= (long)monitorTimeSpan.TotalMilliseconds;
		}

		/// <summary>
		/// Check to see if an item is spam by and add it to monitoring if is not
		/// </summary>
		/// <param name="fromAddress"></param>
		/// <param name="messageSize"></param>
		public void Add(string fromAddress, int messageSize)
		{
			Add(fromAddress, messageSize, 1);
		}
	}


	/// <summary>
	/// Message stats item that is used to monitor for spam
	/// </summary>
	public class AutoNotifyMessageItem
	{
		#region Object Properties
		private	string				fromAddress			= "";
		private int					messageSize			= 0;
		private	int					count				= 0;
		public string FromAddress{ get{ return fromAddress; } }
		public int MessageSize{ get{ return messageSize; } }
		public int Count{ get{ return count; } }
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fromAddress"></param>
		/// <param name="messageSize"></param>
		public AutoNotifyMessageItem(string fromAddress, int messageSize)
		{
			this.fromAddress		= fromAddress;
			this.messageSize		= messageSize;
		}
		/// <summary>
		/// Increment the counter by 1
		/// </summary>
		public void IncrementCounter()
		{
			count++;
		}
		/// <summary>
		/// Add addVal to the counter
		/// </summary>
		/// <param name="addVal"></param>
		public void AddToCounter(int addVal)
		{
			count += addVal;
		}
		/// <summary>
		/// Get the unique hash key for this entry
		/// </summary>
		/// <returns></returns>
		public string GetHashKey()
		{
			return string.Format("{0}_{1}", fromAddress, messageSize);
		}
		public static string GetHashKey(string fromAddress, int messageSize)
		{
			return string.Format("{0}_{1}", fromAddress, messageSize);
		}
	}
}
