using System;
using System.Collections;
using System.Text;

using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.MailStore
{
	public class ImapHelper
	{
		public static int GetParenthesizedListEndIndex(string text, int startIndex)
		{
			// The check for the opening paren comes first. The returned index is the paren that
			// brings the depth back to zero, so nested lists are skipped over. Returns -1 if the
			// list is never closed.
			if (text[startIndex] != ImapConstants.StartParen)
			{
				throw new Exception("startIndex does not reference the start of a parenthesized list in the text string.");
			}

			int parenCount = 0;
			for (int i = startIndex; i < text.Length; i++)
			{
				if (text[i] == ImapConstants.StartParen)
				{
					parenCount++;
				}
				else if (text[i] == ImapConstants.EndParen)
				{
					parenCount--;
					if (parenCount == 0)
					{
						return i;
					}
				}
			}
			return -1;
		}

		public static int GetSquareBracketEndIndex(string text, int startIndex)
		{
			if (text[startIndex] != ImapConstants.StartSquare)
			{
				throw new Exception("startIndex does not reference a left square bracket.");
			}
			// This is the first closing bracket after the start. Nested brackets are not counted.
			return text.IndexOf(ImapConstants.EndSquare, startIndex);
		}

		public static string WrapInLiteral(string text)
		{
			// An IMAP literal is "{length}" followed by CRLF and then the text. The length counts
			// the bytes the text takes in Encoding.Default, the encoding it is sent in.
			return String.Format("{{{0}}}\r\n{1}", Encoding.Default.GetByteCount(text), text);
		}
	}

	public class FetchResponseBuilder
	{
		private StringBuilder sb = new StringBuilder();
		private int currentLineLength = 0;
		private bool isFirstDataItem = true;

		public FetchResponseBuilder(int messageNumber)
		{
			sb.AppendFormat("* {0} FETCH (", messageNumber);
			// This is the length of "* n FETCH (": the message number's digits plus 10 fixed
			// characters. For example, message 42 gives 12.
			currentLineLength = messageNumber.ToString().Length + 10;
		}

		public void Add(string dataItem, ref string dataValue)
		{
			bool wrapToNewLine = false;
			if (dataValue.IndexOf("\r\n") == -1) // Not a literal
			{
			}
			if (!isFirstDataItem)
				sb.Append(" ");
			else
				isFirstDataItem = false;

			sb.AppendFormat("{0} {1}", dataItem, dataValue);
			if (wrapToNewLine)
				sb.Append("\r\n");
		}

		public override string ToString()
		{
			string rval = sb.Append(")").ToString();
			// When no data item was added, the response ends "FETCH ()", and an empty string is
			// returned so that nothing is sent.
			return rval.EndsWith("()") ? "" : rval;
		}
	}

	public class ParenthesizedListBuilder
	{
		private StringBuilder sb;
		private bool firstItem = true;
		private int currentDepth = 0;

		/// <summary>
		/// Creates a new ParenthesizedListBuilder
		/// </summary>
		public ParenthesizedListBuilder()
		{
			sb = new StringBuilder();
			sb.Append(ImapConstants.StartParen);
			currentDepth++;
		}

		/// <summary>
		/// Creates a new ParenthesizedListBuilder with an initial buffer size
		/// </summary>
		public ParenthesizedListBuilder(int initialBufferSize)
		{
			sb = new StringBuilder(initialBufferSize);
			sb.Append(ImapConstants.StartParen);
			currentDepth++;
		}

		/// <summary>
		/// Returns the current list, properly closed.  This method will close any lists
		/// currently left open.
		/// </summary>
		public override string ToString()
		{
			if (currentDepth > 0)
				this.Close();
			return sb.ToString();
		}


		/// <summary>
		/// Adds an ArrayList of items to the list.
		/// </summary>
		public void AddGroup(ArrayList items)
		{
			foreach (string item in items)
			{
				AddItem(item);
			}
		}

		/// <summary>
		/// Adds an item to the current list.
		/// </summary>
		public void AddItem(string item)
		{
			CheckIfFirstItem();
			sb.Append(item);
		}

		/// <summary>
		/// Indicates to the ListBuilder that you are beginning a new nested list.
		/// </summary>
		public void StartNewList()
		{
			// The separator is written before the nested list's opening paren, and firstItem is
			// then reset so the list's first item has no leading space.
			CheckIfFirstItem();
			currentDepth++;
			firstItem = true;
			sb.Append(ImapConstants.StartParen);
		}

		/// <summary>
		/// Closes all remaining lists, adding the end parens as necessary.
		/// </summary>
		public void Close()
		{
			// This closes every open level, including the outer one opened by the constructor.
			// After it runs, currentDepth is -1, so ToString will not add another paren.
			while (currentDepth-- > 0)
				sb.Append(ImapConstants.EndParen);
		}

		/// <summary>
		/// Closes a single list--used when you have indicated you are beginning a new nested list.
		/// </summary>
		public void CloseList()
		{
			// This closes one nested level. If it is called once more than StartNewList, it closes
			// the outer list early.
			if (currentDepth-- > 0)
				sb.Append(ImapConstants.EndParen);
		}

		private void CheckIfFirstItem()
		{
			if (!firstItem)
				sb.Append(" ");
			else
				firstItem = false;
		}
	}

	public class ImapMessageWrapper
	{
		private MessageByteFeederDelegate byteFeeder = null;
		private MailMessage message = null;
		private string internalDateStr = "";
		private string InternalDateStr
		{
			get
			{
				// The value is built once and cached on first use, in IMAP's date-time form
				// "dd-MMM-yyyy HH:mm:ss +hhmm". The offset comes from the server's current local
				// zone, not from the zone the message was stored in; UTC−03:30 gives "-0330".
				if (internalDateStr == "")
				{
					TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
					string utcOffsetStr = String.Format("{0}{1:d2}{2:d2}", utcOffset < TimeSpan.Zero ? "-" : "+", Math.Abs(utcOffset.Hours), Math.Abs(utcOffset.Minutes));
					internalDateStr = String.Format("{0} {1}", message.InternalDate.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), utcOffsetStr);
				}
				return internalDateStr;
			}
		}

		public ImapMessageWrapper(MailMessage message, MessageByteFeederDelegate byteFeeder)
		{
			this.message = message;
			this.byteFeeder = byteFeeder;
		}

		public void ByteFeeder(byte[] bytes)
		{
			byteFeeder.Invoke(bytes);
		}

		public void GetPart(string partItem)
		{
			bool isPeek = false;
			int peekIndex = 0;

			// RFC822.PEEK is mapped to BODY.PEEK[] first, so the generic .PEEK stripping below
			// sees the usual form. Without this, it would become "RFC822" and hit that case
			// instead.
			if (partItem.ToUpper() == "RFC822.PEEK") partItem = "BODY.PEEK[]";
			peekIndex = partItem.ToUpper().IndexOf(".PEEK");
			if (peekIndex != -1)
			{
				isPeek = true;
				// ".PEEK" is 5 characters long. Cutting it out turns "BODY.PEEK[1]" into
				// "BODY[1]", so every later match and the echoed response item never carry .PEEK.
				// isPeek is what keeps \Seen from being set.
				partItem = partItem.Substring(0, peekIndex) + partItem.Substring(peekIndex + 5);
			}

			string originalPartItem = partItem;
			string partValue = "";
			partItem = partItem.Trim().ToUpper();
			// Any fetch clears \Recent, and this happens before the FLAGS case runs. So FLAGS
			// never reports \RECENT for a message fetched through this method.
			message.Flags.isRecent = false;
			ParenthesizedListBuilder plb;

			switch (partItem)
			{
				case ImapKeywords.BODYSTRUCTURE:
					partValue = String.Format("BODYSTRUCTURE {0}", GetBodyStructure(message.MainPart));
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					break;
				case "BODY[]":
					// The literal count is the stored message Size. FeedMessage must send exactly
					// that many bytes, or the client's parse of the response goes out of step.
					partValue = String.Format("{0} {{{1}}}\r\n", originalPartItem, message.Size);
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					message.FeedMessage(new MessageByteFeederDelegate(ByteFeeder));
					if (!isPeek)
						message.Flags.isSeen = true;
					break;
				case ImapKeywords.BODY:
					partValue = String.Format("BODY {0}", GetBody(message.MainPart));
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					break;
				case ImapKeywords.ENVELOPE:
					GetEnvelope(message.Header, out partValue);
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					break;
				case ImapKeywords.RFC822:
					// When peeking, the response names the item BODY[] instead of RFC822.
					if (isPeek) originalPartItem = "BODY[]";
					partValue = String.Format("{0} {{{1}}}\r\n", originalPartItem, message.Size);
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					message.FeedMessage(new MessageByteFeederDelegate(ByteFeeder));
					if (!isPeek)
						message.Flags.isSeen = true;
					break;
				case "RFC822.HEADER":
					partValue = String.Format("{0} {1}", originalPartItem, ImapHelper.WrapInLiteral(message.Header.ToString()));
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					break;
				case "RFC822.SIZE":
					partValue = String.Format("{0} {1}", originalPartItem, message.Size);
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					break;
				case "RFC822.TEXT":
					FeedFileRange(originalPartItem, message.MainPart.BodyStartFilePosition, message.MainPart.BodySize);
					if (!isPeek)
						message.Flags.isSeen = true;
					break;
				case ImapKeywords.FLAGS:
					plb = new ParenthesizedListBuilder();
					if (message.Flags.isDeleted) plb.AddItem("\\DELETED");
					if (message.Flags.isSeen) plb.AddItem("\\SEEN");
					if (message.Flags.isAnswered) plb.AddItem("\\ANSWERED");
					if (message.Flags.isFlagged) plb.AddItem("\\FLAGGED");
					if (message.Flags.isDraft) plb.AddItem("\\DRAFT");
					if (message.Flags.isRecent) plb.AddItem("\\RECENT");
					partValue = String.Format("{0} {1}", originalPartItem, plb.ToString());
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					break;
				case ImapKeywords.INTERNALDATE:
					partValue = String.Format("INTERNALDATE \"{0}\"", this.InternalDateStr);
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					break;
				case ImapKeywords.UID:
					partValue = String.Format("{0} {1}", originalPartItem, message.Uid);
					byteFeeder.Invoke(Encoding.Default.GetBytes(partValue));
					break;
				default:
					// Every item not listed above is treated as a body section and marks the
					// message seen unless it is peeked. This covers header-only sections too.
					if (!isPeek)
						message.Flags.isSeen = true;
					this.GetComplexPart(partItem);
					break;
			}
		}

		private void GetEnvelope(RFC2822Header header, out string partValue)
		{
			const string pattern = @"ENVELOPE ({0} {1} {2} {3} {4} {5} {6} {7} {8} {9})";
			string date = header["date"],
				subject = this.QuoteWrap(header["subject"]),
				from = this.AddressWrap(header["from"]),
				sender = from,	 // Can't find a difference between sender and from, other than the field... Setting as from
				replyTo = this.AddressWrap(header["reply-to"]),
				to = this.AddressWrap(header["to"]),
				cc = this.AddressWrap(header["cc"]),
				bcc = this.AddressWrap(header["bcc"]),
				inReplyTo = header["in-reply-to"],
				messageID = header["message-id"];

			// When there is no Date header, the internal date is used so the envelope's date field
			// is never empty.
			if (date.Length == 0) date = InternalDateStr;
			date = QuoteWrap(date);

			// A missing Message-ID or In-Reply-To becomes NIL. The other envelope fields rely on
			// QuoteWrap and AddressWrap for their empty case.
			if (messageID.Length == 0) messageID = ImapKeywords.NIL;
			else messageID = QuoteWrap(messageID);
			if (inReplyTo.Length == 0) inReplyTo = ImapKeywords.NIL;
			else inReplyTo = QuoteWrap(inReplyTo);

			partValue = String.Format(pattern, date, subject, from, sender, replyTo, to, cc, bcc, inReplyTo, messageID);
		}

		private void GetComplexPart(string partItem)
		{
			StringBuilder sb = null;
			string headerText = "";

			if (partItem.StartsWith(ImapKeywords.BODY))
			{
				BodySection bs = ImapParser.ParseBodySection(partItem);
				switch (bs.sectionName)
				{
					case ImapKeywords.HEADER:
						headerText = message.Header.ToString();
						FeedText(bs, headerText);
						break;
					case "HEADER.FIELDS":
						sb = new StringBuilder();
						// Requested fields are written in the order they were asked for, and
						// fields that are missing are skipped. The blank line closes the header
						// block and is included in the literal length.
						foreach (string fieldName in bs.sectionArgs)
						{
							RFC2822HeaderField field = message.Header.GetField(fieldName);
							if (field != null)
								sb.AppendFormat("{0}\r\n", field.ToString());
						}
						sb.Append("\r\n");
						FeedText(bs, sb.ToString());
						break;
					case "HEADER.FIELDS.NOT":
						sb = new StringBuilder();
						bool isOnList = false;
						foreach (RFC2822HeaderField field in message.Header.Fields)
						{
							isOnList = false;
							for (int i = 0; i < bs.sectionArgs.Length; i++)
								if (bs.sectionArgs[i].ToUpper() == field.Name.ToUpper())
								{
									isOnList = true;
									break;
								}
							if (!isOnList)
								sb.AppendFormat("{0}\r\n", field.ToString());
						}
						sb.Append("\r\n");
						FeedText(bs, sb.ToString());
						break;
					case ImapKeywords.TEXT:
						FeedFileRange(bs, message.MainPart.BodyStartFilePosition, message.MainPart.BodySize);
						break;
					case ImapKeywords.MIME:
						FeedText(bs, message.MainPart.Header.Text);
						break;
					case "SUBSECTION":
						this.ExtractSubSection(partItem, bs);
						break;
				}
			}
		}

		private void ExtractSubSection(string partItem, BodySection bodySection)
		{
			MimePart mimePart = message.MainPart;
			string sectionArg;
			int partNumber;
			bool getHeader = false;
			bool getText = false;
			bool getMimeHeader = false;

			// Numeric arguments walk down the MIME tree using 1-based part numbers, so "2" selects
			// Parts[1]. The first argument that is not a number sets a HEADER, TEXT or MIME flag
			// and stops the walk. Any argument after it is ignored.
			foreach (string arg in bodySection.sectionArgs)
			{
				sectionArg = arg.Trim().ToUpper();
				try
				{
					// A failed conversion or an index out of range both land in the catch. So a
					// part number that does not exist is treated like a keyword: it matches no
					// case and ends the walk at the current part.
					partNumber = Convert.ToInt32(sectionArg);
					mimePart = mimePart.Parts[partNumber - 1];
				}
				catch
				{
					switch (sectionArg)
					{
						case ImapKeywords.HEADER:
							getHeader = true;
							break;
						case ImapKeywords.TEXT:
							getText = true;
							break;
						case ImapKeywords.MIME:
							getMimeHeader = true;
							break;
					}
					break;
				}
			}

			if (getHeader)
				GetMessagePartHeader(mimePart, bodySection);
			else if (getText)
				GetMessagePartText(mimePart, bodySection);
			else if (getMimeHeader)
				FeedText(bodySection, mimePart.Header.Text);
			// With no section numbers, the whole message is the target, so the range is measured
			// from the start of the message; otherwise from the start of the selected part's body.
			else if (bodySection.sectionArgs.Length == 0)
				FeedFileRange(bodySection, 0, message.Size);
			else
				FeedFileRange(bodySection, mimePart.BodyStartFilePosition, mimePart.BodySize);
		}

		/// <summary>
		/// The header of the message a message/rfc822 part holds (its only child); any other part
		/// gives its own header.
		/// </summary>
		private void GetMessagePartHeader(MimePart mimePart, BodySection bodySection)
		{
			if (mimePart.Header.ContentType.Trim().ToLower() == "message" &&
				mimePart.Header.ContentSubtype.Trim().ToLower() == "rfc822" && mimePart.Parts.Count > 0)
				mimePart = mimePart.Parts[0];
			FeedFileRange(bodySection, mimePart.HeaderStartFilePosition, mimePart.BodyStartFilePosition - mimePart.HeaderStartFilePosition);
		}

		private void GetMessagePartText(MimePart mimePart, BodySection bodySection)
		{
			if (mimePart.Header.ContentType.Trim().ToLower() == "message" &&
				mimePart.Header.ContentSubtype.Trim().ToLower() == "rfc822" && mimePart.Parts.Count > 0)
				mimePart = mimePart.Parts[0];
			FeedFileRange(bodySection, mimePart.BodyStartFilePosition, mimePart.BodySize);
		}

		/// <summary>
		/// Sends count bytes of the message file from start as the literal of responseItem.
		/// </summary>
		private void FeedFileRange(string responseItem, int start, int count)
		{
			byteFeeder.Invoke(Encoding.Default.GetBytes(String.Format("{0} {{{1}}}\r\n", responseItem, count)));
			message.FeedMessagePart(new MessageByteFeederDelegate(ByteFeeder), start, count);
		}

		/// <summary>
		/// Sends the bytes of the section from start, count long, that its &lt;offset.length&gt;
		/// range selects, as the literal of its response item.
		/// </summary>
		private void FeedFileRange(BodySection bodySection, int start, int count)
		{
			// A startOffset of -1 means no range was asked for, so counting begins at 0. The offset
			// is clamped to the section: with count 1000, offset 1200 and maxBytes 500 give offset
			// 1000 and length max(min(500, -200), 0) = 0.
			int offset = Math.Min(Math.Max(bodySection.startOffset, 0), count);
			FeedFileRange(bodySection.responseItem, start + offset, Math.Max(Math.Min(bodySection.maxBytes, count - offset), 0));
		}

		/// <summary>
		/// Sends text, encoded as it goes out so the literal counts bytes, cut to the section's
		/// &lt;offset.length&gt; range, as the literal of its response item.
		/// </summary>
		private void FeedText(BodySection bodySection, string text)
		{
			byte[] bytes = Encoding.Default.GetBytes(text);
			int offset = Math.Min(Math.Max(bodySection.startOffset, 0), bytes.Length);
			int count = Math.Max(Math.Min(bodySection.maxBytes, bytes.Length - offset), 0);
			byteFeeder.Invoke(Encoding.Default.GetBytes(String.Format("{0} {{{1}}}\r\n", bodySection.responseItem, count)));
			byte[] range = new byte[count];
			Array.Copy(bytes, offset, range, 0, count);
			byteFeeder.Invoke(range);
		}

		private string GetBody(MimePart mimePart)
		{
			ParenthesizedListBuilder plb = new ParenthesizedListBuilder();
			string contentType = RFC2822Helper.EnQuote(mimePart.Header.ContentType),
				contentSubtype = RFC2822Helper.EnQuote(mimePart.Header.ContentSubtype),
				contentTransferEncoding = "\"7bit\"",
				contentID = ImapKeywords.NIL,
				contentDescription = ImapKeywords.NIL;

			// A multipart gives only its children and its subtype. BODY leaves out the extension
			// data that BODYSTRUCTURE adds. The child lists run together with no space between
			// them, as in "(...)(...) "mixed"".
			if (contentType.ToUpper() == "\"MULTIPART\"") // Handle nested MIME parts
			{
				string children = "";
				for (int i = 0; i < mimePart.Parts.Count; i++)
					children += GetBody(mimePart.Parts[i]);
				plb.AddItem(children);
				plb.AddItem(contentSubtype);
				return plb.ToString();
			}
			else // Handle standard MIME part
			{
				ArrayList parameterValues = new ArrayList();
				MimeHeaderField field;
                MimeHeaderFieldParameter param;

				// Find the fields that we need
				MimeHeaderField contentTypeField = mimePart.Header["content-type"];
				MimeHeaderField contentTransferEncodingField = mimePart.Header["content-transfer-encoding"];
				MimeHeaderField contentDispositionField = mimePart.Header["content-disposition"];
				MimeHeaderField contentIDField = mimePart.Header["content-id"];
				MimeHeaderField contentDescriptionField = mimePart.Header["content-description"];

				// Fill in the body extension items that we can
				if (contentIDField != default(MimeHeaderField)) contentID = RFC2822Helper.EnQuote(contentIDField.PrimaryValue);
				if (contentDescriptionField != default(MimeHeaderField)) contentDescription = RFC2822Helper.EnQuote(contentDescriptionField.PrimaryValue);
				if (contentTransferEncodingField != default(MimeHeaderField)) contentTransferEncoding = RFC2822Helper.EnQuote(contentTransferEncodingField.PrimaryValue);

				// Get the parameter values of the Content-Type field and add them to the list
				field = contentTypeField;
				for (int j = 0; field != null && j < field.Parameters.Count; j++)
				{
					param = field.Parameters[j];
					parameterValues.Add(RFC2822Helper.EnQuote(param.Attribute));
					parameterValues.Add(RFC2822Helper.EnQuote(RFC2822Helper.DeQuote(param.Value)));
				}

				plb.AddItem(contentType);
				plb.AddItem(contentSubtype);

				// Only add the parameter values if we have one, otherwise use NIL or TEXT PLAIN (default 7-bit us-ascii)
				if (parameterValues.Count > 0)
				{
					plb.StartNewList();
					plb.AddGroup(parameterValues);
					plb.CloseList();
				}
				else if(contentType.ToUpper() == "\"TEXT\"" && contentSubtype.ToUpper() == "\"PLAIN\"")
				{
					plb.StartNewList();
					plb.AddItem("\"charset\"");
					plb.AddItem("\"us-ascii\"");
					plb.CloseList();
				}
				else plb.AddItem(ImapKeywords.NIL);

				plb.AddItem(contentID);
				plb.AddItem(contentDescription);
				plb.AddItem(contentTransferEncoding);
				plb.AddItem(mimePart.BodySize.ToString());
				
				// Only text parts carry a line count, which follows the size.
				if (contentType.ToUpper() == "\"TEXT\"")
					plb.AddItem(mimePart.BodyLineCount.ToString());

				return plb.ToString();
			}
		}

		private string GetBodyStructure(MimePart mimePart)
		{
			ParenthesizedListBuilder plb = new ParenthesizedListBuilder();
			string contentType = RFC2822Helper.EnQuote(mimePart.Header.ContentType),
				contentSubtype = RFC2822Helper.EnQuote(mimePart.Header.ContentSubtype),
				contentTransferEncoding = "\"7bit\"",
				contentID = ImapKeywords.NIL,
				contentDescription = ImapKeywords.NIL;

			if (contentType.ToUpper() == "\"MULTIPART\"") // Handle nested MIME parts
			{
				for (int i = 0; i < mimePart.Parts.Count; i++)
					plb.AddItem(GetBodyStructure(mimePart.Parts[i]));
				plb.AddItem(contentSubtype);
				plb.StartNewList();
				plb.AddItem("\"boundary\"");
				plb.AddItem(RFC2822Helper.EnQuote(mimePart.Header["content-type"]["boundary"]));
				plb.CloseList();
				plb.AddItem(ImapKeywords.NIL);
				plb.AddItem(ImapKeywords.NIL);
				// Removing the space between sibling lists makes the child body structures of a
				// multipart run together, as in "(...)(...) "mixed"". This also touches any ") ("
				// that appears inside a quoted value.
				return plb.ToString().Replace(") (", ")(");
			}
			else // Handle standard MIME part
			{
				ArrayList parameterValues = new ArrayList();
				MimeHeaderField field;
                MimeHeaderFieldParameter param;

				// Find the fields that we need
				MimeHeaderField contentTypeField = mimePart.Header["content-type"];
				MimeHeaderField contentTransferEncodingField = mimePart.Header["content-transfer-encoding"];
				MimeHeaderField contentDispositionField = mimePart.Header["content-disposition"];
				MimeHeaderField contentIDField = mimePart.Header["content-id"];
				MimeHeaderField contentDescriptionField = mimePart.Header["content-description"];

				// Fill in the body extension items that we can
				if (contentIDField != default(MimeHeaderField)) contentID = RFC2822Helper.EnQuote(contentIDField.PrimaryValue);
				if (contentDescriptionField != default(MimeHeaderField)) contentDescription = RFC2822Helper.EnQuote(contentDescriptionField.PrimaryValue);
				if (contentTransferEncodingField != default(MimeHeaderField)) contentTransferEncoding = RFC2822Helper.EnQuote(contentTransferEncodingField.PrimaryValue);

				// Get the parameter values of the Content-Type field and add them to the list
				field = contentTypeField;
				for (int j = 0; field != null && j < field.Parameters.Count; j++)
				{
					param = field.Parameters[j];
					parameterValues.Add(RFC2822Helper.EnQuote(param.Attribute));
					parameterValues.Add(RFC2822Helper.EnQuote(RFC2822Helper.DeQuote(param.Value)));
				}

				plb.AddItem(contentType);
				plb.AddItem(contentSubtype);

				// Only add the parameter values if we have one, otherwise use NIL or TEXT PLAIN (default 7-bit us-ascii)
				if (parameterValues.Count > 0)
				{
					plb.StartNewList();
					plb.AddGroup(parameterValues);
					plb.CloseList();
				}
				else if(contentType.ToUpper() == "\"TEXT\"" && contentSubtype.ToUpper() == "\"PLAIN\"")
				{
					plb.StartNewList();
					plb.AddItem("\"charset\"");
					plb.AddItem("\"us-ascii\"");
					plb.CloseList();
				}
				else plb.AddItem(ImapKeywords.NIL);

				plb.AddItem(contentID);
				plb.AddItem(contentDescription);
				plb.AddItem(contentTransferEncoding);
				plb.AddItem(mimePart.BodySize.ToString());

				if (contentType.ToUpper() == "\"TEXT\"")
					plb.AddItem(mimePart.BodyLineCount.ToString());

				// Extra fields -- Here we will only fill in the MD5 field, which is NIL by default
				plb.AddItem(ImapKeywords.NIL);
				plb.AddItem(ImapKeywords.NIL);
				plb.AddItem(ImapKeywords.NIL);

				return plb.ToString();
			}
		}

		private string QuoteWrap(string text)
		{
			return RFC2822Helper.EnQuote(text);
		}

		private string AddressWrap(string address)
		{
			RFC2822AddressLine line = new RFC2822AddressLine(address);
			// A line whose only address renders as NIL is treated the same as an empty line, so
			// the field is sent as a bare NIL instead of "(NIL)".
			if (line.Addresses.Length == 0 || (line.Addresses.Length == 1 && line.Addresses[0].ToParenthesizedList() == ImapKeywords.NIL))
				return ImapKeywords.NIL;
			else
			{
				// The address structures run together with no space between them, as in
				// "((...)(...))".
				ParenthesizedListBuilder plb = new ParenthesizedListBuilder();
				string addresses = "";
				foreach (RFC2822Address partAddress in line.Addresses)
					addresses += partAddress.ToParenthesizedList();
				plb.AddItem(addresses);
				plb.Close();
				return plb.ToString();
			}
		}
	}

	public class BodySection
	{
		public string sectionName = "";
		public string responseItem = "";
		public string[] sectionArgs = new string[] { };
		/// <summary>
		/// -1 means no partial range was asked for, and int.MaxValue means there is no length
		/// limit.
		/// </summary>
		public int startOffset = -1;
		public int maxBytes = int.MaxValue;
	}
}
