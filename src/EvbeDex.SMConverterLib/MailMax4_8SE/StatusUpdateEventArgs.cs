/*
 * Progress data: domains done so far, total domains, and the domain now being converted.
 */
namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	public class StatusUpdateEventArgs
	{
		public int completionCount;
		public int totalCount;
		public string currentDomain;
	}
}
