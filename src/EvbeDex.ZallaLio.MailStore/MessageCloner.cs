using System;
using System.IO;
using EvbeDex.Common;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Provides methods for cloning an email message.
	/// </summary>
	public class MessageCloner
	{
        #region private variables
        private string      filePath;
        /// <summary>
        /// Public and filled by the constructor; Write emits whatever header it holds at that
        /// moment, so callers can edit it before writing.
        /// </summary>
        public RFC2822Header header = null;
        private bool        prependTextToBody = false;
        private string      prependBodyText = "";
        private bool        appendTextToBody = false;
        private string      appendBodyText = "";
		#endregion

		#region public functions

        /// <summary>
        /// Creates a new instance of the MessageCloner Class.
        /// </summary>
        /// <param name="filePath">File path of message on disk.</param>
        public MessageCloner( string filePath )
        {
            this.filePath = filePath;
            // Runs in the constructor, so a missing or unreadable file throws here rather than in
            // Write.
            LoadHeader();
        }

        /// <summary>
        /// Will prepend the specified text before the message body when cloning.
        /// </summary>
        /// <param name="text">Text string to prepend.</param>
        public void PrependBodyText( string text )
        {
            this.prependTextToBody = true;
            // A second call replaces the earlier text rather than adding to it.
            this.prependBodyText = text;
        }

        /// <summary>
        /// Will append the specified text to the message body when cloning.
        /// </summary>
        /// <param name="text">Text string to append.</param>
        public void AppendBodyText( string text )
        {
            this.appendTextToBody = true;
            this.appendBodyText = text;
        }

        /// <summary>
        /// Writes the message to a specified location on disk.
        /// </summary>
        /// <param name="newFilePath">File path to save message.</param>
        public void Write( string newFilePath )
        {
            using( StreamReader sr = new StreamReader( filePath, System.Text.Encoding.Default ) )
            {
                // Skips the original header up to the first blank or whitespace-only line, which
                // is then consumed by this loop's last ReadLine.
                string line = sr.ReadLine();
                while( line != null && line.Trim() != "" ) line = sr.ReadLine();

                using( StreamWriter sw = new StreamWriter( newFilePath, false, System.Text.Encoding.Default ) )
                {
                    sw.NewLine = "\r\n";
                    // The header text ends with CRLF after each line but no blank line, so any
                    // blank separator must come from its ToString.
                    sw.Write( header.ToString() );
                    // Goes right after the header and before the first body line, ending with
                    // CRLF.
                    if( prependTextToBody ) sw.Write( prependBodyText + "\r\n" );
                    // Reads past the separator line already consumed, so the original blank line
                    // is not copied.
                    line = sr.ReadLine();
                    while( line != null )
                    {
                        sw.WriteLine( line );
                        line = sr.ReadLine();
                    }
                    // If the source had no blank line the body is empty, but the header, prepended
                    // and appended text are still written.
                    if( appendTextToBody ) sw.Write( appendBodyText + "\r\n" );
                }
            }
        }	
        #endregion

        #region private functions
        /// <summary>
        /// Load the header from disk.
        /// </summary>
        private void LoadHeader()
        {
            // Encoding.Default is the system ANSI code page, so bytes outside it may not
            // round-trip unchanged.
            using( StreamReader sr = new StreamReader( filePath, System.Text.Encoding.Default ) )
            {
                string readLine = sr.ReadLine();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // A whitespace-only line also ends the header, matching the skip loop in Write.
                while( readLine != null && readLine.Trim() != "" )
                {
                    // Lines are rejoined with CRLF whatever line endings the file used.
                    sb.AppendFormat( "{0}\r\n", readLine );
                    readLine = sr.ReadLine();
                }

                header = new RFC2822Header( sb.ToString() );
            }
        }
        #endregion
    }
}
