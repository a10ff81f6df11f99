/*
 * Asks a mail server whether it knows an address by using VRFY, and relies on the base session
 * flow to reach EHLO or HELO before sending VRFY and then QUIT. Verify blocks in StartSession and
 * returns the verificationResult the handler set during the session.
 */
using System;

namespace EvbeDex.ZallaLio.SmtpClient
{
	public class SmtpVerify : SmtpClient
	{
		private bool verificationResult = false;
		private string emailAddress = "";

		public SmtpVerify(string dns1, string dns2, string localDomain, int commandTimeOut) : base(dns1, dns2, localDomain, commandTimeOut)
		{
		}
		
		public bool Verify(string emailAddress)
		{
			string[] domainParts;
			this.emailAddress = emailAddress.Replace("<","").Replace(">","").Replace("\r","").Replace("\n","").Trim();
			domainParts = this.emailAddress.Split('@');
			// Postmaster addresses are accepted without contacting any server, and other addresses
			// without exactly one @ are rejected.
			if(domainParts.Length != 2 && this.emailAddress.ToUpper() != "POSTMASTER")
				return false;
			else if(emailAddress.ToUpper() == "POSTMASTER" || domainParts[0].ToUpper() == "POSTMASTER")
				return true;

			// Cleared before each session, so an earlier true result cannot carry over.
			verificationResult = false;
			StartSession(domainParts[1]);

			return verificationResult;
		}

		protected override void ResponseHandler(int responseCode, string responseText)
		{
			if(responseCode > 200 && responseCode < 300)
			{
				if(LastSmtpCommand == SmtpCommandType.Ehlo || LastSmtpCommand == SmtpCommandType.Helo)
				{
					SendCommand(string.Format("VRFY {0}{1}",emailAddress,StringLib.CRLF),SmtpCommandType.Vrfy);
					return;
				}
				else if(LastSmtpCommand == SmtpCommandType.Vrfy)
				{
					// 252 means the server will not confirm the address, so it counts as false;
					// other 2xx replies such as 250 count as true. Non-2xx replies leave the
					// result false, and the base handler quits.
					if(responseCode == 252)
						verificationResult = false;
					else
						verificationResult = true;
					SendCommand(string.Format("QUIT{0}",StringLib.CRLF),SmtpCommandType.Quit);
					return;
				}
			}

			base.ResponseHandler(responseCode, responseText);
		}
	}
}
