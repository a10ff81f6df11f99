/*
 * Holds three 32-bit values (mapping flag and two timeouts), then a result domain name string.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_WINSR_DATA
    {
        public UInt32 dwMappingFlag;
        public UInt32 dwLookupTimeout;
        public UInt32 dwCacheTimeout;
        public String pNameResultDomain;
    }
}
