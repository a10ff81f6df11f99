using System;
using System.Collections;
using System.IO;
using System.Threading;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Remoting;
using MailMax = EvbeDex.SMConverterLib.MailMax4_8SE;

namespace EvbeDex.ZallaLio.Service
{
	/// <summary>
	/// The ticketed processes of the "Servers" object. The one process is "MailMax4_8SE", whose
	/// options are the path of a MailMax 4.8 SE database: every domain in it is converted into the
	/// Domains folder under rootMailPath and domainList.xml beside the program, then loaded into
	/// the running server. The result follows the conversion's events; an error that stops the
	/// process before it runs ends it at once with the error in results.
	/// </summary>
	public partial class Servers
	{
		private static Hashtable tickets = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// MailMaxDBAccess holds one static connection, so one conversion runs at a time.
		/// </summary>
		private static Ticket running = null;

		private class Ticket
		{
			public TicketResult result;
			public MailMax.MailMaxSEConversion conversion;
			/// <summary>
			/// The conversion's own thread, known from its first status event.
			/// </summary>
			public Thread worker;
			public bool aborted;
			public bool finished;

			public void StatusUpdate(object sender, MailMax.StatusUpdateEventArgs args)
			{
				lock (this)
				{
					worker = Thread.CurrentThread;
					result.numTasks = args.totalCount;
					result.currentTask = args.completionCount;
					result.currentComment = args.currentDomain;
					result.percentCompleteOverall = args.completionCount * 100 / args.totalCount;
					// An abort asked for before this thread was known.
					if (aborted)
						Thread.CurrentThread.Abort();
				}
			}

			public void Error(string name, string message, string details)
			{
				lock (this)
					result.results += string.Format("{0}: {1}\r\n", name, message);
			}

			/// <summary>
			/// Loads every converted domain; one that failed is not in domainList.xml and is skipped.
			/// Runs on the conversion's thread, so nothing may escape it.
			/// </summary>
			public void Completion(object sender)
			{
				Mailman mailman = Mailman.Get();
				Domain domain;
				foreach (MailMax.Domain d in conversion.Domains)
				{
					try
					{
						if (mailman.GetDomain(d.name, out domain))
							mailman.ReloadDomain(d.name);
						else
							mailman.LoadDomain(d.name);
					}
					catch (Exception ex)
					{
						Error(d.name, ex.Message, ex.StackTrace);
					}
				}
				End(null);
				lock (this)
				{
					result.currentTask = result.numTasks;
					result.percentCompleteOverall = 100;
				}
			}

			public void End(string comment)
			{
				lock (this)
				{
					if (finished)
						return;
					finished = true;
					if (comment != null)
						result.currentComment = comment;
				}
				if (conversion != null)
					conversion.Close();
				lock (tickets)
				{
					if (running == this)
						running = null;
				}
			}
		}

		public string StartTickettedProcess(string processname, string options)
		{
			Ticket t = new Ticket();
			t.result.processname = processname;
			t.result.options = options;
			t.result.ticket = Guid.NewGuid().ToString();
			t.result.results = "";
			tickets[t.result.ticket] = t;
			try
			{
				if (processname != "MailMax4_8SE")
					throw new Exception(string.Format("Unknown process {0}.", processname));
				lock (tickets)
				{
					if (running != null)
						throw new Exception("A conversion is already running.");
					running = t;
				}
				// The domains folder is made absolute: under MONO_IOMAP a relative path with '\' in
				// it (Users\<name>\) is created literally but opened as nested folders.
				string domainsPath = Path.GetFullPath(Path.Combine(Mailman.Get().settings.rootMailPath, "Domains"));
				string domainList = Path.Combine(Path.GetDirectoryName(typeof(DataManager).Assembly.Location), "domainList.xml");
				t.conversion = new MailMax.MailMaxSEConversion(options, domainsPath, domainList);
				t.conversion.statusUpdateEvent += new MailMax.StatusUpdateDelegate(t.StatusUpdate);
				t.conversion.errorEvent += new MailMax.ErrorDelegate(t.Error);
				t.conversion.completionEvent += new MailMax.CompletionDelegate(t.Completion);
				t.conversion.DoConversion(t.conversion.Domains);
			}
			catch (Exception ex)
			{
				t.Error(processname, ex.Message, ex.StackTrace);
				t.End(null);
				t.result.percentCompleteOverall = 100;
			}
			return t.result.ticket;
		}

		public TicketResult GetTicketResults(string ticket, bool includeResultBody)
		{
			Ticket t = GetTicket(ticket);
			TicketResult result;
			lock (t)
				result = t.result;
			if (!includeResultBody)
				result.results = "";
			return result;
		}

		/// <summary>
		/// Stops the conversion's thread and waits for it; a finished process is left as it is.
		/// Domains converted before the abort are not loaded.
		/// </summary>
		public void AbortTickettedProcess(string ticket)
		{
			Ticket t = GetTicket(ticket);
			Thread worker;
			lock (t)
			{
				if (t.finished)
					return;
				t.aborted = true;
				worker = t.worker;
			}
			if (worker != null)
			{
				worker.Abort();
				worker.Join();
			}
			t.End("Aborted");
		}

		private Ticket GetTicket(string ticket)
		{
			Ticket t = (Ticket)tickets[ticket];
			if (t == null)
				throw new Exception(string.Format("Unknown ticket {0}.", ticket));
			return t;
		}
	}
}
