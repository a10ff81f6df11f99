using System;

namespace EvbeDex.ZallaLio.SmtpClient
{
    /// <summary>
    /// Delegate for receiving notifications when the server gives a specific reply
    /// </summary>
    public delegate void ServerReplyHandler(string message);
}
