/*
 * Drives a whole conversion. The constructor checks the .mdb file and creates the destination
 * folder. It also opens the domain list writer and points the shared static database connection at
 * the file and opens it. DoConversion stores the chosen domains and starts a worker thread that
 * converts each one with DomainConverter, records it and its aliases in the domain list, and can
 * optionally load it into the running server. Status, error and completion events are all raised
 * on that worker thread, so handlers that touch a UI must marshal back themselves.
 */
using System;
using System.Threading;
using System.IO;
using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	public class MailMaxSEConversion
	{
		public event ErrorDelegate errorEvent = null;
		public event StatusUpdateDelegate statusUpdateEvent = null;
		public event CompletionDelegate completionEvent = null;

		private string mdbPath = "";
		private Domain[] domains = null;
		private DomainListXmlWriter domainListWriter;
		private Domain[] domainsToConvert;

		private string domainsDestPath = "";
		private string domainListPath = "";

		/// <summary>
		/// Only errors forwarded from DomainConverter are written here; exceptions caught in the
		/// domain loop go to errorEvent alone.
		/// </summary>
		private ConversionLogger log = new ConversionLogger();
		private bool autoEnableDomains = false;

		public Domain[] Domains
		{
			get
			{
				if (domains == null)
				{
					// Loaded once from the database, which the constructor has already opened.
					domains = MailMaxDBAccess.GetDomains();
				}
				return domains;
			}
		}

		public MailMaxSEConversion(string mdbPath, string domainsDestPath, string domainListPath, bool autoEnableDomains) : 
			this(mdbPath, domainsDestPath, domainListPath)
		{
			this.autoEnableDomains = autoEnableDomains;
		}

		/// <summary>
		/// creates a MailMaxSEConversion object which can be used to convert mailmax domains
		/// from an .mdb file to a ZallaLio file structure
		/// </summary>
		/// <param name="mdbPath">the .mdb file path</param>
		/// <param name="domainsDestPath">the directory where the converted domains will be stored</param>
		/// <param name="domainListPath">the file path where the domain list file will be created</param>
		public MailMaxSEConversion(string mdbPath, string domainsDestPath, string domainListPath)
		{
			if (!File.Exists(mdbPath))
			{
				throw new Exception(String.Format("File {0} does not exist", mdbPath));
			}
			if (!Directory.Exists(domainsDestPath))
			{
				Directory.CreateDirectory(domainsDestPath);
			}
			this.mdbPath = mdbPath;
			this.domainsDestPath = domainsDestPath;
			this.domainListPath = domainListPath;

			domainListWriter = new DomainListXmlWriter(domainListPath, true);

			// The connection is static, so building a second conversion object repoints it for
			// every instance.
			MailMaxDBAccess.SetDataBase(mdbPath);
			MailMaxDBAccess.Open();
		}

		/// <summary>
		/// closes any database resources being used by this conversion
		/// </summary>
		public void Close()
		{
			MailMaxDBAccess.Close();
		}

		/// <summary>
		/// initiates the conversion of the mailmax domains
		/// </summary>
		public void DoConversion(Domain[] domainsToConvert)
		{
			this.domainsToConvert = domainsToConvert;
			// The worker reads domainsToConvert, so the field is assigned before the thread
			// starts. New threads are foreground by default, which keeps the process alive until
			// the loop ends.
			Thread doConversionThread = new Thread(new ThreadStart(DoConversion));
			doConversionThread.Start();
		}

		private void StatusUpdate(string currentDomain, int completionCount, int totalCount)
		{
			if (statusUpdateEvent != null)
			{
				StatusUpdateEventArgs args = new StatusUpdateEventArgs();
				args.completionCount = completionCount;
				args.totalCount = totalCount;
				args.currentDomain = currentDomain;

				statusUpdateEvent(this, args);
			}
		}

		private void Finished()
		{
			if (completionEvent != null)
			{
				completionEvent(this);
			}
		}

		private void DoConversion()
		{
			Domain d = null;
			for (int ind=0;ind<domainsToConvert.Length;ind++)
			{
				d = domainsToConvert[ind];
				// The count is the number of domains already done: the first domain reports 0 of
				// N, and the end is signalled only by Finished.
				StatusUpdate(d.name, ind, domainsToConvert.Length);

				// Each domain goes into a subfolder named after the domain.
				string domainDestPath = Path.Combine(this.domainsDestPath, d.name);
				try
				{
					DomainConverter conv = new DomainConverter(d, domainDestPath);
					conv.errorEvent += new ErrorDelegate(domainConverter_errorEvent);
					conv.Convert();

					// A domain is listed as long as DomainConverter.Convert returns, even if some
					// of its users failed, because per-user errors are caught inside it.
					domainListWriter.AddDomain(d.name, domainDestPath);
					foreach (string alias in d.Aliases)
					{
						domainListWriter.AddDomainAlias(alias, d.name);
					}
					if (autoEnableDomains)
					{
						LoadDomain(d.name);
					}
				}
				catch (Exception err)
				{
					if (errorEvent != null)
					{
						errorEvent(d.name, err.Message, err.StackTrace);
					}
				}
			}
			// Completion is raised after every domain has been tried, whether or not any of them
			// failed.
			Finished();
		}

		/// <summary>
		/// Loads (or reloads) a domain in ZallaLio
		/// </summary>
		private void LoadDomain(string domainName)
		{
			// If loading the domain throws for any reason, a reload is tried instead; if that also
			// fails, the error is swallowed and the conversion goes on.
			try
			{
				RemoteMail.Connect("localhost");
				RemoteMail.LoadDomain("mailconversion", domainName);
			}
			catch
			{
				try
				{
					RemoteMail.Connect("localhost");
					RemoteMail.ReloadDomain("mailconversion", domainName);
				}
				catch
				{
				}
			}
		}

		private void domainConverter_errorEvent(string name, string errorMessage, string errorDetails)
		{
			if (errorEvent != null)
			{
				errorEvent(name, errorMessage, errorDetails);
			}
			if (log != null)
			{
				log.Write(name, errorMessage, errorDetails);
			}
		}
	}
}
