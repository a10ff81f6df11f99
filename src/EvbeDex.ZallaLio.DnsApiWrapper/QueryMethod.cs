using System;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
	/// <summary>
	/// Query options passed to DnsQuery; the values are the DNSTypes DNS_QUERY_* flags.
	/// </summary>
	public enum QueryMethod : uint
	{
		TREAT_AS_FQDN = DNSTypes.DNS_QUERY_TREAT_AS_FQDN
	}
}
