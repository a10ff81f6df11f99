/*
 * Callback that reports each recipient string with its SmtpRecipientResult outcome.
 */
namespace EvbeDex.ZallaLio.SmtpClient
{
	public delegate void RecipientCompletionDelegate(string recipient, SmtpRecipientResult rcptResult);
}
