using System;
using System.Collections;

namespace EvbeDex.ZallaLio.RelayServer
{
	/// <summary>
	/// Handles spam monitoring: counting of repeated messages per sender.
	/// </summary>
	public partial class SpamMonitor
	{
		/// <summary>
		/// Counts count messages of messageSize bytes from fromAddress. The counts start again once
		/// the monitoring time has passed; a sender reaching repeatThreshold raises spamAlertEvent,
		/// at most once an hour.
		/// </summary>
		/// <param name="fromAddress">the sender</param>
		/// <param name="messageSize">the message size in bytes</param>
		/// <param name="count">how many messages (recipients) to count</param>
		public void Add(string fromAddress, int messageSize, int count)
		{
			AutoNotifyMessageItem item;
			bool alert = false;
			lock (messageHash.SyncRoot)
			{
				if (MonitoringLength > monitorTickLength)
				{
					messageHash.Clear();
					lastStartTick = Environment.TickCount;
				}
				string key = AutoNotifyMessageItem.GetHashKey(fromAddress, messageSize);
				item = (AutoNotifyMessageItem)messageHash[key];
				if (item == null)
				{
					item = new AutoNotifyMessageItem(fromAddress, messageSize);
					messageHash.Add(key, item);
				}
				item.AddToCounter(count);
				if (repeatThreshold > 0 && item.Count >= repeatThreshold && (lastNotification == 0 || Environment.TickCount - lastNotification > oneHourInMilliseconds))
				{
					lastNotification = Environment.TickCount;
					alert = true;
				}
			}
			if (alert && spamAlertEvent != null)
			{
				SpamAlertEventArgs args = new SpamAlertEventArgs();
				args.offendingAddress = fromAddress;
				args.repeatThreshold = repeatThreshold;
				args.monitorTimeSpan = TimeSpan.FromMilliseconds(monitorTickLength);
				spamAlertEvent(this, args);
			}
		}
	}
}
