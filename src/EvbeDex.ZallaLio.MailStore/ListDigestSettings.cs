using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Stores settings related to the creation and distribution of a digest.
	/// </summary>
	public class ListDigestSettings
	{
		/// <summary>
		/// lastSendDate starts at construction time and nextSendDate at DateTime.MaxValue, so no
		/// send date is reached until one is set.
		/// </summary>
		public DateTime lastSendDate					= DateTime.Now;
		public DateTime nextSendDate					= DateTime.MaxValue;
		public bool stripNonTextAttachments				= true;				// strip non-text attachments
		public bool useHeader							= false;				// Prepend header text
		public bool useSeparator						= false;				// Digest uses separator text between messages
		public bool useTrailer							= false;				// Append trailer (footer) text
		public DigestSendTriggerType sendTriggerType	= DigestSendTriggerType.Weekly;
		/// <summary>
		/// Stays 0 unless set; used together with sendTriggerType, which defaults to Weekly.
		/// </summary>
		public int sendTriggerSize						= 0;					// Max size before sending digest
		public string subject							= "";				// Subject text
		public string mailbox							= "";
	}
}
