using System;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// parses a MIME message
	/// </summary>
	public class MimeParser
	{
		/// <summary>
		/// creates a new instance of a MimeParser
		/// </summary>
		/// <param name="filePath">the path of the file holding a MIME message</param>
		public MimeParser ( string filePath )
		{
			// partID, boundaryList and eof are never reset, so an instance parses one file once
			// and Parse returns the cached tree afterwards
			this.filePath = filePath;
		}

		/// <summary>
		/// parse the file into a mime message 
		/// </summary>
		/// <returns>the message object</returns>
		public MimePart Parse ()
		{
			// only parse if the message isn't already there...
			// this could change but we parse the whole msg the first time now
			if ( mainPart != null ) return mainPart;       
     
			// create a binary reader for the message
			BinaryReader binReader = new BinaryReader ( new FileStream ( filePath, FileMode.Open, FileAccess.Read, FileShare.Read ), Encoding.Default );
			
			// the file is closed before returning even if parsing throws; the tree holds only
			// offsets and counts
			try
			{
				// create a feeder to feed lines from the message
				mlf = new MessageLineFeeder ( binReader, filePath );        

				mainPart = new MimePart ();
				ReadPart ( mainPart, 0, "text", "plain" );
			}
			finally
			{
				if ( binReader != null ) binReader.Dispose ();  
			}
			
			return mainPart;
		}


		/// <summary>
		/// reads the header of this MIME message
		/// </summary>
		/// <param name="defaultContentType"></param>
		/// <param name="defaultContentSubtype"></param>
		private void ReadPart ( MimePart part, int depth, string defaultContentType, string defaultContentSubtype )
		{
			// nested parts are read recursively; stop with an exception rather than
			// running out of stack on very deeply nested messages
			RuntimeHelpers.EnsureSufficientExecutionStack ();

			// mark the index of the beginning of the header
			part.HeaderStartFilePosition = mlf.FilePosition;                  
			part.LineStart = mlf.LineNumber;
            
			// read this part's header from the file
			part.Header = ReadHeader ( defaultContentType, defaultContentSubtype ); 

			// mark the index of the beginning of the body
			part.BodyStartFilePosition = mlf.FilePosition;
			part.BodyLineStart = mlf.LineNumber;

			// parts are numbered in the order they are read, starting at 0
			part.PartID = partID++;

			// process the content
			switch ( part.Header.ContentType.ToLower () ) 
			{
				// message/rfc822 holds a single embedded message whose header starts right after
				// this part's blank line
				case "message":
					// get the rfc822 stuff
					if (  part.Header.ContentSubtype.ToLower () == "rfc822"  )
					{
						MimePart subPart = new MimePart ();
						part.Parts.Add ( subPart );
						ReadPart ( subPart, depth + 1, "text", "plain" );
					}
					else
						GoToNextBoundary ();
					break;

				case "multipart":         

					// get the boundary of this simple mime delimeter (if processing this type of segment)
					int origBoundaryCount = boundaryList.Count;     

					// digest messages have a default content sub type of rfc822 and 'message' content type
					// (unless specified in the header)
					bool isDigest = ( part.Header.ContentSubtype.ToLower () == "digest" );
					string subPartContentType = "text";
					string subPartContentSubType = "plain";
					// children of multipart/digest default to message/rfc822 when they have no
					// Content-Type of their own
					if ( isDigest )
					{
						subPartContentType = "message";
						subPartContentSubType = "rfc822";
					}

					string boundary = GetBoundary ( part.Header [ "content-type" ] );
					boundaryList.Add ( boundary );
					GoToNextBoundary ();						

					// recursively get other parts - look for more until we find the
					// closing boundary for this part			
					while ( true )
					{
						MimePart subPart = new MimePart();
						part.Parts.Add ( subPart );
						ReadPart ( subPart, depth + 1, subPartContentType, subPartContentSubType );						

						// origBoundaryCount is the stack depth before this part's boundary was
						// pushed, so a match on an outer boundary, a closing boundary or end of
						// file ends this part's children
						if ( eof || closingBoundary || boundaryIndex < origBoundaryCount )
							break;
					}											
					break;
				default:
					GoToNextBoundary ();
					break;
			}


			// at end of file nothing is excluded: Size runs to the last byte read, and a final
			// line without LF, which the feeder does not count, is added
			if ( eof )
			{
				part.BodyLineCount = mlf.LineNumber - part.BodyLineStart + ( mlf.LineLength > 0 ? 1 : 0 );
				part.LineCount = mlf.LineNumber - part.LineStart + ( mlf.LineLength > 0 ? 1 : 0 );
				part.Size = mlf.FilePosition - part.HeaderStartFilePosition;
			}
			else
			{
				part.BodyLineCount = mlf.LineNumber - part.BodyLineStart - 1;
				part.LineCount = mlf.LineNumber - part.LineStart - 1;
				// on a boundary line, the boundary line and the CRLF before it belong to the
				// delimiter; e.g. "H: x\r\n\r\nbody\r\n--b\r\n" from offset 0 ends at 19, and 19 -
				// 5 - 2 gives Size 12, ending after "body"
				part.Size = mlf.FilePosition - part.HeaderStartFilePosition - currentLine.Length - 2;
			}
            
			// read to closing if this is a closing of some sort so that
			// the end of the message will have the proper loc
			while ( closingBoundary )
				GoToNextBoundary ();
		}
   		

		/// <summary>
		/// gets the boundary string for the Body of a MIME message
		/// </summary>
		/// <returns>the Boundary string</returns>
		private string GetBoundary ( MimeHeaderField contentTypeField )
		{	      
			string boundary = "no boundary";

			// if the content type field was found, look for the boundary parameter
			if ( contentTypeField != null )
				boundary = RFC2822Helper.DeQuote ( contentTypeField [ "boundary" ] );

			return ( boundary );
		}


		/// <summary>
		/// gets the header portion of the message
		/// </summary>
		/// <returns>the header object</returns>
		private MimeHeader ReadHeader ( string defaultContentType, string defaultContentSubtype )
		{            
			// the text in the header of the message
			StringBuilder sb = new StringBuilder ();

			// loop until we find the blank line that separates the header from
			// the body
			while ( mlf.ReadLine ( out currentLine ) )
			{            
				// add to the end of the string
				sb.Append ( currentLine );          

				// we ran out of header lines, this is the hacky way we decide
				// we're done with the header
				if ( currentLine.Trim ().Length == 0 )
				{
					break;
				}
			}
			// the text keeps the original line endings and the blank separator line; if no blank
			// line comes, all remaining text becomes the header
			string headerText = sb.ToString ();
			return ( new MimeHeader ( ref headerText, defaultContentType, defaultContentSubtype ) );
		}


		/// <summary>
		/// advances to the line the next boundary to find the end of the current simple mime segement
		/// </summary>
		private void GoToNextBoundary ()
		{         
			// the boundary to look for
			string boundary = "";

			// whether the boundary is the closing boundary
			closingBoundary = false;

			// keep reading lines until we get to one that starts with a boundary
			while ( mlf.ReadLine ( out currentLine ) )
			{         
				// boundaries start with '--'
				if ( currentLine.StartsWith ( "--" ) )
				{                    
					// search through the boundaries to see if this line matches
					// we have to loop the list in reverse because the more recent ones
					// may be the most specific
					for ( int i = boundaryList.Count - 1; i >= 0 ; i-- )
					{
						// innermost boundaries are tried first, and a match can fall anywhere in
						// the line; a closing boundary is the same text followed by "--"
						boundary = ( string ) boundaryList [ i ];
						
						// see if we found a match
						if ( currentLine.IndexOf ( boundary ) != -1 )
						{                            
							// set the most recent boundary that we found
							boundaryIndex = i;                           

							// see if this is the closing boundary
							if ( currentLine.IndexOf ( boundary + "--" ) != -1 )
								closingBoundary = true;

							// we're done, return
							return;
						}
					}
				}
			}
			// running out of lines without a boundary sets eof, which stops every enclosing
			// multipart loop
			eof = true;
		}   
		#region private members

		// the path to the text messages file
		private string filePath = "";     
        
		// message content
		private MimePart mainPart = null;

		// used to read the message    
		private MessageLineFeeder mlf = null;       
                   
		// current line as text
		private string currentLine = "";    
        
		// list of boundary strings starting at the first boundary
		private ArrayList boundaryList = new ArrayList ();
     
		// whether the current boundary is a closing boundary
		private bool closingBoundary = false;

		// index of the boundary the last moved to boundary corresponds to
		private int boundaryIndex = 0;

		// whether the end of file has been reached
		private bool eof = false;

		// id to give the next part that is read
		private int partID = 0;
		#endregion
	}
}
