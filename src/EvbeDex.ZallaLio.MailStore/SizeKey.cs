namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Both bounds are strict (RFC 3501 LARGER and SMALLER), so a message of exactly the given size
	/// matches neither direction.
	/// </summary>
	public class SizeKey : SearchKey
	{
		private int size = 0;
		private bool lessThan = false;

		public SizeKey(int size, bool lessThan)
		{
			this.size = size;
			this.lessThan = lessThan;
		}
		
		public override bool Match(MailMessage message)
		{
			if (lessThan && message.Size < size)
				return true;
			else if (!lessThan && message.Size > size)
				return true;
			else
				return false;
		}
	}
}
