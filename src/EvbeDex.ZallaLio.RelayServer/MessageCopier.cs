using System.Text;
using System.IO;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.MailStore;

namespace EvbeDex.ZallaLio.RelayServer
{
	/// <summary>
	/// This class is used to copy a message into the spool directory
	/// </summary>
	/// <remarks>
	/// The MessageCopier can be passed to a ListSubscriberFeeder, and will
	/// copy the messageFile into the spool directory, and create the spool
	/// files.	
	/// </remarks>
	public class MessageCopier
	{
		private Mailman mailman = Mailman.Get();
		private MimeReader message = null;
		private string from = "";

		public MessageCopier(MimeReader message, string from)
		{
			this.message = message;
			this.from = from;
		}

		public void AddCopyToSpool(string[] recipients)
		{
			if (recipients.Length == 0) return;
			StringBuilder sb = new StringBuilder();
			MessageCloner cloner = new MessageCloner(message.FilePath);
			string uniqueFilename = mailman.GetUniqueSpoolFileName();
			string spoolFile = System.IO.Path.Combine(mailman.settings.spoolPath, uniqueFilename);
			string msgFile = System.String.Format("{0}.eml", spoolFile);
			string hdrFile = System.String.Format("{0}.hdr", spoolFile);

			sb.Append(recipients[0]);

			for (int i = 1; i < recipients.Length; i++)
				sb.AppendFormat(",{0}", recipients[i]);

			cloner.header["message-id"] = System.String.Format("<{0}_{1}@{2}>", System.Environment.TickCount, uniqueFilename, mailman.settings.hostName);

			cloner.Write(msgFile);

			using (StreamWriter sw = new StreamWriter(hdrFile, false, Encoding.Default))
			{
				sw.WriteLine("Finished");
				sw.WriteLine(from);
				sw.WriteLine(sb.ToString());
			}
		}

	}
}
