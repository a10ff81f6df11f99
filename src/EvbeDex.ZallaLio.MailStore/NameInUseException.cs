#region Using directives

using System;

#endregion

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Exception thrown when a name is in use
	/// </summary>
	public class NameInUseException : Exception
	{
		/// <summary>
		/// Gets the message explaining the error
		/// </summary>
		public override string Message
		{
			// The text is fixed and does not name the conflicting item.
			get
			{
				return("The name is already in use");
			}
		}
	}
}
