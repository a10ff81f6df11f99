using System;
using System.Collections;
using System.IO;

using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.RelayServer;
using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.Service
{
	/// <summary>
	/// The ISpool remoting object at tcp://host:17001/Spool, over the running DeliveryManager.
	/// Messages are named by spool file name without extension. Only the system admin may use
	/// it, except for sending a list's digest, which its domain admin may.
	/// </summary>
	public class Spool : MarshalByRefObject, ISpool
	{
		private static Mailman mailman = Mailman.Get();
		private static DeliveryManager deliveryManager = DeliveryManager.Get();

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public SpoolListData GetSpoolMessages(string sessionStr)
		{
			return GetSpoolMessages(sessionStr, int.MaxValue);
		}

		/// <summary>
		/// The messages the engine has loaded, up to count; messageCount is every message in the
		/// spool. The pending recipients are those still in the .hdr.
		/// </summary>
		public SpoolListData GetSpoolMessages(string sessionStr, int count)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			SpoolListData listData = new SpoolListData();
			ArrayList list = new ArrayList();
			foreach (SpoolMessage spoolMessage in deliveryManager.DeliveryListClone)
			{
				if (list.Count >= count)
					break;
				SpoolMessageData data = new SpoolMessageData();
				ArrayList pending = spoolMessage.HeaderFile.Recipients;
				data.from = spoolMessage.HeaderFile.ReturnPath;
				data.fileName = spoolMessage.FileName;
				data.status = GetStatus(spoolMessage.DeliveryStatus);
				data.isProcessing = spoolMessage.IsProcessing;
				data.size = (int)spoolMessage.Size;
				data.deliveryAttempts = spoolMessage.RelayAttempts;
				data.nextDeliveryAttempt = spoolMessage.NextRelayAttempt;
				data.creationDate = spoolMessage.CreationDate;
				data.completed = spoolMessage.GetCompletedRecipientsCopy().Count;
				data.pending = (pending == null) ? 0 : pending.Count;
				list.Add(data);
			}
			listData.messages = (SpoolMessageData[])list.ToArray(typeof(SpoolMessageData));
			listData.messageCount = deliveryManager.GetMessageCount(false);
			return listData;
		}

		/// <summary>
		/// By name; the remoting enum has no Preprocess (a step between Delay and SpamCheck,
		/// shown as Delay) and no Failed (shown as Writing).
		/// </summary>
		private static SpoolMessageStatus GetStatus(DeliveryStatus status)
		{
			if (status == DeliveryStatus.Preprocess)
				return SpoolMessageStatus.Delay;
			if (status == DeliveryStatus.Failed)
				return SpoolMessageStatus.Writing;
			return (SpoolMessageStatus)Enum.Parse(typeof(SpoolMessageStatus), status.ToString());
		}

		/// <summary>
		/// The engine drops a loaded message on its next pass; one it has not loaded yet is
		/// deleted here.
		/// </summary>
		public void RemoveMessage(string sessionStr, string fileName)
		{
			SpoolMessage spoolMessage = null;
			Sessions.Get(sessionStr).DemandSystemAdmin();
			if (deliveryManager.GetSpoolMessage(fileName, out spoolMessage))
				spoolMessage.Kill = true;
			else
			{
				File.Delete(Path.Combine(mailman.settings.spoolPath, fileName + ".hdr"));
				File.Delete(Path.Combine(mailman.settings.spoolPath, fileName + ".eml"));
			}
		}

		public void RemoveAllMessages(string sessionStr)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			foreach (string file in Directory.GetFiles(mailman.settings.spoolPath, "*.hdr"))
				RemoveMessage(sessionStr, Path.GetFileNameWithoutExtension(file));
		}

		public void PushMessageDelivery(string sessionStr, string fileName)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			deliveryManager.PushDelivery(fileName);
		}

		/// <summary>
		/// The completed recipients the engine keeps, then the pending ones in the .hdr (so a
		/// message still being written is read without freezing its recipient list).
		/// </summary>
		public SpoolMessageRecipient[] ListRecipients(string sessionStr, string fileName)
		{
			SpoolMessage spoolMessage = null;
			SpoolHeader header = new SpoolHeader(Path.Combine(mailman.settings.spoolPath, fileName + ".hdr"));
			ArrayList list = new ArrayList();
			Sessions.Get(sessionStr).DemandSystemAdmin();
			if (deliveryManager.GetSpoolMessage(fileName, out spoolMessage))
			{
				header = spoolMessage.HeaderFile;
				foreach (Recipient recipient in spoolMessage.GetCompletedRecipientsCopy())
					list.Add(new SpoolMessageRecipient(recipient.RecipientAddress, SpoolMessageRecipientStatus.Completed));
			}
			if (header.Recipients != null)
				foreach (string address in header.Recipients)
					list.Add(new SpoolMessageRecipient(address, SpoolMessageRecipientStatus.Pending));
			return (SpoolMessageRecipient[])list.ToArray(typeof(SpoolMessageRecipient));
		}

		public MessageData GetSpoolMessage(string sessionStr, string fileName)
		{
			SpoolMessage spoolMessage = null;
			Sessions.Get(sessionStr).DemandSystemAdmin();
			if (deliveryManager.GetSpoolMessage(fileName, out spoolMessage))
				return Mail.GetMessageData(spoolMessage.Message);
			return Mail.GetMessageData(new MimeReader(Path.Combine(mailman.settings.spoolPath, fileName + ".eml")));
		}

		public void SendMailListDigest(string sessionStr, string listAddress)
		{
			Sessions.Get(sessionStr).DemandDomainAdmin(listAddress.Substring(listAddress.IndexOf('@') + 1));
			deliveryManager.SendMailListDigest(listAddress);
		}

		public bool IsRunning(string sessionStr)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			return deliveryManager.IsRunning;
		}

		/// <summary>
		/// The engine reloads the spool on every pass by itself; this recounts the spool now. The
		/// count is not used.
		/// </summary>
		public void Reload(string sessionStr, int count)
		{
			Sessions.Get(sessionStr).DemandSystemAdmin();
			deliveryManager.GetMessageCount(true);
		}
	}
}
