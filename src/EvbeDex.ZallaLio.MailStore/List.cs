/*
 * Keeps one mailing list on disk inside its own directory. List details, options, poster list and
 * kill list pass through a ListDataSet: DataManager reads it at construction and Save writes it
 * back. Regular and digest subscribers live as one trimmed, lowercased address per line in
 * subscribers.txt and digestSubscribers.txt. CanPost weighs the moderator, kill list, posting
 * permission, poster list and both subscriber files to decide who may post, and the set and add
 * methods of each subscriber file take the same addresses out of the other file. Digest timing
 * runs through CheckDigestTrigger and UpdateNextSendDate, and Create builds the directory,
 * mailboxes and first saved state of a new list.
 */
namespace EvbeDex.ZallaLio.MailStore
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Xml.Serialization;

    using EvbeDex.ZallaLio.MailStore.DataSets;

    /// <summary>
    /// Settings are cached in public fields and reach the dataset only through Save, while the
    /// subscriber methods read and write their files directly on every call.
    /// </summary>
    public class List
    {
        /// <summary>
        /// Passes an empty moderator and description; if the stored dataset has a ListInfo row,
        /// Load replaces both anyway.
        /// </summary>
        public List(string directory, string name) : this(directory, name, "", "")
        {
        }

        /// <summary>
        /// The name is trimmed and the moderator trimmed and lowercased, so neither argument may be
        /// null. Load runs last and, when the dataset has a ListInfo row, overwrites description
        /// and moderator with the values exactly as stored.
        /// </summary>
        public List(string directory, string name, string moderator, string description)
        {
            this.name = name.Trim();
            this.directory = directory;
            this.moderator = moderator.Trim().ToLower();
            this.description = description;

            Load();
        }

        public string GetHashKey()
        {
            // The constructor already trimmed name, so this matches the static GetHashKey for the
            // same raw name: both turn " Sales " into "SALES".
            return name.ToUpper();
        }

        /// <summary>
        /// digestSize is in bytes and is compared in whole kilobytes for the SizeExceeds trigger.
        /// Apart from resetting a far-future next date, the method only reads the schedule, so for
        /// scheduled triggers it keeps returning true until UpdateNextSendDate moves the date on.
        /// </summary>
        public bool CheckDigestTrigger(long digestSize)
        {
            DateTime testDate = DateTime.Now;

            try { testDate = digestSettings.lastSendDate; }
            catch { }

            // A next date more than two calendar years past the current year, such as the
            // DateTime.MaxValue that UpdateNextSendDate stores for unscheduled triggers, is
            // recomputed first; for Manual and SizeExceeds that simply stores DateTime.MaxValue
            // again.
            if (digestSettings.nextSendDate.Year > DateTime.Now.Year + 2)
                UpdateNextSendDate();

            switch (digestSettings.sendTriggerType)
            {
                case DigestSendTriggerType.Manual:
                    return false;
                case DigestSendTriggerType.SizeExceeds:
                    // Integer division rounds down: with sendTriggerSize 4, a 5000-byte digest
                    // gives 4 and does not trigger, while 5120 bytes gives 5 and does.
                    return (digestSettings.sendTriggerSize < (int)(digestSize / 1024L));
                default:
                    // The scheduled types (Daily, Weekly, Biweekly, Monthly, UserDefined) land
                    // here and fire once the stored next date is in the past.
                    return (DateTime.Compare(digestSettings.nextSendDate, DateTime.Now) < 0);
            }
        }

        /// <summary>
        /// Counts forward from the current time, not from the previous next date or lastSendDate,
        /// so a late send shifts the whole schedule; Weekly called at any moment gives that moment
        /// plus seven days.
        /// </summary>
        public void UpdateNextSendDate()
        {
            switch (digestSettings.sendTriggerType)
            {
                case DigestSendTriggerType.Biweekly:
                    digestSettings.nextSendDate = DateTime.Now.AddDays(14);
                    break;
                case DigestSendTriggerType.Daily:
                    digestSettings.nextSendDate = DateTime.Now.AddDays(1);
                    break;
                case DigestSendTriggerType.Monthly:
                    digestSettings.nextSendDate = DateTime.Now.AddMonths(1);
                    break;
                case DigestSendTriggerType.UserDefined:
                    // UserDefined reads sendTriggerSize as a number of days, while SizeExceeds
                    // reads the same field as kilobytes.
                    digestSettings.nextSendDate = DateTime.Now.AddDays(digestSettings.sendTriggerSize);
                    break;
                case DigestSendTriggerType.Weekly:
                    digestSettings.nextSendDate = DateTime.Now.AddDays(7);
                    break;
                default:
                    // Manual, SizeExceeds and any other value get no schedule; CheckDigestTrigger
                    // never reaches the date comparison for the first two.
                    digestSettings.nextSendDate = DateTime.MaxValue;
                    break;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first match decides. The moderator may always post,
        /// even if killed. A killed address is refused even when anyone may post. An enabled poster
        /// list admits its entries even under moderator-only posting. Otherwise Subscribers
        /// permission requires the address in either subscriber file. Comparisons ignore case and
        /// surrounding spaces.
        /// </summary>
        public bool CanPost(string address)
        {
            if (address.Trim().ToLower() == this.moderator.Trim().ToLower())
                return true;
            else if (IsKilled(address))
                return false;
            else if(settings.postingPermissions == PostPermissionType.Anyone)
                return true;
            else if(settings.enablePosterList && IsPoster(address))
                return true;
            else if(settings.postingPermissions == PostPermissionType.Moderator)
                return false;
            else if (IsSubscriber(address))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Linear scan of killList that compares the trimmed, lowercased forms of both sides; the
        /// array's SyncRoot is held as the lock during the scan.
        /// </summary>
        private bool IsKilled(string address)
        {
            string lowerAddress = address.Trim().ToLower();

            lock (this.killList.SyncRoot)
            {
                for (int i = 0; i < this.killList.Length; i++)
                {
                    if (lowerAddress == killList[i].Trim().ToLower())
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as IsKilled, over posterList.
        /// </summary>
        private bool IsPoster(string address)
        {
            string lowerAddress = address.Trim().ToLower();

            lock (this.posterList.SyncRoot)
            {
                for (int i = 0; i < this.posterList.Length; i++)
                {
                    if (lowerAddress == this.posterList[i].Trim().ToLower())
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads subscribers.txt line by line under the subscriber lock and stops at the first line
        /// equal to the trimmed, lowercased address. Lines are compared exactly, which matches
        /// because the set and add methods write addresses already trimmed and lowercased. Any
        /// exception, including a missing file, yields false.
        /// </summary>
        public bool IsRegularSubscriber(string address)
        {
            bool ret = false;
            string line;
            address = address.Trim().ToLower();

            try
            {
                lock (this.subscriberFileLockObj)
                {
                    using (StreamReader sr = new StreamReader(subscribedFilePath, System.Text.Encoding.Default))
                    {
                        line = sr.ReadLine();

                        while (line != null)
                        {
                            if (line == address)
                            {
                                ret = true;
                                break;
                            }

                            line = sr.ReadLine();
                        }
                    }
                }
            }
            catch { return false; }

            return ret;
        }

        /// <summary>
        /// Same lookup as IsRegularSubscriber, over digestSubscribers.txt and under the digest
        /// lock.
        /// </summary>
        public bool IsDigestSubscriber(string address)
        {
            bool ret = false;
            string line;
            address = address.Trim().ToLower();

            try
            {
                lock (this.digestSubscriberFileLockObj)
                {
                    using (StreamReader sr = new StreamReader(digestSubscribedFilePath, System.Text.Encoding.Default))
                    {
                        line = sr.ReadLine();

                        while (line != null)
                        {
                            if (line == address)
                            {
                                ret = true;
                                break;
                            }

                            line = sr.ReadLine();
                        }
                    }
                }
            }
            catch { return false; }

            return ret;
        }

        public bool IsSubscriber(string address)
        {
            // The digest file is read only when the regular file has no match.
            return IsRegularSubscriber(address) || IsDigestSubscriber(address);
        }

        /// <summary>
        /// Replaces the whole text file for the given type and creates it if needed; GetFilePath
        /// throws for unmapped types before anything is written.
        /// </summary>
        public void SetFileText(ListFileType listFileType, string text)
        {
            using (StreamWriter sw = new StreamWriter(GetFilePath(listFileType), false, System.Text.Encoding.Default))
            {
                sw.Write(text);
            }
        }

        /// <summary>
        /// Returns an empty string for a file that does not exist yet, so an unset header or
        /// response reads as empty text.
        /// </summary>
        public string GetFileText(ListFileType listFileType)
        {
            string text = "";
            string filePath = GetFilePath(listFileType);

            if (!File.Exists(filePath))
                return "";

            using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.Default))
            {
                text = sr.ReadToEnd();
            }

            return text;
        }

        /// <summary>
        /// Each supported type maps to a fixed file name inside the list directory; any other enum
        /// value throws.
        /// </summary>
        public string GetFilePath(ListFileType listFileType)
        {
            switch (listFileType)
            {
                case ListFileType.DigestFooter:
                    return Path.Combine(this.directory, "digestFooter.txt");
                case ListFileType.DigestHeader:
                    return Path.Combine(this.directory, "digestHeader.txt");
                case ListFileType.DigestSeparator:
                    return Path.Combine(this.directory, "digestSeparator.txt");
                case ListFileType.Footer:
                    return Path.Combine(this.directory, "footer.txt");
                case ListFileType.Header:
                    return Path.Combine(this.directory, "header.txt");
                case ListFileType.HelpResponse:
                    return Path.Combine(this.directory, "helpResponse.txt");
                case ListFileType.SubscribeResponse:
                    return Path.Combine(this.directory, "subscribeResponse.txt");
                default:
                    throw new Exception(string.Format("Invalid mailing list file type: {0}.", listFileType.ToString()));
            }
        }

        /// <summary>
        /// Streams subscribers.txt to feedFunction in batches of countPerFeed addresses, with a
        /// floor of ten. Full batches pass the same buffer array each time, and it is refilled
        /// after the call returns, so a callback that keeps addresses must copy them. The last call
        /// gets a fresh array sized to the leftover count. feedFunction is always called at least
        /// once, with an empty array when the file is missing or empty. With countPerFeed 3 and 23
        /// lines, the calls receive 10, 10 and 3 addresses.
        /// </summary>
        public void FeedSubscribers(ListSubcriberFeederDelegate feedFunction, int countPerFeed)
        {
            int count = 0;
            string line = "";
            string[] addresses = new string[((countPerFeed < 10) ? 10 : countPerFeed)];

            if (!File.Exists(subscribedFilePath))
            {
                feedFunction(new String[0]);
                return;
            }

            // The subscriber lock is held across every callback, so other threads' work on this
            // file waits until feeding ends.
            lock (this.subscriberFileLockObj)
            {
                using (StreamReader sr = new StreamReader(subscribedFilePath, System.Text.Encoding.Default))
                {
                    line = sr.ReadLine();
                    while (line != null)
                    {
                        // Flushes only when the buffer is full and another line is waiting, so a
                        // file whose length is a multiple of the batch size ends with a full-size
                        // remainder call rather than an empty one.
                        if (count >= addresses.Length)
                        {
                            feedFunction(addresses);
                            count = 0;
                        }

                        addresses[count++] = line;
                        line = sr.ReadLine();
                    }

                    //process any records that haven't been sent
                    string[] remainder = new string[count];
                    for (int i = 0; i < remainder.Length; i++)
                        remainder[i] = addresses[i];
                    feedFunction(remainder);
                }
            }
        }

        /// <summary>
        /// Returns every line as stored, in file order, or an empty array when the file is missing.
        /// </summary>
        public string[] GetSubscribers()
        {
            string line;
            ArrayList ret = new ArrayList();

            if (!File.Exists(this.subscribedFilePath))
                return new string[0];

            lock (this.subscriberFileLockObj)
            {
                using (StreamReader sr = new StreamReader(subscribedFilePath, System.Text.Encoding.Default))
                {
                    line = sr.ReadLine();
                    while (line != null)
                    {
                        ret.Add(line);
                        line = sr.ReadLine();
                    }
                }
            }
            return (string[])ret.ToArray(typeof(string));
        }

        /// <summary>
        /// Overwrites subscribers.txt with the given addresses trimmed and lowercased, skipping
        /// zero-length entries. After releasing the subscriber lock, it removes the same addresses
        /// from the digest file.
        /// </summary>
        public void SetSubscribers(string[] subscribers)
        {
            lock (subscriberFileLockObj)
            {
                using (StreamWriter sw = new StreamWriter(subscribedFilePath, false, System.Text.Encoding.Default))
                {
                    for (int i = 0; i < subscribers.Length; i++)
                    {
                        if (subscribers[i].Length != 0)
                            sw.WriteLine(subscribers[i].Trim().ToLower());
                    }
                }
            }

            RemoveDigestSubscribers(subscribers);
        }

        /// <summary>
        /// Appends addresses not yet in subscribers.txt. The caller's array is changed in place:
        /// entries are trimmed and lowercased, and entries already in the file are set to empty
        /// strings. Entries within the argument are not compared with one another, so each copy of
        /// a repeated address is appended. When the file is missing, SetSubscribers writes the
        /// whole array instead.
        /// </summary>
        public void AddSubscribers(string[] newSubscribers)
        {
            string line = "";

            if (!File.Exists(subscribedFilePath))
            {
                SetSubscribers(newSubscribers);
                return;
            }

            lock (this.subscriberFileLockObj)
            {
                for (int i = 0; i < newSubscribers.Length; i++)
                    newSubscribers[i] = newSubscribers[i].Trim().ToLower();

                using (StreamReader sr = new StreamReader(subscribedFilePath, System.Text.Encoding.Default))
                {
                    line = sr.ReadLine();
                    while (line != null)
                    {
                        for (int i = 0; i < newSubscribers.Length; i++)
                        {
                            // Blanking marks an address as already present; the append loop below
                            // skips empty entries.
                            if (line == newSubscribers[i])
                                newSubscribers[i] = "";
                        }
                        line = sr.ReadLine();
                    }
                }

                // Opened in append mode, so existing lines keep their place and order.
                using (StreamWriter sw = new StreamWriter(subscribedFilePath, true, System.Text.Encoding.Default))
                {
                    for (int i = 0; i < newSubscribers.Length; i++)
                    {
                        if (newSubscribers[i].Length != 0)
                            sw.WriteLine(newSubscribers[i]);
                    }
                }
            }

            // Entries already present were blanked above, so only the newly appended addresses are
            // taken out of the digest file.
            RemoveDigestSubscribers(newSubscribers);
        }

        /// <summary>
        /// Rewrites subscribers.txt without the given addresses, matched after trimming and
        /// lowercasing. A first pass collects which of them occur in the file and returns without
        /// writing when none do; a second pass keeps every other line. For a file holding a@x and
        /// b@x, removing "B@X " leaves only a@x.
        /// </summary>
        public void RemoveSubscribers(string[] subscribers)
        {
            ArrayList keptLines = new ArrayList();
            ArrayList origAdresses = new ArrayList();
            string[] origAdressStrArr;
            string line = "";
            bool keep = false;

            if (!File.Exists(subscribedFilePath))
                return;

            lock (this.subscriberFileLockObj)
            {
                using (StreamReader sr = new StreamReader(subscribedFilePath, System.Text.Encoding.Default))
                {
                    line = sr.ReadLine();

                    while (line != null)
                    {
                        for (int i = 0; i < subscribers.Length; i++)
                        {
                            string address = subscribers[i].Trim().ToLower();

                            //collect the specified addresses that are present in the file
                            if (line == address)
                            {
                                origAdresses.Add(address);
                                break;
                            }
                        }

                        line = sr.ReadLine();
                    }

                    //nothing to remove
                    if (origAdresses.Count == 0)
                        return;
                    else
                        origAdressStrArr = (string[])origAdresses.ToArray(typeof(string));

                    //move to beginning of file
                    sr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

                    // Second pass over the file: a line is kept unless it equals one of the
                    // addresses found in the first pass.
                    line = sr.ReadLine();
                    while (line != null)
                    {
                        keep = true;
                        for (int i = 0; i < origAdressStrArr.Length; i++)
                        {
                            if (line == origAdressStrArr[i])
                            {
                                keep = false;
                                break;
                            }
                        }
                        if (keep)
                            keptLines.Add(line);

                        line = sr.ReadLine();
                    }
                }

                //write the file out
                using (StreamWriter sw = new StreamWriter(subscribedFilePath, false, System.Text.Encoding.Default))
                {
                    for (int i = 0; i < keptLines.Count; i++)
                    {
                        line = (string)keptLines[i];
                        // Empty lines are not written back, so a removal also drops blank lines
                        // from the file.
                        if (line.Length != 0)
                            sw.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Same batching as FeedSubscribers, over digestSubscribers.txt and under the digest lock,
        /// including the floor of ten, the reused buffer and the guaranteed final call.
        /// </summary>
        public void FeedDigestSubscribers(ListSubcriberFeederDelegate feedFunction, int countPerFeed)
        {
            int count = 0;
            string line = "";
            string[] addresses = new string[countPerFeed < 10 ? 10 : countPerFeed];

            if (!File.Exists(digestSubscribedFilePath))
            {
                feedFunction(new String[0]);
                return;
            }

            lock (this.digestSubscriberFileLockObj)
            {
                using (StreamReader sr = new StreamReader(digestSubscribedFilePath, System.Text.Encoding.Default))
                {
                    line = sr.ReadLine();
                    while (line != null)
                    {
                        if (count >= addresses.Length)
                        {
                            feedFunction(addresses);
                            count = 0;
                        }

                        addresses[count++] = line;
                        line = sr.ReadLine();
                    }

                    //process any records that haven't been sent
                    string[] remainder = new string[count];
                    for (int i = 0; i < remainder.Length; i++)
                        remainder[i] = addresses[i];
                    feedFunction(remainder);
                }
            }
        }

        /// <summary>
        /// Digest counterpart of GetSubscribers: every line as stored, or an empty array when the
        /// file is missing.
        /// </summary>
        public string[] GetDigestSubscribers()
        {
            string line;
            ArrayList ret = new ArrayList();

            if (!File.Exists(digestSubscribedFilePath))
                return new string[0];

            lock (this.digestSubscriberFileLockObj)
            {
                using (StreamReader sr = new StreamReader(digestSubscribedFilePath, System.Text.Encoding.Default))
                {
                    line = sr.ReadLine();
                    while (line != null)
                    {
                        ret.Add(line);
                        line = sr.ReadLine();
                    }
                }
            }
            return (string[])ret.ToArray(typeof(string));
        }

        /// <summary>
        /// Overwrites digestSubscribers.txt as SetSubscribers does for the regular file, then
        /// removes the same addresses from subscribers.txt, so they move to digest delivery.
        /// </summary>
        public void SetDigestSubscribers(string[] subscribers)
        {
            lock (digestSubscriberFileLockObj)
            {
                using (StreamWriter sw = new StreamWriter(digestSubscribedFilePath, false, System.Text.Encoding.Default))
                {
                    for (int i = 0; i < subscribers.Length; i++)
                    {
                        if (subscribers[i].Length != 0)
                            sw.WriteLine(subscribers[i].Trim().ToLower());
                    }
                }
            }

            RemoveSubscribers(subscribers);
        }

        /// <summary>
        /// Digest counterpart of AddSubscribers, with the same in-place changes to the caller's
        /// array; the newly appended addresses are then removed from subscribers.txt.
        /// </summary>
        public void AddDigestSubscribers(string[] newDigestSubscribers)
        {
            string line = "";

            if (!File.Exists(digestSubscribedFilePath))
            {
                SetDigestSubscribers(newDigestSubscribers);
                return;
            }

            lock (this.digestSubscriberFileLockObj)
            {
                for (int i = 0; i < newDigestSubscribers.Length; i++)
                    newDigestSubscribers[i] = newDigestSubscribers[i].Trim().ToLower();

                using (StreamReader sr = new StreamReader(digestSubscribedFilePath, System.Text.Encoding.Default))
                {
                    line = sr.ReadLine();

                    while (line != null)
                    {
                        for (int i = 0; i < newDigestSubscribers.Length; i++)
                        {
                            if (line == newDigestSubscribers[i])
                                newDigestSubscribers[i] = "";
                        }
                        line = sr.ReadLine();
                    }
                }

                using (StreamWriter sw = new StreamWriter(digestSubscribedFilePath, true, System.Text.Encoding.Default))
                {
                    for (int i = 0; i < newDigestSubscribers.Length; i++)
                    {
                        if (newDigestSubscribers[i].Length != 0)
                            sw.WriteLine(newDigestSubscribers[i]);
                    }
                }
            }

            RemoveSubscribers(newDigestSubscribers);
        }

        /// <summary>
        /// Digest counterpart of RemoveSubscribers: the same two passes, the same return without
        /// writing when nothing matches, and blank lines dropped on rewrite.
        /// </summary>
        public void RemoveDigestSubscribers(string[] subscribers)
        {
            ArrayList keptLines = new ArrayList();
            ArrayList origAdresses = new ArrayList();
            string[] origAdressStrArr;
            string line = "";
            bool keep = false;

            if (!File.Exists(digestSubscribedFilePath))
                return;

            lock (this.digestSubscriberFileLockObj)
            {
                using (StreamReader sr = new StreamReader(digestSubscribedFilePath, System.Text.Encoding.Default))
                {
                    line = sr.ReadLine();

                    while (line != null)
                    {
                        for (int i = 0; i < subscribers.Length; i++)
                        {
                            string address = subscribers[i].Trim().ToLower();

                            //collect the specified addresses that are present in the file
                            if (line == address)
                            {
                                origAdresses.Add(address);
                                break;
                            }
                        }

                        line = sr.ReadLine();
                    }

                    //nothing to remove
                    if (origAdresses.Count == 0)
                        return;
                    else
                        origAdressStrArr = (string[])origAdresses.ToArray(typeof(string));

                    //move to beginning of file
                    sr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

                    line = sr.ReadLine();
                    while (line != null)
                    {
                        keep = true;
                        for (int i = 0; i < origAdressStrArr.Length; i++)
                        {
                            if (line == origAdressStrArr[i])
                            {
                                keep = false;
                                break;
                            }
                        }
                        if (keep)
                            keptLines.Add(line);

                        line = sr.ReadLine();
                    }
                }

                //write the file out
                using (StreamWriter sw = new StreamWriter(digestSubscribedFilePath, false, System.Text.Encoding.Default))
                {
                    for (int i = 0; i < keptLines.Count; i++)
                    {
                        line = (string)keptLines[i];
                        if (line.Length != 0)
                            sw.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// The subscriber file paths are set here rather than in the constructor, so every
        /// subscriber method depends on Load having run. The dataset is read under dataSetLockObj,
        /// the same lock Save holds.
        /// </summary>
        private void Load()
        {
            this.subscribedFilePath = Path.Combine(this.directory, "subscribers.txt");
            this.digestSubscribedFilePath = Path.Combine(this.directory, "digestSubscribers.txt");

            lock (dataSetLockObj)
            {
                ListDataSet listDS = DataManager.GetListDataSet(this.directory);

                // Only the first ListInfo row is used; with no rows, the constructor's description
                // and moderator stay.
                if (listDS.ListInfo.Rows.Count > 0)
                {
                    ListDataSet.ListInfoRow info = (ListDataSet.ListInfoRow)listDS.ListInfo.Rows[0];
                    this.description = info.description;
                    this.moderator = info.moderator;
                }

                // Each settings loader keeps the current field values when its table is empty,
                // while the poster and kill lists become empty arrays.
                LoadBaseSettings(listDS);
                LoadDigestSettings(listDS);
                LoadPosterList(listDS);
                LoadKillList(listDS);
            }
        }

        /// <summary>
        /// Replaces killList with a new array of the addresses exactly as stored, without trimming
        /// or lowercasing; IsKilled normalizes both sides when comparing.
        /// </summary>
        private void LoadKillList(ListDataSet listDS)
        {
            ArrayList kills = new ArrayList();

            foreach (ListDataSet.KillListRow kill in listDS.KillList.Rows)
                kills.Add(kill.address);

            this.killList = (string[])kills.ToArray(typeof(string));
        }

        /// <summary>
        /// Same as LoadKillList, for the PostList table.
        /// </summary>
        private void LoadPosterList(ListDataSet listDS)
        {
            ArrayList posters = new ArrayList();

            foreach (ListDataSet.PostListRow poster in listDS.PostList.Rows)
                posters.Add(poster.address);

            this.posterList = (string[])posters.ToArray(typeof(string));
        }

        /// <summary>
        /// Copies the first ListOptions row into settings. Posting permissions are stored as text
        /// and parsed by GetPostPermissionType, so an unrecognized value becomes Subscribers.
        /// </summary>
        private void LoadBaseSettings(ListDataSet listDS)
        {
            if (listDS.ListOptions.Rows.Count > 0)
            {
                ListDataSet.ListOptionsRow baseSettingsRow = (ListDataSet.ListOptionsRow)listDS.ListOptions.Rows[0];

                this.settings.allowUnsubscribeViaSubject = baseSettingsRow.allowUnsubscribeViaSubject;
                this.settings.disableListCommand = baseSettingsRow.disableListCommand;
                this.settings.disableSubscriptions = baseSettingsRow.disableSubscriptions;
                this.settings.enableDigest = baseSettingsRow.enableDigest;
                this.settings.enablePosterList = baseSettingsRow.enablePosterList;
                this.settings.maxMessageSize = baseSettingsRow.maxMessageSize;
                this.settings.password = baseSettingsRow.password;
                this.settings.postingPermissions = GetPostPermissionType(baseSettingsRow.postingPermissions);
                this.settings.recipientsPerMessage = baseSettingsRow.recipientsPerMessage;
                this.settings.prependSubject = baseSettingsRow.prependSubject;
                this.settings.replyToList = baseSettingsRow.replyToList;
                this.settings.requirePassword = baseSettingsRow.requirePassword;
                this.settings.subject = baseSettingsRow.subject;
                this.settings.useHeader = baseSettingsRow.useHeader;
                this.settings.useTrailer = baseSettingsRow.useTrailer;
            }
        }

        /// <summary>
        /// Copies the first DigestOptions row into digestSettings. Each date is parsed on its own,
        /// and text that DateTime.Parse rejects leaves that date at its previous value instead of
        /// failing the load. The trigger type goes through GetTriggerType, which falls back to
        /// Weekly.
        /// </summary>
        private void LoadDigestSettings(ListDataSet listDS)
        {
            if (listDS.DigestOptions.Rows.Count > 0)
            {
                ListDataSet.DigestOptionsRow digestSettingsRow = (ListDataSet.DigestOptionsRow)listDS.DigestOptions.Rows[0];

                try
                {
                    this.digestSettings.lastSendDate = DateTime.Parse(digestSettingsRow.lastSendDate);
                }
                catch { }
                try
                {
                    this.digestSettings.nextSendDate = DateTime.Parse(digestSettingsRow.nextSendDate);
                }
                catch { }

                this.digestSettings.sendTriggerSize = digestSettingsRow.sendTriggerSize;
                this.digestSettings.sendTriggerType = GetTriggerType(digestSettingsRow.sendTriggerType);
                this.digestSettings.stripNonTextAttachments = digestSettingsRow.stripNonTextAttachments;
                this.digestSettings.subject = digestSettingsRow.subject;
                this.digestSettings.useHeader = digestSettingsRow.useHeader;
                this.digestSettings.useSeparator = digestSettingsRow.useSeparator;
                this.digestSettings.useTrailer = digestSettingsRow.useTrailer;
                this.digestSettings.mailbox = digestSettingsRow.mailbox;
            }
        }

        /// <summary>
        /// Builds a fresh ListDataSet with one ListInfo, one ListOptions and one DigestOptions row,
        /// plus one row per poster and kill address, and passes it to DataManager.Save. Subscriber
        /// files are not part of it; the subscriber methods write them directly.
        /// </summary>
        public void Save()
        {
            lock (this.dataSetLockObj)
            {
                ListDataSet listDS = new ListDataSet();

                // ListInfo
                ListDataSet.ListInfoRow info = listDS.ListInfo.NewListInfoRow();
                info.moderator = this.moderator;
                info.description = this.description;
                listDS.ListInfo.Rows.Add(info);

                // ListOptions
                ListDataSet.ListOptionsRow baseSettingsRow = listDS.ListOptions.NewListOptionsRow();
                FillBaseSettingsRow(baseSettingsRow);
                listDS.ListOptions.Rows.Add(baseSettingsRow);

                // DigestOptions
                ListDataSet.DigestOptionsRow digestSettingsRow = listDS.DigestOptions.NewDigestOptionsRow();
                FillDigestSettingsRow(digestSettingsRow);
                listDS.DigestOptions.Rows.Add(digestSettingsRow);

                // Poster List
                for (int i = 0; i < this.posterList.Length; i++)
                {
                    ListDataSet.PostListRow post = listDS.PostList.NewPostListRow();
                    post.address = this.posterList[i];
                    listDS.PostList.Rows.Add(post);
                }

                // Kill List
                for (int i = 0; i < this.killList.Length; i++)
                {
                    ListDataSet.KillListRow kill = listDS.KillList.NewKillListRow();
                    kill.address = this.killList[i];
                    listDS.KillList.Rows.Add(kill);
                }

                DataManager.Save(listDS, this.directory);
            }
        }

        /// <summary>
        /// Mirror of LoadBaseSettings. postingPermissions is written with the enum's ToString,
        /// which GetPostPermissionType reads back case-insensitively.
        /// </summary>
        private void FillBaseSettingsRow(ListDataSet.ListOptionsRow baseSettingsRow)
        {
            baseSettingsRow.allowUnsubscribeViaSubject = this.settings.allowUnsubscribeViaSubject;
            baseSettingsRow.disableListCommand = this.settings.disableListCommand;
            baseSettingsRow.disableSubscriptions = this.settings.disableSubscriptions;
            baseSettingsRow.enableDigest = this.settings.enableDigest;
            baseSettingsRow.enablePosterList = this.settings.enablePosterList;
            baseSettingsRow.maxMessageSize = this.settings.maxMessageSize;
            baseSettingsRow.password = this.settings.password;
            baseSettingsRow.postingPermissions = this.settings.postingPermissions.ToString();
            baseSettingsRow.recipientsPerMessage = this.settings.recipientsPerMessage;
            baseSettingsRow.prependSubject = this.settings.prependSubject;
            baseSettingsRow.replyToList = this.settings.replyToList;
            baseSettingsRow.requirePassword = this.settings.requirePassword;
            baseSettingsRow.subject = this.settings.subject;
            baseSettingsRow.useHeader = this.settings.useHeader;
            baseSettingsRow.useTrailer = this.settings.useTrailer;
        }

        private void FillDigestSettingsRow(ListDataSet.DigestOptionsRow digestSettingsRow)
        {
            // Dates are written in the current culture's short date and short time forms.
            // LoadDigestSettings reads them with DateTime.Parse, also in the current culture, so a
            // round trip keeps only the precision those forms show.
            digestSettingsRow.lastSendDate = string.Format(this.digestSettings.lastSendDate.ToShortDateString() + " " +
                this.digestSettings.lastSendDate.ToShortTimeString());
            digestSettingsRow.nextSendDate = string.Format(this.digestSettings.nextSendDate.ToShortDateString() + " " +
                this.digestSettings.nextSendDate.ToShortTimeString());
            digestSettingsRow.sendTriggerSize = this.digestSettings.sendTriggerSize;
            // Stored as the enum name, and its lowercased form is a key GetTriggerType matches, so
            // "SizeExceeds" is read back as "sizeexceeds".
            digestSettingsRow.sendTriggerType = this.digestSettings.sendTriggerType.ToString();
            digestSettingsRow.stripNonTextAttachments = this.digestSettings.stripNonTextAttachments;
            digestSettingsRow.subject = this.digestSettings.subject;
            digestSettingsRow.useHeader = this.digestSettings.useHeader;
            digestSettingsRow.useSeparator = this.digestSettings.useSeparator;
            digestSettingsRow.useTrailer = this.digestSettings.useTrailer;
            digestSettingsRow.mailbox = this.digestSettings.mailbox;
        }

        /// <summary>
        /// Matches case-insensitively, and any unrecognized text maps to Weekly, so a bad stored
        /// value yields a weekly schedule; a null string throws.
        /// </summary>
        private DigestSendTriggerType GetTriggerType(string triggerStr)
        {
            switch (triggerStr.ToLower())
            {
                case "biweekly":
                    return DigestSendTriggerType.Biweekly;
                case "daily":
                    return DigestSendTriggerType.Daily;
                case "manual":
                    return DigestSendTriggerType.Manual;
                case "monthly":
                    return DigestSendTriggerType.Monthly;
                case "sizeexceeds":
                    return DigestSendTriggerType.SizeExceeds;
                case "userdefined":
                    return DigestSendTriggerType.UserDefined;
                case "weekly":
                    return DigestSendTriggerType.Weekly;
                default:
                    return DigestSendTriggerType.Weekly;
            }
        }

        /// <summary>
        /// Matches case-insensitively; unrecognized text maps to Subscribers.
        /// </summary>
        private PostPermissionType GetPostPermissionType(string permissionStr)
        {
            switch (permissionStr.ToLower())
            {
                case "anyone":
                    return PostPermissionType.Anyone;
                case "subscribers":
                    return PostPermissionType.Subscribers;
                case "moderator":
                    return PostPermissionType.Moderator;
                default:
                    return PostPermissionType.Subscribers;
            }
        }

        private string StripDomain(string email)
        {
            int loc = email.IndexOf('@');
            if (loc != -1)
                return email.Substring(loc + 1);
            else
                return email;
        }

        /// <summary>
        /// Produces the same key as the instance GetHashKey for a list constructed with this name,
        /// since both trim and uppercase it.
        /// </summary>
        public static string GetHashKey(string listName)
        {
            return listName.Trim().ToUpper();
        }

        /// <summary>
        /// Creates the directory if needed, saves an empty ListDataSet there, sets up a mailbox
        /// manager for name@domainName with Inbox and Digest mailboxes, then constructs the list
        /// and saves it. Returns false on any exception; list is still null if the failure came
        /// before construction and otherwise holds the new instance.
        /// </summary>
        public static bool Create(string directory, string name, string domainName, string moderator, string description, out List list)
        {
            list = null;
            string listAddress = string.Format("{0}@{1}", name, domainName);

            try
            {
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                // Create Empty Data Set
                ListDataSet listDS = new ListDataSet();
                // The empty dataset is written before construction so the constructor's Load has a
                // saved dataset to read in this directory.
                DataManager.Save(listDS, directory);

                // Setup Mailboxes
                MailboxManager mgr = new MailboxManager(listAddress, directory);

                mgr.Rebuild();
                mgr.CreateMailbox("Inbox");
                mgr.CreateMailbox("Digest");
                mgr.Save();

                list = new List(directory, name, moderator, description);
                // Replaces the empty dataset with one holding the given moderator and description
                // and the list's current settings.
                list.Save();
            }
            catch
            {
                return false;
            }

            return true;
        }

        #region Public Variables

        /// <summary>
        /// Edits to these fields change only memory until Save is called.
        /// </summary>
        public string name = "";
        public string directory = "";
        public string description = "";
        public string moderator = "";
        public ListBaseSettings settings = new ListBaseSettings();
        public ListDigestSettings digestSettings = new ListDigestSettings();
        /// <summary>
        /// Start as empty arrays, and LoadPosterList and LoadKillList replace them. Anything
        /// assigning them must keep them non-null, because IsKilled, IsPoster and Save read Length.
        /// </summary>
        public string[] posterList = new string[0];
        public string[] killList = new string[0];

        #endregion

        #region Private Variables

        /// <summary>
        /// Set by Load; every subscriber method reads and writes through these paths.
        /// </summary>
        private string subscribedFilePath = "";
        private string digestSubscribedFilePath = "";

        #endregion

        #region Object Locks

        /// <summary>
        /// These locks belong to this instance, so they only order work done through the same List
        /// object; separate instances for one directory do not exclude each other. The second
        /// guards subscribers.txt and the third digestSubscribers.txt.
        /// </summary>
        private object dataSetLockObj = new object();
        private object subscriberFileLockObj = new object();
        private object digestSubscriberFileLockObj = new object();
        #endregion
    }
}
