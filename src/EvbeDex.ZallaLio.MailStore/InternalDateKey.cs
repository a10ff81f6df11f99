/*
 * Search key comparing a message's InternalDate with a given date: before and after compare the
 * full timestamp strictly, while on compares only the calendar day. The three flags are ORed, so
 * on plus after means the same day or later.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	public class InternalDateKey : SearchKey
	{
		private bool before = false;
		private bool on = false;
		private bool after = false;
		private DateTime date = DateTime.MinValue;

		public InternalDateKey(DateTime date, bool before, bool on, bool after )
		{
			this.before = before;
			this.on = on;
			this.after = after;
			this.date = date;
		}

		public override bool Match(MailMessage message)
		{
			if (before && message.InternalDate < date)
				return true;
			
			if (on && message.InternalDate.Date == date.Date)
				return true;
			
			if (after && message.InternalDate > date)
				return true;

			return false;
		}
	}
}
