using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    //
    // Define a record type struct that can hold any of the DNS Types
    // This is necessary because the DnsQuery function normally fills
    // in a struct for the asked for record type - but since we are 
    // asking for an unknown type, we create a new struct type that 
    // has the record type as a WORD for an identifier, with the second
    // element in our struct being an object that can hold whatever we
    // need it to
    //

    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_WRAPPER
    {
        /// <summary>
        /// dnsType tells which record data struct dnsData holds, so a reader checks it before
        /// casting dnsData.
        /// </summary>
        public UInt16 dnsType;
        public Object dnsData;
    }
}
