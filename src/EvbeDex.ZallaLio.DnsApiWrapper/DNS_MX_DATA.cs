/*
 * Mail exchanger data: a host name string, then a 16-bit preference and a 16-bit pad field.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_MX_DATA
    {
        public String pNameExchange;
        public ushort wPreference;
        public ushort wPad;
    }
}
