using System;

namespace EvbeDex.ZallaLio.RelayServer
{	
	/// <summary>
	/// Delegate for remote delivery results.
	/// </summary>
	public delegate void RemoteDeliveryResultsDelegate(RemoteDeliveryResultsEventArgs args);

	/// <summary>
	/// Raised data for an address that passed repeatThreshold within monitorTimeSpan.
	/// </summary>
	public class SpamAlertEventArgs
	{
		public string offendingAddress;
		public int repeatThreshold;
		public TimeSpan monitorTimeSpan;
	}

	public delegate void SpamAlertDelegate(object sender, SpamAlertEventArgs args);

	public enum BounceReason
	{
		RejectedByRecipient,
		FailedAllAttempts,
		RecipientRefusedBySmtpServer,
		SizeLimitExceeded,
		MailboxSizeLimitExceeded,
		DomainSizeLimitExceeded
	}	

	/// <summary>
	/// Delegate for SMTP spam check results. Indicates the spool message checked, and a list of failed checks.
	/// </summary>
	public delegate void SpamCheckResultsDelegate(SpoolMessage spoolMessage, string[] failedChecks);
	
	/// <summary>
	/// How a recipient left the queue; stored with each completed recipient.
	/// </summary>
	public enum CompletionResult
	{
		Bounced,
		Deleted,
		Delivered,
		Forwarded
	}

	/// <summary>
	/// Stage of a spool message; a new SpoolMessage starts at Writing.
	/// </summary>
	public enum DeliveryStatus
	{
		Writing,
		Delay,		
		Preprocess,
		SpamCheck,
		LocalDelivery,
		RemoteDelivery,
		Failed
	}
}
