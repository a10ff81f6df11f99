/*
 * Declares spool message and recipient status enums and the ISpool contract. Through ISpool, a
 * session holder lists, inspects, removes, pushes and reloads queued messages, each identified by
 * file name.
 */
namespace EvbeDex.ZallaLio.Remoting
{
    public enum SpoolMessageStatus
    {
        Writing,
        Delay,
        SpamCheck,
        LocalDelivery,
        RemoteDelivery,
    }

    public enum SpoolMessageRecipientStatus
    {
        Completed,
        Pending,
    }

    public interface ISpool
    {
        SpoolListData GetSpoolMessages(string sessionStr);
        /// <summary>
        /// This overload adds a count. Reload also takes a count.
        /// </summary>
        SpoolListData GetSpoolMessages(string sessionStr, int count);
        void RemoveMessage(string sessionStr, string fileName);
        void RemoveAllMessages(string sessionStr);
        void PushMessageDelivery(string sessionStr, string fileName);
        SpoolMessageRecipient[] ListRecipients(string sessionStr, string fileName);
        MessageData GetSpoolMessage(string sessionStr, string fileName);
        void SendMailListDigest(string sessionStr, string listAddress);
        bool IsRunning(string sessionStr);
        void Reload(string sessionStr, int count);
    }
}
