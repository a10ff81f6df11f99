/*
 * Search key whose constructor reads none of its arguments and whose Match returns false for every
 * message.
 */
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	public class ParenthesizedKey : SearchKey
	{
		private ArrayList searchKeyList = new ArrayList();
		
		public ParenthesizedKey(ref int index, ref string[] arguments)
		{
		}

		public override bool Match(MailMessage message)
		{
			return false;
		}
	}
}
