/*
 * Holds the next name as a string, followed by one type bitmap byte.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_NXT_DATA
    {
        public String pNameNext;
        public byte bTypeBitMap;
    }
}
