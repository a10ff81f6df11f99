using EvbeDex.ZallaLio.Mime;
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// the structured content portion of a MIME message
	/// </summary>
	public partial class MimeHeader
	{
		#region public methods

		/// <summary>
		/// a new instance of the MimeHeader object
		/// </summary>
		/// <param name="text">the text of the MIME header</param>
		/// <param name="defaultType">content type to use if no type in the header</param>
		/// <param name="defaultSubtype">content subtype to use if no subtype in the header</param>
		public MimeHeader ( ref string text, string defaultType, string defaultSubtype )
		{
			// the text is only stored here; Parse is deferred until a field, Fields, ContentType
			// or ContentSubtype is first read
			this.text = text;
			this.defaultType = defaultType;
			this.defaultSubtype = defaultSubtype;
		}

		/// <summary>
		/// finds a header field based on its name
		/// </summary>
		/// <param name="fieldName">name of the field to get</param>
		/// <returns>the header field</returns>
		private MimeHeaderField GetField ( string fieldName )
		{
			// names compare case-insensitively with colons and outer spaces removed, so
			// "Content-Type:" finds "content-type"; with duplicate names the first in Fields wins,
			// and null means no match
			if ( fields == null ) Parse ();

			// clean up name
			string name = fieldName.Replace ( ":", "" ).Trim().ToUpper();          
			foreach ( MimeHeaderField field in fields )
				if ( field.Name.ToUpper ()== name )
					return field;
			return null;
		}
		#endregion     

		#region public properties

		/// <summary>
		/// the complete original header for this MIME part
		/// </summary>
		public string Text
		{     
			get { return text; }
		}

		/// <summary>
		/// gets the type for the MIME Header (Content-Type)
		/// </summary>
		public string ContentType
		{
			get 
			{
				// "****" is the not-yet-parsed marker, and Parse runs on every read while the
				// value still equals it
				if ( contentType == "****" )
				{
					Parse ();
				}
				return contentType; 
			}
		}

		/// <summary>
		/// gets the subtype of this MIME Header (Content-SubType)
		/// </summary>
		public string ContentSubtype
		{
			get
			{
				if ( contentSubtype == "****" )
				{
					Parse ();
				}
				return contentSubtype;
			}
		}

		/// <summary>
		/// access to a header field object by name
		/// </summary>
		public MimeHeaderField this [ string fieldName ]
		{
			get { return GetField ( fieldName ); }                
		}        

		/// <summary>
		/// the field objects found in this header
		/// </summary>
		public MimeHeaderFieldCollection Fields
		{
			get 
			{
				if ( fields == null ) Parse ();
				return fields;
			}
		}

		#endregion

		#region private variables

		// the original header text
		private string text = "";                      
		/// <summary>
		/// "****" marks contentType and contentSubtype as unparsed, and null marks fields as
		/// unparsed; all are filled on first access
		/// </summary>
		private string contentType = "****";
		private string contentSubtype = "****";
		private MimeHeaderFieldCollection fields = null;
		/// <summary>
		/// these defaults are always replaced by the constructor arguments, which apply when the
		/// header gives no type
		/// </summary>
		private string defaultType = "text";
		private string defaultSubtype = "plain";
		#endregion
	}


	/// <summary>
	/// collection of header fields contained within a MIME header
	/// </summary>
	public class MimeHeaderFieldCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// adds an entry to the collection
		/// </summary>
		/// <param name="part">object to add to the collection</param>
		/// <returns>the 0 based index of the object added</returns>
		public int Add ( MimeHeaderField part )
		{
			// CollectionBase keeps entries in an ArrayList; this class only adds typed access, and
			// Add returns the new 0-based index
			return ( base.List.Add ( part ) );
		}


		/// <summary>
		/// inserts at the specified index location
		/// </summary>
		/// <param name="index">index to insert</param>
		/// <param name="part">object to add</param>
		public void Insert ( int index, MimeHeaderField part )
		{
			base.List.Insert ( index, part );
		}


		/// <summary>
		/// removes an object from the collection
		/// </summary>
		/// <param name="part">the element to remove</param>
		public void Remove ( MimeHeaderField part )
		{
			base.List.Remove ( part );
		}


		/// <summary>
		/// tests whether the collection contains an object
		/// </summary>
		/// <param name="part">the object to test</param>
		/// <returns>whether the collection contains the specified object</returns>
		public bool Contains ( MimeHeaderField part )
		{
			return ( base.List.Contains ( part ) );
		}


		/// <summary>
		/// gets the index of a given object in the list
		/// </summary>
		/// <param name="part">the object to find the index of</param>
		/// <returns>the index of the object</returns>
		public int IndexOf ( MimeHeaderField part )
		{
			return ( base.List.IndexOf ( part ) );
		}


		/// <summary>
		/// copies the elements of this collection to the specified one-dimensional array
		/// </summary>
		/// <param name="array">the destination array the elements are copied into</param>
		/// <param name="index">the zero based index in the destination array where copying will begin</param>
		public void CopyTo ( MimeHeaderField[] array, int index )
		{
			((ICollection ) this.List ).CopyTo ( array, index );
		}

		// indexer for the collection
		public MimeHeaderField this [ int index ]
		{
			get { return ( MimeHeaderField ) base.List [ index ]; }
			set { base.List [ index ] = value; }
		}
	}
}
