/*
 * Holds four 64-bit traffic counters, bytes and messages each received and sent. They can be
 * printed, tested for all zero, cleared, or added field by field.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Data container class to store a collection of email stats
	/// </summary>
	public class StatData
	{
		public long bytesReceived = 0L;
		public long bytesSent = 0L;
		public long messagesReceived = 0L;
		public long messagesSent = 0L;

		#region Operator Overloading
		public override string ToString()
		{
			return string.Format("bytes in: {0}\r\nbytes out: {1}\r\nmessages in: {2}\r\nmessages out: {3}",
						bytesReceived, bytesSent, messagesReceived, messagesSent);
		}

		public bool IsEmpty
		{
			get { return (bytesReceived == 0 && bytesSent == 0 && messagesReceived == 0 && messagesSent == 0);}
		}

		public void Reset() { bytesReceived = bytesSent = messagesReceived = messagesSent = 0; }

		/// <summary>
		/// Returns a new object and leaves both operands unchanged. Neither operand may be null.
		/// </summary>
		public static StatData operator +(StatData lhs, StatData rhs)
		{
			StatData ret = new StatData();
			ret.bytesReceived = lhs.bytesReceived + rhs.bytesReceived;
			ret.bytesSent = lhs.bytesSent + rhs.bytesSent;
			ret.messagesReceived = lhs.messagesReceived + rhs.messagesReceived;
			ret.messagesSent = lhs.messagesSent + rhs.messagesSent;

			return ret;
		}
		#endregion
	}
}
