/*
 * Runs DNS queries through the Windows DNS API and copies the unmanaged record list it returns
 * into an ArrayList of DNS_WRAPPER items, each pairing a record type with a managed copy of that
 * record's data. The public lookups all funnel into the private Lookup, which walks the list by
 * pNext and calls GetData on each node. GetData reads the record's data from just past the fixed
 * record header, choosing the struct by type code. The list is freed once every node has been
 * copied; if an exception is thrown, the records copied so far are returned, and a failed query
 * returns an empty list.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace EvbeDex.ZallaLio.DnsApiWrapper
{
	public class DNS
	{
		/// <summary>
		/// DnsQuery_A is the ANSI entry point, so the name is marshalled as a narrow string; Lookup
		/// passes zero for pExtra and pReserved.
		/// </summary>
		[DllImport("dnsapi.dll", EntryPoint="DnsQuery_A")]
		private static extern UInt32 DnsQuery( [MarshalAs(UnmanagedType.LPStr)] string lpstrName, [MarshalAs(UnmanagedType.U2)] UInt16 wType, [MarshalAs(UnmanagedType.U4)] UInt32 fOptions, [MarshalAs(UnmanagedType.U4)] UInt32 pExtra, ref IntPtr ppQueryResults, [MarshalAs(UnmanagedType.U4)] UInt32 pReserved);
		/// <summary>
		/// The second argument is the free type; Lookup passes 1, the value the API uses to free a
		/// whole record list.
		/// </summary>
		[DllImport("dnsapi.dll")]
		private static extern void DnsRecordListFree(IntPtr pRecordList, int FreeType);

		/// <summary>
		/// LookupAll, LookupMX and LookupA each fix the record type and pass TREAT_AS_FQDN as the
		/// only option.
		/// </summary>
		public ArrayList	LookupAll( string strDomain)
		{
			return Lookup(ref strDomain,(UInt16)DnsType.ALL,(UInt32)QueryMethod.TREAT_AS_FQDN);
		}
	
		public ArrayList	LookupMX( string strDomain)
		{
			return Lookup(ref strDomain,(UInt16)DnsType.MX,(UInt32)QueryMethod.TREAT_AS_FQDN);
		}

		public ArrayList	LookupA( string strDomain)
		{
			return Lookup(ref strDomain,(UInt16)DnsType.A,(UInt32)QueryMethod.TREAT_AS_FQDN);
		}

		/// <summary>
		/// Lets the caller choose the type and the option bits; the private overload takes the name
		/// by ref but never changes it.
		/// </summary>
		public ArrayList	Lookup( string strDomain, UInt16 dnstype,UInt32 queryOptions)
		{
			return Lookup(ref strDomain, dnstype,queryOptions);
		}

		private ArrayList	Lookup( ref string strDomain, UInt16 dnstype, UInt32 queryOptions)
		{
			DNS_RECORD	dnsRecord;
			DNS_WRAPPER dnsWRecord;
			IntPtr		queryResult = IntPtr.Zero;
			UInt32		extra = 0;
			// GetData overwrites Data for every record before it is stored, so this starting value
			// never reaches the list.
			object		Data = new object();
			ArrayList	WrapArr = new ArrayList();

			try 
			{
				// A return of zero means success; queryResult then holds the address of the first
				// record in an unmanaged linked list, freed once it has been copied.
				if( DnsQuery(strDomain,dnstype,queryOptions,extra,ref queryResult,0) == 0) 
				{
					// The do-while reads at least one node, because a zero return from DnsQuery
					// comes with a result list.
					IntPtr p = queryResult;
					do {
						// Copies the fixed header, including pNext, which is the only link to the
						// following record.
						dnsRecord = (DNS_RECORD)Marshal.PtrToStructure(p,typeof(DNS_RECORD));
						// The address is passed as a long so that GetData can add the header size
						// to it.
						GetData(p.ToInt64(),ref dnsRecord,ref Data);
						dnsWRecord = new DNS_WRAPPER();
						dnsWRecord.dnsType = dnsRecord.wType;
						dnsWRecord.dnsData = Data;
						WrapArr.Add(dnsWRecord);
						// A zero pNext marks the last record and ends the loop.
						p = dnsRecord.pNext;	
					}while(p != IntPtr.Zero);
					// Freed only after the loop, because every PtrToStructure call above reads
					// from this memory.
					DnsRecordListFree(queryResult, 1);
				}			
			} 
			catch{} 
			return WrapArr;
		}

		private void GetData(long ptr, ref DNS_RECORD dnsrec, ref object Data) 
		{
			// The type-specific data follows the fixed header directly, so its address is the
			// record address plus the marshalled size of DNS_RECORD.
			ptr += Marshal.SizeOf(dnsrec);
			// Types that share a layout share a case; for example, CNAME, PTR and NS each carry a
			// single name, so all three are read as DNS_PTR_DATA.
			switch ( dnsrec.wType) 
			{
				case (UInt16)DnsType.A :
					Data = (DNS_A_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_A_DATA));
					break;
				case (UInt16)DnsType.MD :
				case (UInt16)DnsType.MF :
				case (UInt16)DnsType.MB: 
				case (UInt16)DnsType.MG:
				case (UInt16)DnsType.MR:
				case (UInt16)DnsType.CNAME:
				case (UInt16)DnsType.PTR:
				case (UInt16)DnsType.NS:
					Data = (DNS_PTR_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_PTR_DATA));
					break;
				case (UInt16)DnsType.HINFO:
				case (UInt16)DnsType.ISDN:
				case (UInt16)DnsType.X25:
					Data = (DNS_TXT_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_TXT_DATA));
					break;
				case (UInt16)DnsType.RP:
				case (UInt16)DnsType.MINFO:
					Data = (DNS_MINFO_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_MINFO_DATA));
					break;
				case (UInt16)DnsType.AFSDB:
				case (UInt16)DnsType.MX:
				case (UInt16)DnsType.RT:
					Data = (DNS_MX_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_MX_DATA));
					break;
				case (UInt16)DnsType.NULL:
					Data = (DNS_NULL_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_NULL_DATA));
					break;
				case (UInt16)DnsType.SOA:
					Data = (DNS_SOA_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_SOA_DATA));
					break;
				case (UInt16)DnsType.WKS:
					Data = (DNS_WKS_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_WKS_DATA));
					break;
				case (UInt16)DnsType.AAAA: 
					Data = (DNS_AAAA_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_AAAA_DATA));
					break;
				case (UInt16)DnsType.ATMA:
					Data = (DNS_ATMA_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_ATMA_DATA));
					break;
				case (UInt16)DnsType.WINSR:
					Data = (DNS_WINSR_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_WINSR_DATA));
					break;
				case (UInt16)DnsType.SRV:
					Data = (DNS_SRV_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_SRV_DATA));
					break;
				case (UInt16)DnsType.TKEY:
					Data = (DNS_TKEY_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_TKEY_DATA));
					break;
				case (UInt16)DnsType.TSIG:
					Data = (DNS_TSIG_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_TSIG_DATA));
					break;
				case (UInt16)DnsType.WINS :
					Data = (DNS_WINS_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_WINS_DATA));
					break;
				case (UInt16)DnsType.LOC :
					Data = (DNS_LOC_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_LOC_DATA));
					break;
				default:
					// Unhandled types get null data, so callers must check dnsType before casting
					// dnsData.
					Data = null;
					break;
			}	
		}

		/// <summary>
		/// Its field order and sizes must match the native header, because Marshal.SizeOf of this
		/// struct gives the offset GetData uses.
		/// </summary>
		private struct DNS_RECORD
		{
			public IntPtr pNext;
			public string pName;
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 wType;
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 wDataLength;
			public DNS_RECORD_FLAGS flags;
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dwTtl;
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dwReserved;

			/// <summary>
			/// DW and S overlay the same four bytes, so the flags can be read either as one word or
			/// through S.
			/// </summary>
			[StructLayout(LayoutKind.Explicit)]
			public struct DNS_RECORD_FLAGS
			{
				[FieldOffset(0)]
				[MarshalAs(UnmanagedType.U4)]
				public UInt32 DW;
				[FieldOffset(0)]
				[MarshalAs(UnmanagedType.U4)]
				public UInt32 S;
			}
		}
	}
}
