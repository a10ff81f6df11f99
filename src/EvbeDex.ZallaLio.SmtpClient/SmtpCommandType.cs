namespace EvbeDex.ZallaLio.SmtpClient
{
    /// <summary>
    /// SMTP commands that affect state
    /// </summary>
    public enum SmtpCommandType
    {
        /// <summary>
        /// The ESMTP EHLO command.
        /// </summary>
        Ehlo,

        /// <summary>
        /// The basic SMTP HELO command.
        /// </summary>
        Helo,

        /// <summary>
        /// The SMTP AUTH command.
        /// </summary>
        Auth,

        /// <summary>
        /// The SMTP MAIL command.
        /// </summary>
        /// <remarks>Indicates the client is attempting to register a sender address for this session.</remarks>
        Mail,

        /// <summary>
        /// The SMTP RCPT command.
        /// </summary>
        /// <remarks>Indicates the client is attempting to register a recipient address for this session.</remarks>
        Rcpt,

        /// <summary>
        /// The SMTP RSET command.
        /// </summary>
        /// <remarks>Indicates the client is attempting to reset the session.</remarks>
        Rset,
        
        /// <summary>
        /// The SMTP VRFY command.
        /// </summary>
        Vrfy,

        /// <summary>
        /// The SMTP EXPN command.
        /// </summary>
        Expn,

        /// <summary>
        /// The SMTP DATA command.
        /// </summary>
        Data,

        /// <summary>
        /// The SMTP NOOP command.
        /// </summary>
        Noop,

        /// <summary>
        /// The SMTP QUIT command.
        /// </summary>
        Quit,

        /// <summary>
        /// Indicates no commands have been executed yet.
        /// </summary>
        None
    }
}
