using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// the top level header of an Internet text message that follows the RFC2822 header spec
	/// </summary>
	public class RFC2822Header
	{
		/// <summary>
		/// parses the header text up to its first empty line; folded lines stay in the field
		/// values, and lines that are neither a field nor a continuation are dropped
		/// </summary>
		/// <param name="text">the header text, with or without its closing blank line</param>
		public RFC2822Header ( string text )
		{
			string fieldText = null;
			foreach ( string line in text.Replace ( "\r\n", "\n" ).Split ( '\n' ) )
			{
				// a line starting with a space or tab continues the pending field
				if ( line.StartsWith ( " " ) || line.StartsWith ( "\t" ) )
				{
					if ( fieldText != null ) fieldText += "\r\n" + line;
					continue;
				}
				if ( fieldText != null ) fields.Add ( new RFC2822HeaderField ( fieldText ) );
				fieldText = null;
				if ( line.Length == 0 ) break;
				if ( line.IndexOf ( ":" ) != -1 ) fieldText = line;
			}
			if ( fieldText != null ) fields.Add ( new RFC2822HeaderField ( fieldText ) );
		}

		/// <summary>
		/// finds a header field based on its name
		/// </summary>
		/// <param name="name">name of the field to get, compared case-insensitively</param>
		/// <returns>the first field with that name, or null</returns>
		public RFC2822HeaderField GetField ( string name )
		{
			foreach ( RFC2822HeaderField field in fields )
				if ( string.Compare ( field.Name, name.Trim (), StringComparison.OrdinalIgnoreCase ) == 0 )
					return field;
			return null;
		}

		/// <summary>
		/// every field as "Name: value" with CRLF, followed by the blank line that ends a header
		/// </summary>
		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder ();
			foreach ( RFC2822HeaderField field in fields )
				sb.AppendFormat ( "{0}\r\n", field.ToString () );
			return sb.Append ( "\r\n" ).ToString ();
		}

		/// <summary>
		/// the unfolded value of a field, "" when there is none; setting replaces the value of the
		/// first field with that name (kept as given) or appends a new field
		/// </summary>
		public string this [ string name ]
		{
			get
			{
				RFC2822HeaderField field = GetField ( name );
				return ( field == null ? "" : field.UnfoldedValue );
			}
			set
			{
				RFC2822HeaderField field = GetField ( name );
				if ( field == null )
				{
					field = new RFC2822HeaderField ( name, "" );
					fields.Add ( field );
				}
				field.Value = value;
			}
		}

		/// <summary>
		/// the RFC2822HeaderField objects in the order of the header
		/// </summary>
		public ArrayList Fields
		{
			get { return fields; }
		}

		/// <summary>
		/// the length of the header text as ToString gives it
		/// </summary>
		public int Size
		{
			get { return ToString ().Length; }
		}

		/// <summary>
		/// the address of the Return-Path field without its angle brackets
		/// </summary>
		public string ReturnPath
		{
			get { return this [ "return-path" ].Trim ().TrimStart ( '<' ).TrimEnd ( '>' ).Trim (); }
		}

		/// <summary>
		/// the IPv4 address of the connecting client from the top Received field, "" when none;
		/// the server writes it as "from helo ([ip])", and otherwise the first dotted address in
		/// brackets or parentheses is taken
		/// </summary>
		public string SendersIP
		{
			get
			{
				string received = this [ "received" ];
				Match match = Regex.Match ( received, @"\(\[(\d{1,3}(\.\d{1,3}){3})\]\)" );
				if ( !match.Success ) match = Regex.Match ( received, @"[\[(](\d{1,3}(\.\d{1,3}){3})[\])]" );
				return ( match.Success ? match.Groups [ 1 ].Value : "" );
			}
		}

		// the header fields in file order
		private ArrayList fields = new ArrayList ();
	}
}
