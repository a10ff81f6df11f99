using System;
using System.Globalization;
using System.Text;

namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// quoting and scanning helpers for RFC2822 text
	/// </summary>
	public class RFC2822Helper
	{
		/// <summary>
		/// makes a quoted string, escaping backslashes and quotes
		/// </summary>
		public static string EnQuote ( string text )
		{
			return ( string.Format ( "\"{0}\"", text.Replace ( "\\", "\\\\" ).Replace ( "\"", "\\\"" ) ) );
		}

		/// <summary>
		/// removes the quotes and escapes of a quoted string; text that is not quoted is
		/// returned unchanged
		/// </summary>
		public static string DeQuote ( string text )
		{
			string val = ( text == null ) ? "" : text.Trim ();
			if ( val.Length < 2 || !val.StartsWith ( "\"" ) || !val.EndsWith ( "\"" ) ) return text;
			StringBuilder sb = new StringBuilder ();
			for ( int i = 1; i < val.Length - 1; i++ )
			{
				if ( val [ i ] == '\\' && i < val.Length - 2 ) i++;
				sb.Append ( val [ i ] );
			}
			return sb.ToString ();
		}

		/// <summary>
		/// gets the index of the quote that closes the quoted string opened at openQuoteIndex;
		/// an unterminated string ends at the last index
		/// </summary>
		public static int GetQuotedStringEndIndex ( string text, int openQuoteIndex )
		{
			for ( int i = openQuoteIndex + 1; i < text.Length; i++ )
			{
				if ( text [ i ] == '\\' ) i++;
				else if ( text [ i ] == '"' ) return i;
			}
			return Math.Max ( text.Length - 1, openQuoteIndex );
		}

		/// <summary>
		/// gets the index of the parenthesis that closes the comment opened at openParenIndex,
		/// counting nested comments and skipping quoted characters; an unterminated comment ends
		/// at the last index
		/// </summary>
		public static int GetCommentEndIndex ( string text, int openParenIndex )
		{
			int depth = 0;
			for ( int i = openParenIndex; i < text.Length; i++ )
			{
				if ( text [ i ] == '\\' ) i++;
				else if ( text [ i ] == '(' ) depth++;
				else if ( text [ i ] == ')' && --depth == 0 ) return i;
			}
			return Math.Max ( text.Length - 1, openParenIndex );
		}
	}

	/// <summary>
	/// formats values as RFC2822 text
	/// </summary>
	public class RFC2822Formatter
	{
		/// <summary>
		/// an RFC2822 date such as "Tue, 1 Jul 2003 10:52:37 +0200", in the local time zone
		/// </summary>
		public static string FormatDate ( DateTime date )
		{
			TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset ( date );
			return ( string.Format ( "{0} {1}{2:d2}{3:d2}", date.ToString ( "ddd, d MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture ),
				( offset < TimeSpan.Zero ) ? "-" : "+", Math.Abs ( offset.Hours ), Math.Abs ( offset.Minutes ) ) );
		}
	}
}
