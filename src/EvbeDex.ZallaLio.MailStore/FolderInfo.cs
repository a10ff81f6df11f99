/*
 * A plain data holder for one mail folder, whose public fields callers read and set directly.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	public class FolderInfo
	{
		public uint uidValidityValue = 0;                
		public uint lastUid = 0;               
		public bool noSelect = false;
		public long size = 0;
		/// <summary>
		/// Starts as an empty array rather than null, so callers can enumerate it before any
		/// assignment.
		/// </summary>
		public MailMessageInfo[] messages = new MailMessageInfo[0];
        
	}
}
