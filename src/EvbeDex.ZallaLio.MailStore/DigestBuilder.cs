using System;
using System.Text;
using System.IO;
using System.Collections;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Builds a MIME digest message out of several stored messages.
	/// </summary>
	public class DigestBuilder
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DigestBuilder"/> class.
		/// </summary>
		/// <param name="textOnly">if set to <c>true</c> [text only].</param>
		public DigestBuilder(bool textOnly)
		{
			this.textOnly = textOnly;
		}

		/// <summary>
		/// The header
		/// </summary>
		public RFC2822Header header = new RFC2822Header("");
		
		/// <summary>
		/// The message list
		/// </summary>
		private ArrayList messageList = new ArrayList();


		private string headerText = "";
		private string footerText = "";
		private string separator = "";
		private string boundary = "";
		private bool textOnly = false;

		/// <summary>
		/// Sets the header text.
		/// </summary>
		/// <value>The header text.</value>
		public string HeaderText
		{
			set
			{
				headerText = value;
			}
		}

		/// <summary>
		/// Sets the footer text.
		/// </summary>
		/// <value>The footer text.</value>
		public string FooterText
		{
			set
			{
				footerText = value;
			}
		}

		/// <summary>
		/// Sets the separator.
		/// </summary>
		/// <value>The separator.</value>
		public string Separator
		{
			set
			{
				separator = value;
			}
		}

		/// <summary>
		/// Gets the boundary.
		/// </summary>
		/// <value>The boundary.</value>
		private string Boundary
		{
			get
			{
				// The boundary is created once on first use and reused, so every delimiter written
				// by one Write call matches the one declared in the Content-Type header.
				if (boundary.Length == 0)
					boundary = String.Format("----SM_{0}", System.Guid.NewGuid().ToString());
				return boundary;
			}
		}

		/// <summary>
		/// Adds the message.
		/// </summary>
		/// <param name="message">The message.</param>
		public void AddMessage(MimeReader message)
		{
			messageList.Add(message);
		}

		/// <summary>
		/// Writes the specified file path.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="header">The header.</param>
		public void Write(string filePath, RFC2822Header header)
		{
			// Messages are written in the order they were added.
			MimeReader[] messages = (MimeReader[])messageList.ToArray(typeof(MimeReader));
			string line;
			StreamReader sr = null;
			StreamWriter sw = null;
			int lineCount = 0;
			MimePart[] parts = null;
			bool messageWritten = false;

			using (sw = new StreamWriter(filePath, false, System.Text.Encoding.Default))
			{
				sw.NewLine = "\r\n";
				// Build Header
				header["MIME-Version"] = "1.0";
				header["Content-Type"] = String.Format("multipart/mixed;\r\n\tcharset={0};\r\n\tboundary={1}", System.Text.Encoding.Default.HeaderName, Boundary);
				header["Date"] = RFC2822Formatter.FormatDate(System.DateTime.Now);

				// Output header
				sw.Write(header.ToString());
				sw.Write("This is a multi-part message in MIME format.\r\n");

				if (headerText.Length > 0)
				{
					sw.Write("\r\n--{0}\r\nContent-Type: text/plain; charset=\"us-ascii\"\r\nContent-Transfer-Encoding: 7bit\r\n\r\n", Boundary);
					sw.Write(String.Format("{0}\r\n", headerText));
				}
				
				// Add Messages
				for (int i = 0; i < messages.Length; i++)
				{
					if (textOnly)
						parts = GetMessageTextParts(messages[i]);
					else
						parts = new MimePart[]{messages[i].MainPart};
					// A message with no text parts is skipped entirely, with no separator and no
					// summary part written for it.
					if (parts.Length == 0)
						continue;
					// The separator goes between written messages only, never before the first one
					// written.
					if (messageWritten && (separator.Length > 0))
					{
						sw.Write("\r\n--{0}\r\nContent-Type: text/plain; charset=\"us-ascii\"\r\nContent-Transfer-Encoding: 7bit\r\n\r\n", Boundary);
						sw.Write(String.Format("{0}\r\n", separator));
					}
					messageWritten = true;
					sw.Write("\r\n--{0}\r\nContent-Type: text/plain; charset=\"us-ascii\"\r\nContent-Transfer-Encoding: 7bit\r\n\r\n", Boundary);
					sw.Write(String.Format("From: {0}\r\nDate: {1}\r\nSubject: {2}\r\n",
						messages[i].Header["from"], messages[i].Header["date"], messages[i].Header["subject"]));
					try
					{
						for (int x = 0; x < parts.Length; x++)
						{
							sw.Write("\r\n--{0}\r\n", Boundary);
							sw.Write(parts[x].Header.Text);
							sw.Write("\r\n");
							try
							{
								// The source file is reopened for every part; each part is read
								// from its own body start offset.
								using (sr = new StreamReader(messages[i].FilePath, Encoding.Default))
								{
									sr.BaseStream.Seek(parts[x].BodyStartFilePosition, SeekOrigin.Begin);
									line = sr.ReadLine();
									lineCount = 0;
									// Copies at most LineCount lines of the part body and stops
									// early at end of file; the post-increment checks the count
									// before it is raised.
									while (line != null && lineCount++ < parts[x].LineCount)
									{
										sw.WriteLine(line);
										line = sr.ReadLine();
									}
								}
							}
							catch
							{
							}
						}
					}
					catch
					{
					}
				}

				if (footerText.Length > 0)
				{
					sw.Write("\r\n--{0}\r\nContent-Type: text/plain; charset=\"us-ascii\"\r\nContent-Transfer-Encoding: 7bit\r\n\r\n", Boundary);
					sw.Write(String.Format("{0}\r\n", footerText));
				}
				// Closing delimiter with trailing dashes ends the multipart body; it is written
				// even when no message produced output.
				sw.Write("\r\n--{0}--\r\n", Boundary);
			}
		}

		/// <summary>
		/// Gets the message text parts.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <returns></returns>
		private MimePart[] GetMessageTextParts(MimeReader message)
		{
			ArrayList partList = new ArrayList();
			GetTextParts(partList, message.MainPart);
			return (MimePart[])partList.ToArray(typeof(MimePart));
		}

		/// <summary>
		/// Gets the text parts.
		/// </summary>
		/// <param name="partList">The part list.</param>
		/// <param name="mimePart">The mime part.</param>
		private void GetTextParts(ArrayList partList, MimePart mimePart)
		{
			// Mixed containers are searched recursively, but an alternative container is kept
			// whole so all of its renderings stay together; other multipart types and non-text
			// leaves are dropped.
			if (mimePart.Header.ContentType.ToLower() == "multipart")
			{
				if (mimePart.Header.ContentSubtype.ToLower() == "mixed")
				{
					foreach (MimePart subPart in mimePart.Parts)
						GetTextParts(partList, subPart);
				}
				else if (mimePart.Header.ContentSubtype.ToLower() == "alternative")
					partList.Add(mimePart);
			}
			else if (mimePart.Header.ContentType.ToLower() == "text")
				partList.Add(mimePart);
		}
	}
}
