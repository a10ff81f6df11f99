/*
 * Names the SMTP reply codes so that casting a member to int gives the three-digit number that
 * starts a reply line; by the standard's first digit, 2xx is success, 3xx asks for more input, 4xx
 * is a transient failure and 5xx a permanent one.
 */
using System;

namespace EvbeDex.ZallaLio.SmartMailSocketLib.Commands
{
	/// <summary>
	/// SMTP reply codes (RFC 2821, RFC 2554).
	/// </summary>
	public enum SmtpStatusCode
	{
		ServiceReady = 220,
		ServiceClosingTransmissionChannel = 221,
		AuthenticationSuccessful = 235,
		Ok = 250,
		UserNotLocalWillForward = 251,
		CannotVerifyUserWillAttemptDelivery = 252,
		AuthenticationContinue = 334,
		StartMailInput = 354,
		ServiceNotAvailable = 421,
		MailboxBusy = 450,
		LocalErrorInProcessing = 451,
		InsufficientStorage = 452,
		CommandUnrecognized = 500,
		SyntaxError = 501,
		CommandNotImplemented = 502,
		BadCommandSequence = 503,
		CommandParameterNotImplemented = 504,
		AuthenticationRequired = 530,
		AuthenticationFailed = 535,
		MailboxUnavailable = 550,
		UserNotLocalTryAlternatePath = 551,
		ExceededStorageAllocation = 552,
		MailboxNameNotAllowed = 553,
		TransactionFailed = 554
	}
}
