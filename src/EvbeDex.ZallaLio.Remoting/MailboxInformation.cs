/*
 * Serializable holder of a mailbox's total size in bytes, as a 64-bit count.
 */
namespace EvbeDex.ZallaLio.Remoting {
	using System;

	[Serializable]
	public class MailboxInformation
	{
		protected Int64 _SizeInBytes = 0;

		public Int64 SizeInBytes
		{ get { return _SizeInBytes; } set { _SizeInBytes = value; } }

	}
}
