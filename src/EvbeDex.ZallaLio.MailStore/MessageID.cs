using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Identifies a message by its uid and its position.
	/// </summary>
    [Serializable]
	public class MessageID
	{
        /// <summary>
        /// uint.MaxValue and -1 are only field initialisers; the constructor always overwrites
        /// both.
        /// </summary>
        private uint uid = uint.MaxValue;
        private int position = -1;

        /// <summary>
        /// Gets the uid of the message.
        /// </summary>
        public uint Uid
        {
            get{ return this.uid; }
        }

        /// <summary>
        /// Gets the position of the message.
        /// </summary>
        public int Position
        {
            get { return this.position; }
        }

        /// <summary>
        /// Creates a new instance of the MessageID with the specified Uid and position.
        /// </summary>
        /// <param name="uid">The uid of message.</param>
        /// <param name="position">The position of the message.</param>
        public MessageID( uint uid, int position )
        {
            this.uid = uid;
            this.position = position;
        }

        /// <summary>
        /// Returns a string that represents this message id.
        /// </summary>
        /// <returns>Returns a string that represents this message id.</returns>
        public override string ToString()
        {
            // Position is printed before uid, the reverse of the constructor's argument order.
            return string.Format( "position: {0}, uid: {1}", position, uid );
        }

        /// <summary>
        /// Two message ids are equal when both uid and position match.
        /// </summary>
        public override bool Equals( object obj )
        {
            MessageID other = obj as MessageID;
            return other != null && other.uid == uid && other.position == position;
        }

        public override int GetHashCode()
        {
            return uid.GetHashCode() ^ position;
        }

        /// <summary>
        /// Empty MessageID
        /// </summary>
        public static MessageID Empty = new MessageID(uint.MaxValue, int.MaxValue);
	}
}
