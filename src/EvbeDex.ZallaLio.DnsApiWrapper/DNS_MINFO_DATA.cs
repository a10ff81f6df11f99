/*
 * Holds two mailbox name strings, marshalled in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_MINFO_DATA
    {
        public String pNameMailbox;
        public String pNameErrorsMailbox;
    }
}
