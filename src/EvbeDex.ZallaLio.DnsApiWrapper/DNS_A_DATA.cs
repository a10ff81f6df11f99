/*
 * Holds an IPv4 address packed into one unsigned 32-bit integer.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_A_DATA
    {
        public UInt32 IpAddress;
    }
}
