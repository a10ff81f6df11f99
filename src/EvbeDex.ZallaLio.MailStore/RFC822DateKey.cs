/*
 * Search key comparing the message's date header, parsed with DateTime.Parse, against a given
 * date. Before and after compare full timestamps, on compares only the day, and the flags are
 * ORed. Any exception during lookup or parsing makes the message fail.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	public class RFC822DateKey : SearchKey
	{
		private bool before = false;
		private bool on = false;
		private bool after = false;
		private DateTime date = DateTime.MinValue;

		public RFC822DateKey(DateTime date, bool before, bool on, bool after )
		{
			this.before = before;
			this.on = on;
			this.after = after;
			this.date = date;
		}

		public override bool Match(MailMessage message)
		{
			try
			{
				DateTime messageDate = DateTime.Parse(message.Header["date"]);

				if (before && messageDate < date)
					return true;
				if (on && messageDate.Date == date.Date)
					return true;
				if (after && messageDate > date)
					return true;
			}
			catch{}
			
			return false;
		}
	}
}
