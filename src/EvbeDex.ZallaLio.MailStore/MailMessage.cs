using System;
using System.IO;
using EvbeDex.Common;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Represents a email message
	/// </summary>
	public class MailMessage : MimeReader, IComparable
	{
        private uint uid;
        private DateTime internalDate;
        private MessageFlags flags;

        /// <summary>
        /// Uid of this message.
        /// </summary>
        public uint Uid
        {
            get{ return this.uid; }
        }

        /// <summary>
        /// Gets or sets the flags of this message.
        /// </summary>
        public MessageFlags Flags
        {
            get{ return this.flags; }
            set{ this.flags = value; }
        }

        /// <summary>
        /// Gets or sets the internal date of this message.
        /// </summary>
        public DateTime InternalDate
        {
            get { return this.internalDate; }
            set { this.internalDate = value; }
        }

        /// <summary>
        /// Creates a new instance of the MailMessage Class with the specified file path, uid, internal date, size, and flags.
        /// </summary>
        /// <param name="filePath">Path of the email message on disk.</param>
        /// <param name="uid">Uid of this message.</param>
        /// <param name="internalDate">The internal date of this message.</param>
        /// <param name="size">The size of this message.</param>
        /// <param name="flags">The flags of this message.</param>
        public MailMessage( string filePath, uint uid, DateTime internalDate, int size, MessageFlags flags ) : base( filePath, size )
        {
            this.uid = uid;
            this.internalDate = internalDate;
            // Stored as given; a null flags object is kept and only fails when a caller
            // dereferences Flags.
            this.flags = flags;
        }

        /// <summary>
        /// Returns an indication whether this object comes before or after the specified MailMessage.
        /// </summary>
        /// <param name="obj">A MailMessage object.</param>
        /// <returns>Returns an indication whether this object comes before or after the specified object.</returns>
        public int CompareTo(object obj)
        {
            // Casts without a type check, so a non-MailMessage argument throws
            // InvalidCastException and null throws NullReferenceException.
            if( this.uid > ( (MailMessage)obj ).uid ) return 1;
            else if( this.uid < ( (MailMessage)obj ).uid ) return -1;
            else return 0;
        }

        /// <summary>
        /// Gets the hash key for this message: its uid as a string.
        /// </summary>
        /// <returns>Returns the hash key for this message: its uid as a string.</returns>
        public string GetHashKey()
        {
            // Matches the static GetHashKey(uint), so a key built from a bare uid finds this
            // message.
            return uid.ToString();
        }

        /// <summary>
        /// Gets a message hashkey as a string for the specified uid.
        /// </summary>
        /// <param name="uid">Uid of the message.</param>
        /// <returns>Returns a message hashkey as a string for the specified uid.</returns>
        public static string GetHashKey( uint uid ) 
        {
            return uid.ToString();
        }  
	}
}
