/*
 * Stores a 128-bit IPv6 address as eight consecutive 16-bit words. Sequential layout keeps
 * IP6Word1 first and IP6Word8 last, 16 bytes in all.
 */
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_IP6_ADDRESS
    {
        public ushort IP6Word1;
        public ushort IP6Word2;
        public ushort IP6Word3;
        public ushort IP6Word4;
        public ushort IP6Word5;
        public ushort IP6Word6;
        public ushort IP6Word7;
        public ushort IP6Word8;
    }
}
