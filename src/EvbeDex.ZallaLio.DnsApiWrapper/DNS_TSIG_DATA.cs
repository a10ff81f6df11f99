/*
 * Transaction signature data in declared order: algorithm name and three raw IntPtr fields, then a
 * 64-bit create time, five 16-bit fields, a char and a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DNS_TSIG_DATA
    {
        public String pNameAlgorithm;
        public IntPtr pAlgorithmPacket;
        public IntPtr pKey;
        public IntPtr pOtherData;
        public UInt64 i64CreateTime;
        public ushort wFudgeTime;
        public ushort wOriginalXid;
        public ushort wError;
        public ushort wKeyLength;
        public ushort wOtherLength;
        public char cAlgNameLength;
        public bool bPacketPointers;
    }
}
