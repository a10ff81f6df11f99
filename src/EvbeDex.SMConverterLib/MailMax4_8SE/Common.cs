/*
 * Declares callback signatures for status updates, completion, and errors reported with a name,
 * message and details.
 */
using System;

namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	public delegate void StatusUpdateDelegate(Object sender, StatusUpdateEventArgs args);
	public delegate void CompletionDelegate(Object sender);
	public delegate void ErrorDelegate(string name, string errorMessage, string errorDetails);
}
