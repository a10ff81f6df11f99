/*
 * Gives DNS record types managed names whose numeric values come straight from the DNSTypes
 * constants, so a member cast to ushort can go to DnsQuery or be compared with a record's wType as
 * is.
 */
using System;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
	/// <summary>
	/// Record types passed to DnsQuery and found in DNS_RECORD.wType; the values are the
	/// DNSTypes constants.
	/// </summary>
	public enum DnsType : ushort
	{
		A = DNSTypes.DNS_TYPE_A,
		NS = DNSTypes.DNS_TYPE_NS,
		MD = DNSTypes.DNS_TYPE_MD,
		MF = DNSTypes.DNS_TYPE_MF,
		CNAME = DNSTypes.DNS_TYPE_CNAME,
		SOA = DNSTypes.DNS_TYPE_SOA,
		MB = DNSTypes.DNS_TYPE_MB,
		MG = DNSTypes.DNS_TYPE_MG,
		MR = DNSTypes.DNS_TYPE_MR,
		NULL = DNSTypes.DNS_TYPE_NULL,
		WKS = DNSTypes.DNS_TYPE_WKS,
		PTR = DNSTypes.DNS_TYPE_PTR,
		HINFO = DNSTypes.DNS_TYPE_HINFO,
		MINFO = DNSTypes.DNS_TYPE_MINFO,
		MX = DNSTypes.DNS_TYPE_MX,
		RP = DNSTypes.DNS_TYPE_RP,
		AFSDB = DNSTypes.DNS_TYPE_AFSDB,
		X25 = DNSTypes.DNS_TYPE_X25,
		ISDN = DNSTypes.DNS_TYPE_ISDN,
		RT = DNSTypes.DNS_TYPE_RT,
		AAAA = DNSTypes.DNS_TYPE_AAAA,
		LOC = DNSTypes.DNS_TYPE_LOC,
		SRV = DNSTypes.DNS_TYPE_SRV,
		ATMA = DNSTypes.DNS_TYPE_ATMA,
		TKEY = DNSTypes.DNS_TYPE_TKEY,
		TSIG = DNSTypes.DNS_TYPE_TSIG,
		/// <summary>
		/// ALL is a query type that asks for records of every type; a returned record does not
		/// carry it in wType.
		/// </summary>
		ALL = DNSTypes.DNS_TYPE_ALL,
		WINS = DNSTypes.DNS_TYPE_WINS,
		WINSR = DNSTypes.DNS_TYPE_WINSR
	}
}
