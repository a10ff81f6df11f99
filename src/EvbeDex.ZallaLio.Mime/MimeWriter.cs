using System.IO;
using System.Text;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// encapsulates functions to create a MIMEMessage 
	/// </summary>
	public class MimeWriter
	{
		public MimeWriter ( string filePath )
		{
			// read from the file system
			StringBuilder sb = new StringBuilder ();
			Stream fs = null;
			StreamReader sr = null;
			try
			{
				//no deep header parsing is necessary if we don't have to deliver it
				string line;

				fs = new BufferedStream ( new FileStream ( filePath, FileMode.Open, FileAccess.Read, FileShare.Read ) );
				sr = new StreamReader ( fs, Encoding.Default );

				// the header ends at the first empty line, which is consumed; the body is the rest
				// of the file, decoded with Encoding.Default as MimeReader reads messages and Write
				// writes them
				line = sr.ReadLine ();
				while ( line != "" && line != null )
				{
					sb.AppendFormat ( "{0}\r\n", line );
					line = sr.ReadLine ();
				}               
				header = new RFC2822Header ( sb.ToString () );
				body = sr.ReadToEnd ();
			}
			finally
			{
				if ( fs != null ) fs.Close ();
				if ( sr != null ) sr.Close ();
			}
		}

		public MimeWriter ( ref string headerText, ref string bodyText )
		{
			body = bodyText;
			header = new RFC2822Header ( headerText );
		}

		public void Write ( string filePath )
		{
			StreamWriter sw = null;
			try
			{
				string text;
				// FileMode.Create truncates an existing file; closing the writer flushes it and
				// closes the stream under it
				Stream fs = new BufferedStream ( new FileStream ( filePath, FileMode.Create, FileAccess.Write, FileShare.Read ) );
				sw = new StreamWriter ( fs, Encoding.Default );
				GetText ( out text );
				sw.Write ( text );
			}
			finally
			{
				if ( sw != null ) sw.Close ();
			}
		}

		public void SetBody ( string bodyText )
		{
			body = bodyText;
		}

		public void GetText ( out string text )
		{
			// the capacity is only a starting size; a wrong estimate just makes the builder grow
			StringBuilder sb = new StringBuilder ( header.Size + body.Length + 10 );
			// the header text already ends with the blank line that separates it from the body
			sb.AppendFormat ( "{0}{1}", header.ToString (), body );
			text = sb.ToString ();
		}

		public RFC2822Header Header
		{
			get { return header; }
		}

		public string Body
		{
			get { return body; }
		}

		private RFC2822Header header = null;
		private string body = "";
	}
}
