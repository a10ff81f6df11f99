/*
 * Start-of-authority data: primary server and administrator name strings, then five 32-bit values
 * from serial number through default TTL, in that order.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_SOA_DATA
    {
        public String pNamePrimaryServer;
        public String pNameAdministrator;
        public uint dwSerialNo;
        public uint dwRefresh;
        public uint dwRetry;
        public uint dwExpire;
        public uint dwDefaultTtl;
    }
}
