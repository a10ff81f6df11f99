using System;
using System.Collections;
using System.Text;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Principal;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Utility;
using EvbeDex.ZallaLio.SmartMailSocketLib;
using SmtpStatusCode = EvbeDex.ZallaLio.SmartMailSocketLib.Commands.SmtpStatusCode;
namespace EvbeDex.ZallaLio.RelayServer {
	/// <summary>
	/// Detects auto-responder loops.
	/// </summary>
	/// <remarks>
	/// Keeps a list of the most recent 50 recipients of auto-response recipients for 
	/// each sender that sent messages to the auto-responder.  Once a recipient is sent
	/// to the auto-responder, it will not receive an auto-response again.
	/// 
	/// This is used as a local, efficient mechanism for detecting auto-response
	/// loops.  This data structure only includes sender and recipient data.  It does
	/// not factor in message text.  Therefore, if more than 50 unique recipients 
	/// send to the auto-responder that are not on an auto-resopnse ignore list, it
	/// could cause a false positive and inhibit the sender from receiving auto-responses
	/// for the remainder of each day.
	/// </remarks>
	public class AutoResponseLoopDetector {
		/// <summary>
		/// Gets the key to be used in the hastable for a specific sender
		/// </summary>
		/// <param name="senderAddress"></param>
		/// <returns>Trimmed lowercase senderAddress</returns>
		private string GetARHashKey(string senderAddress) {
			// Sender keys are case- and whitespace-insensitive, so " A@x " and "a@x" share one
			// entry.
			return (senderAddress.Trim().ToLower());
		}

		private Hashtable arHash = new Hashtable();

		/// <summary>
		/// Determines if a response is allowed for the given sender and recipient.
		/// </summary>
		/// <param name="senderAddress">Auto-response message sender</param>
		/// <param name="recipientAddress">Auto-response message recipient</param>
		/// <returns>True if the sender and recipient can generate an auto-response, false 
		/// if they cannot.</returns>
		/// <remarks>Gets called the first time of an event that could generate an auto-response</remarks>
		/// <example>
		/// This would occur if a domain had an append message auto-response set to a recipient's
		/// address.  As soon as anything triggers an append for that recipient, we will call this
		/// method before all others.
		/// </example>
		public bool AllowResponse(string senderAddress, string recipientAddress) {
			string hk = GetARHashKey(senderAddress);
			AutoResponseLoopDetectorItem arItem;
			lock (arHash.SyncRoot) {
				if (arHash.Contains(hk)) {
					arItem = (AutoResponseLoopDetectorItem)arHash[hk];
					// Only the day of the month is compared, so an entry made on the 5th is reset
					// on any later day that is not the 5th, and an entry left untouched exactly
					// one month later is still treated as current.
					if (arItem.creationDate.Day == DateTime.Now.Day) { // A specific day of the month, not the number of 24 hour periods that has gone by since last day checked
						// A repeat of the same recipient within the day returns false and is not
						// added again, so the ring buffer is not filled by duplicates.
						if (arItem.Contains(recipientAddress))
							return false;
						arItem.Add(recipientAddress);
					}
					else {
						// A new day starts an empty list and a new creation date rather than
						// clearing the old item, discarding every recipient seen earlier.
						arItem = new AutoResponseLoopDetectorItem();
						arItem.Add(recipientAddress);
						arHash[hk] = arItem;
					}
				}
				else {
					arItem = new AutoResponseLoopDetectorItem();
					arItem.Add(recipientAddress);
					arHash.Add(hk, arItem);
				}
			}
			return true;
		}

		/// <summary>
		/// Returns all sender entries and their recipient lists
		/// </summary>
		/// <returns></returns>
		public string Dump() {
			StringBuilder sb = new StringBuilder();
			lock(arHash.SyncRoot) {
				foreach(string hk in arHash.Keys)
					sb.AppendFormat("{0}\r\n***************************************\r\n\r\n", Dump(hk));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns the recipient list for the selected sender
		/// </summary>
		/// <param name="senderAddress">The sender's address</param>
		/// <returns></returns>
		public string Dump(string senderAddress) {
			StringBuilder sb = new StringBuilder();
			string hk = GetARHashKey(senderAddress);
			// Reads the table without taking the SyncRoot lock; the parameterless Dump calls this
			// while already holding it.
			if (arHash.Contains(hk)) {
				AutoResponseLoopDetectorItem arItem = (AutoResponseLoopDetectorItem)arHash[hk];
				sb.AppendFormat("Created: {0}\r\nNext Insert Index: {1}\r\n\r\nItems\r\n_______________\r\n", arItem.creationDate, arItem.NextInsertIndex);
				for (int i=0; i<arItem.addressList.Length; i++) {
					if (arItem.addressList[i] != null)
						sb.AppendFormat("{0}\r\n", arItem.addressList[i]);
					else
						sb.Append("Null\r\n");
				}
			}
			else
				return string.Format("No auto-response entry exists for {0}", senderAddress);
			return sb.ToString();
		}

		private class AutoResponseLoopDetectorItem {
			private int insertIndex = 0;
			public int NextInsertIndex {
				get { return insertIndex; }
			}
			public string[] addressList = new string[50];
			public DateTime creationDate = DateTime.Now;

			public bool Contains(string address) {
				address = address.Trim().ToLower();
				for (int i=0; i < addressList.Length; i++) {
					// Slots fill in order from 0 and are never cleared, so the first null marks
					// the end of the stored addresses until the ring has wrapped.
					if (addressList[i] == null)
						return false;
					if (addressList[i] == address)
						return true;
				}
				return false;
			}

			public void Add(string address) {
				// Stores the trimmed lowercase form so Contains, which normalises the same way,
				// matches regardless of case or surrounding spaces.
				addressList[insertIndex] = address.Trim().ToLower();
				// The 50 slots act as a ring: after slot 49 the index wraps to 0 and the oldest
				// address is overwritten, so a 51st unique recipient evicts the first.
				if (++insertIndex >= addressList.Length)
					insertIndex = 0;
			}
		}
	}
}
