/*
 * Pairs an address-type byte with its address string, in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_ATMA_DATA
    {
        public byte AddressType;
        public String Address;
    }
}
