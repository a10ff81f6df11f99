using System;
using System.Collections;

namespace EvbeDex.ZallaLio.Mime
{        
	/// <summary>
	/// MIME header fields can contain an arbitrary number of parameters     
	/// </summary>
	public class MimeHeaderFieldParameterCollection : System.Collections.CollectionBase
	{
		#region Public Methods
		
		/// <summary>
		/// adds an entry to the collection
		/// </summary>
		/// <param name="part">object to add to the collection</param>
		/// <returns>the 0 based index of the object added</returns>
		public int Add ( MimeHeaderFieldParameter part )
		{        
			// CollectionBase keeps entries in an ArrayList; Add returns the new 0-based index and
			// duplicates are allowed
			return ( base.List.Add ( part ) );
		}


		/// <summary>
		/// inserts at the specified index location
		/// </summary>
		/// <param name="index">index to insert</param>
		/// <param name="part">object to add</param>
		public void Insert ( int index, MimeHeaderFieldParameter part )
		{
			base.List.Insert ( index, part );
		}

    
		/// <summary>
		/// removes an object from the collection
		/// </summary>
		/// <param name="part">the element to remove</param>
		public void Remove ( MimeHeaderFieldParameter part )
		{
			base.List.Remove ( part );
		}

     
		/// <summary>
		/// tests whether the collection contains an object
		/// </summary>
		/// <param name="part">the object to test</param>
		/// <returns>whether the collection contains the specified object</returns>
		public bool Contains ( MimeHeaderFieldParameter part )
		{
			return ( base.List.Contains ( part ) );
		}


		/// <summary>
		/// gets the index of a given object in the list
		/// </summary>
		/// <param name="part">the object to find the index of</param>
		/// <returns>the index of the object</returns>
		public int IndexOf ( MimeHeaderFieldParameter part )
		{
			return ( base.List.IndexOf ( part ) );
		}


		/// <summary>
		/// copies the elements of this collection to the specified one-dimensional array
		/// </summary>
		/// <param name="array">the destination array the elements are copied into</param>
		/// <param name="index">the zero based index in the destination array where copying will begin</param>
		public void CopyTo ( MimeHeaderFieldParameter[] array, int index )
		{
			((ICollection ) this.List ).CopyTo ( array, index );
		}

		#endregion

		#region Properties
		// indexer for the collection
		public MimeHeaderFieldParameter this [ int index ]
		{
			get { return ( MimeHeaderFieldParameter ) base.List [ index ]; }
			set { base.List [ index ] = value; }
		}
		#endregion
	}    


	/// <summary>
	/// individual MIME header parameter  
	/// </summary>
	public class MimeHeaderFieldParameter
	{
		#region Public Methods
		/// <summary>
		/// Constructs this object from an attribute and value
		/// </summary>
		/// <param name="attribute"></param>
		/// <param name="val"></param>
		public MimeHeaderFieldParameter ( string attribute, string val )
		{
			// the value is kept as given, quotes included; MimeHeaderField's indexer dequotes it
			// on read
			this.attribute = attribute;
			this.val = val;
		}

		/// <summary>
		/// Constructs this object by parsing a raw line of text
		/// </summary>
		/// <param name="rawParameter"></param>
		public MimeHeaderFieldParameter ( string rawParameter )
		{
			// needs exactly one '=', so a value such as name="a=b" throws here, while
			// MimeHeaderField.Parse splits at the first '=' only
			string[] parameterParts = rawParameter.Split ( new char [] { '=' } );
			if ( parameterParts.Length != 2 ) throw ( new Exception ( "malformed mime header field parameter" ) );
			attribute = parameterParts [ 0 ].Trim ();
			val = parameterParts [ 1 ].Trim ();		
		}
		#endregion

		#region Private Variables
		//the attribute name
		private string attribute = "";

		//the attribute's value
		private string val = "";

		#endregion

		#region Properties
		/// <summary>
		///  the name of this header field attribute
		/// </summary>
		public string Attribute
		{
			get { return attribute; }
			set { attribute = value; }
		}

		/// <summary>
		/// the value of the attribute
		/// </summary>
		public string Value
		{
			get { return val; }
			set { val = value; }
		}
		#endregion
	} // class MimeHeaderFieldParameter
}
