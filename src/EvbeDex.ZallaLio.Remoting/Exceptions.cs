/*
 * Four serializable exception types, each reporting a fixed text through its overridden Message
 * instead of a caller-supplied one, so every instance of a type reads the same. The serialization
 * constructors and GetObjectData read and write nothing of their own, and because Message is
 * computed rather than stored, a deserialized instance still returns the same text.
 */
using System;
using System.Runtime.Serialization;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Summary description for SessionTimeOutException.
	/// </summary>
	[Serializable]
	public class SessionTimeOutException : System.Exception
	{
		/// <summary>
		/// Overrides the base text, and the parameterless constructor is the only public one, so
		/// there is no way to pass in another message.
		/// </summary>
		public override string Message
		{ get { return "Session timed out"; } }

		public SessionTimeOutException() : base()
		{ }

		protected SessionTimeOutException(SerializationInfo info, StreamingContext context)
		{ }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{ }
	}

	/// <summary>
	/// Summary description for NameInUseException.
	/// </summary>
	[Serializable]
	public class NameInUseException : System.Exception
	{
		public override string Message
		{ get { return "The name is already in use"; } }

		public NameInUseException() : base()
		{ }

		protected NameInUseException(SerializationInfo info, StreamingContext context)
		{ }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{ }
	}

	/// <summary>
	/// Summary description for DomainLimitExceededException.
	/// </summary>
	[Serializable]
	public class DomainLimitExceededException : System.Exception
	{
		public override string Message
		{ get { return "The limit has been exceeded"; } }

		public DomainLimitExceededException() : base()
		{ }

		protected DomainLimitExceededException(SerializationInfo info, StreamingContext context)
		{ }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{ }
	}

	/// <summary>
	/// Reports the same text as DomainLimitExceededException, so only the type tells the two limits
	/// apart.
	/// </summary>
	[Serializable]
	public class SystemLimitExceededException : System.Exception
	{
		public override string Message
		{ get { return "The limit has been exceeded"; } }

		public SystemLimitExceededException() : base()
		{ }

		protected SystemLimitExceededException(SerializationInfo info, StreamingContext context)
		{ }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{ }
	}
}
