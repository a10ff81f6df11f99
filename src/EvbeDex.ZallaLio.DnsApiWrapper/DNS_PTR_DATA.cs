/*
 * Holds a pointer record's host name as its only field.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_PTR_DATA
    {
        public String pNameHost;
    }
}
