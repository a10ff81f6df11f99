/*
 * Tests DNS MX and A lookups answered from a temporary zone file named by an environment variable,
 * quoted-printable decoding of a plain-text message part, and how several equality operators treat
 * a null left operand.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using Xunit;
using EvbeDex.ZallaLio.DnsApiWrapper;
using EvbeDex.ZallaLio.SmtpClient;
using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.Tests
{
	public class DnsTests
	{
		[Fact]
		public void LooksUpMXThroughZoneFile()
		{
			string zone = Path.GetTempFileName();
			// The previous value is kept so the finally block can put it back and the zone file
			// does not leak into other tests.
			string oldZone = Environment.GetEnvironmentVariable("ZALLALIO_DNS_ZONE");
			try
			{
				File.WriteAllText(zone, "# test zone\ndnstest.local MX 20 mx2.dnstest.local\ndnstest.local MX 10 mx1.dnstest.local\nmx1.dnstest.local A 127.0.0.1\n");
				Environment.SetEnvironmentVariable("ZALLALIO_DNS_ZONE", zone);

				// LookupMX returns records in zone-file order, so mx2 (preference 20), written
				// first, comes back first; GetMXRecords below sorts by preference instead, 10
				// before 20.
				ArrayList mx = new DNS().LookupMX("dnstest.local");
				Assert.Equal(2, mx.Count);
				Assert.Equal("mx2.dnstest.local", ((DNS_MX_DATA)((DNS_WRAPPER)mx[0]).dnsData).pNameExchange);

				MXRecord[] records = MXLookupBackup.GetMXRecords("dnstest.local");
				Assert.Equal(new string[] { "mx1.dnstest.local", "mx2.dnstest.local" }, Array.ConvertAll(records, r => r.exchange));
				Assert.Equal(new int[] { 10, 20 }, Array.ConvertAll(records, r => r.preference));

				ArrayList a = new DNS().LookupA("mx1.dnstest.local");
				Assert.Equal("127.0.0.1", new IPAddress(((DNS_A_DATA)((DNS_WRAPPER)a[0]).dnsData).IpAddress).ToString());
				// A name with no MX lines gives an empty array, not null.
				Assert.Empty(MXLookupBackup.GetMXRecords("none.dnstest.local"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("ZALLALIO_DNS_ZONE", oldZone);
				File.Delete(zone);
			}
		}
	}

	public class MessageDataTextTests
	{
		[Fact]
		public void PlainTextWithUpperCaseSubtypeAndTrailingSoftBreak()
		{
			MessageData message = new MessageData();
			message.mainPart.type = "text";
			message.mainPart.subType = "PLAIN";
			message.mainPart.encoding = "quoted-printable";
			message.mainPart.text = "caf=E9 =\r\nna=EFve=";
			// The upper-case subtype PLAIN is still read as plain text; the soft break '=\r\n' and
			// the lone '=' at the very end are dropped, and =E9 and =EF decode as single bytes to
			// é and ï.
			Assert.Equal("caf\u00e9 na\u00efve", message.GetPlainText());

			// A bare-LF soft break is removed; a '=' without two hex digits after it stays as text.
			message.mainPart.text = "caf=E9 =\nna=EFve =ZZ=3D";
			Assert.Equal("caf\u00e9 na\u00efve =ZZ=", message.GetPlainText());
		}

		[Fact]
		public void NullOnTheLeftComparesUnequal()
		{
			// Each overloaded operator must take a null left side without throwing, and
			// Folder.Equals rejects a string even when it holds the folder's name.
			Assert.False((Folder)null == new Folder("Inbox", 1, 0));
			Assert.False((MessageInfo)null == new MessageInfo(1, 1));
			Assert.True((SecurityFlagsData)null != new SecurityFlagsData());
			Assert.False(new Folder("Inbox", 1, 0).Equals("Inbox"));
		}
	}
}
