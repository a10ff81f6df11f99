/*
 * Holds a 32-bit IPv4 address, a protocol char and one bitmask byte.
 */
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_WKS_DATA
    {
        public uint IpAddress;
        public char chProtocol;
        public byte BitMask;
    }
}
