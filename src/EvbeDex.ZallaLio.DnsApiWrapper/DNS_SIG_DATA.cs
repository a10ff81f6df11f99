/*
 * Signature record data in declared order: signer name, covered type, two single-byte fields,
 * three 32-bit values, key tag, pad, then one signature byte.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_SIG_DATA
    {
        public String pNameSigner;
        public ushort wTypeCovered;
        public byte chAlgorithm;
        public byte chLabelCount;
        public uint dwOriginalTtl;
        public uint dwExpiration;
        public uint dwTimeSigned;
        public ushort wKeyTag;
        public ushort Pad;
        public byte Signature;
    }
}
