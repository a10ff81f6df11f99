namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Carries a message's direction and size to event handlers.
	/// </summary>
	public class MessageEventArgs
	{
		public bool incoming = true;    // Whether it's incoming.  False when sending.
		public int size = 0;            // The size of the message.

		public MessageEventArgs(bool incoming, int size)
		{
			this.incoming = incoming;
			this.size = size;
		}
	}
}
