/*
 * Transaction key data in declared order: algorithm name, three raw IntPtr fields that the caller
 * must dereference, two 32-bit times, four 16-bit fields, then a char and a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_TKEY_DATA
    {
        public String pNameAlgorithm;
        public IntPtr pAlgorithmPacket;
        public IntPtr pKey;
        public IntPtr pOtherData;
        public uint dwCreateTime;
        public uint ExpireTime;
        public ushort wMode;
        public ushort wError;
        public ushort wKeyLength;
        public ushort wOtherLength;
        public char cAlgNameLength;
        public bool bPacketPointers;
    }
}
