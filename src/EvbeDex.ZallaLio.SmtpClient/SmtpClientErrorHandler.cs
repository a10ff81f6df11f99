using System;

namespace EvbeDex.ZallaLio.SmtpClient
{
	/// <summary>
	/// Delegate for receiving notifications of client connectivity errors
	/// </summary>
	/// <param name="error">Client error</param>
	public delegate void ErrorHandler(string error);
}
