/*
 * Runs the relay server's spool delivery on one background thread. Each pass scans the spool
 * directory for .hdr files and wraps each new one in a SpoolMessage. It then moves every tracked
 * message through a chain of statuses: Writing, Delay, Preprocess, SpamCheck, LocalDelivery and
 * RemoteDelivery. Loaded messages are kept in a hash for lookups and a list for iteration; a
 * priority list holds messages pushed for immediate handling. Spam checks and remote sends run on
 * dedicated threads up to maxRelayThreads, or else on a small-message pool, and report back
 * through events. Bounces, auto-replies and size notices are written back into the spool as new
 * messages. The single instance comes from Get, and Start begins the loop.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
namespace EvbeDex.ZallaLio.RelayServer
{
    using EvbeDex.ZallaLio.Mime;
    using EvbeDex.ZallaLio.MailStore;
    using EvbeDex.ZallaLio.SmtpClient;
    using EvbeDex.ZallaLio.Utilities;
    using System.Collections;
    using System.Threading;

    /// <summary>
    /// Single delivery engine. Only Get creates it, and the loop thread started by Start drives it,
    /// while session threads call back into it when checks or sends finish.
    /// </summary>
    public class DeliveryManager
    {
        /// <summary>
        /// Maps SpoolMessage.GetHashKey of a header path to its SpoolMessage. AddSpoolMessage and
        /// RemoveSpoolMessage always change it together with deliveryList, and LoadNewSpoolMessages
        /// uses it to skip files already loaded.
        /// </summary>
        private Hashtable deliveryHash;
        /// <summary>
        /// Every loaded message, in load order. DeliverRegularMessages works on a clone of it, and
        /// DeliveryListClone hands out copies.
        /// </summary>
        private ArrayList deliveryList;
        /// <summary>
        /// Messages queued by PushDelivery. They also stay in deliveryList, so a pushed message can
        /// be processed twice in one pass: once from here and once in the regular sweep.
        /// </summary>
        private ArrayList priorityList;
        /// <summary>
        /// Current spool directory. LoadOperationalSettings switches it when the configured path
        /// changes.
        /// </summary>
        private string spoolPath;
        private bool isRunning;
        /// <summary>
        /// Read once in the constructor to size the small-message pool. Later thread-limit checks
        /// read maxRelayThreads from settings directly.
        /// </summary>
        private int maxThreads;
        private Log log;
        
        /// <summary>
        /// Milliseconds a new message waits in the Delay status. It is relayInterval times 60000,
        /// or 5000 when settings cannot be read.
        /// </summary>
        private int virusCheckDelay;

        private ListDigestProcessor listDigestProcessor;
        private AutoResponseLoopDetector autoResponseLoopDetector;

        /// <summary>
        /// Environment.TickCount deadline for the next digest run. It starts at zero, so the first
        /// pass runs the digest processor; after that the next run is due 600000 ms (ten minutes)
        /// later.
        /// </summary>
        private long nextListDigestProcessTime;

        /// <summary>
        /// Recomputed on every pass as now minus two hours. A message still writing that was
        /// created before this moment is dropped.
        /// </summary>
        private DateTime writeTimeOut;

        /// <summary>
        /// Shared settings and mailbox access, fetched once when the type is initialised.
        /// </summary>
        private static Mailman mailman = Mailman.Get();
        private static DeliveryManager deliveryManager = null;

        /// <summary>
        /// Releases reported by completion callbacks, guarded by threadCountLockObj. The
        /// ThreadCount getter folds them into threadCount lazily.
        /// </summary>
        private int freedThreadCount;
        /// <summary>
        /// Dedicated session threads believed to be running. They are counted against
        /// maxRelayThreads, and LoadNewSpoolMessages recounts them on every pass.
        /// </summary>
        private int threadCount;
        /// <summary>
        /// Wait before the next relay attempt, indexed by RelayAttempts minus one. Its length of
        /// four also caps the number of attempts, and LoadOperationalSettings replaces it on every
        /// pass.
        /// </summary>
        private static TimeSpan[] retryOffsets = new TimeSpan[]{new TimeSpan(0, 10, 0), 
                                                                   new TimeSpan(0, 10, 0), 
                                                                   new TimeSpan(0, 20, 0), 
                                                                   new TimeSpan(0, 60, 0)};

        /// <summary>
        /// Used only for small messages, and only when the dedicated thread limit has been reached.
        /// </summary>
        private Utilities.ThreadPool smallMessageThreadPool;

        /// <summary>
        /// Fed the sender, size and remote recipient count of each new message while
        /// spamMonitorEnabled is set. It raises spamAlertEvent, handled by
        /// spamMonitor_spamAlertEvent.
        /// </summary>
        private SpamMonitor spamMonitor;
        private bool spamMonitorEnabled;

        private Hashtable messageIDHash;
        private long messageIDHashTimeout;

        /// <summary>
        /// Guards freedThreadCount and the fold of releases into threadCount.
        /// </summary>
        public object threadCountLockObj;

        private Thread deliveryThread;

        /// <summary>
        /// TickCount at the start of the latest spool scan.
        /// </summary>
        private long lastLoadTime;

        /// <summary>
        /// Number of .hdr files seen at the last scan or at the last GetMessageCount reload.
        /// </summary>
        private int messageCount;

        public Log Log
        {
            get
            {
                return log;
            }
        }

        /// <summary>
        /// Returns a shallow copy taken under the list lock, so callers can enumerate it while the
        /// loop adds and removes messages. The first new ArrayList is replaced by the clone.
        /// </summary>
        public ArrayList DeliveryListClone
        {
            get
            {
                ArrayList d = new ArrayList();
                lock (deliveryList.SyncRoot)
                {
                    d = (ArrayList)deliveryList.Clone();
                }
                return d;
            }
        }

        /// <summary>
        /// Applies pending releases before returning. Example: threadCount 5 and freedThreadCount 2
        /// give 3, and freedThreadCount resets to 0. The clamp at zero matters because
        /// LoadNewSpoolMessages resets threadCount to a fresh count that may already exclude
        /// threads whose release is still pending.
        /// </summary>
        public int ThreadCount
        {
            get
            {
                // The unlocked check avoids taking the lock on every read when nothing has been
                // freed.
                if (freedThreadCount > 0)
                {
                    lock (threadCountLockObj)
                    {
                        threadCount -= freedThreadCount;
                        if (threadCount < 0) threadCount = 0;
                        freedThreadCount = 0;
                    }
                }
                return threadCount;
            }
        }

        public bool IsRunning
        {
            get
            {
                return this.isRunning;
            }
        }

        /// <summary>
        /// Does nothing while already running. An earlier delivery thread that is still alive, for
        /// example after Stop but before its loop noticed, is aborted so it does not keep running
        /// beside the new one.
        /// </summary>
        public void Start()
        {
            if (!isRunning)
            {
                isRunning = true;
                if (deliveryThread != null && deliveryThread.IsAlive) deliveryThread.Abort();
                deliveryThread = new Thread(new ThreadStart(DeliverMessages));
                deliveryThread.Priority = ThreadPriority.AboveNormal;
                // A new thread's Name is null, so this yields just the prefix.
                deliveryThread.Name = "deliveryThread_" + deliveryThread.Name;
                deliveryThread.Start();
            }
        }

        /// <summary>
        /// Only clears the flag. The loop exits after finishing its current pass and five-second
        /// sleep, and sessions already running are not stopped.
        /// </summary>
        public void Stop()
        {
            this.isRunning = false;
        }
             
        /// <summary>
        /// Aborts the spam-check or send thread of each tracked message, working on a copy of the
        /// list so removals during the loop cannot disturb it.
        /// </summary>
        public void KillSessions()
        {
            ArrayList spoolClone = (ArrayList)deliveryList.Clone();
            foreach (SpoolMessage s in spoolClone)
                if (s.ProcessingThread != null && s.ProcessingThread.IsAlive) s.ProcessingThread.Abort();
        }
        
        /// <summary>
        /// fileName is relative to the spool. It is combined with spoolPath and hashed the same way
        /// LoadNewSpoolMessages keys full header paths. Returns false, with spoolMessage null, when
        /// the file is not loaded.
        /// </summary>
        public bool GetSpoolMessage(string fileName, out SpoolMessage spoolMessage)
        {
            string key = SpoolMessage.GetHashKey(System.IO.Path.Combine(spoolPath, fileName));
            spoolMessage = null;
            lock (deliveryHash.SyncRoot)
            {
                if (deliveryHash.Contains(key))
                {
                    spoolMessage = (SpoolMessage)deliveryHash[key];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only sets the flag. ProcessMessage aborts any working thread and removes the message on
        /// its next pass.
        /// </summary>
        public void Kill(string fileName)
        {
            SpoolMessage spoolMessage = null;
            if (GetSpoolMessage(fileName, out spoolMessage)) spoolMessage.Kill = true;
        }

        /// <summary>
        /// Setting NextRelayAttempt to now lets the remote-delivery time check in ProcessMessage
        /// pass, and queuing the message makes the next loop pass handle it first. Unknown files
        /// are ignored.
        /// </summary>
        public void PushDelivery(string fileName)
        {
            SpoolMessage spoolMessage = null;
            if (GetSpoolMessage(fileName, out spoolMessage))
            {
                spoolMessage.NextRelayAttempt = DateTime.Now;
                lock (priorityList.SyncRoot)
                {
                    priorityList.Add(spoolMessage);
                }
            }
        }
               
        /// <summary>
        /// Throws when the list does not exist. It first asks for the list mailbox under the token
        /// "Manual Digest Send". If refused, it falls back to an existing manager, or creates one
        /// with a "digest" mailbox. The digest runs only when listDigestProcessor is set.
        /// </summary>
        public void SendMailListDigest(string listAddress)
        {
            List list = null;
            MailboxManager digestManager = null;
            string mailboxID = "Manual Digest Send";

            if (!mailman.GetList(listAddress, out list)) throw new Exception(string.Format("The mailing list {0} could not be found.", listAddress));

            try
            {
                if (mailman.RequestMailbox(listAddress, mailboxID, false, out digestManager) != MailboxAccessReplyType.OK)
                {
                    if (!mailman.GetMailboxManager(listAddress, out digestManager))
                    {
                        digestManager = new MailboxManager(listAddress, list.directory);
                        digestManager.CreateMailbox("digest");
                    }
                }

                if (digestManager == null) throw new Exception(string.Format("Failed to access the mailbox for {0}.", listAddress));
                if (listDigestProcessor != null) listDigestProcessor.ProcessDigest(listAddress, list, digestManager);
            }
            finally
            {
                // Releases with the same token used in RequestMailbox, and runs even when
                // processing throws.
                if (digestManager != null) digestManager.ReleaseAccess(mailboxID);
            }
        }

        /// <summary>
        /// A key already in the hash returns early, so a header file is tracked only once. The hash
        /// is updated before the list, each under its own lock.
        /// </summary>
        private void AddSpoolMessage(SpoolMessage spoolMessage)
        {
            string key;
            lock (deliveryHash.SyncRoot)
            {
                key = spoolMessage.GetHashKey();
                if (deliveryHash.Contains(key)) return;
                deliveryHash.Add(key, spoolMessage);
            }
            lock (deliveryList.SyncRoot)
            {
                deliveryList.Add(spoolMessage);
            }
        }
        
        /// <summary>
        /// A file with the message's name in the quarantine directory is taken to mean the scanner
        /// caught it. With InformSender the sender gets a virus bounce; the quarantine copy is
        /// deleted in either case. Nothing happens when no scanner is set or the directory is
        /// missing.
        /// </summary>
        private void HandleVirus(SpoolMessage spoolMessage)
        {
            if (mailman.settings.virusScanner == VirusScannerType.None) return;
            if (!Directory.Exists(mailman.settings.virusQuarentineDirectory)) return;
            string fileName = Path.GetFileName(spoolMessage.MessageFilePath);
            string spooledVirusPath = Path.Combine(mailman.settings.virusQuarentineDirectory, fileName);
            if (File.Exists(spooledVirusPath))
            {
                if (mailman.settings.virusAction == VirusActionOption.InformSender) Bouncer.BounceVirus(spoolPath, spoolMessage, spooledVirusPath);
                File.Delete(spooledVirusPath);
            }
        }

        /// <summary>
        /// Runs three separate try blocks so a failure in one stage does not stop the next. Logging
        /// and virus handling errors are ignored. If deleting files fails and the header file still
        /// exists, the method returns early, leaving the message tracked so a later pass tries
        /// again.
        /// </summary>
        private void RemoveSpoolMessage(SpoolMessage spoolMessage)
        {
            try
            {
                if (this.log != null) this.log.Add(string.Format("Delivery finished for {0} at {1}\t[id:{2}]", spoolMessage.HeaderFile.ReturnPath, DateTime.Now.ToLongTimeString(), spoolMessage.FileName), LogLevels.Normal);
                HandleVirus(spoolMessage);
            }
            catch { }
            try
            {
                if (File.Exists(spoolMessage.HeaderFilePath)) File.Delete(spoolMessage.HeaderFilePath);
                if (File.Exists(spoolMessage.MessageFilePath)) File.Delete(spoolMessage.MessageFilePath);
            }
            catch (Exception ex)
            {
                if (File.Exists(spoolMessage.HeaderFilePath)) return;
                // The header is gone, so only the message file failed to delete. The error is
                // logged and the message is still dropped from tracking.
                if (this.log != null) this.log.Add(string.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
            }
            try
            {
                // Removes the message from all three collections, each under its own lock.
                // Removing something absent from a collection has no effect.
                lock (deliveryHash.SyncRoot)
                {
                    deliveryHash.Remove(spoolMessage.GetHashKey());
                }
                lock (deliveryList.SyncRoot)
                {
                    deliveryList.Remove(spoolMessage);
                }
                lock (priorityList.SyncRoot)
                {
                    priorityList.Remove(spoolMessage);
                }
            }
            catch (Exception ex)
            {
                if (this.log != null) this.log.Add(string.Format("{0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
            }
        }
               
        /// <summary>
        /// Body of the delivery thread. Each pass reloads settings, cleans the spool, loads new
        /// files, handles pushed messages, handles regular messages and runs the digest when due.
        /// An exception inside a pass is logged and the loop continues; the outer catch logs
        /// anything that escapes the loop, such as an abort.
        /// </summary>
        public void DeliverMessages()
        {
            if (this.log != null) this.log.Add(string.Format("Delivery server started at {0}", DateTime.Now.ToString()), LogLevels.Normal);
            try
            {
                try
                {
                    while (isRunning)
                    {
                        try
                        {
                            // Runs first because spoolPath, the retry offsets, writeTimeOut and
                            // virusCheckDelay are all used later in the same pass.
                            LoadOperationalSettings();
                            CleanSpoolDirectory();
                            LoadNewSpoolMessages();
                            DeliverPriorityMessages();
                            DeliverRegularMessages();
                            // The digest processor is started at most once per ten minutes and is
                            // skipped while it is still running.
                            if (Environment.TickCount > this.nextListDigestProcessTime)
                            {
                                if (!listDigestProcessor.IsRunning) listDigestProcessor.Run();
                                nextListDigestProcessTime = Environment.TickCount + 600000;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (this.log != null) this.log.Add(string.Format("Exception: {0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
                        }
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception ex)
                {
                    if (this.log != null) this.log.Add(string.Format("Forced Exit Exception: {0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
                }
            }
            finally
            {
                // Clearing the flag here lets Start launch a new loop after any kind of exit.
                isRunning = false;
                if (this.log != null) this.log.Add(string.Format("Relay server stopped at {0}", DateTime.Now.ToString()), LogLevels.Normal);
            }
        }

        /// <summary>
        /// When reload is false, returns the count cached by the last scan without touching the
        /// disk.
        /// </summary>
        public int GetMessageCount(bool reload)
        {
            if (reload)
            {
                string[] files = Directory.GetFiles(spoolPath, "*.hdr");
                messageCount = files.Length;
            }
            return messageCount;
        }

        /// <summary>
        /// Recounts dedicated threads, then creates a SpoolMessage for each unseen header file. It
        /// stops after 1001 new files in one pass, since loadCount is checked after incrementing;
        /// the rest are picked up on later passes.
        /// </summary>
        private void LoadNewSpoolMessages()
        {
            SpoolMessage sm;
            int loadCount = 0;
            threadCount = 0;
            lock (deliveryList.SyncRoot)
            {
                for (int i = 0; i < deliveryList.Count; i++)
                {
                    sm = (SpoolMessage)deliveryList[i];
                    // Only sessions with ReportThread set count against maxRelayThreads. Pool
                    // sessions have it cleared.
                    if (sm.ReportThread && sm.IsProcessing) threadCount++;
                }
            }
            
            lastLoadTime = Environment.TickCount;
            string[] files = Directory.GetFiles(spoolPath, "*.hdr");
            messageCount = files.Length;
            foreach (string file in files)
            {
                string key = SpoolMessage.GetHashKey(file);
                // An unlocked pre-check. AddSpoolMessage checks the key again under the lock
                // before adding.
                if (!deliveryHash.Contains(key))
                {
                    sm = new SpoolMessage(file);
                    if (sm != null)
                    {
                        if (this.log != null) this.log.Add(string.Format("Delivery started for {0} at {1}\t[id:{2}]", sm.HeaderFile.ReturnPath, DateTime.Now.ToLongTimeString(), sm.FileName), LogLevels.Normal);
                        AddSpoolMessage(sm);
                    }
                    loadCount++;
                    if (loadCount > 1000) return;
                }
            }
        }

        /// <summary>
        /// Takes a snapshot and clears the list under one lock, so pushes made during processing
        /// wait for the next pass. Failures here do not count as relay attempts; the message is
        /// removed only when one of its spool files is gone.
        /// </summary>
        private void DeliverPriorityMessages()
        {
            ArrayList deliveryClone;
            SpoolMessage sm = null;
            lock (priorityList.SyncRoot)
            {
                deliveryClone = (ArrayList)priorityList.Clone();
                priorityList.Clear();
            }
            // Runs from the end, so the most recently pushed message is processed first.
            for (int i = deliveryClone.Count - 1; i >= 0; i--)
            {
                sm = (SpoolMessage)deliveryClone[i];
                try
                {
                    ProcessMessage(sm);
                }
                catch (Exception ex)
                {
                    if (this.log != null) this.log.Add(string.Format("Exception: {0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
                    if (!File.Exists(sm.MessageFilePath) || !File.Exists(sm.HeaderFilePath)) RemoveSpoolMessage(sm);
                }
            }
        }

        /// <summary>
        /// Processes a snapshot newest-first. An exception counts as a relay attempt. Example with
        /// four offsets: the first failure makes RelayAttempts 1 and waits retryOffsets[0], and the
        /// fourth gives 4, which is not below 4, so the message is removed.
        /// </summary>
        private void DeliverRegularMessages()
        {
            ArrayList deliveryClone;
            SpoolMessage sm = null;
            lock (deliveryList.SyncRoot)
            {
                deliveryClone = (ArrayList)deliveryList.Clone();
            }
            for (int i = deliveryClone.Count - 1; i >= 0; i--)
            {
                sm = (SpoolMessage)deliveryClone[i];
                try
                {
                    ProcessMessage(sm);
                }
                catch (Exception ex)
                {
                    if (this.log != null) this.log.Add(string.Format("Exception: {0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
                    if (++sm.RelayAttempts < retryOffsets.Length)
                        sm.NextRelayAttempt = DateTime.Now + retryOffsets[sm.RelayAttempts - 1];
                    else
                        RemoveSpoolMessage(sm);
                    // A message whose .eml or .hdr file has disappeared is dropped even when
                    // retries remain.
                    if (!File.Exists(sm.MessageFilePath) || !File.Exists(sm.HeaderFilePath)) RemoveSpoolMessage(sm);
                }
            }
        }

        /// <summary>
        /// Replaces only the first match, found case-insensitively. Example: line "run.exe
        /// %FILEPATH", txtToReplace "%filepath" and replacementTxt "a.eml" give "run.exe a.eml". A
        /// line without a match is returned unchanged.
        /// </summary>
        private string DoReplace(string replacementLine, string txtToReplace, string replacementTxt)
        {
            int index = replacementLine.ToLower().IndexOf(txtToReplace.ToLower());
            if (index != -1)
                return string.Format("{0}{1}{2}", replacementLine.Substring(0, index), replacementTxt, replacementLine.Substring(index + txtToReplace.Length));
            return replacementLine;
        }

        /// <summary>
        /// Splits the command line into program and arguments. A quoted start ends at the closing
        /// quote: "\"C:\Tools\scan.exe\" -f x" gives program C:\Tools\scan.exe and arguments "-f
        /// x". Otherwise it splits at the first space. With no space, or no closing quote, the
        /// whole line is the program.
        /// </summary>
        private void LaunchExe(SpoolMessage spoolMessage)
        {
            try
            {
                string cmdLine = DoReplace(mailman.settings.spoolExecutableCmdLine, "%filepath", spoolMessage.MessageFilePath);
                string program = cmdLine.Trim();
                string arguments = "";
                int end = program.StartsWith("\"") ? program.IndexOf('"', 1) : program.IndexOf(' ');
                if (end > 0)
                {
                    arguments = program.Substring(end + 1).Trim();
                    program = program.Substring(0, end).Trim('"');
                }
                ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
                // Starts the program directly rather than through the shell, and does not wait for
                // it to exit. Launch errors are only logged.
                startInfo.UseShellExecute = false;
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                if (this.log != null) this.log.Add(string.Format("Exception: {0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
            }
        }

        /// <summary>
        /// Advances the message by one or more statuses per call and returns wherever the next step
        /// needs a later pass. Delay falls through to Preprocess in the same call, while Preprocess
        /// and SpamCheck return. Remote delivery runs only after all local work.
        /// </summary>
        private void ProcessMessage(SpoolMessage spoolMessage)
        {
            // A failed message is removed and goes no further on this pass.
            if (spoolMessage.Failed)
            {
                RemoveSpoolMessage(spoolMessage);
                return;
            }
            if (spoolMessage.Kill)
            {
                if (spoolMessage.IsProcessing) spoolMessage.ProcessingThread.Abort();
                RemoveSpoolMessage(spoolMessage);
                return;
            }
            // writeTimeOut is two hours ago, so this removes a message that has been stuck in
            // writing for over two hours.
            if (spoolMessage.IsWriting && writeTimeOut > spoolMessage.CreationDate)
            {
                RemoveSpoolMessage(spoolMessage);
                return;
            }
            // Skips messages still being written or owned by a session thread. The session
            // callbacks advance the status.
            if (spoolMessage.IsWriting || spoolMessage.IsProcessing) return;
            if (spoolMessage.DeliveryStatus == DeliveryStatus.Writing)
            {
                // The size bounce marks every recipient Bounced, but the status still moves on to
                // Delay. With no recipients left, the message is removed once it is finished.
                if (ViolatesSizeLimit(spoolMessage))
                {
                    ArrayList recipients = new ArrayList();
                    foreach (Recipient recipient in spoolMessage.LocalRecipients) recipients.Add(recipient);
                    foreach (Recipient recipient in spoolMessage.RemoteRecipients) recipients.Add(recipient);
                    Bounce(spoolMessage, recipients, BounceReason.SizeLimitExceeded);
                }
                // The external program and the spam monitor run once per message, at this first
                // stage only.
                if (mailman.settings.runExecutableOnSpoolMessages) LaunchExe(spoolMessage);
                if (spamMonitorEnabled) spamMonitor.Add(spoolMessage.HeaderFile.ReturnPath, (int)spoolMessage.Size, spoolMessage.RemoteRecipients.Count);
                spoolMessage.DeliveryStatus = DeliveryStatus.Delay;
                // Delay is in TickCount milliseconds; relayInterval is in minutes, and the wait
                // gives an external virus scanner time to remove the file before delivery.
                spoolMessage.Delay = Environment.TickCount + this.virusCheckDelay;
                return;
            }
            if (spoolMessage.DeliveryStatus == DeliveryStatus.Delay)
            {
                // Waits until the Delay deadline has passed, retrying on later passes.
                if (spoolMessage.Delay > Environment.TickCount) return;
                // With a scanner configured, a message file missing after the delay is treated as
                // removed by the scanner. RemoveSpoolMessage then checks the quarantine for a
                // matching file.
                if (mailman.settings.virusScanner != VirusScannerType.None && !File.Exists(spoolMessage.MessageFilePath))
                {
                    RemoveSpoolMessage(spoolMessage);
                    return;
                }
                spoolMessage.DeliveryStatus = DeliveryStatus.Preprocess;
            }
            if (spoolMessage.DeliveryStatus == DeliveryStatus.Preprocess)
            {
                // DoPreprocessing does nothing, so this step only costs one pass before the spam
                // check.
                DoPreprocessing(spoolMessage);
                spoolMessage.DeliveryStatus = DeliveryStatus.SpamCheck;
                return;
            }
            if (spoolMessage.DeliveryStatus == DeliveryStatus.SpamCheck)
            {
                // Only mail whose return path is not a local address is spam-checked. DoSpamCheck
                // either starts a session, which later sets LocalDelivery in SpamCheckCompleted,
                // or does nothing when no thread is free, leaving the check to a later pass.
                if (!mailman.IsLocalAddress(spoolMessage.HeaderFile.ReturnPath))
                {
                    DoSpamCheck(spoolMessage);
                    return;
                }
                spoolMessage.DeliveryStatus = DeliveryStatus.LocalDelivery;
            }
            if (spoolMessage.DeliveryStatus == DeliveryStatus.LocalDelivery)
            {
                // Postmaster delivery happens first and is independent of the recipient lists.
                if(spoolMessage.DeliverToPostmaster) DeliverToPostmaster(spoolMessage);
                if (spoolMessage.LocalRecipients.Count > 0)
                {
                    // Starts local delivery at recursion depth 0.
                    DoLocalDelivery(spoolMessage, 0);
                    spoolMessage.DeliveryStatus = DeliveryStatus.RemoteDelivery;
                }
                else
                    spoolMessage.DeliveryStatus = DeliveryStatus.RemoteDelivery;
            }
            // Remote sends wait for NextRelayAttempt and need remote recipients. Otherwise the
            // message is removed once IsFinished reports that nothing is pending.
            if (spoolMessage.DeliveryStatus == DeliveryStatus.RemoteDelivery && DateTime.Now > spoolMessage.NextRelayAttempt && spoolMessage.RemoteRecipients.Count > 0)
                DoRemoteDelivery(spoolMessage);
            else if (spoolMessage.IsFinished)
                RemoveSpoolMessage(spoolMessage);
        }

        /// <summary>
        /// Intentionally empty in this build.
        /// </summary>
        private void DoPreprocessing(SpoolMessage spoolMessage)
        {
        }

        /// <summary>
        /// Uses a dedicated thread while ThreadCount is below maxRelayThreads; its completion
        /// releases the slot because ReportThread is true. Otherwise only small messages go to the
        /// pool, with ReportThread false, and larger ones wait for a later pass. The results
        /// handler is attached before the work starts.
        /// </summary>
        private void DoSpamCheck(SpoolMessage spoolMessage)
        {
            if (ThreadCount < mailman.settings.maxRelayThreads)
            {
                spoolMessage.ReportThread = true;
                SpamCheckSession spamCheckSession = new SpamCheckSession(spoolMessage);
                spamCheckSession.resultsEvent += new SpamCheckResultsDelegate(SpamCheckCompleted);
                Thread spamCheckThread = new Thread(new ThreadStart(spamCheckSession.Check));
                spamCheckThread.Priority = ThreadPriority.Normal;
                spamCheckThread.Name = "spamCheck_" + spamCheckThread.Name;
                spamCheckThread.Start();
                // Counting the slot at once makes later messages in the same pass see it as taken.
                threadCount++;
                spoolMessage.ProcessingThread = spamCheckThread;
            }
            else
            {
                if (spoolMessage.IsSmallMessage && !smallMessageThreadPool.IsFull)
                {
                    SpamCheckSession spamCheckSession = new SpamCheckSession(spoolMessage);
                    spamCheckSession.resultsEvent += new SpamCheckResultsDelegate(SpamCheckCompleted);
                    spoolMessage.ReportThread = false;
                    spoolMessage.ProcessingThread = smallMessageThreadPool.Add(new ThreadStart(spamCheckSession.Check));
                }
            }
        }

        /// <summary>
        /// Runs on the check thread. When any checks failed, their names are joined with ", ", so
        /// {"A","B"} gives "A, B". The result is stored in the in-memory header and written into
        /// the file on disk. The status always moves to LocalDelivery, and a dedicated thread
        /// reports its release.
        /// </summary>
        private void SpamCheckCompleted(SpoolMessage spoolMessage, string[] failedChecks)
        {
            if (failedChecks.Length > 0)
            {
                // The temporary copy sits in the spool under the message's base name plus
                // "_tmp.eml".
                string tmpPath = Path.Combine(spoolPath, Path.GetFileNameWithoutExtension(spoolMessage.FileName) + "_tmp.eml");
                bool spamHeaderReplaced = false;
                string spamHeaderLine;
                string fileLine;
                // Stays true unless the whole copy finishes, so the original file is replaced only
                // by a complete rewrite.
                bool failed = true;
                spamHeaderLine = failedChecks[0];
                for (int i = 1; i < failedChecks.Length; i++) spamHeaderLine += ", " + failedChecks[i];
                spoolMessage.Message.Header["x-zallalio-spam"] = spamHeaderLine;
                spamHeaderLine = "x-zallalio-spam: " + spamHeaderLine;
                try
                {
                    // Reads and writes with the same Encoding.Default, so each byte is written
                    // back as it was read.
                    using (StreamReader sr = new StreamReader(spoolMessage.MessageFilePath, System.Text.Encoding.Default))
                    {
                        using (StreamWriter sw = new StreamWriter(tmpPath, false, System.Text.Encoding.Default))
                        {
                            sw.NewLine = "\r\n";
                            fileLine = sr.ReadLine();
                            while (fileLine != null)
                            {
                                // Replaces the first existing x-zallalio-spam header line. If
                                // there is none, the header goes just before the first blank line,
                                // which ends the header block. A file with no blank line gets no
                                // header on disk.
                                if (!spamHeaderReplaced)
                                {
                                    if (fileLine.ToLower().StartsWith("x-zallalio-spam:"))
                                    {
                                        sw.WriteLine(spamHeaderLine);
                                        spamHeaderReplaced = true;
                                    }
                                    else
                                    {
                                        if (fileLine.Trim().Length == 0)
                                        {
                                            sw.WriteLine(spamHeaderLine);
                                            sw.WriteLine("");
                                            spamHeaderReplaced = true;
                                        }
                                        else
                                            sw.WriteLine(fileLine);
                                    }
                                }
                                else
                                    sw.WriteLine(fileLine);
                                fileLine = sr.ReadLine();
                            }
                        }
                    }
                    failed = false;
                }
                catch
                {
                    failed = true;
                }
                if (!failed)
                {
                    try
                    {
                        // Swaps the rewritten copy into place. Errors in the swap are ignored.
                        File.Delete(spoolMessage.MessageFilePath);
                        File.Move(tmpPath, spoolMessage.MessageFilePath);
                    }
                    catch { }
                }
            }
            // Advances even when no checks failed or the rewrite failed, so delivery is never held
            // up here.
            spoolMessage.DeliveryStatus = DeliveryStatus.LocalDelivery;
            if (spoolMessage.ReportThread) ThreadReleased();
        }

        /// <summary>
        /// Works on a copy of the local recipients, because handling can add recipients (forwards,
        /// catch-all, moderator) and complete others while the loop runs. After the loop any
        /// rejected recipients are bounced together. Recipients still present cause another round;
        /// depths 0 to 4 run, so at most five rounds.
        /// </summary>
        private void DoLocalDelivery(SpoolMessage spoolMessage, int recursionDepth)
        {
            ArrayList bounceRecipients = new ArrayList();
            LocalRecipient localRecipient;
            ContentFilterAction cfa;
            List mailingList = null;
            if (recursionDepth > 4) return;
            LocalRecipient[] localRecipients = new LocalRecipient[spoolMessage.LocalRecipients.Count];
            for (int i = 0; i < spoolMessage.LocalRecipients.Count; i++) localRecipients[i] = (LocalRecipient)spoolMessage.LocalRecipients[i];

            for (int i = 0; i < localRecipients.Length; i++)
            {
                try
                {
                    localRecipient = localRecipients[i];

                    #region message size limitations
                    // Notifications sent about full mailboxes carry X-ZallaLio-SizeLimitExceeded
                    // and skip these limits, so the warning still reaches a full mailbox.
                    if (localRecipient.User != null && localRecipient.Domain != null && localRecipient.MailboxManager != null && spoolMessage.Message.Header["X-ZallaLio-SizeLimitExceeded"].Trim().Length == 0)
                    {
                        // Mailbox Size is divided by 1,048,576 before comparing with
                        // maxMailboxSize, the figure UserSizeLimitExceeded reports as MB. Zero
                        // means no limit.
                        if (localRecipient.User.maxMailboxSize > 0 && localRecipient.MailboxManager.Size / (1024 * 1024) > localRecipient.User.maxMailboxSize)
                        {
                            Bounce(spoolMessage, localRecipient, BounceReason.MailboxSizeLimitExceeded);
                            // Sends the mailbox-full notices, throttled to one per week per
                            // address.
                            UserSizeLimitExceeded(localRecipient.RecipientAddress);
                            spoolMessage.RecipientCompleted(localRecipient, CompletionResult.Bounced);
                            continue;
                        }
                        // Domain Size is divided by 1024 and compared with maxSize, which
                        // DomainSizeLimitExceeded divides by 1024 again to report MB. Zero means
                        // no limit.
                        if (localRecipient.Domain.settings.maxSize > 0 && localRecipient.Domain.Size / 1024 > localRecipient.Domain.settings.maxSize)
                        {
                            Bounce(spoolMessage, localRecipient, BounceReason.DomainSizeLimitExceeded);
                            DomainSizeLimitExceeded(StripDomain(localRecipient.RecipientAddress));
                            spoolMessage.RecipientCompleted(localRecipient, CompletionResult.Bounced);
                            continue;
                        }
                    }
                    #endregion

                    #region Commands and lists
                    // Only addresses without a user can be command or list addresses. Both are
                    // marked Delivered in finally even if processing throws; the exception then
                    // reaches the per-recipient catch and is logged.
                    if (localRecipient.User == null)
                    {
                        if (mailman.IsCommandAddress(localRecipient.RecipientAddress)) 
                        {
                            try
                            {
                                ListProcessor.ProcessCommand(spoolMessage.Message, localRecipient.RecipientAddress);
                            }
                            finally
                            {
                                RecipientCompleted(spoolMessage, localRecipient, CompletionResult.Delivered);
                            }
                            continue;
                        }
                        if (mailman.IsList(localRecipient.RecipientAddress))
                        {
                            try
                            {
                                // Mail to a list with an empty return path is not distributed. It
                                // is handed to the list moderator as an added recipient instead.
                                if (spoolMessage.HeaderFile.ReturnPath.Trim().Length == 0)
                                {
                                    if (mailman.GetList(localRecipient.RecipientAddress, out mailingList)) spoolMessage.AddRecipient("", mailingList.moderator);
                                }
                                else
                                {
                                    ListProcessor listProcessor = new ListProcessor(spoolMessage.Message, spoolMessage.HeaderFile.ReturnPath, localRecipient.RecipientAddress);
                                    listProcessor.Process();
                                }
                            }
                            finally
                            {
                                RecipientCompleted(spoolMessage, localRecipient, CompletionResult.Delivered);
                            }
                            continue;
                        }
                    }
                    #endregion

                    // Decides the fate of this recipient. GetContentFilterAction never returns
                    // None, so one of the cases below applies.
                    cfa = GetContentFilterAction(spoolMessage, localRecipient);
                    switch (cfa.type)
                    {
                        case ContentFilterActionType.BounceMessageToSender:
                            // Collected and bounced together after the loop with
                            // BounceReason.RejectedByRecipient.
                            bounceRecipients.Add(localRecipient);
                            break;
                        case ContentFilterActionType.DeleteMessage:
                            RecipientCompleted(spoolMessage, localRecipient, CompletionResult.Deleted);
                            break;
                        case ContentFilterActionType.ForwardMessage:
                            // The target becomes a new recipient of the same message, and this
                            // recipient is closed as Forwarded.
                            spoolMessage.AddRecipient(localRecipient.RecipientAddress, cfa.target);
                            RecipientCompleted(spoolMessage, localRecipient, CompletionResult.Forwarded);
                            break;
                        case ContentFilterActionType.MoveToFolder:
                            // Adds each non-blank entry of the user's forward list. With
                            // deleteMailOnForward no local copy is stored; otherwise the message
                            // is also filed into cfa.target.
                            if (localRecipient.User != null && localRecipient.User.ForwardList.Count > 0)
                            {
                                foreach (string recipientAddress in localRecipient.User.ForwardList)
                                    if (recipientAddress.Trim().Length > 0) spoolMessage.AddRecipient(localRecipient.RecipientAddress, recipientAddress.Trim());
                                if (localRecipient.User.Settings.deleteMailOnForward)
                                {
                                    RecipientCompleted(spoolMessage, localRecipient, CompletionResult.Forwarded);
                                    break;
                                }
                            }
                            // False means mailbox access was refused, and the recipient is
                            // bounced.
                            if (DeliverLocalMessage(localRecipient.RecipientAddress, spoolMessage.Message, cfa.target))
                                RecipientCompleted(spoolMessage, localRecipient, CompletionResult.Delivered);
                            else
                                bounceRecipients.Add(localRecipient);
                            break;
                    }

                    // Auto-replies are tagged x-zallalio-autoresponse, and mail with that tag
                    // never triggers another auto-reply. The per-day option also asks the loop
                    // detector, so two responders cannot ping-pong.
                    if (localRecipient.User != null && cfa.type != ContentFilterActionType.DeleteMessage && localRecipient.User.Settings.useAutoResponse && spoolMessage.Message.Header["x-zallalio-autoresponse"].Trim().ToLower() != "true")
                        if ((localRecipient.User.Settings.autoResponder.restriction == AutoResponseRestrictionOptions.OncePerDayPerSender && autoResponseLoopDetector.AllowResponse(spoolMessage.HeaderFile.ReturnPath, localRecipient.RecipientAddress))
                            || localRecipient.User.Settings.autoResponder.restriction == AutoResponseRestrictionOptions.None)
                            SpoolMessage.AddMessageToSpool(spoolPath, localRecipient.RecipientAddress, new string[] { spoolMessage.HeaderFile.ReturnPath }, localRecipient.User.Settings.autoResponder.Get7bitSubject(), new string[] { "x-zallalio-autoresponse: true" }, localRecipient.User.Settings.autoResponder.body);
                }
                catch (Exception ex)
                {
                    // If a spool file vanished, the exception is rethrown to abort the whole local
                    // delivery; the caller's catch then removes the message. Other errors are
                    // logged and the next recipient is tried.
                    if (!File.Exists(spoolMessage.MessageFilePath) || !File.Exists(spoolMessage.HeaderFilePath)) throw ex;
                    if (this.log != null) this.log.Add(string.Format("Exception: {0}\r\n{1}", ex.Message, ex.StackTrace), LogLevels.Exception);
                }
            }
            if (bounceRecipients.Count > 0) Bounce(spoolMessage, bounceRecipients, BounceReason.RejectedByRecipient);
            // Handles recipients added during this round, such as local forwards and catch-all
            // targets.
            if (spoolMessage.LocalRecipients.Count > 0) DoLocalDelivery(spoolMessage, ++recursionDepth);
            spoolMessage.ReportDeliveries();
        }

        /// <summary>
        /// The message file path serves as the access token for both request and release. Returns
        /// false only when access is refused. An exception from AddMessage propagates after access
        /// is released.
        /// </summary>
        private bool DeliverLocalMessage(string address, MimeReader message, string folder)
        {
            MailboxManager mailboxManager = null;
            try
            {
                if (mailman.RequestMailbox(address, message.FilePath, false, out mailboxManager) != MailboxAccessReplyType.OK) return false;
                mailboxManager.AddMessage(message, folder);
                Thread.Sleep(5);
                PerfCounterHelper.IncrementCounter("Messages delivered locally / sec");
            }
            finally
            {
                if (mailboxManager != null) mailboxManager.ReleaseAccess(message.FilePath);
            }
            return true;
        }

        /// <summary>
        /// Applies the postmaster mailbox's content filter and stores a copy only for MoveToFolder.
        /// Errors are ignored, and completion is always reported to the SpoolMessage.
        /// </summary>
        private void DeliverToPostmaster(SpoolMessage spoolMessage)
        {
            try
            {
                try
                {
                    LocalRecipient postmasterRecipient = new LocalRecipient(mailman.settings.postMasterMailbox);
                    ContentFilterAction cfa = GetContentFilterAction(spoolMessage, postmasterRecipient);
                    if (cfa.type == ContentFilterActionType.MoveToFolder)
                        postmasterRecipient.MailboxManager.AddMessage(spoolMessage.Message, cfa.target);
                }
                catch { }
            }
            finally
            {
                spoolMessage.PostmasterDeliveryCompleted();
            }
        }

        /// <summary>
        /// Resolves the filter action. Spam weight counts only when sender and recipient domains
        /// differ. Domain filters run first, then user filters. Listless, userless addresses go to
        /// catch-all aliases, are dropped for postmaster@, or are bounced. Anything still
        /// unresolved files into Inbox.
        /// </summary>
        private ContentFilterAction GetContentFilterAction(SpoolMessage spoolMessage, LocalRecipient localRecipient)
        {
            // The spam header holds the failed check names separated by commas, as written by
            // SpamCheckCompleted.
            string[] spamHeaders = spoolMessage.Message.Header["x-zallalio-spam"].Split(new char[]{','});
            int spamWeight = 0;
            string from = StripDomain(spoolMessage.HeaderFile.ReturnPath).Trim().ToUpper();
            string rcpt = StripDomain(localRecipient.RecipientAddress).Trim().ToUpper();
            if (from != rcpt) spamWeight = SpamFilter.GetSpamWeight(localRecipient.Domain.settings.spamFilters, spamHeaders);
            ContentFilterAction cfa = ContentFilter.GetContentFilterAction(spoolMessage.Message, localRecipient.Domain.settings.contentFilters, spamWeight);
            // A forward to the recipient's own address is discarded, because it would add the same
            // recipient again.
            if (cfa.type == ContentFilterActionType.ForwardMessage && cfa.target.ToLower() == localRecipient.RecipientAddress.ToLower())
                cfa = new ContentFilterAction(false, ContentFilterActionType.None, "");
            if (cfa.type == ContentFilterActionType.None)
                if (localRecipient.User != null) cfa = ContentFilter.GetContentFilterAction(spoolMessage.Message, localRecipient.User.Settings.contentFilters, spamWeight);
                else if (mailman.IsList(localRecipient.RecipientAddress)) cfa = new ContentFilterAction(false, ContentFilterActionType.MoveToFolder, "Inbox");
                else
                {
                    ArrayList recipients = CatchAll(localRecipient.Domain);
                    if (recipients.Count > 0)
                    {
                        // The catch-all targets become new recipients, and the original recipient
                        // is closed through the DeleteMessage action.
                        foreach (string recipient in recipients) spoolMessage.AddRecipient(localRecipient.RecipientAddress, recipient);
                        cfa = new ContentFilterAction(true, ContentFilterActionType.DeleteMessage);
                    }
                    else if (localRecipient.RecipientAddress.ToLower().StartsWith("postmaster@"))
                    {
                        cfa = new ContentFilterAction(true, ContentFilterActionType.DeleteMessage);
                    }
                    else
                        cfa = new ContentFilterAction(true, ContentFilterActionType.BounceMessageToSender);
                }
            if (cfa.type == ContentFilterActionType.None) cfa = new ContentFilterAction(false, ContentFilterActionType.MoveToFolder, "Inbox");
            return cfa;
        }

        /// <summary>
        /// Mirrors DoSpamCheck. A dedicated, counted thread is used while under maxRelayThreads;
        /// otherwise small messages go to the pool. The session gets the resolved DNS servers and
        /// host name, and RemoteDeliveryFinished receives its results.
        /// </summary>
        private void DoRemoteDelivery(SpoolMessage spoolMessage)
        {
            RemoteDeliverySession deliverySession;
            if (ThreadCount < mailman.settings.maxRelayThreads)
            {
                spoolMessage.ReportThread = true;
                deliverySession = new RemoteDeliverySession(spoolMessage, mailman.settings.ResolvedDns1, mailman.settings.ResolvedDns2, mailman.settings.hostName, 60000);
                deliverySession.Log = this.log;
                deliverySession.remoteDeliveryResultsEvent += new RemoteDeliveryResultsDelegate(RemoteDeliveryFinished);
                Thread deliverySendThread = new Thread(new ThreadStart(deliverySession.Send));
                deliverySendThread.Name = "deliverySend_" + deliverySendThread.Name;
                deliverySendThread.Priority = ThreadPriority.Normal;
                deliverySendThread.Start();
                threadCount++;
                spoolMessage.ProcessingThread = deliverySendThread;
                return;
            }
            // Large messages, or a full pool, leave the message for a later pass.
            if (!spoolMessage.IsSmallMessage || smallMessageThreadPool.IsFull) return;
            spoolMessage.ReportThread = false;
            deliverySession = new RemoteDeliverySession(spoolMessage, mailman.settings.ResolvedDns1, mailman.settings.ResolvedDns2, mailman.settings.hostName, 60000);
            deliverySession.Log = this.log;
            deliverySession.remoteDeliveryResultsEvent += new RemoteDeliveryResultsDelegate(RemoteDeliveryFinished);
            spoolMessage.ProcessingThread = smallMessageThreadPool.Add(new ThreadStart(deliverySession.Send));
        }

        /// <summary>
        /// Counts one attempt per finished send. Example: after the first send RelayAttempts is 1
        /// and the next try waits retryOffsets[0]; after the fourth it is 4, which is at least 4,
        /// so remaining temporary failures are bounced. Codes of 500 or more bounce at once.
        /// Successes are marked Delivered, and other failures stay pending for the retry.
        /// </summary>
        private void RemoteDeliveryFinished(RemoteDeliveryResultsEventArgs args)
        {
            ArrayList bounceList = new ArrayList();
            bool bounceMsg = false;
            SpoolMessage spoolMessage = args.spoolMessage;
            if (++spoolMessage.RelayAttempts >= retryOffsets.Length)
                bounceMsg = true;
            else
                args.spoolMessage.NextRelayAttempt = DateTime.Now + retryOffsets[args.spoolMessage.RelayAttempts - 1];
            foreach (RemoteDeliveryRecipientResult rdrr in args.resultList)
            {
                if (rdrr.result.succeeded)
                    RecipientCompleted(args.spoolMessage, rdrr.recipient, CompletionResult.Delivered);
                else
                {
                    if (rdrr.result.errorCode >= 500)
                        bounceList.Add(rdrr);
                    else
                        if (bounceMsg)
                        {
                            // Code 0 gets a fixed error text before the bounce is built.
                            if (rdrr.result.errorCode == 0) rdrr.result.errorText = "Failed four attemtps to connect to recipients mail server";
                            bounceList.Add(rdrr);
                        }
                }
            }
            if(bounceList.Count > 0) Bounce(args.spoolMessage, bounceList);
            // Reports the recipient outcomes, then frees the slot if this was a dedicated thread.
            args.spoolMessage.ReportDeliveries();
            if (args.spoolMessage.ReportThread) ThreadReleased();
        }

        /// <summary>
        /// Marks the recipient done on the SpoolMessage and logs the outcome at NormalDebug level.
        /// </summary>
        private void RecipientCompleted(SpoolMessage spoolMessage, Recipient recipient, CompletionResult completionResult)
        {
            spoolMessage.RecipientCompleted(recipient, completionResult);

            if (this.log != null) this.log.Add(string.Format("Delivery for {0} to {1} has completed ({2})", 
                spoolMessage.HeaderFile.ReturnPath, recipient.RecipientAddress, completionResult.ToString()), LogLevels.NormalDebug);
        }

        /// <summary>
        /// An empty return path means the message is itself a bounce. No bounce is sent back;
        /// depending on doubleBounceOption, a copy goes to the postmaster. In every case the listed
        /// recipients are marked Bounced.
        /// </summary>
        private void Bounce(SpoolMessage spoolMessage, ArrayList resultList)
        {
            if (spoolMessage.HeaderFile.ReturnPath.Trim() == "")
            {
                if (mailman.settings.doubleBounceOption == DoubleBounceOption.SendToPostmaster) DeliverToPostmaster(spoolMessage);
            }
            else
                if (resultList.Count > 0) Bouncer.Bounce(spoolPath, spoolMessage, resultList);

            foreach (RemoteDeliveryRecipientResult rdrr in resultList)
                RecipientCompleted(spoolMessage, rdrr.recipient, CompletionResult.Bounced);
        }

        /// <summary>
        /// Wraps a single recipient in a list for the reason-based overload.
        /// </summary>
        private void Bounce(SpoolMessage spoolMessage, Recipient recipient, BounceReason bounceReason)
        {
            ArrayList recips = new ArrayList();
            recips.Add(recipient);
            Bounce(spoolMessage, recips, bounceReason);
        }

        /// <summary>
        /// Builds one failure result that all listed recipients share. Only
        /// RecipientRefusedBySmtpServer sets a code (550); the other reasons set only text. The
        /// empty-return-path rule from the other overload applies, and every recipient ends
        /// Bounced.
        /// </summary>
        private void Bounce(SpoolMessage spoolMessage, ArrayList recipientList, BounceReason bounceReason)
        {
            if (spoolMessage.HeaderFile.ReturnPath.Trim() == "")
            {
                if (mailman.settings.doubleBounceOption == DoubleBounceOption.SendToPostmaster) DeliverToPostmaster(spoolMessage);
            }
            else
            {
                SmtpRecipientResult smtpRecipientResult = new SmtpRecipientResult();
                smtpRecipientResult.succeeded = false;
                switch (bounceReason)
                {
                    case BounceReason.FailedAllAttempts:
                        smtpRecipientResult.errorText = "Failed multiple send attempts";
                        break;
                    case BounceReason.RecipientRefusedBySmtpServer:
                        smtpRecipientResult.errorCode = 550;
                        smtpRecipientResult.errorText = "Invalid address";
                        break;
                    case BounceReason.RejectedByRecipient:
                        smtpRecipientResult.errorText = "Recipient rejected the message";
                        break;
                    case BounceReason.SizeLimitExceeded:
                        smtpRecipientResult.errorText = "Message exceeded the domain's maximum message size limit";
                        break;
                    case BounceReason.MailboxSizeLimitExceeded:
                        smtpRecipientResult.errorText = "The mailbox is full";
                        break;
                    case BounceReason.DomainSizeLimitExceeded:
                        smtpRecipientResult.errorText = "The domain size limit has been exceeded";
                        break;
                }
                RemoteDeliveryRecipientResult rdrr;
                ArrayList resultList = new ArrayList();
                for (int i = 0; i < recipientList.Count; i++)
                {
                    rdrr = new RemoteDeliveryRecipientResult((Recipient)recipientList[i], smtpRecipientResult);
                    resultList.Add(rdrr);
                }
                Bouncer.Bounce(spoolPath, spoolMessage, resultList);
            }
            for (int i = 0; i < recipientList.Count; i++) RecipientCompleted(spoolMessage, (Recipient)recipientList[i], CompletionResult.Bounced);
        }

        /// <summary>
        /// Looks up the alias named in the domain's catchAll setting. Returns an empty list when
        /// there is no such alias.
        /// </summary>
        private ArrayList CatchAll(Domain domain)
        {
            Alias catchAll = null;
            if (domain.GetAlias(domain.settings.catchAll, out catchAll))
                return catchAll.AliasList;
            else
                return new ArrayList();
        }

        /// <summary>
        /// Uses the sender's domain limit, with Message.Size divided by 1024. Example: limit 1024
        /// and size 2,000,000 give 1953 &gt; 1024, so true. Senders without a known domain, or a
        /// limit of zero, never violate.
        /// </summary>
        private bool ViolatesSizeLimit(SpoolMessage spoolMessage)
        {
            int limit = 0;
            if(spoolMessage.SendersDomain != null) limit = spoolMessage.SendersDomain.settings.maxMessageSize;
            if (limit != 0 && spoolMessage.Message.Size / 1024 > limit) return true;
            return false;
        }

        /// <summary>
        /// Only counts the release. The ThreadCount getter subtracts it later.
        /// </summary>
        private void ThreadReleased()
        {
            lock (threadCountLockObj)
            {
                freedThreadCount++;
            }
        }

        /// <summary>
        /// Reloaded on every pass so settings changes apply without a restart. If the new spool
        /// directory cannot be created, the setting reverts to the current path and is saved. Any
        /// exception falls back to 30-minute retry waits and a 5-second delay, leaving the other
        /// values as they were.
        /// </summary>
        private void LoadOperationalSettings()
        {
            try
            {
                retryOffsets = new TimeSpan[]{new TimeSpan(0, mailman.settings.relayRetryWait1, 0), 
                                                 new TimeSpan(0, mailman.settings.relayRetryWait2, 0), 
                                                 new TimeSpan(0, mailman.settings.relayRetryWait3, 0), 
                                                 new TimeSpan(0, mailman.settings.relayRetryWait4, 0)};
                // Example: relayInterval 2 gives 120000 ms.
                virusCheckDelay = mailman.settings.relayInterval * 60000;
                writeTimeOut = DateTime.Now.Subtract(new TimeSpan(2, 0, 0));
                if (spoolPath != mailman.settings.spoolPath)
                {
                    if (!Directory.Exists(mailman.settings.spoolPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(mailman.settings.spoolPath);
                        }
                        catch
                        {
                            mailman.settings.spoolPath = this.spoolPath;
                            mailman.settings.Save();
                        }
                    }
                    spoolPath = mailman.settings.spoolPath;
                }
                spamMonitorEnabled = mailman.settings.autoSpamNotificationEnabled;
                spamMonitor.repeatThreshold = mailman.settings.autoSpamNotificationCountThreshold;
                spamMonitor.MonitorLengthInMinutes = mailman.settings.autoSpamNotificationMonitorTimeInMinutes;
            }
            catch
            {
                retryOffsets = new TimeSpan[]{new TimeSpan(0, 30, 0), 
                                                 new TimeSpan(0, 30, 0), 
                                                 new TimeSpan(0, 30, 0), 
                                                 new TimeSpan(0, 30, 0)};
                virusCheckDelay = 5000;
                writeTimeOut = DateTime.Now.Subtract(new TimeSpan(2, 0, 0));
            }
        }

        /// <summary>
        /// Day of the month of the last cleaning. It starts at 0, which no date has, so the first
        /// pass always cleans.
        /// </summary>
        private int lastSpoolCleaningDay;
        /// <summary>
        /// Runs at most once per day-of-month value. It deletes .eml files at least a full day old
        /// that have no matching .hdr file, such as leftover temporary copies, and ignores delete
        /// errors.
        /// </summary>
        private void CleanSpoolDirectory()
        {
            if (lastSpoolCleaningDay == DateTime.Now.Day) return;
            lastSpoolCleaningDay = DateTime.Now.Day;
            FileInfo fi;
            TimeSpan ts;
            string headerFile;
            string[] emlFiles = Directory.GetFiles(spoolPath, "*.eml");
            for (int i = 0; i < emlFiles.Length; i++)
            {
                fi = new FileInfo(emlFiles[i]);
                ts = DateTime.Now.Subtract(fi.CreationTime);
                if (ts.Days > 0)
                {
                    headerFile = Path.Combine(spoolPath, Path.GetFileNameWithoutExtension(emlFiles[i]) + ".hdr");
                    if (!File.Exists(headerFile))
                    {
                        try
                        {
                            File.Delete(emlFiles[i]);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Lower-cased domain name mapped to the time of its last size notice.
        /// </summary>
        private Hashtable domainSizeLimitHash;
        /// <summary>
        /// Lower-cased address mapped to the time of its last mailbox-full notice.
        /// </summary>
        private Hashtable userSizeLimitHash;
        private readonly TimeSpan ts_OneWeek = new TimeSpan(7, 0, 0, 0);
        /// <summary>
        /// Needs a known domain whose admin address exists. The first exceeding message records the
        /// time and sends a notice; later ones within seven days return early. Example: a notice
        /// sent Monday 09:00 allows the next one from the following Monday 09:00. The
        /// X-ZallaLio-SizeLimitExceeded header lets the notice bypass the size checks in
        /// DoLocalDelivery.
        /// </summary>
        public void DomainSizeLimitExceeded(string domainName)
        {
            domainName = domainName.Trim().ToLower();
            DateTime limitDate;
            Domain domain = null;
            if (!mailman.GetDomain(domainName, out domain)) return;
            string postmaster = domain.MainDomainAdminEmail;
            if (!mailman.Exists(postmaster)) return;
            lock (domainSizeLimitHash.SyncRoot)
            {
                if (domainSizeLimitHash.Contains(domainName))
                {
                    try
                    {
                        limitDate = (DateTime)domainSizeLimitHash[domainName];
                        // Returns while the last notice is less than a week old.
                        if (DateTime.Now.Subtract(ts_OneWeek) < limitDate) return;
                        domainSizeLimitHash[domainName] = DateTime.Now;
                    }
                    catch { }
                }
                else
                    domainSizeLimitHash.Add(domainName, DateTime.Now);
            }
            string domainSizeLimit = string.Format("{0:0.##}", domain.settings.maxSize / 1024);
            SpoolMessage.AddMessageToSpool(spoolPath, "", "System Administrator", new string[] { postmaster }, "Domain size limit exceeded", 
                new string[] { "X-ZallaLio-SizeLimitExceeded: true" }, 
                string.Format("The domain size limit of {0} MB for '{1}' has been exceeded.  Incoming mail is currently being rejected.\r\n", domainSizeLimit, domain.name));
        }
        /// <summary>
        /// userName is a full address; its domain comes from StripDomain, and both the domain and
        /// the user must resolve. At most one notice per week goes to the mailbox itself, plus one
        /// to the domain admin when that address is set and exists.
        /// </summary>
        public void UserSizeLimitExceeded(string userName)
        {
            userName = userName.Trim().ToLower();
            DateTime limitDate;
            Domain domain = null;
            User user = null;
            if (!mailman.GetDomain(StripDomain(userName), out domain) || !mailman.GetUser(userName, out user)) return;
            string postmaster;

            lock (userSizeLimitHash.SyncRoot)
            {
                if (userSizeLimitHash.Contains(userName))
                {
                    try
                    {
                        limitDate = (DateTime)userSizeLimitHash[userName];
                        if (DateTime.Now.Subtract(ts_OneWeek) < limitDate) return;
                        userSizeLimitHash[userName] = DateTime.Now;
                    }
                    catch { }
                }
                else
                    userSizeLimitHash.Add(userName, DateTime.Now);
            }

            SpoolMessage.AddMessageToSpool(spoolPath, "", "System Administrator", new string[] { userName }, "Mailbox size limit exceeded",
                new string[] { "X-ZallaLio-SizeLimitExceeded: true" },
                string.Format("The size limit of {0} MB for mailbox '{1}' has been exceeded.  Incoming mail is currently being rejected.\r\n", user.maxMailboxSize, userName));
            postmaster = domain.MainDomainAdminEmail;
            if (postmaster.Length > 0 && mailman.Exists(postmaster))
                SpoolMessage.AddMessageToSpool(spoolPath, "", "System Administrator", new string[] { postmaster }, "Mailbox size limit exceeded",
                new string[] { "X-ZallaLio-SizeLimitExceeded: true" },
                string.Format("The size limit of {0} MB for mailbox '{1}' has been exceeded.  Incoming mail to that mailbox is currently being rejected.\r\n", user.maxMailboxSize, userName));
        }

        public static string StripDomain(string email)
        {
            int index = email.IndexOf('@');
            if (index != -1) return email.Substring(index + 1);
            return email;
        }

        /// <summary>
        /// Reads settings once to set up the collections, the log file in the log path, the pool
        /// sized to maxRelayThreads and the spam monitor with its alert handler.
        /// </summary>
        private DeliveryManager()
        {
            deliveryHash = new Hashtable();
            deliveryList = new ArrayList();
            priorityList = new ArrayList();
            domainSizeLimitHash = new Hashtable();
            userSizeLimitHash = new Hashtable();
            threadCountLockObj = new object();
            spoolPath = mailman.settings.spoolPath;
            maxThreads = mailman.settings.maxRelayThreads;
            log = new Log(Path.Combine(mailman.settings.logPath, "delivery.log"), mailman.settings.deliveryLogLevel);
            listDigestProcessor = new ListDigestProcessor(log);
            autoResponseLoopDetector = new AutoResponseLoopDetector();
            smallMessageThreadPool = new Utilities.ThreadPool(maxThreads);
            spamMonitor = new SpamMonitor(mailman.settings.autoSpamNotificationCountThreshold, mailman.settings.autoSpamNotificationMonitorTimeInMinutes);
            spamMonitor.spamAlertEvent += new SpamAlertDelegate(spamMonitor_spamAlertEvent);
        }

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static DeliveryManager Get()
        {
            if (deliveryManager == null) deliveryManager = new DeliveryManager();
            return deliveryManager;
        }

        /// <summary>
        /// Writes the alert to autoSpamNotification.eml in the spool, overwriting any earlier one.
        /// With no .hdr file, the delivery loop never loads it, and CleanSpoolDirectory later
        /// deletes it. Local addresses get it in Inbox; other addresses get it on a separate thread
        /// that is not counted in threadCount. All errors are ignored.
        /// </summary>
        private void spamMonitor_spamAlertEvent(object sender, SpamAlertEventArgs args)
        {
            string filePath = "";
            try
            {
                // The Message-Id is built from the current TickCount and the configured host name.
                string messageID = string.Format("<{0}@{1}>", Environment.TickCount, mailman.settings.hostName);
                string notifyAddress = mailman.settings.autoSpamNotificationAddress;
                filePath = Path.Combine(spoolPath, "autoSpamNotification.eml");
                using (StreamWriter sw = new StreamWriter(filePath, false, Encoding.Default))
                {
                    sw.NewLine = "\r\n";
                    sw.WriteLine(string.Format("Date: {0}", RFC2822Formatter.FormatDate(DateTime.Now)));
                    sw.WriteLine("Mime-Version: 1.0");
                    sw.WriteLine("Content-Type: text/plain; charset=us-ascii");
                    sw.WriteLine(string.Format("Message-Id: {0}", messageID));
                    sw.WriteLine("From: \"System Administrator\"");
                    sw.WriteLine(string.Format("To: <{0}>", mailman.settings.autoSpamNotificationAddress));
                    sw.WriteLine("Subject: Auto spam notification");
                    sw.WriteLine("");
                    sw.WriteLine(string.Format("This is an automatic spam notification message generated by {0}", mailman.settings.hostName));
                    sw.WriteLine("");
                    sw.WriteLine(string.Format("The sender {0} has exceeded the auto spam notification threshold of {1} message in {2} minutes", args.offendingAddress, args.repeatThreshold, args.monitorTimeSpan.TotalMinutes));
                }
                MimeReader mr = new MimeReader(filePath);
                if (mailman.IsLocalAddress(notifyAddress))
                    DeliverLocalMessage(notifyAddress, mr, "Inbox");
                else
                {
                    NotificationRemoteDeliverySession deliverySession = new NotificationRemoteDeliverySession(mr, notifyAddress, mailman.settings.ResolvedDns1, mailman.settings.ResolvedDns2, mailman.settings.hostName, 60000);
                    deliverySession.Log = this.log;
                    Thread deliverySendThread = new Thread(new ThreadStart(deliverySession.Send));
                    deliverySendThread.Name = "notificationSend_" + deliverySendThread.Name;
                    deliverySendThread.Priority = ThreadPriority.AboveNormal;
                    deliverySendThread.Start();
                }
            }
            catch { }
        }
    }
}
