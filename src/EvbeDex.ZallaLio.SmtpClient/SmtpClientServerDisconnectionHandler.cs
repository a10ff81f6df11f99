using System;

namespace EvbeDex.ZallaLio.SmtpClient
{
	/// <summary>
	/// Delegate for receiving notifications of server disconnections
	/// </summary>
	public delegate void ServerDisconnectionHandler();
}
