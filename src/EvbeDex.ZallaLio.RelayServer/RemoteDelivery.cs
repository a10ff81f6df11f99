using System;
using System.Diagnostics;
using System.Timers;
using System.Collections;
using Microsoft.Win32;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.SmtpClient;

/********************************
 * Filename: RemoteDelivery.cs
 * Custom delivery routine that is triggered from a spooled
 *  message and processes it for delivery to external servers.
 ********************************/

namespace EvbeDex.ZallaLio.RelayServer
{
	/// <summary>
	/// Handles the delivery for a single message to a single remote domain
	/// </summary>
	public class RemoteDeliverySession
	{
		#region Events
		public event			RemoteDeliveryResultsDelegate		remoteDeliveryResultsEvent;
		#endregion

		#region Objects
		private SpoolMessage						spoolMessage			= null;
		private SmtpSend							smtpSend				= null;
		private Mailman								m_mailman				= null;
		private Mailman mailman { get { if(m_mailman == null) m_mailman = Mailman.Get(); return m_mailman; } }
		#endregion

		#region Object Properties
		private Log									m_log					= null;
		public Log Log
		{
			get{ return m_log; }
			set{ m_log = value; }
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message"></param>
		public RemoteDeliverySession(SpoolMessage spoolMessage, string dns1, string dns2, string hostName, int commandTimeOut)
		{
			this.spoolMessage			= spoolMessage;
			this.smtpSend				= new SmtpSend(dns1, dns2, hostName, commandTimeOut);
			// The gateway is set up only when a gateway host is configured and this attempt has
			// reached the retry number relayToGatewayOnRetry (0 is the first attempt, negative
			// never); otherwise SmtpSend keeps its direct delivery.
			if(mailman.settings.relayToGatewayOnRetry >= 0 && spoolMessage.RelayAttempts >= mailman.settings.relayToGatewayOnRetry && mailman.settings.relayGateway.Trim().Length > 0)
                this.smtpSend.UseGateway(mailman.settings.relayGateway);
			// Results are collected per recipient through this event, so resultList is filled
			// during SendFromFile and is complete once it returns or throws.
			this.smtpSend.recipientCompletionEvent += new RecipientCompletionDelegate(this.RecipientCompleted);
			smtpSend.logEvent			+= new LogDelegate(this.LogTraffic);
		}

		/// <summary>
		/// Handler for log write requests
		/// </summary>
		/// <param name="logLine"></param>
		private void LogTraffic(string logLine)
		{
			if(m_log != null)
#pragma warning disable 162
				m_log.Add(logLine, LogLevels.DetailedDebug);
#pragma warning restore 162
		}

		/// <summary>
		/// Triggered when a remote recipient has sent (or failed)
		/// </summary>
		/// <param name="recipientAddress"></param>
		/// <param name="smtpResult"></param>
		private void RecipientCompleted(string recipientAddress, SmtpRecipientResult smtpResult)
		{
			// An address reported by SmtpSend that is not in the spool message is logged with the
			// stack trace and left out of the results.
			RemoteRecipient remoteRecipient = spoolMessage.GetRemoteRecipient(recipientAddress);
			if(remoteRecipient == null)
				m_log.Add(string.Format("RemoteRecipient was not found for {0}.\r\n{1}", recipientAddress, Environment.StackTrace), LogLevels.Exception);
			else
				resultList.Add(new RemoteDeliveryRecipientResult(remoteRecipient, smtpResult));
		}

		/// <summary>
		/// Controlling method for preparing and sending the message
		/// </summary>
		public void Send()
		{
			// Logging and the performance counter are best effort; a failure here must not stop
			// the delivery.
			try
			{
				if(m_log != null)
#pragma warning disable 162
					m_log.Add(string.Format("Sending remote mail for {0}", spoolMessage.HeaderFile.ReturnPath), LogLevels.Detailed);
#pragma warning restore 162

				Utilities.PerfCounterHelper.IncrementCounter("Messages delivered externally / sec");
			}
			catch{}
			// The finally block always raises the results event, even when sending throws, so the
			// caller gets back whatever recipient results were collected up to then.
			try
			{
				try
				{
					// Recipient addresses are copied into a plain array in the spool order for
					// SendFromFile.
					string[] recipientAddresses = new string[spoolMessage.RemoteRecipients.Count];
					for(int loop=0; loop<spoolMessage.RemoteRecipients.Count; loop++)
						recipientAddresses[loop] = spoolMessage.RemoteRecipients[loop].RecipientAddress;
					smtpSend.SendFromFile(spoolMessage.HeaderFile.ReturnPath, recipientAddresses, spoolMessage.MessageFilePath);
				}
				catch(Exception senderEx)
				{
					if(m_log != null)
						m_log.Add(string.Format("{0}\r\n{1}", senderEx.Message, senderEx.StackTrace), LogLevels.Exception);
				}
			}
			finally
			{
				if(this.remoteDeliveryResultsEvent != null)
					this.remoteDeliveryResultsEvent(new RemoteDeliveryResultsEventArgs(spoolMessage, resultList));
			}
		}
		private ArrayList									successList				= new ArrayList();
		private ArrayList									rejectionList			= new ArrayList();
		private ArrayList									failureList				= new ArrayList();
		private ArrayList									resultList				= new ArrayList();
	}

	/// <summary>
	/// Handles the NDR for local mail uploaded to the relay through delay delivery
	/// </summary>
	public class NotificationRemoteDeliverySession
	{
		#region Objects
		private Mime.MimeReader						message					= null;
		private SmtpSend							smtpSend				= null;
		private Mailman								m_mailman				= null;
		private Mailman mailman { get { if(m_mailman == null) m_mailman = Mailman.Get(); return m_mailman; } }
		#endregion

		#region Object Properties
		private string								recipientAddress		= "";
		private Log									m_log					= null;
		public Log Log
		{
			get{ return m_log; }
			set{ m_log = value; }
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public NotificationRemoteDeliverySession(MimeReader message, string recipientAddress, string dns1, string dns2, string hostName, int commandTimeOut)
		{
			this.message				= message;
			this.recipientAddress		= recipientAddress;
			this.smtpSend				= new SmtpSend(dns1, dns2, hostName, commandTimeOut);
			if(mailman.settings.relayToGatewayOnRetry == 0 && mailman.settings.relayGateway.Trim().Length > 0)
                this.smtpSend.UseGateway(mailman.settings.relayGateway);
			smtpSend.logEvent			+= new LogDelegate(this.LogTraffic);
		}

		/// <summary>
		/// Handler for log write requests
		/// </summary>
		/// <param name="logLine"></param>
		private void LogTraffic(string logLine)
		{
			if(m_log != null)
#pragma warning disable 162
				m_log.Add(logLine, LogLevels.DetailedDebug);
#pragma warning restore 162
		}

		/// <summary>
		/// Controlling method for preparing and sending the message
		/// </summary>
		public void Send()
		{
			// Log failures are swallowed so the notification is still attempted.
			try
			{
				if(m_log != null)
#pragma warning disable 162
					m_log.Add(string.Format("Sending notification message to {0}", recipientAddress), LogLevels.Detailed);
#pragma warning restore 162
			}
			catch{}
			try
			{
				// An empty return path is passed because this sends a notification message; the
				// single recipient is the notification target.
				smtpSend.SendFromFile("", new string[]{recipientAddress}, message.FilePath);
			}
			catch(Exception senderEx)
			{
				if(m_log != null)
					m_log.Add(string.Format("{0}\r\n{1}", senderEx.Message, senderEx.StackTrace), LogLevels.Exception);
			}
		}
	}
}
