/*
 * Represents one spooled message as a pair of files sharing a base name: a .hdr header holding the
 * return path and recipients, and a .eml body. It tracks that message's delivery. Recipients are
 * read from the header on the first access to any recipient property. They are sorted into
 * postmaster, local and remote lists, with local aliases expanded recursively. RecipientCompleted
 * records each outcome, drops the recipient from the header and pending lists, and marks its
 * tracking item sent so ReportDeliveries logs traffic for it once. Static helpers build a new
 * plain-text message and write its body and header files into a spool directory.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.Utility;

namespace EvbeDex.ZallaLio.RelayServer
{

	public class SpoolMessage
	{
		/// <summary>
		/// The cached reader is rebuilt whenever the file length on disk differs from the size it
		/// read, so a body still being written is parsed again rather than served stale.
		/// </summary>
		public MimeReader Message
		{
			get 
			{
				
				if(message == null)
					message = new MimeReader(messageFilePath);
				else
				{
					//if the message size we got when we read it is different from the size on disk
					//it is being modified so lets open the file info and get the data
					FileInfo fi = new FileInfo(messageFilePath);
					if(fi.Length != message.Size )
						message = new MimeReader(messageFilePath);
				}
				
				return message;
			}
		}

		public Domain SendersDomain
		{
			get
			{
				if (!triedToGetSendersDomain)
				{
					string returnPath = HeaderFile.ReturnPath;
					string[] splitFrom = returnPath.Split('@');

					if (splitFrom.Length != 2)
						return null;

					mailman.GetDomain(splitFrom[1].Trim(), out sendersDomain);
					triedToGetSendersDomain = true;
				}
				return sendersDomain;
			}
		}
				
		private SpoolHeader headerFile = null;
		
		private MimeReader message = null;
		
		private DeliveryStatus deliveryStatus = DeliveryStatus.Writing;
		private RecipientCollection localRecipients = new RecipientCollection();
		private RecipientCollection remoteRecipients = new RecipientCollection();
		private RecipientCollection completedRecipients = new RecipientCollection();
		
		private int relayAttempts = 0;

		private string fileName = "";
		private string headerFilePath = "";
		private string messageFilePath = "";
		
		private ArrayList postMasterList = new ArrayList();

		private Thread processingThread = null;
		/// <summary>
		/// Holds one MessageTrackItem per distinct recipient address, compared in lowercase; it
		/// serves both duplicate detection and traffic reporting.
		/// </summary>
		private ArrayList namesList = new ArrayList();
		private bool reportThread = true;
		/// <summary>
		/// Set by LoadRecipients; the recipient properties check it to load lazily on first read.
		/// </summary>
		private bool recipientsLoaded = false;
		private Domain sendersDomain = null;
		private bool triedToGetSendersDomain = false;
		
		public int ProcessLoops { get { return processLoops; } set { processLoops = value; } }
		
		public Thread ProcessingThread { get { return processingThread; } set { processingThread = value; } }
		public bool IsProcessing
		{
			get
			{
				if (processingThread != null && processingThread.IsAlive)
					return true;

				return false;
			}
		}
		
		public bool ReportThread { get { return reportThread; } set { reportThread = value; } }
		
		private bool kill = false;
        public bool IsSmallMessage
        {
            get
            {
                // Reading RemoteRecipients triggers recipient loading, and Size hits the disk; for
                // example 3 remote recipients and 40000 bytes gives true.
                return RemoteRecipients.Count < 5 && Size < 50000;
            }
        }
		
		public string HeaderFilePath { get { return headerFilePath; } }
		public string MessageFilePath { get { return messageFilePath; } }
		public string FileName { get { return fileName; } }		
		public long Size
		{
			get 
			{
				try
				{
					// Length is read from disk on every call; any failure, such as a missing file,
					// yields 0.
					FileInfo fi = new FileInfo(messageFilePath);
					return fi.Length; 	
				}
				catch
				{
					return 0;
				}
			}
		}
        public long Delay { get { return delay; } set { delay = value; } }
        private long delay = 0;
        private int processLoops = 0;

		public SpoolHeader HeaderFile { get { return headerFile; } }
		public int RelayAttempts { get { return relayAttempts; } set { relayAttempts = value; } }

		private DateTime creationDate = DateTime.Now;
		private DateTime nextRelayAttempt;

		public DateTime NextRelayAttempt
		{
			get
			{
				return nextRelayAttempt;
			}

			set
			{
				nextRelayAttempt = value;
			}
		}
		
		public bool IsFinished
		{
			get 
			{
				if(!this.recipientsLoaded)
					this.LoadRecipients();

				// Postmaster entries sit in a separate list and do not count here, so a message
				// with only postmaster recipients reports finished.
				return this.localRecipients.Count + this.remoteRecipients.Count == 0;
			}
		}

		public bool Kill { get { return kill; } set { kill = value; } }
		public DeliveryStatus DeliveryStatus { get { return deliveryStatus; } set { deliveryStatus = value; } }
		public bool IsWriting { get { return headerFile.IsWriting; } }
		public bool Failed { get { return headerFile.Failed; } }

		public bool DeliverToPostmaster
		{
			get
			{
				if(!this.recipientsLoaded)
					this.LoadRecipients();

				return postMasterList.Count > 0;
			}
		}

		public RecipientCollection LocalRecipients
		{
			get
			{
				if(!this.recipientsLoaded)
					this.LoadRecipients();

				return localRecipients;
			}
		}

		public RecipientCollection RemoteRecipients
		{
			get
			{
				if(!this.recipientsLoaded)
					this.LoadRecipients();

				return remoteRecipients;
			}
		}

		public RecipientCollection CompletedRecipients { get { return completedRecipients; } }
		public DateTime CreationDate { get { return creationDate; } }
						
		/// <summary>
		/// Any extension on filePath is replaced; "spool/abc.eml" gives "spool/abc.hdr",
		/// "spool/abc.eml" and file name "abc". The header object is created now, but recipients
		/// are not loaded until first needed.
		/// </summary>
		public SpoolMessage(string filePath)
		{
			this.headerFilePath = Path.ChangeExtension(filePath, "hdr");
			this.messageFilePath = Path.ChangeExtension(filePath, "eml");			
			
			this.headerFile = new SpoolHeader(this.headerFilePath);
			
			this.fileName = Path.GetFileNameWithoutExtension(filePath);
			this.nextRelayAttempt = DateTime.Now;
			this.relayAttempts = 0;
		}
		
		/// <summary>
		/// Uppercasing the base name makes the static and instance keys match for the same message
		/// regardless of case or extension.
		/// </summary>
		public static string GetHashKey(string filePath) { return Path.GetFileNameWithoutExtension(filePath).ToUpper(); }
		public string GetHashKey() { return fileName.ToUpper(); }
		
		/// <summary>
		/// Orders by next relay attempt. Equal times return 1, never 0, and an argument that is not
		/// a SpoolMessage throws on the cast.
		/// </summary>
		public int CompareTo(object obj)
		{
			DateTime that = ((SpoolMessage) obj).NextRelayAttempt;			
			if (nextRelayAttempt < that)
				return -1;
			else
				return 1;
		}
		
		/// <summary>
		/// Each postmaster address is removed from the header, the header is written once, and then
		/// the list is cleared, all under the list's lock.
		/// </summary>
		public void PostmasterDeliveryCompleted()
		{
			lock (postMasterList.SyncRoot)
			{
				for (int i = 0; i < postMasterList.Count; i++)
					this.HeaderFile.RemoveRecipient((string)postMasterList[i], false);
					
				this.HeaderFile.Write();
				postMasterList.Clear();	
			}
		}
		
		public ArrayList GetCompletedRecipientsCopy()
		{
            ArrayList completedRecipientCopies = new ArrayList();
            lock (completedRecipients)
            {
                for (int i = 0; i < completedRecipients.Count; i++)
                    completedRecipientCopies.Add(completedRecipients[i]);
            }

            return completedRecipientCopies;
		}
		
		/// <summary>
		/// The remote lock is taken before the local one, and local recipients come first in the
		/// returned list.
		/// </summary>
		public ArrayList GetPendingRecipientsCopy()
		{
			ArrayList pendingRecipientCopies = new ArrayList();
            // Each list is copied under its own lock.
            lock (remoteRecipients)
            {
                lock (localRecipients)
                    for (int i = 0; i < localRecipients.Count; i++)
                        pendingRecipientCopies.Add(localRecipients[i]);

                for (int i = 0; i < remoteRecipients.Count; i++)
                    pendingRecipientCopies.Add(remoteRecipients[i]);
            }
			return pendingRecipientCopies;
		}
		
		/// <summary>
		/// The completion is recorded before the recipient is removed from the header and pending
		/// lists; removal stops at the first list that contains it.
		/// </summary>
		public void RecipientCompleted(Recipient recipient, CompletionResult completionResult)
		{
            lock (completedRecipients)
            {
                completedRecipients.Add(new CompletedRecipient(recipient.RecipientAddress, completionResult));
            }
			this.HeaderFile.RemoveRecipient(recipient.RecipientAddress, true);
				
			this.NamesListSent(recipient.RecipientAddress);

            lock (localRecipients)
            {
                if (localRecipients.Contains(recipient))
                {
                    localRecipients.Remove(recipient);
                    return;
                }
            }

            lock (remoteRecipients)
            {
                if (remoteRecipients.Contains(recipient))
                {
                    remoteRecipients.Remove(recipient);
                    return;
                }
            }
		}

		void LoadRecipients()
		{
			// The header's list is cloned because AddRecipient adds to and removes from the
			// header's recipients while this loop runs.
			ArrayList recipients = (ArrayList)this.HeaderFile.Recipients.Clone();
			string returnPath = this.HeaderFile.ReturnPath;

			foreach(string recipientAddress in recipients)
				this.AddRecipient(returnPath, recipientAddress);

			this.recipientsLoaded = true;
		}

		/// <summary>
		/// Only items marked sent and not yet logged are processed. Intra-domain items are marked
		/// logged without counting traffic, so each item is considered at most once. The message
		/// size is cast to int for the log.
		/// </summary>
		public void ReportDeliveries()
		{
			Domain domain = null;
			lock(namesList.SyncRoot)
			{
				foreach(MessageTrackItem trackItem in namesList)
				{
					if(trackItem.sent && !trackItem.writtenToStats)
					{
						if(!trackItem.endPoint.IsIntraDomainTraffic)
						{
							//log traffic for the sending user
							if(mailman.GetDomain(this.StripDomain(trackItem.endPoint.from), out domain))
								domain.LogMessageTraffic(trackItem.endPoint.from, (int)this.Size, false, 1);

							//log traffic for the recipient
							if(mailman.GetDomain(this.StripDomain(trackItem.endPoint.to), out domain))
								domain.LogMessageTraffic(trackItem.endPoint.to, (int)this.Size, true, 1);
						}
						trackItem.writtenToStats = true;
					}
				}
			}
		}
		/// <summary>
		/// Matches case-insensitively by lowering the address and comparing against each item's
		/// lowercase recipient.
		/// </summary>
		private bool NamesListContains(string recipientAddress)
		{
			MessageTrackItem trackItem;
			string recipientAddressLow = recipientAddress.ToLower();
			lock(namesList.SyncRoot)
			{
				for(int i = 0; i < namesList.Count; i++)
				{
					trackItem = ((MessageTrackItem)namesList[i]);
					if(trackItem.endPoint.toLow == recipientAddressLow)
						return true;
				}				
			}

			return false;
		}
		private void NamesListAdd(string fromAddress, string recipientAddress)
		{
			this.NamesListAdd(new MessageTrackItem(fromAddress, recipientAddress));
		}

		private void NamesListAdd(MessageTrackItem trackItem)
		{
			lock(namesList.SyncRoot)
				namesList.Add(trackItem);
		}

		/// <summary>
		/// Only the first matching item is marked; AddRecipient's duplicate check keeps at most one
		/// per address.
		/// </summary>
		private void NamesListSent(string recipientAddress)
		{
			MessageTrackItem trackItem;
			string recipientAddressLow = recipientAddress.ToLower();
			lock(namesList.SyncRoot)
			{
				for(int i = 0; i < namesList.Count; i++)
				{
					trackItem = ((MessageTrackItem)namesList[i]);
					if(trackItem.endPoint.toLow == recipientAddressLow)
					{
						trackItem.sent = true;
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns early for an address already tracked, which also stops alias cycles. Postmaster
		/// addresses are marked sent at once and kept out of the local and remote lists. A local
		/// alias expands recursively with the alias as sender and is itself removed from the
		/// header. For example, "team" expanding to a local "a" and an external "b" puts a in the
		/// local list and b in the remote list.
		/// </summary>
		public void AddRecipient(string fromAddress, string recipientAddress)
		{
			Alias alias = null;			
			string recipientAddressLow = recipientAddress.ToLower();
			MessageTrackItem trackItem = new MessageTrackItem(fromAddress, recipientAddress);

			if(this.NamesListContains(recipientAddress))
				return;

			this.NamesListAdd(trackItem);

			// The postmaster check uses the lowercased address, while the local and alias checks
			// receive the address as given.
			if(mailman.IsLocalPostmasterAddress(recipientAddressLow))
			{
				trackItem.sent = true;
				lock(postMasterList.SyncRoot)
				{
					this.postMasterList.Add(recipientAddress);
				}
				return;
			}
			else if(mailman.IsLocalAddress(recipientAddress))
			{
				if(mailman.GetAlias(recipientAddress, out alias))
				{
					string[] aliases = (string[])alias.AliasList.ToArray(typeof(string));
					foreach(string aliasEntry in aliases)
						this.AddRecipient(recipientAddress, aliasEntry);

					this.HeaderFile.RemoveRecipient(recipientAddress, true);
					trackItem.sent = true;
				}
				else
				{
					lock(localRecipients)
					{
						this.localRecipients.Add(new LocalRecipient(recipientAddress));           
					}
					this.HeaderFile.AddRecipient(recipientAddress, true);
				}
			}
			else
			{
				lock(remoteRecipients)
				{
					this.remoteRecipients.Add(new RemoteRecipient(recipientAddress));
				}
				this.HeaderFile.AddRecipient(recipientAddress, true);
			}					
		}

		/// <summary>
		/// Local recipients are searched first, then remote, comparing case-insensitively and
		/// returning null when neither matches. Both lookups use the fields directly, so they find
		/// nothing if recipients have not been loaded yet.
		/// </summary>
		public Recipient GetRecipient(string recipientAddress)
		{
			Recipient recipient = this.GetLocalRecipient(recipientAddress);

			if(recipient == null)
				recipient = this.GetRemoteRecipient(recipientAddress);

			return recipient;
		}

		public LocalRecipient GetLocalRecipient(string recipientAddress)
		{
            lock (localRecipients)
            {
                for (int i = 0; i < localRecipients.Count; i++)
                    if (localRecipients[i].RecipientAddress.ToUpper() == recipientAddress.ToUpper())
                        return (LocalRecipient)localRecipients[i];
            }

			return null;
		}

		public RemoteRecipient GetRemoteRecipient(string recipientAddress)
		{
            lock (remoteRecipients)
            {
                for (int i = 0; i < remoteRecipients.Count; i++)
                    if (remoteRecipients[i].RecipientAddress.ToUpper() == recipientAddress.ToUpper())
                        return (RemoteRecipient)remoteRecipients[i];
            }

			return null;
		}
		/// <summary>
		/// Returns the part after the first '@', or the whole string when there is none, for the
		/// domain lookups in ReportDeliveries.
		/// </summary>
		private string StripDomain(string email)
		{
			int atIndex = email.IndexOf('@');

			if(atIndex != -1)
				return email.Substring(atIndex + 1);
			else
				return email;
		}

		private static Mailman mailman = Mailman.Get();

		/// <summary>
		/// Header file layout: a "Written" line, the return path, then the recipients joined by
		/// commas.
		/// </summary>
		public static string headerFormatStr = "Written\r\n{0}\r\n{1}\r\n";
		public static string messageHeaderFormatStr = "From: <{0}>\r\n" +
			"To: {1}\r\n" +
			"Date: {2}\r\n" +
			"Subject: {3}\r\n" +
			"message-id: {4}\r\n" +
			"Mime-Version: 1.0\r\n" +
			"Content-Type: text/plain; charset=\"iso-8859-1\"\r\n" +
			"Content-Transfer-Encoding: 7bit\r\n";

		
		public static void AddMessageToSpool(string spoolPath, string returnPath, string[] recipients, string subject, string[] addtlHeaderLines, string messageText)
		{
			AddMessageToSpool(spoolPath, returnPath, returnPath, recipients, subject, addtlHeaderLines, messageText);
		}

		/// <summary>
		/// Nothing is written when the recipient array is empty. Recipients ["a@x", "b@y"] become
		/// "&lt;a@x&gt;, &lt;b@y&gt;" in the To line and "a@x,b@y" in the header file.
		/// </summary>
		public static void AddMessageToSpool(string spoolPath, string returnPath, string from, string[] recipients, string subject, string[] addtlHeaderLines, string messageText)
		{
			string fileName = mailman.GetUniqueSpoolFileName();			
			string headerFilePath = Path.Combine(spoolPath, String.Format("{0}.hdr", fileName));
			String date = EvbeDex.ZallaLio.Mime.RFC2822Formatter.FormatDate(DateTime.Now);
			string messageFilePath = Path.Combine(spoolPath, String.Format("{0}.eml", fileName));
			int i;

			// The ID combines the current tick count, the unique spool file name and the
			// configured host name.
			string messageID = String.Format("<{0}_{1}@{2}>", Environment.TickCount, fileName, mailman.settings.hostName);
			string recipientsMultiple = "";
			string recipientsCommaList = "";
			
			StringBuilder builder = new StringBuilder();

			if(recipients.Length > 0)
			{
				recipientsCommaList += String.Format("<{0}>", recipients[0]);
				recipientsMultiple += recipients[0];

				for(i = 1; i < recipients.Length; i++)
				{
					recipientsCommaList += String.Format(", <{0}>", recipients[i]);
					recipientsMultiple += "," + recipients[i];
				}
			}
			else
				return;
			
			// The body always ends with CRLF, and every line does.
			messageText = messageText.Replace("\r\n", "\n").Replace("\n", "\r\n");
			if(!messageText.EndsWith("\r\n"))
				messageText += "\r\n";

			builder.AppendFormat(messageHeaderFormatStr, from, recipientsCommaList, date, subject, messageID);

			// Extra header lines are trimmed, and lines that are empty or only whitespace are
			// skipped.
			for(i = 0; i < addtlHeaderLines.Length; i++)
				if(addtlHeaderLines[i].Trim().Length > 0)
					builder.AppendFormat("{0}\r\n", addtlHeaderLines[i].Trim());

			// The blank line separates the headers from the body.
			builder.AppendFormat("\r\n{0}", messageText);

			string message = builder.ToString();
			string header = String.Format(headerFormatStr, returnPath, recipientsMultiple);

			// The body file is written before the header file.
			WriteToSpool(messageFilePath, ref message);			
			WriteToSpool(headerFilePath, ref header);
		}

		/// <summary>
		/// Creates or overwrites the file and writes the text using the system default encoding.
		/// Closing the writer flushes the buffered stream. If opening the file throws, there is no
		/// writer to close and the exception propagates.
		/// </summary>
		public static void WriteToSpool(string filePath, ref string text)
		{			
			StreamWriter sw = null;

			try
			{
				Stream fs = new BufferedStream(new FileStream(filePath, FileMode.Create, FileAccess.Write));
				sw = new StreamWriter(fs, Encoding.Default);
				sw.Write(text);
			}
			finally
			{
				if(sw != null)
					sw.Close();				
			}
		}
	}
}
