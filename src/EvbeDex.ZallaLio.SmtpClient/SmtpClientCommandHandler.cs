using System;

namespace EvbeDex.ZallaLio.SmtpClient
{
	/// <summary>
	/// Delegate for receiving notifications when client sends a specific command type
	/// </summary>
	public delegate void ClientCommandHandler(string command);
}
