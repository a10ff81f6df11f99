using System;

namespace EvbeDex.ZallaLio.SmtpClient
{
	/// <summary>
	/// Strings shared by the SMTP client files.
	/// </summary>
	public class StringLib
	{
		/// <summary>
		/// The line ending SMTP requires.
		/// </summary>
		public const string CRLF = "\r\n";
	}
}
