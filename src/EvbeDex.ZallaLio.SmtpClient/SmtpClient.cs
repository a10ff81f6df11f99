/*
 * Runs SMTP sessions against a domain's mail hosts and leaves every step after the greeting to
 * ResponseHandler, which subclasses override. StartSession picks the targets: a gateway, a literal
 * IPv4 address or the domain's MX records. DoSend tries each address of each target in turn,
 * connecting on port 25, and Block then polls until the session ends or no reply has arrived
 * within the timeout. Replies arrive on the connection's read callback through ResponseCatcher,
 * which shares isSmtpSessionActive, smtpSessionSuccess and the connection with the blocked thread.
 * A 221 reply marks success and stops the search.
 */
using System;

namespace EvbeDex.ZallaLio.SmtpClient
{
	/// <summary>
	/// An errorCode of 0 with empty text means no 4xx or 5xx reply was recorded.
	/// </summary>
	public class SmtpRecipientResult
	{
		public string errorText = "";
		public int errorCode = 0;
		public bool succeeded = false;
	}

	public abstract class SmtpClient
	{	
		public event LogDelegate logEvent;

		/// <summary>
		/// This is static, so the list applies to every instance; DoSend skips any address listed
		/// here.
		/// </summary>
		public static string[] restrictedIPs = new string[]{};

		private SmtpCommandType lastSmtpCommand = SmtpCommandType.None;
		public SmtpCommandType LastSmtpCommand
		{
			get{return lastSmtpCommand;}
		}

		private bool smtpSessionSuccess = false;

		private bool isSmtpSessionActive = false;
		public bool IsSmtpSessionActive
		{
			get{return isSmtpSessionActive;}
		}

		private int commandTimeOut = 0;
		/// <summary>
		/// Holds the TickCount of the last reply or data line sent, and Block measures the timeout
		/// from it.
		/// </summary>
		protected long lastCommandTime = 0;

		private string dns1 = "";
		private string dns2 = "";
		private string localDomain = "";
		private string gatewayIP = "";
		private bool useGateway = false;

		public SmtpClient(string dns1, string dns2, string localDomain, int commandTimeOut)
		{
			this.dns1 = dns1;
			this.dns2 = dns2;
			this.localDomain = localDomain;
			this.commandTimeOut = commandTimeOut;
		}

		public void UseGateway(string gateway)
		{
			if(gateway.Length == 0)
				return;

			try
			{
				// useGateway is set only when Resolve does not throw; an empty address list leaves
				// gatewayIP blank, and Connect then rejects the empty address.
				System.Net.IPHostEntry h = System.Net.Dns.Resolve(gateway);
				if(h.AddressList.Length > 0)
					gatewayIP = h.AddressList[0].ToString();
				useGateway = true;
			}
			catch{}
		}
		
		public void StartSession(string domainName)
		{
			MXRecord[] mxRecords = new MXRecord[]{};

			ResetSessionState();

			if(useGateway)
			{
				mxRecords = new MXRecord[1];
				MXRecord mxr = new MXRecord();
				mxr.IP = gatewayIP;
				mxRecords[0] = mxr;
				DoSend(domainName, mxRecords);
			}
			else
			{
				// A dotted-quad domain is used as the server address directly, with no MX lookup.
				if(VerifyIP(domainName) == false)
				{
					try
					{
						mxRecords = MXLookupBackup.GetMXRecords(domainName);
					}
					catch(Exception exc)
					{
						if(logEvent != null)
							logEvent(exc.Message);
					}
					DoSend(domainName, mxRecords);
				}
				else
				{
					mxRecords = new MXRecord[1];
					MXRecord mxr = new MXRecord();
					// A record with an address but no exchange name makes IPs return only that
					// address.
					mxr.IP = domainName.Trim();
					mxRecords[0] = mxr;
					DoSend(domainName, mxRecords);
				}
			}
		}

		private void DoSend(string domainName, MXRecord[] mxRecords)
		{
			string ip;
			string[] octets;
			MXRecord mxr;
			bool isRestrictedIP;

			// With no MX records, the domain's own address is used, but only if it splits into at
			// least four dot-separated parts; otherwise the loop below has nothing to try.
			if(mxRecords.Length == 0)
			{
				ip = ResolveDns(domainName);
				octets = ip.Split('.');
				if(octets.Length >= 4)
				{
					mxRecords = new MXRecord[1];
					mxr = new MXRecord();
					mxr.IP = ip;
					mxRecords[0] = mxr;
				}
			}

			foreach(MXRecord mx in mxRecords)
			{
				foreach(string mxIP in mx.IPs)
				{
					if(mxIP.Length == 0)
						continue;

					isRestrictedIP = false;
					for(int i = 0; i < restrictedIPs.Length; i++)
						if(restrictedIPs[i] == mxIP)
						{
							isRestrictedIP = true;
							break;
						}

					if(isRestrictedIP)
						continue;

					try
					{
						// Reset before every attempt, so state from the previous host does not
						// carry over.
						ResetSessionState();
						if(Connect(mxIP) == false)
							continue;

						try
						{
							if(logEvent != null) logEvent(string.Format("Start blocking while talking to {0}",mxIP));
						}
						catch{}

						// Replies are handled on the read callback while this thread waits.
						Block();

						if(clientConnection != null)
						{
							clientConnection.Close();
							clientConnection = null;
						}

						// Only a 221 reply sets success; after a failure or a timeout, the next
						// address is tried.
						if(smtpSessionSuccess == true)
							return;
					}
					catch(Exception exc)
					{
						if(logEvent != null)
							logEvent(exc.Message);
					}
				}
			}
		}

		private void ResponseCatcher(string responseLine)
		{
			try
			{
				int responseCode = GetReplyCode(responseLine);
				// The text after the code and its separator; for example, "250 OK" gives "OK".
				string responseString = responseLine.Length > 4 ? responseLine.Substring(4) : "";

				lastCommandTime = Environment.TickCount;
				if(logEvent != null)
					logEvent("RSP: " + responseLine.Replace(StringLib.CRLF,""));
				
				// Multiline continuation lines such as "250-SIZE 1000" fail to parse as a number
				// and give -1, so they are only logged; only the final "250 ..." line reaches the
				// handler.
				if(responseCode != -1)
					ResponseHandler(responseCode, responseString);
			}
			catch(Exception exc)
			{
				if(logEvent != null) logEvent(string.Format("[SmtpClient Exception]\r\n{0}\r\n{1}",exc.Message,exc.StackTrace));
				isSmtpSessionActive = false;
				smtpSessionSuccess = false;
			}
		}

		protected virtual void ResponseHandler(int responseCode, string responseText)
		{
			// Switches on the hundreds digit. 220 is answered with EHLO and 221 ends the session
			// as a success. Any other 2xx reaching here is answered with QUIT. A 5xx reply before
			// any command or after EHLO falls back to HELO, and every other case sends QUIT.
			switch(responseCode / 100)
			{
				case 2: if(responseCode == 220)
							SendCommand(string.Format("EHLO {0}{1}",localDomain,StringLib.CRLF),SmtpCommandType.Ehlo);
						else if(responseCode == 221)
						{
							// This runs on the read callback; clearing isSmtpSessionActive lets
							// Block return.
							clientConnection.Close();
							clientConnection = null;
							isSmtpSessionActive = false;
							smtpSessionSuccess = true;
						}
						else
							SendCommand(string.Format("QUIT{0}",StringLib.CRLF),SmtpCommandType.Quit);				
						break;
				case 5: if(this.lastSmtpCommand == SmtpCommandType.None || this.lastSmtpCommand == SmtpCommandType.Ehlo)
							SendCommand(string.Format("HELO {0}{1}",localDomain,StringLib.CRLF),SmtpCommandType.Helo);
						else
							SendCommand(string.Format("QUIT{0}",StringLib.CRLF),SmtpCommandType.Quit);				
						break;
				default:SendCommand(string.Format("QUIT{0}",StringLib.CRLF),SmtpCommandType.Quit);				
						break;
			}
		}

		private void ResetSessionState()
		{
			lastSmtpCommand = SmtpCommandType.None;
			// Restarts the timeout clock, so a new session gets the full commandTimeOut.
			lastCommandTime = Environment.TickCount;
			isSmtpSessionActive = true;
			smtpSessionSuccess = false;
			if(clientConnection != null)
				clientConnection.Close();
			clientConnection = null;
		}

		protected void SendCommand(string commandLine, SmtpCommandType commandType)
		{
			if(logEvent != null)
				logEvent("CMD: " + commandLine.Replace(StringLib.CRLF,""));
			
			// Recorded before sending, so the reply handler sees which command the reply answers.
			lastSmtpCommand = commandType;
			SendLine(commandLine);
		}

		protected void SendLine(string line)
		{
			clientConnection.SendCommand(line);
		}

		private ClientConnection clientConnection = null;

		/// <summary>
		/// Polls every 100 ms. For example, with commandTimeOut 30000 and lastCommandTime 1000, it
		/// stops once TickCount passes 31000. A timeout does not clear isSmtpSessionActive; DoSend
		/// closes the connection afterwards.
		/// </summary>
		private void Block()
		{
			while(isSmtpSessionActive)
			{
				System.Threading.Thread.Sleep(100);
				if(Environment.TickCount > lastCommandTime + commandTimeOut)
				{
					if(logEvent != null)
						logEvent("The smtp session has timed out.");

					break;
				}
			}
		}

		private void ClientConnectionError(string error)
		{
			if(logEvent != null)
				logEvent("Connection Error: " + error);
		}

		private bool Connect(string ip)
		{
			if(ip.Length == 0)
				return false;

			try
			{
				clientConnection = new ClientConnection(ip, 25);
				// Handlers are attached before Connect starts reading, so the server greeting is
				// not missed.
				clientConnection.serverReplyEvent += new ServerReplyHandler(this.ResponseCatcher);
				clientConnection.errorEvent += new ErrorHandler(this.ClientConnectionError);
				clientConnection.Connect();
			}
			catch
			{
				if(clientConnection != null)
				{
					clientConnection.Close();
					clientConnection = null;
				}
				return false;
			}

			return true;
		}

		private int GetReplyCode(string responseLine)
		{
			// The code is the text before the first space; "220 mx ready" gives 220.
			int spaceIndex = responseLine.IndexOf(" ");
			string val = "";		
			if(spaceIndex == -1)
				return -1;

			val = responseLine.Substring(0,spaceIndex);
			try
			{
				return Convert.ToInt32(val.Trim());
			}
			catch
			{
				return -1;
			}
		}

		public bool VerifyIP(string ip)
		{
			string[] octets = ip.Split('.');
			int octet;

			if(octets.Length != 4)
				return false;

			foreach(string octetStr in octets)
			{
				try
				{
					octet = Convert.ToInt32(octetStr);
					if(octet < 0 || octet > 255)
						return false;
				}
				catch
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the first resolved address, or an empty string for an empty name, no address or
		/// a failed lookup.
		/// </summary>
		private string ResolveDns(string hostName)
		{
			if(hostName.Length == 0)
				return "";

			try
			{
				System.Net.IPHostEntry h = System.Net.Dns.Resolve(hostName);
				if(h.AddressList.Length > 0)
					return h.AddressList[0].ToString();
			}
			catch{}

			return "";
		}
	}
}
