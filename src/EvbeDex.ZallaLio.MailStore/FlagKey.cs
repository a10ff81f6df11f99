/*
 * Tests one of six system flags on a message: for presence, or for absence when not is true. The
 * name has backslashes removed and is upper-cased before the switch, so \Seen and seen select the
 * same case.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	public class FlagKey : SearchKey
	{
		private string flag = "";
		/// <summary>
		/// When true, each case returns true only if its flag is clear.
		/// </summary>
		private bool not = false;

		public FlagKey(string flag, bool not)
		{
			this.flag = flag;
			this.not = not;
		}

		public override bool Match(MailMessage message)
		{
			// A name outside the six cases reaches the final false whatever not holds, so such a
			// key matches no message.
			switch (flag.Replace("\\", "").ToUpper())
			{
				case "ANSWERED":
					if (not)
					{
						if (!message.Flags.isAnswered)
							return true;
					}
					else
					{
						if (message.Flags.isAnswered)
							return true;
					}
					return false;
					
				case "DELETED":
					if (not)
					{
						if (!message.Flags.isDeleted)
							return true;
					}
					else
					{
						if (message.Flags.isDeleted)
							return true;
					}
					return false;
					
				case "DRAFT":
					if (not)
					{
						if (!message.Flags.isDraft)
							return true;
					}
					else
					{
						if (message.Flags.isDraft)
							return true;
					}
					return false;
					
				case "FLAGGED":
					if (not)
					{
						if (!message.Flags.isFlagged)
							return true;
					}
					else
					{
						if (message.Flags.isFlagged)
							return true;
					}
					return false;
					
				case "RECENT":
					if (not)
					{
						if (!message.Flags.isRecent)
							return true;
					}
					else
					{
						if (message.Flags.isRecent)
							return true;
					}
					return false;
					
				case "SEEN":
					if (not)
					{
						if (!message.Flags.isSeen)
							return true;
					}
					else
					{
						if (message.Flags.isSeen)
							return true;
					}
					return false;
			}
			
			return false;
		}
	}
}
