/*
 * Callback that receives each log line as a string.
 */
namespace EvbeDex.ZallaLio.SmtpClient
{
	public delegate void LogDelegate(string logLine);
}
