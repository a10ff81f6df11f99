/*
 * Four 32-bit values (mapping flag, two timeouts and server count), then one 32-bit server field,
 * in order.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_WINS_DATA
    {
        public UInt32 dwMappingFlag;
        public UInt32 dwLookupTimeout;
        public UInt32 dwCacheTimeout;
        public UInt32 cWinsServerCount;
        public UInt32 WinsServers; // actually array
    }
}
