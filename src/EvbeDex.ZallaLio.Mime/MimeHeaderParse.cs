using System;

namespace EvbeDex.ZallaLio.Mime
{
	public partial class MimeHeader
	{
		/// <summary>
		/// fills fields from the header text and the content type and subtype from the
		/// Content-Type field, or from the defaults when it gives no type/subtype; never throws
		/// </summary>
		private void Parse ()
		{
			fields = new MimeHeaderFieldCollection ();
			contentType = defaultType;
			contentSubtype = defaultSubtype;
			try
			{
				foreach ( MimeHeaderField field in MimeHeaderField.ParseHeader ( text ) )
					fields.Add ( field );

				MimeHeaderField contentTypeField = GetField ( "content-type" );
				if ( contentTypeField == null ) return;

				// a comment after the subtype is not part of it
				string typeStr = contentTypeField.PrimaryValue;
				if ( typeStr.IndexOf ( '(' ) != -1 ) typeStr = typeStr.Substring ( 0, typeStr.IndexOf ( '(' ) );
				int slashIndex = typeStr.IndexOf ( '/' );
				if ( slashIndex != -1 && typeStr.Substring ( 0, slashIndex ).Trim ().Length > 0 && typeStr.Substring ( slashIndex + 1 ).Trim ().Length > 0 )
				{
					contentType = typeStr.Substring ( 0, slashIndex ).Trim ();
					contentSubtype = typeStr.Substring ( slashIndex + 1 ).Trim ();
				}
			}
			catch
			{
			}
		}
	}
}
