/*
 * Delivers one message to each recipient in turn, running a separate SMTP session against each
 * recipient's domain and reporting an SmtpRecipientResult through recipientCompletionEvent. The
 * overridden ResponseHandler moves through MAIL, RCPT, DATA and QUIT based on LastSmtpCommand. On
 * a 354 reply it streams the message from memory or from a file, dot-stuffing lines and dropping a
 * leading Return-Path header. Base-class log lines are re-raised with the sender and recipient
 * prefixed.
 */
using System;
using System.IO;
using System.Text;

namespace EvbeDex.ZallaLio.SmtpClient
{
	public class SmtpSend : SmtpClient
	{
		public event RecipientCompletionDelegate recipientCompletionEvent;
		/// <summary>
		/// Hides the base event; the base event is routed through LogCatcher, so subscribers here
		/// receive prefixed lines.
		/// </summary>
		public new event LogDelegate logEvent;

		/// <summary>
		/// When set, MAIL FROM is sent with an empty reverse path, "&lt;&gt;".
		/// </summary>
		private bool bounce = false;
		public bool Bounce
		{
			get{return bounce;}
			set{bounce = value;}
		}

		private string returnPath = "";
		private string currentRecipient = "";
		/// <summary>
		/// Chosen by the public Send overloads before any session starts, and read by SendData on
		/// 354.
		/// </summary>
		private bool sendFromFile = false;
		private string emailText = "";
		private string filePath = "";
		/// <summary>
		/// Replaced for each recipient and filled in by the reply handler during that recipient's
		/// session.
		/// </summary>
		private SmtpRecipientResult smtpRecipientResult = new SmtpRecipientResult();

		public SmtpSend(string dns1, string dns2, string localDomain, int commandTimeOut) : base(dns1, dns2, localDomain, commandTimeOut)
		{
			base.logEvent += new LogDelegate(this.LogCatcher);
		}

		private void LogCatcher(string logLine)
		{
			if(logEvent != null)
				logEvent(string.Format("{0} to {1}: {2}",returnPath,currentRecipient,logLine));
		}

		public void Send(string returnPath, string[] recipients, string emailText)
		{
			this.emailText = emailText;
			this.sendFromFile = false;
			Send(returnPath, recipients);
		}

		public void SendFromFile(string returnPath, string[] recipients, string filePath)
		{
			this.filePath = filePath;
			this.sendFromFile = true;
			Send(returnPath, recipients);
		}

		private void Send(string returnPath, string[] recipients)
		{
			string[] domainParts;
			// Angle brackets and CR/LF are stripped, so the address can be wrapped in <> without
			// breaking the command line.
			this.returnPath = returnPath.Replace("<","").Replace(">","").Replace("\r","").Replace("\n","").Trim();

			for(int i = 0; i < recipients.Length; i++)
			{
				currentRecipient = recipients[i].Replace("<","").Replace(">","").Replace("\r","").Replace("\n","").Trim();
				// Exactly one @ is required; for example, "a@b@c" splits into three parts and is
				// reported as failed without connecting.
				domainParts = currentRecipient.Split('@');
				smtpRecipientResult = new SmtpRecipientResult();
				smtpRecipientResult.succeeded = false;

				if(domainParts.Length != 2)
				{
					if(recipientCompletionEvent != null)
						recipientCompletionEvent(currentRecipient, smtpRecipientResult);
					continue;
				}

				try
				{
					// StartSession blocks until the session ends, so the result reported below is
					// complete.
					StartSession(domainParts[1]);
				}
				catch(Exception exc)
				{
					if(logEvent != null)
						logEvent(exc.Message);
				}

				if(recipientCompletionEvent != null)
					recipientCompletionEvent(currentRecipient, smtpRecipientResult);
			}
		}

		protected override void ResponseHandler(int responseCode, string responseText)
		{
			// 2xx replies, other than 200, move the dialogue one step: EHLO/HELO, then MAIL,
			// RCPT, DATA, and QUIT after the message is accepted; the base class answers the
			// greeting with EHLO.
			if(responseCode > 200 && responseCode < 300)
			{
				if(LastSmtpCommand == SmtpCommandType.Ehlo || LastSmtpCommand == SmtpCommandType.Helo)
				{
					SendCommand(string.Format("MAIL FROM: <{0}>{1}",bounce ? "" : returnPath,StringLib.CRLF),SmtpCommandType.Mail);
					return;
				}
				else if(LastSmtpCommand == SmtpCommandType.Mail)
				{
					SendCommand(string.Format("RCPT TO: <{0}>{1}",currentRecipient,StringLib.CRLF),SmtpCommandType.Rcpt);
					return;
				}
				else if(LastSmtpCommand == SmtpCommandType.Rcpt)
				{
					SendCommand(string.Format("DATA{0}",StringLib.CRLF),SmtpCommandType.Data);
					return;
				}
				else if(LastSmtpCommand == SmtpCommandType.Data)
				{
					// A 2xx reply after DATA means the message was accepted.
					smtpRecipientResult.succeeded = true;
					SendCommand(string.Format("QUIT{0}",StringLib.CRLF),SmtpCommandType.Quit);
					return;
				}
			}
			else if(responseCode == 354)
			{
				SendData();
				return;
			}

			// Error replies after a command are recorded; the base handler then decides between a
			// HELO retry and QUIT. A 200 reply and 3xx replies other than 354 also fall through to
			// the base.
			if(responseCode >= 400 && LastSmtpCommand != SmtpCommandType.None)
			{
				smtpRecipientResult.errorCode = responseCode;
				smtpRecipientResult.errorText = responseText;
			}

			base.ResponseHandler(responseCode, responseText);
		}

		private void SendData()
		{
			string line = "";
			if(this.sendFromFile)
			{
				StreamReader sr = null;
				Stream fileStream = null;

				try
				{
					fileStream = new BufferedStream(File.OpenRead(filePath));
					sr = new System.IO.StreamReader(fileStream, Encoding.Default);
					// This also sends the first line it keeps, because a line already read from
					// the reader cannot be put back.
					this.SkipReturnPath(sr);
					while(sr.Peek() != -1)
					{		
						line = sr.ReadLine();
						// Dot-stuffing: ".x" is sent as "..x", so no message line can be read as
						// the end-of-data marker.
						if(line.StartsWith("."))
							line = "." + line;
						SendLine(line + StringLib.CRLF);
						// Refreshed after each line, so Block does not time out while a long
						// message is being sent.
						lastCommandTime = System.Environment.TickCount;
					}
					// Every line already ends in CRLF, so the terminator is the lone dot line.
					SendLine(".\r\n");
				}
				finally
				{
					// Closing the reader also closes the stream under it; the stream is closed
					// directly only if the reader was never created.
					if(sr != null)
						sr.Close();
					else if(fileStream != null)
						fileStream.Close();
				}
			}
			else
			{
				// Splitting on CRLF, LF or CR turns the text into lines, whichever line ends it uses.
				string[] emailLines = emailText.Split(new string[] {"\r\n", "\n", "\r"}, StringSplitOptions.None);
				// Starts after any Return-Path header, at the index SkipReturnPath returns.
				for(int i = SkipReturnPath(emailLines); i < emailLines.Length; i++)
				{
					if(emailLines[i].StartsWith("."))
						emailLines[i] = "." + emailLines[i];
					SendLine(emailLines[i] + StringLib.CRLF);
					lastCommandTime = System.Environment.TickCount;
				}
				SendLine(".\r\n");
			}
			lastCommandTime = System.Environment.TickCount;
		}

		private void SkipReturnPath(StreamReader sr)
		{
			if(sr.Peek() == -1)
				return;

			// A Return-Path line and its continuation lines, which start with a space or tab, are
			// skipped; the first line after them is sent.
			string line = sr.ReadLine();
			if(line.ToUpper().StartsWith("RETURN-PATH:"))
				while(sr.Peek() != -1)
				{
					line = sr.ReadLine();
					if(line.StartsWith(" ") == false && line.StartsWith("\t") == false)
					{
						break;
					}
				}
			this.SendLine(line + StringLib.CRLF);
		}

		/// <summary>
		/// Returns the index of the first line to send; for example, ["Return-Path: &lt;a@b&gt;", "
		/// x", "From: c"] gives 2. If the header is the whole message, it returns Length, so
		/// nothing is sent.
		/// </summary>
		private int SkipReturnPath(string[] emailLines)
		{
			int linePos = 0;

			if(emailLines.Length <= 0)
				return 0;
			if(emailLines[0].ToUpper().StartsWith("RETURN-PATH:") == false)
				return 0;

			while((linePos += 1) < emailLines.Length)
			{
				string line = emailLines[linePos];
				if(line.StartsWith(" ") == false && line.StartsWith("\t") == false)
				{
					break;
				}
			}

			return linePos;
		}
	}
}
