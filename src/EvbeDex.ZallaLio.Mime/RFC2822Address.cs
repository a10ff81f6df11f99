using System;
using System.Collections;
using System.Text;

namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// an RFC2822 address list such as the value of a From, To or Cc field
	/// </summary>
	public class RFC2822AddressLine
	{
		/// <summary>
		/// splits the list at commas outside quotes, comments and angle brackets; comments are
		/// dropped, and a group gives its members ("team: a@b, c@d;")
		/// </summary>
		/// <param name="text">the unfolded field value</param>
		public RFC2822AddressLine ( string text )
		{
			ArrayList list = new ArrayList ();
			StringBuilder sb = new StringBuilder ();
			bool inAngle = false;
			int endIndex;
			for ( int i = 0; i < text.Length; i++ )
			{
				char c = text [ i ];
				if ( c == '"' )
				{
					// quoted text is kept without its quotes, and its specials do not count
					endIndex = RFC2822Helper.GetQuotedStringEndIndex ( text, i );
					sb.Append ( RFC2822Helper.DeQuote ( text.Substring ( i, endIndex - i + 1 ) ) );
					i = endIndex;
				}
				else if ( c == '(' )
				{
					i = RFC2822Helper.GetCommentEndIndex ( text, i );
					sb.Append ( ' ' );
				}
				else if ( !inAngle && c == ':' )
					// the group name is not an address
					sb.Length = 0;
				else if ( !inAngle && ( c == ',' || c == ';' ) )
				{
					AddAddress ( list, sb.ToString () );
					sb.Length = 0;
				}
				else
				{
					if ( c == '<' ) inAngle = true;
					else if ( c == '>' ) inAngle = false;
					sb.Append ( c );
				}
			}
			AddAddress ( list, sb.ToString () );
			addresses = ( RFC2822Address [] ) list.ToArray ( typeof ( RFC2822Address ) );
		}

		private static void AddAddress ( ArrayList list, string text )
		{
			if ( text.Trim ().Length > 0 )
				list.Add ( new RFC2822Address ( text ) );
		}

		/// <summary>
		/// the addresses in the line, never null
		/// </summary>
		public RFC2822Address [] Addresses
		{
			get { return addresses; }
		}

		private RFC2822Address [] addresses;
	}


	/// <summary>
	/// one RFC2822 mailbox: display name, local part and domain
	/// </summary>
	public class RFC2822Address
	{
		/// <summary>
		/// parses "name &lt;local@domain&gt;" or "local@domain" (quotes and comments already
		/// removed); a source route before the address is dropped
		/// </summary>
		public RFC2822Address ( string text )
		{
			string addrSpec = text.Trim ();
			int angleIndex = addrSpec.LastIndexOf ( '<' );
			if ( angleIndex != -1 )
			{
				displayName = addrSpec.Substring ( 0, angleIndex ).Trim ();
				addrSpec = addrSpec.Substring ( angleIndex + 1 );
				if ( addrSpec.IndexOf ( '>' ) != -1 ) addrSpec = addrSpec.Substring ( 0, addrSpec.IndexOf ( '>' ) );
			}
			addrSpec = addrSpec.Substring ( addrSpec.LastIndexOf ( ':' ) + 1 ).Trim ();
			int atIndex = addrSpec.LastIndexOf ( '@' );
			localPart = ( atIndex == -1 ? addrSpec : addrSpec.Substring ( 0, atIndex ).Trim () );
			domain = ( atIndex == -1 ? "" : addrSpec.Substring ( atIndex + 1 ).Trim () );
		}

		/// <summary>
		/// the IMAP address structure ("name" NIL "local" "domain"), NIL for a missing name, or NIL
		/// when the address is empty
		/// </summary>
		public string ToParenthesizedList ()
		{
			if ( displayName.Length == 0 && localPart.Length == 0 && domain.Length == 0 ) return "NIL";
			return ( string.Format ( "({0} NIL {1} {2})", displayName.Length == 0 ? "NIL" : RFC2822Helper.EnQuote ( displayName ),
				RFC2822Helper.EnQuote ( localPart ), RFC2822Helper.EnQuote ( domain ) ) );
		}

		public string displayName = "";
		public string localPart = "";
		public string domain = "";
	}
}
