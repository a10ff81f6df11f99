/*
 * Tests the MIME layer without the mail store. It checks MimeReader parsing a file into a part
 * tree and feeding its bytes back, and MimeWriter writing the file out unchanged. It also checks
 * RFC2822Header lookup, unfolding and edits, MimeHeaderField parameters, RFC2822AddressLine turned
 * into IMAP address lists, and body line counts and sizes. Messages are written to temporary files
 * through Encoding.Default and deleted in finally blocks.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.Tests
{
	public class MimeTests
	{
		/// <summary>
		/// Each call gets its own GUID-named temp file; the caller has to delete it.
		/// </summary>
		private static string WriteFile(byte[] bytes)
		{
			string path = Path.Combine(Path.GetTempPath(), "mimetest_" + Guid.NewGuid().ToString("N") + ".eml");
			File.WriteAllBytes(path, bytes);
			return path;
		}

		private static string WriteFile(string text)
		{
			return WriteFile(Encoding.Default.GetBytes(text));
		}

		[Fact]
		public void ReadsMultipartMessageFromFile()
		{
			// The message folds the Subject and the boundary parameter onto continuation lines,
			// has a preamble before the first boundary, and nests a message/rfc822 part whose own
			// body is text/html.
			string text =
				"Return-Path: <sender@mimetest.local>\r\n" +
				"Received: from client.mimetest.local ([127.0.0.1]) by mail.mimetest.local with SMTP; Tue, 1 Jul 2003 10:52:37 +0200\r\n" +
				"From: \"Doe, John\" <john@mimetest.local>\r\n" +
				"Subject: a multipart\r\n\tmessage\r\n" +
				"MIME-Version: 1.0\r\n" +
				"Content-Type: multipart/mixed;\r\n\tboundary=\"outer\"\r\n" +
				"\r\n" +
				"preamble\r\n" +
				"--outer\r\n" +
				"Content-Type: text/plain; charset=iso-8859-1\r\n" +
				"\r\n" +
				"caf\u00e9 \u00ff\r\n" +
				"second line of the first part, long enough to need more than one 200 byte chunk of the feed.\r\n" +
				"--outer\r\n" +
				"Content-Type: message/rfc822\r\n" +
				"\r\n" +
				"Subject: inner\r\n" +
				"Content-Type: text/html\r\n" +
				"\r\n" +
				"<p>inner</p>\r\n" +
				"--outer--\r\n";
			byte[] bytes = Encoding.Default.GetBytes(text);
			string path = WriteFile(bytes);
			try
			{
				MimeReader reader = new MimeReader(path);
				// Unfolding turns CRLF followed by a tab into one space.
				Assert.Equal("a multipart message", reader.Header["subject"]);
				// ReturnPath comes without the angle brackets.
				Assert.Equal("sender@mimetest.local", reader.Header.ReturnPath);
				// Size is the file's byte count, not a character count.
				Assert.Equal(bytes.Length, reader.Size);

				// The linear list numbers parts depth-first: 0 for the outer multipart, 1 for the
				// text part, 2 for the message/rfc822 part and 3 for the html part inside it.
				ArrayList parts = MimePart.GetLinearPartList(reader.MainPart);
				string[] expected = { "0 multipart/mixed", "1 text/plain", "2 message/rfc822", "3 text/html" };
				Assert.Equal(expected.Length, parts.Count);
				for (int i = 0; i < parts.Count; i++)
				{
					MimePart p = (MimePart)parts[i];
					Assert.Equal(expected[i], p.PartID + " " + p.Header.ContentType + "/" + p.Header.ContentSubtype);
				}
				Assert.Equal(2, reader.MainPart.Parts.Count);
				// The html part is the only child of the rfc822 part, and it is the same object as
				// the one in the linear list.
				Assert.Same(parts[3], reader.MainPart.Parts[1].Parts[0]);

				// GetPart takes the depth-first PartID from the list above.
				MimePart textPart = reader.GetPart(1);
				Assert.Equal("iso-8859-1", textPart.Header["content-type"]["charset"]);
				// Header.Text includes the blank line that ends the header.
				Assert.Equal("Content-Type: text/plain; charset=iso-8859-1\r\n\r\n", textPart.Header.Text);
				Assert.Equal(2, textPart.BodyLineCount);
				// The headers of the embedded message belong to its child part, not to the rfc822
				// part itself.
				Assert.Equal("inner", reader.GetPart(2).Parts[0].Header["subject"].Value);

				MemoryStream fed = new MemoryStream();
				// FeedMessage pushes the file through the delegate in pieces; the concatenated
				// pieces must equal the original bytes.
				reader.FeedMessage(new MessageByteFeederDelegate(delegate(byte[] b) { fed.Write(b, 0, b.Length); }));
				Assert.Equal(bytes, fed.ToArray());

				fed.SetLength(0);
				reader.FeedMessagePart(new MessageByteFeederDelegate(delegate(byte[] b) { fed.Write(b, 0, b.Length); }), textPart.BodyStartFilePosition, textPart.BodySize);
				// The body stops before the CRLF that precedes "--outer", since that CRLF belongs
				// to the boundary.
				Assert.Equal("caf\u00e9 \u00ff\r\nsecond line of the first part, long enough to need more than one 200 byte chunk of the feed.", Encoding.Default.GetString(fed.ToArray()));

				// written back as it was read, in the same encoding and with one blank line
				new MimeWriter(path).Write(path + ".out");
				Assert.Equal(bytes, File.ReadAllBytes(path + ".out"));
			}
			finally
			{
				File.Delete(path);
				File.Delete(path + ".out");
			}
		}

		[Fact]
		public void HeaderFieldsFoldedMissingAndSet()
		{
			string text = "From: a@mimetest.local\r\nSubject: one\r\n two\r\nX-Empty:\r\n";
			RFC2822Header header = new RFC2822Header(text + "\r\nbody: not a field\r\n");
			// Parsing stops at the first empty line, so the "body:" line after it does not become
			// a field.
			Assert.Equal(new RFC2822Header(text).ToString(), header.ToString());
			Assert.Equal("one two", header["SUBJECT"]);
			Assert.Equal("", header["x-empty"]);
			// The indexer gives "" for a missing field, while GetField gives null.
			Assert.Equal("", header["cc"]);
			Assert.Null(header.GetField("cc"));
			Assert.Null(header.GetField("body"));

			RFC2822HeaderField subject = header.GetField("subject");
			header["subject"] = "new;\r\n\tfolded";
			header["Cc"] = "b@mimetest.local";
			// Setting an existing field keeps its object and its position in the header.
			Assert.Same(subject, header.GetField("Subject"));
			Assert.Equal("new; folded", header["subject"]);
			// The value is written as given, still folded. The empty X-Empty field gains a space
			// after its colon, the new Cc field is appended last, and the header ends with a blank
			// line.
			Assert.Equal("From: a@mimetest.local\r\nSubject: new;\r\n\tfolded\r\nX-Empty: \r\nCc: b@mimetest.local\r\n\r\n", header.ToString());
			string[] names = { "From", "Subject", "X-Empty", "Cc" };
			int n = 0;
			foreach (RFC2822HeaderField field in header.Fields)
				Assert.Equal(names[n++], field.Name);

			RFC2822Header empty = new RFC2822Header("");
			// An empty header serialises as only the terminating CRLF.
			Assert.Equal("\r\n", empty.ToString());
			Assert.Equal("", empty.ReturnPath);
			Assert.Equal("", empty.SendersIP);
			// The regex accepts any offset sign because FormatDate appends the local zone.
			Assert.Matches(@"^Tue, 1 Jul 2003 10:52:37 [+-]\d{4}$", RFC2822Formatter.FormatDate(new DateTime(2003, 7, 1, 10, 52, 37)));
		}

		[Fact]
		public void SendersIPComesFromTopReceivedLine()
		{
			// the client's HELO literal is not its address; the second Received line is older
			Assert.Equal("127.0.0.1", new RFC2822Header(
				"Received: from [10.1.1.1] ([127.0.0.1]) by mail.mimetest.local with SMTP; Tue, 1 Jul 2003 10:52:37 +0200\r\n" +
				"Received: from other ([10.2.2.2]) by relay\r\n").SendersIP);
			// The bracketed address may sit on a folded continuation line.
			Assert.Equal("192.0.2.7", new RFC2822Header("Received: from host.example (host.example\r\n [192.0.2.7]) by mx\r\n").SendersIP);
			// Without a bracketed address in Received the result is empty; brackets in other
			// fields are not used.
			Assert.Equal("", new RFC2822Header("Received: from host.example by mx\r\nX-Other: [10.3.3.3]\r\n").SendersIP);
		}

		[Fact]
		public void ParametersWithQuotesAndComments()
		{
			// The quoted boundary keeps its semicolon and its escaped quote.
			MimeHeaderField field = new MimeHeaderField("Content-Type", "multipart/mixed; boundary=\"a;b\\\"c\"; charset=x");
			Assert.Equal("multipart/mixed", field.PrimaryValue);
			Assert.Equal("a;b\"c", field["boundary"]);
			// Parameter names are matched without regard to case, and a missing one gives "".
			Assert.Equal("x", field["CHARSET"]);
			Assert.Equal("", field["name"]);

			// Comments are skipped even when nested.
			Assert.Equal("x", new MimeHeaderField("Content-Type", "text/plain (a (nested) comment);charset=x")["charset"]);
			// an unterminated quote runs to the end of the value (and must not loop)
			Assert.Equal("", new MimeHeaderField("Content-Type", "text/plain; name=\"unterminated; charset=y")["charset"]);

			// Each value is malformed or incomplete: a trailing ';', a comment, spaces around '/',
			// a missing subtype, or empty. Each must still end up as text/plain, using the
			// defaults passed to the constructor where parts are missing.
			string[] values = { "text/plain;", "text/plain (comment); charset=x", " text / plain ", "text", "" };
			foreach (string value in values)
			{
				string headerText = "Content-Type: " + value + "\r\n\r\n";
				MimeHeader header = new MimeHeader(ref headerText, "text", "plain");
				Assert.Equal("text/plain", header.ContentType + "/" + header.ContentSubtype);
			}
			// a header whose lines end with LF alone
			string lfText = "Content-Type: multipart/mixed;\n\tboundary=b\nX-Other: y\n\n";
			MimeHeader lf = new MimeHeader(ref lfText, "text", "plain");
			Assert.Equal("multipart/mixed", lf.ContentType + "/" + lf.ContentSubtype);
			Assert.Equal("b", lf["content-type"]["boundary"]);
			Assert.Equal("y", lf["x-other"].Value);
			// No Content-Type field here, so the type falls back to the message/rfc822 defaults
			// passed in.
			string digestText = "X-Other: y\r\n\r\n";
			MimeHeader digest = new MimeHeader(ref digestText, "message", "rfc822");
			Assert.Equal("message/rfc822", digest.ContentType + "/" + digest.ContentSubtype);
			// A lookup whose name ends with a colon still finds the field.
			Assert.Equal("y", digest["x-other:"].Value);
		}

		[Fact]
		public void AddressLinesWithNamesQuotingAndGroups()
		{
			// Group members are listed flat and the empty group adds nothing. Comments are
			// dropped, and a quoted local part keeps its space. In the third address the
			// display-name words are joined, their quotes removed and the inner quote escaped
			// again.
			RFC2822Address[] a = new RFC2822AddressLine(
				"\"Doe, John\" <john@mimetest.local>, \"john doe\"@mimetest.local (a comment), " +
				"team: Ann \"A\\\"nn\" <ann@mimetest.local>, b@mimetest.local;, undisclosed:;").Addresses;
			string[] expected = {
				"(\"Doe, John\" NIL \"john\" \"mimetest.local\")",
				"(NIL NIL \"john doe\" \"mimetest.local\")",
				"(\"Ann A\\\"nn\" NIL \"ann\" \"mimetest.local\")",
				"(NIL NIL \"b\" \"mimetest.local\")" };
			Assert.Equal(expected.Length, a.Length);
			for (int i = 0; i < a.Length; i++)
				Assert.Equal(expected[i], a[i].ToParenthesizedList());
			Assert.Equal("john", a[0].localPart);
			Assert.Equal("mimetest.local", a[0].domain);

			// An empty address "<>" still yields one entry, printed as NIL.
			Assert.Equal("NIL", new RFC2822AddressLine("<>").Addresses[0].ToParenthesizedList());
			Assert.Empty(new RFC2822AddressLine("").Addresses);
		}

		[Fact]
		public void LongLineWithoutLineFeed()
		{
			// a body of many 500-byte chunks with no LF, parsed without running out of stack
			byte[] bytes = Encoding.Default.GetBytes("Subject: x\r\n\r\n" + new string('a', 50000000));
			string path = WriteFile(bytes);
			try
			{
				MimeReader reader = new MimeReader(path);
				// Size covers the header plus the 50,000,000-byte body, which with no LF at all
				// counts as one line.
				Assert.Equal(bytes.Length, reader.MainPart.Size);
				Assert.Equal(1, reader.MainPart.BodyLineCount);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void LineCountsForCrlfTerminatedBody()
		{
			// The same body with and without a final CRLF.
			string[] texts = { "Subject: x\r\n\r\nline1\r\nline2\r\n", "Subject: x\r\n\r\nline1\r\nline2" };
			foreach (string text in texts)
			{
				string path = WriteFile(text);
				try
				{
					MimeReader reader = new MimeReader(path);
					Assert.Equal(2, reader.MainPart.BodyLineCount);
					// The four lines are the Subject line, the blank line and the two body lines.
					Assert.Equal(4, reader.MainPart.LineCount);
					Assert.Equal(text.Length, reader.MainPart.Size);
					// Extraction ends with CRLF even for the text whose last line has none.
					Assert.Equal("line1\r\nline2\r\n", reader.ExtractPart(reader.MainPart));
				}
				finally
				{
					File.Delete(path);
				}
			}
		}
	}
}
