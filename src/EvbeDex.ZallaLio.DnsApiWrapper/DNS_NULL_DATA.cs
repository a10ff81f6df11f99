/*
 * Pairs a byte count with string data, count first.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_NULL_DATA
    {
        public uint dwByteCount;
        public String pData;
    }
}
