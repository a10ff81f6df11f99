/*
 * Builds delivery-failure notices and queues them as new spool messages addressed to the failed
 * message's return path. Bounce lists each failed recipient with its reason, while BounceVirus
 * reports a virus. Both quote the original header and up to 20 body lines through
 * GetHeaderAndLines. Each notice is a pair of spool files sharing one unique name from the shared
 * Mailman: the .eml body is written first, then the .hdr file. The static constructor fixes the
 * host name used in every generated Message-ID.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Principal;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Utility;
using SmtpStatusCode = EvbeDex.ZallaLio.SmartMailSocketLib.Commands.SmtpStatusCode;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.RelayServer {
	public class Bouncer {
		/// <summary>
		/// Header-file template whose only placeholder receives the bounce recipient, which is the
		/// return path of the failed message.
		/// </summary>
		static string bounceHdr = "Written\r\n\r\n{0}\r\n";
		/// <summary>
		/// Placeholders are {0} Message-ID, {1} recipient, {2} RFC 2822 date, {3} the
		/// failed-recipient block built in Bounce and {4} the quoted text from GetHeaderAndLines.
		/// </summary>
		static string bounceMessage = "Message-ID: {0}\r\nFrom: \"System Administrator\"\r\nTo: {1}\r\n"+
			"Date: {2}\r\nSubject: Delivery Failure\r\n\r\n\r\n"+
			"Could not deliver message to the following recipient(s):\r\n\r\n{3}\r\n"+
			"   -- The header and top 20 lines of the message follows --\r\n\r\n{4}\r\n";

		/// <summary>
		/// Same layout as bounceMessage but without the recipient block, so the quoted text moves
		/// to {3}.
		/// </summary>
		static string virusMessage = "Message-ID: {0}\r\nFrom: \"System Administrator\"\r\nTo: {1}\r\n"+
			"Date: {2}\r\nSubject: Delivery Failure\r\n\r\n\r\n"+
			"Could not deliver your message because it contains a virus.\r\n\r\n"+
			"   -- The header and top 20 lines of the message follows --\r\n\r\n{3}\r\n";

		static Mailman mailman;
		static string machineName;

		static Bouncer() {
			mailman = Mailman.Get();
			machineName = "";

			string identityName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
			if (identityName.IndexOf("\\") != -1) {
				machineName = mailman.settings.hostName;
			}
			else {
				machineName = identityName ;
			}
		}

		public Bouncer() {}

		public static void Bounce(string spoolPath, SpoolMessage spoolMessage, ArrayList resultList) {
			StringBuilder sbrecips = new StringBuilder();
			StringBuilder sb;
			// Built from the clock's tick count and the machine name; for example, ticks 12345 and
			// host mail give <12345@mail>.
			string msgId = string.Format("<{0}@{1}>", DateTime.Now.Ticks.ToString(), machineName);

			
			string date = RFC2822Formatter.FormatDate(DateTime.Now) ;
			string inputText, message;

			// One name serves both files, so the .hdr and .eml files pair up by their shared stem.
			string filename = mailman.GetUniqueSpoolFileName();
			string bounceHeaderFilePath, bounceMessagePath;
			string from = spoolMessage.HeaderFile.ReturnPath;
			string errorReason;

			// The empty catch below swallows every exception, so callers cannot tell whether a
			// bounce was queued.
			try {
				bounceHeaderFilePath = string.Format("{0}.hdr", Path.Combine(spoolPath, filename));
				bounceMessagePath = string.Format("{0}.eml", Path.Combine(spoolPath, filename));

				GetHeaderAndLines(spoolMessage, out inputText);

				// Every element must be a RemoteDeliveryRecipientResult, because another type
				// throws inside the try and no bounce is written. For code 550 with text User
				// unknown, the reason becomes Remote host said: 550 User unknown.
				foreach (RemoteDeliveryRecipientResult recipientResult in resultList) {
					errorReason = "";
					// Codes of 400 and above carry the remote host's status with its text; below
					// that only non-empty text is reported, otherwise just the address is listed.
					if (recipientResult.result.errorCode >= 400)
						errorReason = string.Format("Remote host said: {0} {1}", recipientResult.result.errorCode.ToString(), recipientResult.result.errorText);
					else if (recipientResult.result.errorText.Trim().Length > 0)
						errorReason = recipientResult.result.errorText;

					sbrecips.AppendFormat("Failed Recipient: {0}\r\n", recipientResult.recipient.RecipientAddress);
					if (errorReason.Length > 0)
						sbrecips.AppendFormat("Reason: {0}\r\n", errorReason);
				}
			
				sb = new StringBuilder();
				sb.AppendFormat(bounceMessage, msgId, from, date, sbrecips.ToString(), inputText);
				message = sb.ToString();

				// The message body is written before its .hdr file, which holds the return path as
				// the bounce recipient.
				SpoolMessage.WriteToSpool(bounceMessagePath, ref message);
				message = string.Format(bounceHdr, from);
				SpoolMessage.WriteToSpool(bounceHeaderFilePath, ref message);

			}
			catch {
			}
		}

		public static void BounceVirus(string spoolPath, SpoolMessage spoolMessage, string messageQuarentinePath) {
			StringBuilder sb;
			string msgId = string.Format("<{0}@{1}>", DateTime.Now.Ticks.ToString(), machineName);
			string date = RFC2822Formatter.FormatDate(DateTime.Now) ;
			string inputText, message;

			string filename = mailman.GetUniqueSpoolFileName();
			string bounceHeaderFilePath, bounceMessagePath;
			string from = spoolMessage.HeaderFile.ReturnPath;

			try {
				bounceHeaderFilePath = string.Format("{0}.hdr", Path.Combine(spoolPath, filename));
				bounceMessagePath = string.Format("{0}.eml", Path.Combine(spoolPath, filename));
			
				// Quotes the file at the quarantine path rather than the spool message's own file.
				GetHeaderAndLines(messageQuarentinePath, out inputText);

				sb = new StringBuilder();
				sb.AppendFormat(virusMessage, msgId, from, date, inputText);
				message = sb.ToString();

				SpoolMessage.WriteToSpool(bounceMessagePath, ref message);
				message = string.Format(bounceHdr, from);
				SpoolMessage.WriteToSpool(bounceHeaderFilePath, ref message);

			}
			catch {
			}
		}

		/// <summary>
		/// Reads the whole file even after the 20 body lines are taken. If the file has no blank
		/// line, everything after the skipped lines is copied. If it holds only Return-Path lines,
		/// the text is empty.
		/// </summary>
		private static void GetHeaderAndLines(string emailFilePath, out string text) {
			bool isCopying = false;
			bool pastEoh = false;
			int lineCount =0;
			StringBuilder sb = new StringBuilder();

			// Read with the system default code page, so non-ASCII bytes in the quoted text depend
			// on the server's locale.
			using (StreamReader sr = new StreamReader(emailFilePath, Encoding.Default)) {
				string line = sr.ReadLine();

				while (line != null) {
					// Leading Return-Path lines and their tab- or space-indented continuation
					// lines are dropped; copying starts at the first other unfolded line.
					if (!isCopying && line.ToLower().IndexOf("return-path") == -1)
						if (!line.StartsWith("\t") && !line.StartsWith(" "))
							isCopying = true;

					if (isCopying) {
						if (!pastEoh) {
							sb.AppendFormat("{0}\r\n", line);
							// The first blank line after copying begins ends the header; it is
							// kept, and up to 20 body lines follow it.
							if (line.Trim().Length == 0)
								pastEoh = true;
						}
						else if (++lineCount <= 20)
							sb.AppendFormat("{0}\r\n", line);
					}
						
					line = sr.ReadLine();
				}
			}
			text = sb.ToString();
		}
		/// <summary>
		/// Quotes the spool message's own file, which is the source Bounce uses.
		/// </summary>
		private static void GetHeaderAndLines(SpoolMessage spoolMessage, out string text) {
			GetHeaderAndLines(spoolMessage.MessageFilePath, out text);
		}

	}
}
