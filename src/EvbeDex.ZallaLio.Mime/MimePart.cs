using System;
using System.Collections;
using EvbeDex.ZallaLio.Mime;
using System.Text;

namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// collection of mime parts that can be contained within a message part
	/// </summary>
	public class MimePartCollection : System.Collections.CollectionBase
	{   
		/// <summary>
		/// adds an entry to the collection
		/// </summary>
		/// <param name="part">object to add to the collection</param>
		/// <returns>the 0 based index of the object added</returns>
		public int Add ( MimePart part )
		{        
			// CollectionBase keeps entries in an ArrayList; order is the order of Add or Insert
			return base.List.Add ( part );
		}


		/// <summary>
		/// inserts at the specified index location
		/// </summary>
		/// <param name="index">index to insert</param>
		/// <param name="part">object to add</param>
		public void Insert ( int index, MimePart part )
		{
			base.List.Insert ( index, part );
		}

    
		/// <summary>
		/// removes an object from the collection
		/// </summary>
		/// <param name="part">the element to remove</param>
		public void Remove ( MimePart part )
		{
			base.List.Remove ( part );
		}
     
		/// <summary>
		/// tests whether the collection contains an object
		/// </summary>
		/// <param name="part">the object to test</param>
		/// <returns>whether the collection contains the specified object</returns>
		public bool Contains ( MimePart part )
		{
			return base.List.Contains ( part );
		}


		/// <summary>
		/// gets the index of a given object in the list
		/// </summary>
		/// <param name="part">the object to find the index of</param>
		/// <returns>the index of the object</returns>
		public int IndexOf ( MimePart part )
		{
			return base.List.IndexOf ( part );
		}


		/// <summary>
		/// copies the elements of this collection to the specified one-dimensional array
		/// </summary>
		/// <param name="array">the destination array the elements are copied into</param>
		/// <param name="index">the zero based index in the destination array where copying will begin</param>
		public void CopyTo ( MimePart [] array, int index )
		{            
			((ICollection ) this.List).CopyTo ( array, index );
		}

		/// <summary>
		/// the setter replaces an entry in place without touching PartID or Parent
		/// </summary>
		public MimePart this [ int index ]
		{
			get { return ( MimePart ) base.List [ index ]; }
			set { base.List [ index ] = value; }
		}
	}


	/// <summary>
	/// message part of a MimeMessage as defined by section 5 in RFC 2046
	/// </summary>
	public class MimePart
	{
		/// <summary>
		/// adds a message part to the collection of message parts
		/// </summary>
		/// <param name="subPart">the message part to be added</param>
		public void AddPart ( MimePart subPart ) 
		{
			// Parent is not set here or by MimeParser; it stays null unless a caller assigns it
			parts.Add ( subPart );
		}

		public override string ToString()
		{
			string partsOutput = "";
			if (  parts.Count > 0 )
			{
				partsOutput = string.Format ( " has {0} parts", parts.Count );
			}
			// needs Header to be non-null; {11} places the child count right after the type
			return ( string.Format ( "{0}. {1}/{2}{11}\r\n{3} bytes starting at byte {4}\r\nBody is {5} bytes starting at byte {6}\r\n{7} lines starting at line {8}\r\nBody is {9} lines starting at line {10}", partID, Header.ContentType, Header.ContentSubtype, size, headerStartFilePosition, BodySize, bodyStartFilePosition, lineCount, lineStart, bodyLineCount, bodyLineStart, partsOutput ));
		}

		public string ToString ( string indent )
		{
			StringBuilder sb = new StringBuilder ();
			// the end index is BodyLineStart + BodyLineCount, counted in lines from the start of
			// the file
			sb.AppendFormat ( "{0}id: {5}\r\n{0}start, end index: {1}, {2}\r\n{0}type: {3}\r\n{0}sub type: {4}\r\n",
				indent, bodyLineStart, bodyLineStart + bodyLineCount, 
				header.ContentType, header.ContentSubtype, partID );
			string value = sb.ToString ();
			// drops the final CRLF so the caller decides how entries are joined
			return ( value.Substring ( 0, value.Length - 2 ) );
		}

		#region public properties

		/// <summary>
		/// gets and sets the header of this message part
		/// </summary>
		public MimeHeader Header
		{
			get { return header; }
			set { header = value; }
		}


		/// <summary>
		/// gets the children message parts of this part
		/// </summary>
		public MimePartCollection Parts
		{
			get { return parts; }
		}

		/// <summary>
		/// gets the parent of this part (if any)
		/// </summary>
		public MimePart Parent
		{          
			get { return parent; }
			set { parent = value; }
		}

		/// <summary>
		/// gets and sets where this message part (the header) begins
		/// </summary>
		public int HeaderStartFilePosition
		{
			get { return headerStartFilePosition; }
			// byte offset from the start of the file, as counted by MessageLineFeeder
			set { headerStartFilePosition = value; }
		}

		/// <summary>
		/// gets and sets where this message part body begins
		/// </summary>
		public int BodyStartFilePosition
		{
			get { return bodyStartFilePosition; }
			set { bodyStartFilePosition = value; }
		}

		/// <summary>
		/// gets the size (in bytes) of this message part's body
		/// </summary>
		public int BodySize
		{
			// the end of the part minus the body start; e.g. header at 100, Size 60 and body at
			// 130 give a 30-byte body
			get { return headerStartFilePosition + size - bodyStartFilePosition; }
		}		

		/// <summary>
		/// gets and sets the data lines in this message part
		/// </summary>
		public int BodyLineCount
		{
			get { return bodyLineCount; }
			set { bodyLineCount = value; }
		}

		/// <summary>
		/// gets and sets where the body lines of this message begin
		/// </summary>
		public int BodyLineStart
		{
			// number of LF-terminated lines in the file before the body, so the first line is 0
			get { return bodyLineStart; }
			set { bodyLineStart = value; }
		}

		/// <summary>
		/// gets and sets the number of lines of this buffer
		/// </summary>
		public int LineCount
		{
			get { return lineCount; }
			set { lineCount = value; }
		}

		/// <summary>
		/// gets and sets where the lines of this buffer begin
		/// </summary>
		public int LineStart
		{
			get { return lineStart; }
			set { lineStart = value; }
		}

		/// <summary>
		/// gets and sets the size (in bytes) of this message part
		/// </summary>
		public int Size
		{
			get { return size; }
			set { size = value; }
		}
        
		/// <summary>
		/// gets and sets the id of this part
		/// </summary>
		public int PartID
		{
			get { return partID; }
			set { partID = value; }
		}
		#endregion
		
		/// <summary>
		/// collection of child message parts
		/// </summary>
		private MimePartCollection parts = new MimePartCollection ();

		/// <summary>
		/// the header part of this message part
		/// </summary>
		private MimeHeader header = null;

		/// <summary>
		/// where the header begins in the file containing the message
		/// </summary>
		private int headerStartFilePosition = 0;

		/// <summary>
		/// where the body begins in the file containing the message
		/// </summary>
		private int bodyStartFilePosition = 0;

		/// <summary>
		/// number of lines in the body of this message part
		/// </summary>
		private int bodyLineCount = 0;

		/// <summary>
		/// where the body of hte message part begins in the file containing the message
		/// </summary>
		private int bodyLineStart = 0;
        
		/// <summary>
		/// size of this message part in bytes
		/// </summary>
		private int size = 0;

		/// <summary>
		/// a unique number to use in Parent/Child relationships
		/// </summary>
		private int partID = 0;

		/// <summary>
		/// where the lines of this buffer begin
		/// </summary>
		private int lineStart = 0;

		/// <summary>
		/// number of lines of this buffer
		/// </summary>
		private int lineCount = 0;

		/// <summary>
		/// backpointer to the prent object
		/// </summary>
		private MimePart parent = null;



		/// <summary>
		/// gets a simple arraylist of all the parts in the message
		/// </summary>
		/// <param name="rootPart">the starting part to begin the list</param>
		/// <returns>a list of all the MimeParts in an arraylist</returns>
		public static ArrayList GetLinearPartList ( MimePart rootPart )
		{
			// the list is a depth-first pre-order walk, the same order in which MimeParser hands
			// out PartID, so for a parsed tree the list index equals PartID
			ArrayList parts = new ArrayList ();

			// recursively add parts
			UnfoldParts ( rootPart, parts );
            
			// return the result
			return parts;
		}


		/// <summary>
		/// unfolds all the parts in the message by adding them to the arraylist that is passed in
		/// </summary>
		/// <param name="messagePart">the mime part to use as the root of unfolding</param>
		/// <param name="partList">the arraylist to add the parts to</param>
		private static void UnfoldParts ( MimePart messagePart, ArrayList partList )
		{
			// add part for this recursion
			partList.Add ( messagePart );

			// recurse through the sub-parts
			foreach ( MimePart childPart in messagePart.parts )
				UnfoldParts ( childPart, partList );			
		}


		/// <summary>
		/// initializes the structures for the message part
		/// </summary>
		public MimePart ()
		{
		}
	}
}
