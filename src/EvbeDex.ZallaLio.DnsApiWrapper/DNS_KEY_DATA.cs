/*
 * Key record data: 16-bit flags, then protocol and algorithm bytes, then a single key byte, in
 * declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_KEY_DATA
    {
        public UInt16 wFlags;
        public byte chProtocol;
        public byte chAlgorithm;
        public byte Key;
    }
}
