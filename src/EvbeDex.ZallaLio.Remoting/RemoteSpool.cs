/*
 * Gives static access to a remote ISpool object at port 17001 under the object URI Spool. The
 * static constructor puts the local host's first DNS address into localIP and then calls the
 * parameterless Connect. Each public operation first checks IsConnected, which retries that
 * Connect once when spool is null. If spool is still null, the operation throws a generic
 * Exception; otherwise it forwards its arguments to the proxy unchanged. Connect(string) points
 * later calls at another host.
 */
namespace EvbeDex.ZallaLio.Remoting
{
	using System;
	using System.Net;

	public class RemoteSpool
	{
		static RemoteSpool()
		{
			try
			{
				string hostName = Dns.GetHostName();
				IPHostEntry host = Dns.GetHostByName( hostName );
				IPAddress[] addrList = host.AddressList;
				if ( addrList.Length > 0 )
					localIP = addrList[0].ToString(); 
			}
			catch {}

			Connect();
		}

		/// <summary>
		/// Static field initializers run before the static constructor body, so this literal is
		/// kept only when the DNS lookup finds no address or throws.
		/// </summary>
		static string localIP = "203.0.113.10";

		/// <summary>
		/// This initializer also runs before the constructor body, so it never overwrites the proxy
		/// that Connect builds there.
		/// </summary>
		static ISpool spool = null;
		
		/// <summary>
		/// A non-null proxy only shows that one was created, so a failure to reach the server
		/// surfaces from the forwarded call.
		/// </summary>
		private static bool IsConnected { get { if ( spool == null ) { Connect(); if ( spool == null) return false; } return true; } }

		/// <summary>
		/// Always targets localIP, whether called by the static constructor or by IsConnected
		/// retries.
		/// </summary>
		private static void Connect()
		{
			try { spool = (ISpool) Activator.GetObject(typeof(ISpool), "tcp://" + localIP + ":17001/Spool"); }
			catch {}
		}

		/// <summary>
		/// On failure the previous proxy stays; if spool is still null, later IsConnected retries
		/// go to localIP, not to this address.
		/// </summary>
		public static void Connect(string webServerAddress)
		{
			try { spool = (ISpool) Activator.GetObject(typeof(ISpool), "tcp://" + webServerAddress + ":17001/Spool"); }
			catch {}
		}

		public RemoteSpool() { }

		public static MessageData GetSpoolMessage(string sessionStr, string fileName) 
		{ 
			// Each operation below repeats this guard and throws the same generic Exception when
			// no proxy can be made.
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			return spool.GetSpoolMessage(sessionStr, fileName); 
		}

		public static SpoolListData GetSpoolMessages(string sessionStr) 
		{ 
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			return spool.GetSpoolMessages(sessionStr); 
		}

		public static SpoolListData GetSpoolMessages(string sessionStr, int count) 
		{ 
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			return spool.GetSpoolMessages(sessionStr, count); 
		}

		public static void RemoveMessage(string sessionStr, string fileName) 
		{ 
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			spool.RemoveMessage(sessionStr, fileName);
		}

		public static void RemoveAllMessages(string sessionStr) 
		{ 
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			spool.RemoveAllMessages(sessionStr);
		}

		public static void PushMessageDelivery(string sessionStr, string fileName) 
		{ 
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			spool.PushMessageDelivery(sessionStr, fileName);
		}

		public static SpoolMessageRecipient[] ListRecipients(string sessionStr, string fileName) 
		{ 
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			return spool.ListRecipients(sessionStr, fileName); 
		}

		public static void SendMailListDigest(string sessionStr, string listAddress) 
		{ 
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			spool.SendMailListDigest(sessionStr, listAddress);
		}

		public static bool IsRunning(string sessionStr) 
		{ 
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			return spool.IsRunning(sessionStr);
		}

		public static void Reload(string sessionStr, int count)
        {
			if ( !IsConnected )  throw new Exception("Not connected to remote server."); 
			spool.Reload(sessionStr, count);
		}
	}
}
