using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Provides methods for manipulating the flags a message can contain.
	/// </summary>
    [Serializable]
    public class MessageFlags
    {
        /// <summary>
        /// Indicates whether the message has seen flag set.
        /// </summary>
        public bool isSeen = false;

        /// <summary>
        /// Indicates whether the message has answered flag set.
        /// </summary>
        public bool isAnswered = false;

        /// <summary>
        /// Indicates whether the message has flagged flag set.
        /// </summary>
        public bool isFlagged = false;

        /// <summary>
        /// Indicates whether the message has deleted flag set.
        /// </summary>
        public bool isDeleted = false;

        /// <summary>
        /// Indicates whether the message has draft flag set.
        /// </summary>
        public bool isDraft = false;

        /// <summary>
        /// Indicates whether the message has recent flag set.
        /// </summary>
        public bool isRecent = false;

        /// <summary>
        /// Gets or sets the flags binary value.
        /// </summary>
        public uint FullValue
        {
            // Bits: seen 1, answered 2, flagged 4, deleted 8, draft 16, recent 32; e.g. seen +
            // deleted + recent gives 1 + 8 + 32 = 41.
            get
            {
                uint result = 0;
                if( isSeen ) result++;
                if( isAnswered ) result += 2;
                if( isFlagged ) result += 4;
                if( isDeleted ) result += 8;
                if( isDraft ) result += 16;
                if( isRecent ) result += 32;

                return result;
            }
            set
            {
                // Bits above 32 are dropped, so reading FullValue after setting 64 + 1 returns 1.
                isSeen      = ( (value & 1 ) != 0 );
                isAnswered  = ( (value & 2 ) != 0 );
                isFlagged   = ( (value & 4 ) != 0 );
                isDeleted   = ( (value & 8 ) != 0 );
                isDraft     = ( (value & 16 ) != 0 );
                isRecent    = ( (value & 32 ) != 0 );
            }
        }

        /// <summary>
        /// Creates a new instance of the MessageFlags Class.
        /// </summary>
        public MessageFlags()
        {

        }

        /// <summary>
        /// Creates a new instance of the MessageFlags Class with the specified flags.
        /// </summary>
        public MessageFlags( bool isSeen, bool isAnswered, bool isFlagged, bool isDeleted, bool isDraft, bool isRecent )
        {
            this.isSeen = isSeen;
            this.isAnswered = isAnswered;
            this.isFlagged = isFlagged;
            this.isDeleted = isDeleted;
            this.isDraft = isDraft;
            this.isRecent = isRecent;
        }

        /// <summary>
        /// Gets a string representing the list of flags.
        /// </summary>
        /// <returns>Returns a string representing the list of flags.</returns>
        public override string ToString()
        {
            // isRecent is not included in this text, so two flag sets differing only in recent
            // print the same.
            return string.Format( "isSeen = {0}\r\nisAnswered = {1}\r\nisFlagged = {2}\r\nisDeleted = {3}\r\nisDraft = {4}", isSeen, isAnswered, isFlagged, isDeleted, isDraft );
        }
	}
}
