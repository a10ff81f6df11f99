/*
 * Declares mailing-list enums. MailListFileType selects the list text that IMail's SetMailListFile
 * and GetMailListFile handle.
 */
namespace EvbeDex.ZallaLio.Remoting
{
	public enum MailListPostOptions
	{
		Anyone,
		SubscribersOnly,
		ModeratorOnly
	}

	public enum MailListDigestSendTriggerType
	{
		Daily,
		Weekly,
		Biweekly,
		Monthly,
		SizeExceeds,
		UserDefined,
		Manual
	}

	public enum MailListFileType
	{
		Header,
		Footer,
		DigestHeader,
		DigestFooter,
		DigestSeparator,
		SubscribeResponse,
		HelpResponse
	}
}
