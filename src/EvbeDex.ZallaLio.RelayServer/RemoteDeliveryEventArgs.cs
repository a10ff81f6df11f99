/*
 * Carries the result of a remote delivery: the spooled message and a list with one recipient
 * result per recipient.
 */
using System.Collections;
using EvbeDex.ZallaLio.SmtpClient;

namespace EvbeDex.ZallaLio.RelayServer
{
	///<summary>
	///Class used to pass the events to the listeners through the EventHandler
	///</summary>
	public class RemoteDeliveryResultsEventArgs
	{
		public ArrayList resultList = new ArrayList();
		public SpoolMessage spoolMessage = null;

		public RemoteDeliveryResultsEventArgs(SpoolMessage spoolMessage, ArrayList resultList)
		{
			this.spoolMessage = spoolMessage;
			// The passed list replaces the default empty ArrayList.
			this.resultList = resultList;
		}
	}

	public class RemoteDeliveryRecipientResult
	{
		public Recipient recipient = null;
		public SmtpRecipientResult result = null;

		public RemoteDeliveryRecipientResult(Recipient recipient, SmtpRecipientResult result)
		{
			this.recipient = recipient;
			this.result = result;
		}
	}
}
