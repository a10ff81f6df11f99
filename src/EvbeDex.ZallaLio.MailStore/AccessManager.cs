/*
 * Decides whether a connecting IP address may proceed by combining a permanent white list, a
 * permanent black list and a temporary block driven by connection counting. Each list holds exact
 * address strings in a Hashtable and low-high ranges as IPRange objects in an ArrayList, and each
 * collection is locked on its own SyncRoot while used. Check looks at the white list first, then
 * the black list, and then, only when a watch period above zero is set, the temporary blocks and
 * the per-address connection counter. That counter adds a temporary block once an address connects
 * too often. Expired blocks and watches are dropped lazily on lookup, and in bulk after every
 * batch of new entries.
 */
using System;
using System.Collections;
using System.Text;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// Plain holder pairing an address string with an IPAccessType value; it has no behavior of its
    /// own.
    /// </summary>
    public class IPAccess
    {
        public String ip;
        public IPAccessType type;

        public IPAccess(String ip, IPAccessType type)
        {
            this.ip = ip;
            this.type = type;
        }
    }

    public class AccessManager
    {
        //Black list 
        ArrayList blockedIPRangeArr;
        Hashtable blockedIPHash;

        //White list
        ArrayList whiteListedIPRangeArr;
        Hashtable whiteListedIPHash;

        //IP Connection Checking
        Hashtable temporaryBlockedIPHash;
        /// <summary>
        /// Maps an address string to its ConnectionWatch, which counts connections in the current
        /// window.
        /// </summary>
        Hashtable ipConnectionWatchHash;
        /// <summary>
        /// Length of the counting window; at its default of zero, Check skips temporary blocking
        /// and counting altogether.
        /// </summary>
        TimeSpan connectionCounterTimeOut;
        int connectionCounterThreshold;
        TimeSpan tempBlockPeriod;
        /// <summary>
        /// Count new entries added to each table since that table's last bulk cleanup.
        /// </summary>
        int cleanTempBlockHashCounter;
        int cleanWatchHashCounter;

        public AccessManager()
        {
            blockedIPRangeArr = new ArrayList();
            blockedIPHash = new Hashtable();
            whiteListedIPRangeArr = new ArrayList();
            whiteListedIPHash = new Hashtable();
            temporaryBlockedIPHash = new Hashtable();
            ipConnectionWatchHash = new Hashtable();
        }

        /// <summary>
        /// Copies the keys under the lock so the caller can iterate without holding it; the copy
        /// can include blocks that have expired but have not been removed yet.
        /// </summary>
        public ArrayList TemporaryBlockList
        {
            get
            {
                ArrayList outArr = new ArrayList();

                lock (temporaryBlockedIPHash.SyncRoot)
                {
                    foreach (String ip in temporaryBlockedIPHash.Keys)
                        outArr.Add(ip);
                }

                return outArr;
            }
        }

        public TimeSpan IpWatchPeriod
        {
            get
            {
                return connectionCounterTimeOut;
            }
            set
            {
                connectionCounterTimeOut = value;
            }
        }
        public TimeSpan TempBlockPeriod
        {
            get
            {
                return tempBlockPeriod;
            }
            set
            {
                tempBlockPeriod = value;
            }
        }
        public int ConnectionCounterThreshold
        {
            get
            {
                return connectionCounterThreshold;
            }
            set
            {
                connectionCounterThreshold = value;
            }
        }

        /// <summary>
        /// Example: (1 minute, 10 minutes, 20) means the 20th connection from one address inside a
        /// one-minute window blocks that address for ten minutes.
        /// </summary>
        public void SetTempBlocking(TimeSpan ipWatchPeriod, TimeSpan blockPeriod, int connectionThreshold)
        {
            this.connectionCounterTimeOut = ipWatchPeriod;
            this.tempBlockPeriod = blockPeriod;
            this.connectionCounterThreshold = connectionThreshold;
        }

        /// <summary>
        /// If the address already has an entry, that entry and its expiry are kept as they are, so
        /// a repeat call does not extend a block.
        /// </summary>
        public void AddTemporaryIPBlock(String ip, TimeSpan blockPeriod)
        {
            DateTime timeOut = DateTime.Now.Add(blockPeriod);
            TemporaryBlock block = new TemporaryBlock();
            block.ip = ip;
            block.timeOut = timeOut;

            string hashKey = block.GetHashKey();
            lock(temporaryBlockedIPHash.SyncRoot)
            {
                if(!temporaryBlockedIPHash.Contains(hashKey))
                {
                    temporaryBlockedIPHash.Add(hashKey, block);

                    // On the 1001st new entry since the last reset the counter exceeds 1000, so
                    // expired blocks are purged and counting restarts; CleanTemporaryHash takes
                    // the same lock again, which Monitor allows on the same thread.
                    if(++cleanTempBlockHashCounter > 1000)
                    {
                        CleanTemporaryHash();
                        cleanTempBlockHashCounter = 0;
                    }
                }
            }
        }

        public void RemoveTemporaryIPBlock(String ip)
        {
            // Block.GetHashKey returns the address unchanged, so the key and ip are the same
            // string.
            string hashKey = Block.GetHashKey(ip);

            lock(temporaryBlockedIPHash.SyncRoot)
            {
                if(temporaryBlockedIPHash.Contains(hashKey))
                    temporaryBlockedIPHash.Remove(ip);
            }
        }

        /// <summary>
        /// Expired blocks are gathered first and removed afterwards, because removing from a
        /// Hashtable while enumerating its Values throws InvalidOperationException.
        /// </summary>
        public void CleanTemporaryHash()
        {
            ArrayList expiredBlocks = new ArrayList();
            lock(temporaryBlockedIPHash.SyncRoot)
            {
                foreach(TemporaryBlock block in temporaryBlockedIPHash.Values)
                {
                    if(block.timeOut < DateTime.Now)
                        expiredBlocks.Add(block);
                }

                foreach(TemporaryBlock block in expiredBlocks)
                    temporaryBlockedIPHash.Remove(block.GetHashKey());
            }
        }

        /// <summary>
        /// Accepts a single dotted address or a "low-high" range. Input with more than one dash
        /// returns false, and malformed range ends make the IPRange constructor throw. Returns
        /// false when the exact address is already listed.
        /// </summary>
        public bool AddToBlackList(String ip)
        {
            Block block = new Block();

            //Check if it's an IPRange object instead
            if(ip.IndexOf("-") != -1)
            {
                String[] ipArr = ip.Split('-');
                if(ipArr.Length != 2)
                    return false;
                return AddToBlackList(new IPRange(ipArr[0], ipArr[1]));
            }

            block.ip = ip;
            string hashKey = block.GetHashKey();

            lock(blockedIPHash.SyncRoot)
            {
                if(blockedIPHash.Contains(hashKey))
                    return false;
                else
                    blockedIPHash.Add(hashKey, block);
            }

            return true;
        }
        /// <summary>
        /// Duplicates are detected with ==, which IPRange does not overload, so this compares
        /// references. A second IPRange built from the same bounds counts as unique and is added.
        /// </summary>
        public bool AddToBlackList(IPRange ipRange)
        {
            bool isUnique = true;
            lock(blockedIPRangeArr.SyncRoot)
            {
                foreach (IPRange range in blockedIPRangeArr)
                {
                    if(range == ipRange)
                    {
                        isUnique = false;
                        break;
                    }
                }

                if(isUnique)
                    blockedIPRangeArr.Add(ipRange);

            }
            return isUnique;
        }
        
        /// <summary>
        /// Same parsing as AddToBlackList, but an exact address that is already present still
        /// returns true; it just isn't added again.
        /// </summary>
        public bool AddToWhiteList(String ip)
        {
            WhiteList wl = new WhiteList();

            //Check if it's an IPRange object instead
            if(ip.IndexOf("-") != -1)
            {
                String[] ipArr = ip.Split('-');
                if(ipArr.Length != 2)
                    return false;
                return AddToWhiteList(new IPRange(ipArr[0], ipArr[1]));
            }

            wl.ip = ip;
            string hashKey = wl.GetHashKey();

            lock(whiteListedIPHash.SyncRoot)
            {
                if(!whiteListedIPHash.Contains(hashKey))
                    whiteListedIPHash.Add(hashKey, wl);
            }

            return true;
        }
        public bool AddToWhiteList(IPRange ipRange)
        {
            bool isUnique = true;
            lock(whiteListedIPRangeArr.SyncRoot)
            {
                foreach (IPRange range in whiteListedIPRangeArr)
                {
                    if(range == ipRange)
                    {
                        isUnique = false;
                        break;
                    }
                }

                if(isUnique)
                    whiteListedIPRangeArr.Add(ipRange);

            }
            return isUnique;
        }

        /// <summary>
        /// Returns true when the address may connect. A white-list match wins even over a
        /// black-list match. When counting is enabled, each call that gets past both lists counts
        /// as one connection.
        /// </summary>
        public bool Check(String ip)
        {
            string hashKey = GetIPHashKey(ip);
            if(CheckWhiteList(ip, hashKey))
                return true;

            if(CheckBlackList(ip, hashKey))
                return false;

            if(connectionCounterTimeOut.TotalSeconds > 0 && !CheckTemporaryBlock(ip, hashKey))
                return false;

            return true;
        }
        public bool CheckWhiteList(String ip)
        {
            return CheckWhiteList(ip, GetIPHashKey(ip));
        }
        /// <summary>
        /// Ranges are tested first, by numeric parts; the exact-address table is then tested by
        /// string equality.
        /// </summary>
        private bool CheckWhiteList(String ip, string hashKey)
        {
            lock(whiteListedIPRangeArr.SyncRoot)
            {
                foreach (IPRange ipRange in whiteListedIPRangeArr)
                    if(ipRange.CheckIP(ip))
                        return true;
            }

            lock(whiteListedIPHash.SyncRoot)
            {
                if(whiteListedIPHash.Contains(hashKey))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Same lookup order as the white list: ranges first, then exact strings.
        /// </summary>
        private bool CheckBlackList(String ip, string hashKey)
        {
            lock(blockedIPRangeArr.SyncRoot)
            {
                foreach (IPRange ipRange in blockedIPRangeArr)
                    if(ipRange.CheckIP(ip))
                        return true;
            }

            lock(blockedIPHash.SyncRoot)
            {
                if(blockedIPHash.Contains(hashKey))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Returns false while an unexpired block exists. An expired block is removed and the call
        /// falls through to counting, so the first connection after expiry starts a fresh watch.
        /// </summary>
        private bool CheckTemporaryBlock(String ip, string hashKey)
        {
            lock(temporaryBlockedIPHash.SyncRoot)
            {
                if(temporaryBlockedIPHash.Contains(hashKey))
                {
                    TemporaryBlock block = (TemporaryBlock)temporaryBlockedIPHash[hashKey];
                    if(block.timeOut <= DateTime.Now)
                        temporaryBlockedIPHash.Remove(hashKey);
                    else
                        return false;
                }
            }

            if(!WatchIP(ip, hashKey))
                return false;

            return true;
        }
        /// <summary>
        /// Example with threshold 5: the first call creates a watch with count 1, calls two to four
        /// raise it to 4, and the fifth call inside the same window reaches 5, blocks the address
        /// and returns false.
        /// </summary>
        private bool WatchIP(String ip, string hashKey)
        {
            lock(ipConnectionWatchHash.SyncRoot)
            {
                if(ipConnectionWatchHash.Contains(hashKey))
                {
                    ConnectionWatch connWatch = (ConnectionWatch)ipConnectionWatchHash[hashKey];

                    if(connWatch.timeOut > DateTime.Now)
                    {
                        // The window is fixed from the first counted connection rather than
                        // sliding, so connections split across two windows never add up.
                        if(++connWatch.connections >= connectionCounterThreshold)
                        {
                            AddTemporaryIPBlock(ip, tempBlockPeriod);
                            // The watch is dropped so counting starts from scratch once the block
                            // ends.
                            ipConnectionWatchHash.Remove(hashKey);
                            return false;
                        }
                    }
                    else
                    {
                        // After the window has passed, the count restarts at 1 with a new window,
                        // and the threshold is not tested on this call.
                        connWatch.connections = 1;
                        connWatch.timeOut = DateTime.Now.Add(connectionCounterTimeOut);
                    }
                }
                else
                {
                    ConnectionWatch connWatch = new ConnectionWatch();
                    connWatch.ip = ip;
                    connWatch.connections = 1;
                    connWatch.timeOut = DateTime.Now.Add(connectionCounterTimeOut);
                    ipConnectionWatchHash.Add(connWatch.GetHashKey(), connWatch);

                    // Same cleanup scheme as for temporary blocks: expired watches are purged on
                    // every 1001st new watch.
                    if(++cleanWatchHashCounter > 1000)
                    {
                        CleanWatchHash();
                        cleanWatchHashCounter = 0;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Takes no lock of its own; when reached from WatchIP, the caller already holds the
        /// ipConnectionWatchHash lock.
        /// </summary>
        public void CleanWatchHash()
        {
            ArrayList expiredWatches = new ArrayList();
            foreach(ConnectionWatch conn in ipConnectionWatchHash.Values)
            {
                if(conn.timeOut < DateTime.Now)
                    expiredWatches.Add(conn);
            }

            foreach(ConnectionWatch conn in expiredWatches)
                ipConnectionWatchHash.Remove(conn.GetHashKey());
        }

        /// <summary>
        /// Builds a text report with sections for the settings, white list, permanent blocks,
        /// temporary blocks and watches. Each list section shows ranges before exact addresses and
        /// prints a placeholder line when it is empty.
        /// </summary>
        public String Dump()
        {
            StringBuilder sbOut = new StringBuilder();

            sbOut.AppendFormat("Blocking ip's that connect {0} times in {1} minutes for {2} minutes\r\n\r\n", connectionCounterThreshold, connectionCounterTimeOut.Minutes, tempBlockPeriod.Minutes);

            sbOut.Append("\t##### WHITE LIST #####\r\n");
            if(whiteListedIPHash.Values.Count == 0 && whiteListedIPRangeArr.Count == 0)
                sbOut.Append("No white listed ip's\r\n");
            else
            {
                foreach (IPRange range in whiteListedIPRangeArr)
                    sbOut.AppendFormat("{0}\r\n", range.ToString());

                foreach (WhiteList wl in whiteListedIPHash.Values)
                    sbOut.Append(wl.ToString() + "\r\n");
            }

            sbOut.Append("\r\n\t##### PERMANENT BLOCKS #####\r\n");
            if(blockedIPHash.Values.Count == 0 && blockedIPRangeArr.Count == 0)
                sbOut.Append("No Permanent Blocks\r\n");
            else
            {
                foreach (IPRange range in blockedIPRangeArr)
                    sbOut.AppendFormat("{0}\r\n", range.ToString());

                foreach (Block block in blockedIPHash.Values)
                    sbOut.Append(block.ToString() + "\r\n");
            }

            sbOut.Append("\r\n\t##### TEMPORARY BLOCKS #####\r\n");
            if(temporaryBlockedIPHash.Values.Count == 0)
                sbOut.Append("No temporary blocks\r\n");
            else
            {
                foreach (TemporaryBlock block in temporaryBlockedIPHash.Values)
                    sbOut.Append(block.ToString() + "\r\n");
            }

            sbOut.Append("\r\n\t##### IP CONNECTION WATCH #####\r\n");
            if(ipConnectionWatchHash.Values.Count == 0)
                sbOut.Append("No ip connections being watched\r\n");
            else
            {
                foreach (ConnectionWatch watch in ipConnectionWatchHash.Values)
                    sbOut.Append(watch.ToString() + "\r\n");
            }

            return sbOut.ToString();
        }
        private string GetIPHashKey(String ip)
        {
            return ip;
        }

        /// <summary>
        /// Holder for one exact white-listed address, keyed by the address string itself.
        /// </summary>
        class WhiteList
        {
            public String ip = "Unassigned";

            public override string ToString()
            {
                return String.Format("{0}", ip);
            }

            public String GetHashKey()
            {
                return ip;
            }
            public static String GetHashKey(String ip)
            {
                return ip;
            }
        }

        /// <summary>
        /// Holder for one exact black-listed address; TemporaryBlock inherits its ip field and hash
        /// key, so both block tables are keyed by the address string.
        /// </summary>
        class Block
        {
            public String ip = "Unassigned";

            public override string ToString()
            {
                return String.Format("{0}", ip);
            }

            public String GetHashKey()
            {
                return ip;
            }
            public static String GetHashKey(String ip)
            {
                return ip;
            }
        }
        class TemporaryBlock : Block
        {
            /// <summary>
            /// Moment the block ends; CheckTemporaryBlock treats a block as expired once this time
            /// is reached or passed.
            /// </summary>
            public DateTime timeOut = DateTime.MinValue;
            public override string ToString()
            {
                return String.Format("{0} will be blocked until {1}.", ip, timeOut.ToShortTimeString());
            }
        }

        /// <summary>
        /// Per-address counter: connections counted so far and the time the current counting window
        /// ends.
        /// </summary>
        class ConnectionWatch
        {
            public DateTime timeOut = DateTime.MinValue;
            public int connections = 0;
            public String ip = "Unassigned";

            public override string ToString()
            {
                return String.Format("{0} has connected {1} time(s). The counter will timeout at {2}.", ip, connections.ToString(), timeOut.ToShortTimeString());
            }

            public String GetHashKey()
            {
                return ip;
            }
            public static String GetHashKey(String ip)
            {
                return ip;
            }
        }
    }
}
