/*
 * Carries AAAA record data as one nested eight-word IPv6 address.
 */
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_AAAA_DATA
    {
        public DNS_IP6_ADDRESS Ip6Address;
    }
}
