using System;
using System.IO;
using System.Timers;
using System.Threading;
using System.Collections;
using Microsoft.Win32;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.SmtpClient;


/********************************
 * Filename: SpoolHeader.cs
 * Encapsulation for a spool header including the recipient list, return path
 *  and thread safe methods for updating.
 ********************************/

namespace EvbeDex.ZallaLio.RelayServer
{
	/// <summary>
	/// Header used to store the relevant information from the SMTP command list
	/// </summary>
	[Serializable()]
	public class SpoolHeader
	{
		#region Object Properties
		private string						returnPath			= "";
		private ArrayList					recipients			= null;
		private bool						isWriting			= true;
		private bool						failed				= false;
				
		/// <summary>
		/// Indicates if the file is supposed to still be open
		/// </summary>
		public bool IsWriting{ get{ if(isWriting) Load(); return isWriting; } }
		/// <summary>
		/// Indicates if the mail was unable to spool; used when splitting delay delivery notifications
		/// </summary>
		public bool Failed{ get{ return failed; } }
		/// <summary>
		/// Reverse path when the message was originally accepted
		/// </summary>
		public string ReturnPath{ get{ if(recipients == null) Load(); return returnPath; } }
		/// <summary>
		/// Recipient collection
		/// </summary>
		public ArrayList Recipients{ get{ if(recipients == null) Load(); return recipients; } }
		/// <summary>
		/// The file on disk that is being tracked
		/// </summary>
		private string filePath;
		public string FilePath{ get{ return filePath; } }
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="filePath"></param>
		public SpoolHeader(string filePath)
		{
			this.filePath				= filePath;
		}

		/// <summary>
		/// ToString override
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			if(recipients == null) Load();
			// File layout is three lines: status, return path, then recipients joined by commas.
			lock(recipients.SyncRoot)
				return string.Format("{0}\r\n{1}\r\n{2}\r\n", (isWriting ? "Writing" : "Written"), returnPath, GetRecipientLine());
		}

		/// <summary>
		/// Thread safe method to add a recipient
		/// </summary>
		/// <param name="recipient"></param>
		/// <param name="write"></param>
		public void AddRecipient(string recipient, bool write)
		{
			if(recipients == null) Load();
			// A header file that does not exist yet, or has no recipients line, starts an empty list.
			if(recipients == null) recipients = new ArrayList();
			// Duplicates are detected case-insensitively; the first spelling added is kept.
			string	recipientUpper	= recipient.ToUpper();
			lock(recipients.SyncRoot)
			{
				foreach(string rec in recipients)
					if(recipientUpper == rec.ToUpper())
						return;
				recipients.Add(recipient);
			}
			// Writing happens outside the lock, so the file can lag behind a concurrent change.
			if(write) Write();
		}
		/// <summary>
		/// Thread safe method to remove a recipient
		/// </summary>
		/// <param name="recipient"></param>
		/// <param name="write"></param>
		public void RemoveRecipient(string recipient, bool write)
		{
			if(recipients == null) Load();
			string	recipientUpper	= recipient.ToUpper();
			lock(recipients.SyncRoot)
			{
				for(int loop=0; loop<recipients.Count; loop++)
				{
					if(recipientUpper == ((string)recipients[loop]).ToUpper())
					{
						recipients.RemoveAt(loop);
						break;
					}
				}
			}
			if(write) Write();
		}

		/// <summary>
		/// Remove all recipients - the file still needs to be written after a call to this
		/// </summary>
		public void ClearRecipients()
		{
			// ClearRecipients does not call Load, so recipients must already be loaded.
			lock(recipients.SyncRoot)
			{
				recipients.Clear();
			}
		}
		
		/// <summary>
		/// Write method that saves updates to disk
		/// </summary>
		public void Write()
		{
			// The whole file is rewritten each time, not appended.
			using(StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.Default))
				sw.Write(ToString());
		}

		/// <summary>
		/// Method used to combine the recipients according to the file spec
		/// </summary>
		/// <returns></returns>
		private string GetRecipientLine()
		{
			if(recipients.Count == 0) return "";
			System.Text.StringBuilder		sb	= new System.Text.StringBuilder();
			sb.Append(recipients[0]);
			for(int loop=1; loop<recipients.Count; loop++)
				sb.AppendFormat(",{0}", recipients[loop]);
			return sb.ToString();
		}

		/// <summary>
		/// Reloads the header from disk
		/// </summary>
		private void Load()
		{
			System.IO.Stream stream = null;
			StreamReader reader = null;
			try
			{
				stream = new BufferedStream(System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				reader = new StreamReader(stream);

				// Loading stops early on a short file; a missing recipients line leaves recipients
				// null, so the next access loads again.
				if(reader.Peek() != -1)
					UpdateStatus(reader.ReadLine());

				if(reader.Peek() == -1)
					return;

				returnPath = reader.ReadLine();

				if(reader.Peek() == -1)
					return;

				ParseRecipientsLine(reader.ReadLine());
			}
			catch
			{
				// Any read error resets to an unloaded, still-writing state so later access
				// retries the load.
				returnPath		= "";
				recipients		= null;
				isWriting		= true;
			}
			finally
			{
				// Closing the reader also closes the buffered stream beneath it, so only one is
				// closed.
				if(reader != null)
					reader.Close();
				else if(stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// Parses a recipient line into the arraylist
		/// </summary>
		/// <param name="recipientsLine"></param>
		private void ParseRecipientsLine(string recipientsLine)
		{
			recipientsLine	= recipientsLine.Replace("\r\n", "");	// Incase we overshot
			string[]	rcpts	= recipientsLine.Split(',');
			recipients			= new ArrayList();
			lock(recipients.SyncRoot)
			{
				for(int loop=0; loop<rcpts.Length; loop++)
				{
					// Blank entries from stray or trailing commas are dropped.
					rcpts[loop] = rcpts[loop].Trim();
					if(rcpts[loop].Length > 0)
						recipients.Add(rcpts[loop]);
				}
			}
		}

		/// <summary>
		/// Updates the writing/written flag
		/// </summary>
		/// <param name="statusLine"></param>
		private void UpdateStatus(string statusLine)
		{
			switch(statusLine.Trim().ToUpper())
			{
				case "WRITING":
				{
					isWriting = true;
					break;
				}
				// FAILED sets the failed flag but leaves isWriting unchanged.
				case "FAILED":
				{
					failed = true;
					break;
				}
				// Any status other than WRITING or FAILED counts as written.
				default:
				{
					isWriting = false;
					break;
				}
			}
		}
	}
}
