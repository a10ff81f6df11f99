/*
 * Event argument type with no fields and an empty constructor.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	public class SessionPingEventArgs
	{
		public SessionPingEventArgs()
		{
		}
	}
}
