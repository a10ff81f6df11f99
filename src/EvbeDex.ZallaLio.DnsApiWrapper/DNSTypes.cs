/*
 * Defines DNS record type codes and query option flags as compile-time constants. Callers read
 * them through the type name, such as DNSTypes.DNS_TYPE_MX, so no instance is needed. The 16-bit
 * record type codes are the numbers DNS uses for each record type, with the decimal value noted
 * beside each. The 32-bit query options are bit flags that are combined with OR into one options
 * value.
 */
using System;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    public struct DNSTypes
    {
        //
        //  Query types supported in the Win2k server
        //

        public const ushort DNS_TYPE_A = 0x0001;    //  1
        public const ushort DNS_TYPE_NS = 0x0002;    //  2
        public const ushort DNS_TYPE_MD = 0x0003;    //  3
        public const ushort DNS_TYPE_MF = 0x0004;    //  4
        public const ushort DNS_TYPE_CNAME = 0x0005;    //  5
        public const ushort DNS_TYPE_SOA = 0x0006;    //  6
        public const ushort DNS_TYPE_MB = 0x0007;    //  7
        public const ushort DNS_TYPE_MG = 0x0008;    //  8
        public const ushort DNS_TYPE_MR = 0x0009;    //  9
        public const ushort DNS_TYPE_NULL = 0x000a;    // 10
        public const ushort DNS_TYPE_WKS = 0x000b;    // 11
        public const ushort DNS_TYPE_PTR = 0x000c;    // 12
        public const ushort DNS_TYPE_HINFO = 0x000d;    // 13
        public const ushort DNS_TYPE_MINFO = 0x000e;    // 14
        public const ushort DNS_TYPE_MX = 0x000f;    // 15
        public const ushort DNS_TYPE_TEXT = 0x0010;    // 16
        public const ushort DNS_TYPE_RP = 0x0011;    // 17
        public const ushort DNS_TYPE_AFSDB = 0x0012;    // 18
        public const ushort DNS_TYPE_X25 = 0x0013;    // 19
        public const ushort DNS_TYPE_ISDN = 0x0014;    // 20
        public const ushort DNS_TYPE_RT = 0x0015;    // 21
        public const ushort DNS_TYPE_NSAP = 0x0016;    // 22
        public const ushort DNS_TYPE_NSAPPTR = 0x0017;    // 23
        public const ushort DNS_TYPE_SIG = 0x0018;    // 24
        public const ushort DNS_TYPE_KEY = 0x0019;    // 25
        public const ushort DNS_TYPE_PX = 0x001a;    // 26
        public const ushort DNS_TYPE_GPOS = 0x001b;    // 27
        public const ushort DNS_TYPE_AAAA = 0x001c;    // 28
        public const ushort DNS_TYPE_LOC = 0x001d;    // 29
        public const ushort DNS_TYPE_NXT = 0x001e;    // 30
        public const ushort DNS_TYPE_SRV = 0x0021;    // 33
        public const ushort DNS_TYPE_ATMA = 0x0022;    // 34
        public const ushort DNS_TYPE_TKEY = 0x00f9;    // 249
        public const ushort DNS_TYPE_TSIG = 0x00fa;    // 250
        public const ushort DNS_TYPE_IXFR = 0x00fb;    // 251
        public const ushort DNS_TYPE_AXFR = 0x00fc;    // 252
        public const ushort DNS_TYPE_MAILB = 0x00fd;    // 253
        public const ushort DNS_TYPE_MAILA = 0x00fe;    // 254
        /// <summary>
        /// DNS_TYPE_ALL and DNS_TYPE_ANY share the value 255, so a switch cannot list both as case
        /// labels because the compiler rejects the duplicate.
        /// </summary>
        public const ushort DNS_TYPE_ALL = 0x00ff;    // 255  wildcard match
        public const ushort DNS_TYPE_ANY = 0x00ff;    // 255  wildcard match

        /// <summary>
        /// These codes sit near the top of the 16-bit range, above every code listed before them.
        /// </summary>
        public const ushort DNS_TYPE_WINS = 0xff01;    // 65281
        public const ushort DNS_TYPE_WINSR = 0xff02;    // 65282
        /// <summary>
        /// This is an alias, not a new code: comparing a record type to DNS_TYPE_NBSTAT matches the
        /// same value as DNS_TYPE_WINSR.
        /// </summary>
        public const ushort DNS_TYPE_NBSTAT = DNS_TYPE_WINSR;    // 65282

        

        /// <summary>
        /// Each flag below is a single bit, so DNS_QUERY_USE_TCP_ONLY | DNS_QUERY_BYPASS_CACHE
        /// gives 0x0000000A. Test a flag with AND against zero. This value sets no bit, so it
        /// cannot be detected that way.
        /// </summary>
        public const UInt32 DNS_QUERY_STANDARD = 0x00000000;
        public const UInt32 DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 0x00000001;
        public const UInt32 DNS_QUERY_USE_TCP_ONLY = 0x00000002;
        public const UInt32 DNS_QUERY_NO_RECURSION = 0x00000004;
        public const UInt32 DNS_QUERY_BYPASS_CACHE = 0x00000008;
        public const UInt32 DNS_QUERY_CACHE_ONLY = 0x00000010;
        public const UInt32 DNS_QUERY_SOCKET_KEEPALIVE = 0x00000100;
        public const UInt32 DNS_QUERY_TREAT_AS_FQDN = 0x00001000;
        public const UInt32 DNS_QUERY_ALLOW_EMPTY_AUTH_RESP = 0x00010000;
        public const UInt32 DNS_QUERY_DONT_RESET_TTL_VALUES = 0x00100000;
        /// <summary>
        /// Unlike the single-bit options, this is a mask that covers the whole top byte.
        /// </summary>
        public const UInt32 DNS_QUERY_RESERVED = 0xff000000;
    }
}
