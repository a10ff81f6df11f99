/*
 * Location record data: four 16-bit fields, then three 32-bit fields for latitude, longitude and
 * altitude, in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_LOC_DATA
    {
        public UInt16 wVersion;
        public UInt16 wSize;
        public UInt16 wHorPrec;
        public UInt16 wVerPrec;
        public UInt32 dwLatitude;
        public UInt32 dwLongitude;
        public UInt32 dwAltitude;
    }
}
