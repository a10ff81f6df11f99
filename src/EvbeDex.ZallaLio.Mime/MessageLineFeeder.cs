using System.IO;
using System.Text;


namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// provides an object that can feed lines of a text message
	/// </summary>
	public class MessageLineFeeder
	{
		#region public methods    

		/// <summary>
		/// initializes a new instance of a MessageLineFeeder
		/// </summary>
		/// <param name="br"></param>
		/// <param name="filePath"></param>
		public MessageLineFeeder ( BinaryReader br, string filePath )
		{
			// the first chunk is read here so GetLine can start at buffer index 0; FilePosition
			// counts only bytes handed out in lines, not bytes pulled from the reader
			this.filePath = filePath;     

			// keep the reader the chunks are read from
			this.br = br;                    

			// read the first chunk of the message
			bytesRead = br.Read ( buffer, 0, BUFFERSIZE );   

			// set state variables
			lineStartPosition = filePosition = 0;
		}

		/// <summary>
		/// gets whether a line could be read and the value of the line itself
		/// </summary>
		public bool ReadLine ( out string line )
		{
			// once a read has returned no bytes, every later call gives an empty line and false
			if ( eof )
			{
				line = "";               
				return false;
			}

			// keep track of where this line was
			lineStartPosition = filePosition;			

			// initialize new line            
			sb.Length = lineLength = 0;

			// attempt to read the next line
			bool getOK = GetLine ();           

			// set the output string
			line = sb.ToString ();

			// return whether a line could be read or not
			return getOK;
		}
		#endregion   

		#region private methods

		/// <summary>
		/// reads from the message until a new line character is encountered
		/// </summary>
		/// <returns></returns>
		private bool GetLine ()
		{            
			// no LF in the rest of a chunk: the partial text is kept and the next chunk is read, so
			// LineLength and FilePosition add up across chunks until a LF or the end of the file
			do
			{
				// look for the new line character
				for ( int i = bufferIndex; i < bytesRead; i++ )
					if ( buffer [ i ] == newLine )
					{
						// add the this line segment to the count and set it to the current line
						tempLineLength = i - bufferIndex + 1;                   
						// lengths include the LF byte and any CR before it, so after a line
						// FilePosition is the byte offset where the next line starts; e.g. "Hi\r\n"
						// read at offset 0 gives LineLength 4 and FilePosition 4
						lineLength += tempLineLength;
						filePosition += tempLineLength;
						// only LF-terminated lines are counted; a last line without LF is returned but
						// does not raise LineNumber
						lineNumber++;

						// build the line string
						sb.Append ( chars, 0, decoder.GetChars ( buffer, bufferIndex, tempLineLength, chars, 0 ) );                

						// advance to the new index
						bufferIndex = i + 1;

						// we found the line, done
						return true;  
					}

				// need to get another chunk of text
				// calculate the current line length
				tempLineLength = bytesRead - bufferIndex;
				lineLength += tempLineLength;
				filePosition += tempLineLength;

				// add the previous line to the line string; the decoder keeps the first bytes of a
				// character split between two chunks until the next chunk completes it
				sb.Append ( chars, 0, decoder.GetChars ( buffer, bufferIndex, tempLineLength, chars, 0 ) );

				// read next chunk
				bytesRead = br.Read ( buffer, 0, BUFFERSIZE );

				bufferIndex = 0;                
			}
			// try to get the next part of the line
			while ( bytesRead > 0 );
			eof = true;              

			// only return true if some text is found
			return lineLength > 0;
		}
		#endregion      

		#region properties

		/// <summary>
		/// gets the current file pointer/position
		/// </summary>
		public int FilePosition
		{
			get { return filePosition; }
		}

		/// <summary>
		/// gets the current line number
		/// </summary>
		public int LineNumber
		{
			// number of LF-terminated lines read so far, starting at 0
			get { return ( lineNumber ); }
		}

		/// <summary>
		/// gets the length of the previously read line
		/// </summary>
		public int LineLength
		{
			// byte length of the last line including its terminator, which can differ from the
			// decoded string's length
			get { return lineLength; }
		}
		#endregion   

		#region private variables

		// storage for read string
		private StringBuilder sb = new StringBuilder ();     

		// data chunk        
		private byte [] buffer = new byte [ BUFFERSIZE ];   

		// decodes the chunks as one text, and room for the characters of one chunk
		private Decoder decoder = Encoding.Default.GetDecoder ();
		private char [] chars = new char [ Encoding.Default.GetMaxCharCount ( BUFFERSIZE ) ];
      
		// index of start position of data chunk
		private int bufferIndex = 0;            

		// number of bytes read into data chunk
		private int bytesRead = 0;

		// object that can break a binary file into chunks
		private BinaryReader br = null;      

		// the character found to break the message into lines
		private byte newLine = 10;               

		// index in file that a line begins on
		private int lineStartPosition = 0;       

		// index in file that feeder is currently reading           
		private int filePosition = 0;

		// the current line number
		private int lineNumber = 0;

		// length of the last line filled
		private int lineLength = 0;

		// used for internal calculations
		private int tempLineLength = 0;

		// size of buffer to read in chunks
		private const int BUFFERSIZE = 500;    

		// the path to the file being fed
		private string filePath = "";     

		// whether the end of file has been reached
		private bool eof = false;
		#endregion   
	}
}
