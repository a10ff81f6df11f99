/*
 * Keeps the client addresses that are excused from SMTP authentication, as exact address strings
 * in a Hashtable and as low-high ranges held as IPRange objects in an ArrayList. Add accepts
 * either form, and Check matches the ranges first and then the exact strings. Each collection is
 * locked on its own SyncRoot while it is read or changed, so Add and Check can be called from
 * several threads.
 */
using System;
using System.Collections;
using System.Text;

namespace EvbeDex.ZallaLio.MailStore
{
    public class SmtpAuthBypassManager
    {
        ArrayList bypassIPRangeArr = new ArrayList();
        Hashtable bypassIPHash = new Hashtable();

        public SmtpAuthBypassManager()
        {}

        /// <summary>
        /// A dash means a "low-high" range. More than one dash returns false, and malformed ends
        /// make the IPRange constructor throw. For an exact address, false means the address is
        /// already listed.
        /// </summary>
        public bool Add(String ip)
        {
            Bypass bpass = new Bypass();

            //Check if it's an IPRange object instead
            if(ip.IndexOf("-") != -1)
            {
                String[] ipArr = ip.Split('-');
                if(ipArr.Length != 2)
                    return false;
                return Add(new IPRange(ipArr[0], ipArr[1]));
            }

            bpass.ip = ip;
            string hashKey = bpass.GetHashKey();

            lock(bypassIPHash.SyncRoot)
            {
                if(bypassIPHash.Contains(hashKey))
                    return false;
                else
                    bypassIPHash.Add(hashKey, bpass);
            }

            return true;
        }
        /// <summary>
        /// == is not overloaded by IPRange, so only the very same object counts as a duplicate, and
        /// a range built again from equal bounds is added a second time.
        /// </summary>
        public bool Add(IPRange ipRange)
        {
            bool isUnique = true;
            lock(bypassIPRangeArr.SyncRoot)
            {
                foreach (IPRange range in bypassIPRangeArr)
                {
                    if(range == ipRange)
                    {
                        isUnique = false;
                        break;
                    }
                }

                if(isUnique)
                    bypassIPRangeArr.Add(ipRange);
            }
            
            return isUnique;
        }

        /// <summary>
        /// Check if the specified ip is in the bypass list
        /// </summary>
        public bool Check(String ip)
        {
            // Bypass.GetHashKey returns the address unchanged, so the exact test is a string
            // comparison while range tests parse the parts as numbers.
            string hashKey = Bypass.GetHashKey(ip);

            lock(bypassIPRangeArr.SyncRoot)
            {
                foreach (IPRange ipRange in bypassIPRangeArr)
                    if(ipRange.CheckIP(ip))
                        return true;
            }

            lock(bypassIPHash.SyncRoot)
            {
                if(bypassIPHash.Contains(hashKey))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lists ranges first and then exact addresses, one per line, or a single placeholder line
        /// when both are empty.
        /// </summary>
        private String Dump()
        {
            StringBuilder sbOut = new StringBuilder();
            if(bypassIPHash.Values.Count == 0 && bypassIPRangeArr.Count == 0)
                sbOut.Append("No white listed ip's\r\n");
            else
            {
                foreach (IPRange range in bypassIPRangeArr)
                    sbOut.AppendFormat("{0}\r\n", range.ToString());

                foreach (Bypass bpass in bypassIPHash.Values)
                    sbOut.Append(bpass.ToString() + "\r\n");
            }

            return sbOut.ToString();
        }
            
        /// <summary>
        /// Holder for one exact bypass address; its hash key is the address string itself.
        /// </summary>
        class Bypass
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
    }
}
