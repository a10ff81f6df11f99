using System;
using System.IO;
using System.Text;
using EvbeDex.ZallaLio.Utilities;

namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// Summary description for MimeReader.
	/// </summary>
	[ Serializable ]
	public class MimeReader
	{
		public MimeReader ( string filePath )
		{
			this.filePath = filePath;
			this.size = -1;
		}

		public MimeReader ( string filePath, int size )
		{
			this.filePath = filePath;
			this.size = size;
		}

		/// <summary>
		/// drops the cached header and parts; Size is computed from the file again on its next read
		/// </summary>
		public void Reload ()
		{
            header = null;
            mainPart = null;
            
			size = -1;
		}

		/// <summary>
		/// Loads the header and keeps it inside the reader
		/// </summary>
		private void LoadHeader ()
		{
			PerfCounterHelper.IncrementCounter ( "HDR reads / sec" );
			string line;			
			StringBuilder headerText = new StringBuilder ();
			Stream fs = null;
			StreamReader sr = null;
			try
			{
				fs = new BufferedStream ( new FileStream ( filePath, FileMode.Open, FileAccess.Read, FileShare.Read ) );
				sr = new StreamReader ( fs, Encoding.Default );

				line = sr.ReadLine ();
				// reading stops at the first empty line or end of file; each line gets CRLF
				// whatever its original ending, and the final CRLF stands for the blank separator
				while ( line != "" && line != null )
				{
					headerText.AppendFormat ( "{0}\r\n", line );
					line = sr.ReadLine ();
				}
				headerText.Append ( "\r\n" );
			}
			finally
			{
				if ( fs != null ) fs.Close ();
				if ( sr != null ) sr.Close ();
			}
			header = new RFC2822Header ( headerText.ToString () );
		}
        
		public void GetText ( ref string text )
		{
			Stream fs = null;
			StreamReader sr = null;
			try
			{
				fs = new BufferedStream ( new FileStream ( filePath, FileMode.Open, FileAccess.Read, FileShare.Read ) );
				sr = new StreamReader ( fs, Encoding.Default );
				text = sr.ReadToEnd ();
			}
			finally
			{
				if ( fs != null ) fs.Close ();
				if ( sr != null ) sr.Close ();
			}
		}


		/// <summary>
		/// Returns true if the message is loaded in a header or body... and... errr... maybe we should
		/// change the name of this
		/// </summary>
		public bool IsLoaded
		{
			get { return ( header != null ); }
		}
		public bool Contains ( string matchStr )
		{
			try
			{
				// both sides are lowered, so the match ignores case; any exception during parsing
				// or reading returns false
				return ( Contains ( MainPart, matchStr.ToLower () ) );
			}
			catch
			{
				return ( false );
			}
		}
		private bool Contains ( MimePart mimePart, string matchStr )
		{
			// only text parts are scanned and multipart parts are searched recursively;
			// message/rfc822 and other types are never searched
			if ( mimePart.Header.ContentType.ToLower () == "text" )
			{
				using ( StreamReader sr = new StreamReader ( filePath, Encoding.Default ) )
				{
					// the seek happens before the first read, so the reader's buffer starts at the
					// body's byte offset; at most BodyLineCount lines are read
					sr.BaseStream.Seek ( mimePart.BodyStartFilePosition, SeekOrigin.Begin );
					int linesRead = 0;
					string line = sr.ReadLine ();
					while ( line != null && linesRead++ < mimePart.BodyLineCount )
					{
						if ( line.ToLower ().IndexOf ( matchStr ) != -1 ) return ( true );
						line = sr.ReadLine ();
					}
				}
			}
			else if ( mimePart.Header.ContentType.ToLower () == "multipart" )
			{
				for ( int i = 0; i < mimePart.Parts.Count; i ++ )
					if ( Contains ( mimePart.Parts[ i ], matchStr ) ) return ( true );
			}
			return ( false );
		}

		/// <summary>
		/// Clears memory based on header and main part
		/// </summary>
		public void FreeMemory ()
		{
			// the next read of Header or MainPart loads again from the file
			header = null;
			mainPart = null;
            PerfCounterHelper.IncrementCounter ( "Message Cache cleans / sec" );
		}

		/// <summary>
		/// gets the data structure built from parsing this message
		/// </summary>
		/// <returns>the parsed structure</returns>
		public MimePart GetParts ()
		{
			// parse the structure if not already there
			if ( mainPart == null )
			{
				// create a parser
				MimeParser parser = new MimeParser ( filePath );
				mainPart = parser.Parse ();
			}
			return mainPart;
		}

		/// <summary>
		/// gets a specific part of a message
		/// </summary>
		/// <param name="partID">the part id of the MIME part to be retrieved</param>
		/// <returns>the MIME message part requested</returns>
		public MimePart GetPart ( int partID )
		{
			// check for invalid value
			if ( partID < 0 ) throw ( new Exception ( "Message partID cannot be less than 0" ) );
            
			// extract all the parts
			if ( mainPart == null )
			{
				MimeParser parser = new MimeParser ( filePath );
				mainPart = parser.Parse ();
			}
			// works because the pre-order list index equals the PartID the parser assigned
			System.Collections.ArrayList parts = MimePart.GetLinearPartList ( mainPart );
            
			// check for invalid value
			if ( partID >= parts.Count ) throw ( new Exception ( "Message does not contain a part with partID of " + partID.ToString () ) );
            
			// return the requested part
			return ( ( MimePart ) parts [ partID ] );
		}


		/// <summary>
		/// feeds a complete message as lines of text
		/// </summary>
		/// <param name="messageFeeder">a delegate with a method to process the lines</param>
		public void FeedMessage ( MessageLineFeederDelegate messageFeeder )
		{
			StreamReader sr = null;
			Stream fs = null;
			try
			{
				// open the message file for reading
				fs = new BufferedStream ( System.IO.File.OpenRead ( filePath ) );
				sr = new StreamReader ( fs, Encoding.Default );
                
				string currentLine;                

				// read the message
				while ( sr.Peek () != -1 )
				{         
					currentLine = sr.ReadLine ();
					
					// pass the message files to the caller
					messageFeeder ( ref currentLine );
				}
			}
			finally
			{
				// closing the reader also closes the stream; the stream is closed directly only
				// when the reader was never created
				if ( sr != null )  sr.Close ();
				else if ( fs != null ) fs.Close ();
			}
		}  
    
		/// <summary>
		/// feeds a complete message as buffers of bytes
		/// </summary>
		/// <param name="messageFeeder">a delegate with a method to process the buffers</param>
		public void FeedMessage ( MessageByteFeederDelegate messageFeeder )
		{
			BinaryReader br = null;
			Stream fs = null;
			byte[] buffer = null;
			try
			{
				fs = new BufferedStream ( System.IO.File.OpenRead ( filePath ) );
				br = new BinaryReader ( fs, Encoding.Default );

				while ( br.BaseStream.Position < br.BaseStream.Length )
				{
					// chunks are 200 bytes, and the last may be shorter
					buffer = br.ReadBytes ( 200 );
					messageFeeder ( buffer );
				}
			}
			finally 
			{
				if ( br != null )  br.Close ();
				else if ( fs != null ) fs.Close ();
			}
		}



		/// <summary>
		/// feeds a portion of the message back to the client
		/// </summary>
		/// <param name="partFeeder">the MessageByteFeederDelegate where messages will be output</param>
		/// <param name="startByte">where in the message to begin feeding</param>
		/// <param name="readCount">number of bytes to feed</param>
		public void FeedMessagePart ( MessageByteFeederDelegate partFeeder, int startByte, int readCount )
		{
			// feeds readCount bytes from startByte in chunks of 200; e.g. readCount 450 feeds 200,
			// 200 and then 50; end of file stops it early, and readCount 0 feeds one empty buffer
			byte[] buffer			    = null;
			int bytesRead			    = 0;
            
			// open the message file for reading			
			using ( BinaryReader br = new BinaryReader ( File.OpenRead ( filePath ), Encoding.Default ) )
			{
					
				// seek to the start byte
				br.BaseStream.Seek ( startByte, SeekOrigin.Begin );                                

				// read the message
				while ( br.BaseStream.Position < br.BaseStream.Length )
				{
					if ( ( bytesRead + 200 ) < readCount )
					{
						buffer = br.ReadBytes ( 200 );					
						partFeeder ( buffer );

						bytesRead += 200;
					}
					else
					{
						buffer = br.ReadBytes ( readCount - bytesRead );
						partFeeder ( buffer );
						break;
					}
				}
			}
		}

		/// <summary>
		/// extracts a part of a MIME message and returns it in a string
		/// </summary>
		/// <param name="messagePart">the MIME part to be extracted from a message</param>
		/// <returns>a string representation of the part to be extracted</returns>
		public string ExtractPart ( MimePart messagePart )
		{
			StringBuilder sb = new StringBuilder ();
			StreamReader sr = null;
			Stream fs = null;

			try
			{
				// open the file and position the read index to the correct position in the 
				// input file
				fs = new BufferedStream ( File.OpenRead ( filePath ) );
				sr = new StreamReader ( fs, Encoding.Default );
				// the seek happens before the reader's first read, so lines start at the body; if
				// the file ends early, the remaining iterations add empty lines because a null
				// line formats as empty
				fs.Seek ( messagePart.BodyStartFilePosition, SeekOrigin.Begin );

				// read lines until we've reach the amount of lines designated by the
				// message part
				for ( int lineCount = 0; lineCount < messagePart.BodyLineCount; lineCount++ )
					sb.AppendFormat ( "{0}\r\n", sr.ReadLine () );
			}
			finally
			{
				if ( sr != null ) sr.Close ();
				else if ( fs != null ) fs.Close ();
			}
			return sb.ToString ();
		}


		#region private members

		// holds the path to the message
		private string filePath;
		protected int size = -1;

		// main header of message         
		protected RFC2822Header header = null;      
   
		// main mime part of message
		protected MimePart mainPart = null;
		#endregion
        
        public string FilePath
        {
            get { return filePath; }
        }

		/// <summary>
		///  the memory size of the parsed message
		/// </summary>
		public int Size
		{
			get 
			{ 
				// -1 or 0 means unknown, so the file length is read and cached
				if ( size <= 0 )
				{
					FileInfo fi = new FileInfo(filePath);
					size = ( int ) fi.Length;
				}
				return size;
			}
		}

        
		/// <summary>
		/// the complete RFC2822 header for this message    
		/// </summary>
		public RFC2822Header Header
		{
			get 
			{ 					
				if ( header == null )
				{
					LoadHeader ();
				}
				return header; 
			}
		}

		/// <summary>
		/// the complete mime parts for this message    
		/// </summary>
		public MimePart MainPart
		{
			get 
			{
				// parsed once and cached; the setter lets a caller supply a tree, and FreeMemory
				// or Reload clears it
				if ( mainPart == null )
				{
					PerfCounterHelper.IncrementCounter ( "Messages parsed / sec" );
					mainPart = GetParts (); 

				}				
				return mainPart; 
			}
			set { mainPart = value; }
		}
	}

}
