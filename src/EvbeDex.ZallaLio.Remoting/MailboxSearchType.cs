/*
 * Names the criteria a mailbox search can filter on, numbered from zero.
 */
namespace EvbeDex.ZallaLio.Remoting
{
	public enum MailboxSearchType { From = 0, Subject, GreaterThanDate, LessThanDate, OnDate, GreaterThanSize, LessThanSize, Body }
}
