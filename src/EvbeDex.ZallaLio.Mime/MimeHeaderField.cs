using System;
using System.Collections;

namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// header portion of an Internet text message that follows the 
	/// RFC2822 header spec
	/// </summary>
	public class RFC2822HeaderField
	{

		/// <summary>
		/// splits at the first colon only, so the value may hold colons: "X-A: b:c" gives name
		/// "X-A" and value "b:c"; text without a colon throws
		/// </summary>
		public RFC2822HeaderField ( string rawText )
		{
			int colonIndex = rawText.IndexOf ( ":" );
			if ( colonIndex == -1 )
				throw ( new Exception ( "rawText does not contain a valid rfc2822 header field" ) );
			name = rawText.Substring ( 0, colonIndex ).Trim ();
			valueStr = rawText.Substring ( colonIndex + 1 ).Trim ();
		}


		/// <summary>
		/// every colon in the name is removed, not only a trailing one, and both parts are trimmed
		/// </summary>
		public RFC2822HeaderField ( string name, string valueStr )
		{
			this.name = name.Replace ( ":", "" ).Trim();
			this.valueStr = valueStr.Trim ();			
		}			
		

		/// <summary>
		/// keeps any line breaks held in the value; ToUnfoldedString joins them into one line
		/// </summary>
		public override string ToString ()
		{
			return ( string.Format ( "{0}: {1}", name, valueStr ) );
		}

		public string ToUnfoldedString ()
		{
			return ( string.Format ( "{0}: {1}", name, UnfoldedValue ) );
		}


		/// <summary>
		/// the name of this header field
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
   
		/// <summary>
		/// the value of this header field
		/// </summary>
		public string Value
		{
			get { return ( valueStr ); }
			set { valueStr = value; }
		}


		/// <summary>
		/// the value of this header with some formatting removed
		/// </summary>
		public string UnfoldedValue
		{
			get 
			{
				string val = "";
				// CRLF and lone CR both split lines; continuation lines are trimmed and joined
				// with one space, so "a\r\n\tb" becomes "a b"; a lone LF stays in the value
				string[] lines = valueStr.Replace ( "\r\n", "\r" ).Split ( new char [] { '\r' } );
				val = lines [ 0 ];
				for (int i = 1; i < lines.Length; i++ )
					val += string.Format ( " {0}", lines [ i ].Trim () );
				return ( val );
			}
		}

		// storage for header field 
		protected string name;
		protected string valueStr;
	}


	/// <summary>
	/// MIME specific header field containing a collection of field parameters.
	/// </summary>
	public class MimeHeaderField:RFC2822HeaderField
	{
		#region Public Methods

		/// <summary>
		/// Constructs a MimeHeaderField by parsing a raw line of text.
		/// </summary>
		/// <param name="rawText">Raw text line.</param>
		public MimeHeaderField ( string rawText ):base(rawText)
		{
		}
        
		/// <summary>
		/// Constructs a MimeHeaderField from a name and value.
		/// </summary>
		/// <param name="name">Name of the field.</param>
		/// <param name="valueStr">Value contained in the field.</param>
		public MimeHeaderField ( string name, string valueStr ):base(name, valueStr)
		{
		}

		/// <summary>
		/// Parses a the fields or multiple MimeHeaderFields from a string contaiing
		/// a collection of MimeHeaderFields.
		/// </summary>
		/// <param name="header"></param>
		/// <returns></returns>
		public static ArrayList ParseHeader ( string header )
		{
			ArrayList fieldList = new ArrayList ();
			string currentFieldText = "";
			string fieldName, fieldValue;
			int colonIndex;
			int i;
			if ( header.EndsWith ( "\r\n" ) ) header = header.Substring ( 0, header.Length - 2 );
			// convert all line termination combinations to a character we know
			// we'll be using (this covers bad messages, e.g. only <CR> or <LF>)
			string[] textLines = header.Replace ( "\r\n", "\r" ).Replace ( '\n', '\r' ).Split ( new char [] {'\r'} );

			for ( i = 0; i < textLines.Length; i++ )
			{                
				// a line starting with a space or tab continues the pending field; it is trimmed
				// and joined with one space
				if ( textLines [ i ].StartsWith ( " " ) || textLines [ i ].StartsWith ( "\t" ) )
					// continuation mark
					currentFieldText += " " + textLines [ i ].Trim ();
				else
				{
					// any other line closes the pending field; text without a colon, including the
					// empty start value, is dropped rather than raising an error
					colonIndex = currentFieldText.IndexOf ( ":" );                
					if ( colonIndex != -1 )
					{
						// parse the current field text as an RFC2822 header field
						fieldName = currentFieldText.Substring ( 0, colonIndex );
						fieldValue = currentFieldText.Substring ( colonIndex + 1 ).Trim ();
						fieldList.Add ( new MimeHeaderField ( fieldName, fieldValue ) );
					}
					currentFieldText = textLines [ i ];                  
				}
                              
				// handle current field text string in last line
				if ( i == textLines.Length - 1 ) 
				{                  
					colonIndex = currentFieldText.IndexOf ( ":" );   
					if ( colonIndex != -1 )
					{
						fieldName = currentFieldText.Substring ( 0, colonIndex );
						fieldValue = currentFieldText.Substring ( colonIndex + 1 ).Trim ();
						fieldList.Add ( new MimeHeaderField ( fieldName, fieldValue ) );
					}
				}
			}			
			return ( fieldList );
		}


		/// <summary>
		/// returns the value of a specified mime header parameter
		/// </summary>
		/// <param name="parameterName"></param>
		/// <returns></returns>
		private string GetParameter ( string parameterName )
		{
			// attribute names match case-insensitively; the value is passed through DeQuote, and a
			// missing parameter gives "" rather than null
			if ( parameters == null ) Parse ();
			string testName = parameterName.Trim ().ToUpper();
			foreach ( MimeHeaderFieldParameter parameter in parameters )
				if ( parameter.Attribute.ToUpper () == testName )
					return ( RFC2822Helper.DeQuote ( parameter.Value ) );
			return ( "" );  
		}

		#endregion
		#region Private Methods
		/// <summary>
		/// Parses out the value and any parameters.
		/// </summary>
		private void Parse ()
		{
			int currIndex = -1;
			int begIndex = 0;
			int equalIndex = 0;
			string attribute = "";
			string paramValue = "";          
			string paramStr = "";
			bool primValParsed = false;

			// let's use the unfolded header for the parse 
			// because we don't care about multiline ness
			string headerStr = UnfoldedValue;
                        
			parameters = new MimeHeaderFieldParameterCollection ();
			// an exception from the helpers stops the scan; parameters found so far are kept and
			// PrimaryValue falls back to the whole value if still unset
			try
			{
				while ( ++currIndex < headerStr.Length )
				{          
					switch ( headerStr [ currIndex ] )
					{
						case '"':
							//start of quoted, find the end and skip that text
							begIndex = currIndex;
							currIndex = RFC2822Helper.GetQuotedStringEndIndex ( headerStr, currIndex );
							primaryValue = RFC2822Helper.DeQuote ( headerStr.Substring ( begIndex, ( currIndex - begIndex ) + 1 ) );
							primValParsed = true;
							break;
						// a parenthesized comment is skipped so a ';' or '"' inside it is not
						// taken as a delimiter
						case '(':
							// start of comment; skip the comment
							currIndex = RFC2822Helper.GetCommentEndIndex ( headerStr, currIndex );
							break;
						// a ';' ends the primary value unless a quoted string already set it, and
						// then starts a parameter; e.g. "text/plain; charset=us-ascii" gives
						// PrimaryValue "text/plain" and parameter charset = us-ascii
						case ';':
							// start of a parameter
							if ( !primValParsed )
							{
								// if we don't already have a primary value, set...
								primaryValue = headerStr.Substring ( 0, currIndex );
								primValParsed = true;
							}
							begIndex = currIndex + 1;
							currIndex = GetParameterEndIndex ( headerStr, currIndex );                           
							// isolate the parameter
							paramStr = headerStr.Substring ( begIndex, ( currIndex - begIndex ) + 1 );
							equalIndex = paramStr.IndexOf ( '=' );
							if ( equalIndex != -1)
							{
								attribute	= paramStr.Substring ( 0, equalIndex ).Trim(); 
								paramValue	= paramStr.Substring ( equalIndex + 1 ).Trim();
								parameters.Add ( new MimeHeaderFieldParameter ( attribute, paramValue ) );
							}
							break;
					}                             
				}
			}
			catch
			{
			}
			// in case the header didn't contain any parameters...
			if ( !primValParsed )
				primaryValue = headerStr;
		}                         

		/// <summary>
		/// finds the index of the end of the parameter
		/// </summary>
		/// <param name="text"></param>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		private int GetParameterEndIndex ( string text, int startIndex )
		{
			// our current position in the text
			int cIndex = startIndex;  
            
			// whether a new parameter is indicated
			bool newAttribute = false; 
           
			// look for the end of the parameter
			while ( ++cIndex < text.Length )
			{
				// returns the index just before the next unquoted ';', or the last index when none
				// follows; e.g. in `; a="x;y"; b=1` starting at 0 it returns 8, the closing quote,
				// because the ';' inside quotes is skipped
				switch ( text [ cIndex ] )
				{
					case '"':
						// we're in a quoted string, find the end
						cIndex = RFC2822Helper.GetQuotedStringEndIndex ( text, cIndex );                              
						break;

					case ';':
						// a new parameter is indicated, this is the end of the current param                       
						newAttribute = true;
						break;
				}

				// if we found a new param, exit while loop
				if ( newAttribute )
				{
					break;
				}
			}
            
			// return the end of the current parameter
			return ( cIndex - 1);
		}
		#endregion
		#region Properties
		/// <summary>
		///  the parameters in this MIME header field
		/// </summary>
		public MimeHeaderFieldParameterCollection Parameters
		{
			get 
			{
				if ( parameters == null ) Parse ();
				return parameters;
			}
		}

		/// <summary>
		/// returns a parameter based on its name
		/// </summary>
		public string this [ string parameterName ]
		{
			get { return GetParameter ( parameterName ); }
		}
        
		/// <summary>
		/// the primary value of this header field
		/// </summary>
		public string PrimaryValue
		{
			get 
			{
				if ( primaryValue == "****" ) 
				{
					Parse ();
				}
				return primaryValue; 
			}
		}
		#endregion
        
		#region Private Variables
		//container for Mime Header Field parameters
		private MimeHeaderFieldParameterCollection parameters = null;  
        
		//this field's value that does not have parameters
		private string primaryValue = "****";  
		#endregion

	} // class MimeHeaderField
}
