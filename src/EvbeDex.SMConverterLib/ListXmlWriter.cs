using System;
using System.IO;
using System.Security;
using EvbeDex.ZallaLio.MailStore;

namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// A utility class for writing list info to the ZallaLio xml format for import into a ZallaLio installation.
	/// </summary>
	public class ListXmlWriter
	{
		/// <summary>
		/// Builds list.xml in pieces. Each call reopens the file and appends, so the write order
		/// decides the element order in the file.
		/// </summary>
		private string filePath = "";
		private bool isHeaderWritten = false;
		private bool isClosed = false;
		private string name = "";
		private string moderator = "";

		/// <summary>
		/// Opens a ZallaLio list.xml with a specified path.
		/// </summary>
		/// <param name="filePath">The physical file path to save the list.xml to.</param>
		/// <param name="name">The email address of the list.</param>
		/// <param name="moderator">The email address of the list's administrative account.</param>
		public ListXmlWriter(string filePath, string name, string moderator)
		{
			this.filePath = filePath;
			this.name = name;
			this.moderator = moderator;			
		}

		/// <summary>
		/// Begins writing address information to the file that initialized this class.
		/// </summary>
		public void Open()
		{
			// Once Close has written the closing tag, a new header would overwrite the completed
			// file, so reopening is refused.
			if ( isClosed )
				throw new Exception("Can't open list.xml.  The file has already been closed.");
			if ( isHeaderWritten )
				return;
			// The header truncates any existing file. After that, every write appends.
			using ( StreamWriter sw = new StreamWriter(filePath, false) )
			{
				sw.WriteLine(@"<?xml version=""1.0"" standalone=""yes""?>");
				sw.WriteLine(@"<ListDataSet xmlns=""http://tempuri.org/ListDataSet.xsd"">");
				// The list has no description to carry over.
				sw.WriteLine(string.Format(@"<ListInfo><description></description><moderator>{0}</moderator></ListInfo>", SecurityElement.Escape(moderator)));
			}

			isHeaderWritten = true;
		}

		/// <summary>
		/// Writes the specified list options to the list.xml.
		/// </summary>
		/// <param name="listOptions">The list options for the list.</param>
		public void WriteListOptions(ListBaseSettings listOptions)
		{
			if ( isClosed )
				throw new Exception("Can't write list options to list.xml.  The file has already been closed.");

			// Each write method writes the header first if needed, so callers can skip Open.
			if ( !isHeaderWritten )
				Open();
			using ( StreamWriter sw = new StreamWriter(filePath, true))
			{
				sw.WriteLine(@"<ListOptions>");
				// Bools are lowercased to "true" or "false" as the XML format expects.
				sw.WriteLine(string.Format(@"<allowUnsubscribeViaSubject>{0}</allowUnsubscribeViaSubject>", listOptions.allowUnsubscribeViaSubject.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<disableListCommand>{0}</disableListCommand>", listOptions.disableListCommand.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<disableSubscriptions>{0}</disableSubscriptions>", listOptions.disableSubscriptions.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<enableDigest>{0}</enableDigest>", listOptions.enableDigest.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<enablePosterList>{0}</enablePosterList>", listOptions.enablePosterList.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<maxMessageSize>{0}</maxMessageSize>", listOptions.maxMessageSize));
				sw.WriteLine(string.Format(@"<password>{0}</password>", SecurityElement.Escape(listOptions.password)));
				sw.WriteLine(string.Format(@"<postingPermissions>{0}</postingPermissions>", listOptions.postingPermissions.ToString()));
				sw.WriteLine(string.Format(@"<prependSubject>{0}</prependSubject>", listOptions.prependSubject.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<recipientsPerMessage>{0}</recipientsPerMessage>", listOptions.recipientsPerMessage));
				sw.WriteLine(string.Format(@"<replyToList>{0}</replyToList>", listOptions.replyToList.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<requirePassword>{0}</requirePassword>", listOptions.requirePassword.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<subject>{0}</subject>", SecurityElement.Escape(listOptions.subject)));
				sw.WriteLine(string.Format(@"<useHeader>{0}</useHeader>", listOptions.useHeader.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<useTrailer>{0}</useTrailer>", listOptions.useTrailer.ToString().ToLower()));
				sw.WriteLine(@"</ListOptions>");
			}
		}

		/// <summary>
		/// Writes the specified digest options to the list.xml.
		/// </summary>
		/// <param name="digestOptions">The digest options for the list.</param>
		public void WriteDigestOptions(ListDigestSettings digestOptions)
		{
			if ( isClosed )
				throw new Exception("Can't write list digest options to list.xml.  The file has already been closed.");

			if ( !isHeaderWritten )
				Open();
			using ( StreamWriter sw = new StreamWriter(filePath, true))
			{
				sw.WriteLine(@"<DigestOptions>");
				sw.WriteLine(string.Format(@"<mailbox>{0}</mailbox>", SecurityElement.Escape(digestOptions.mailbox)));
				sw.WriteLine(string.Format(@"<subject>{0}</subject>", SecurityElement.Escape(digestOptions.subject)));
				sw.WriteLine(string.Format(@"<stripNonTextAttachments>{0}</stripNonTextAttachments>", digestOptions.stripNonTextAttachments.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<useSeparator>{0}</useSeparator>", digestOptions.useSeparator.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<useHeader>{0}</useHeader>", digestOptions.useHeader.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<useTrailer>{0}</useTrailer>", digestOptions.useTrailer.ToString().ToLower()));
				sw.WriteLine(string.Format(@"<sendTriggerType>{0}</sendTriggerType>", digestOptions.sendTriggerType.ToString()));
				sw.WriteLine(string.Format(@"<sendTriggerSize>{0}</sendTriggerSize>", digestOptions.sendTriggerSize));
				sw.WriteLine(@"</DigestOptions>");
			}
		}

		/// <summary>
		/// Writes the specified poster list to the list.xml.
		/// </summary>
		/// <param name="posters">The list of posters.</param>
		public void WritePosterList(string[] posters)
		{
			if ( isClosed )
				throw new Exception("Can't write poster list to list.xml.  The file has already been closed.");

			if ( !isHeaderWritten )
				Open();

			using ( StreamWriter sw = new StreamWriter(filePath, true))
			{
				sw.WriteLine(@"<PostList>");
				// Passing an empty array still writes an empty PostList element. Passing null
				// throws.
				foreach ( string addr in posters )
					sw.WriteLine(string.Format(@"<address>{0}</address>", SecurityElement.Escape(addr)));
				sw.WriteLine(@"</PostList>");
			}
		}

		/// <summary>
		/// Writes the specified kill list to the list.xml.
		/// </summary>
		/// <param name="killList">The list of addresses to kill.</param>
		public void WriteKillList(string[] killList)
		{
			if ( isClosed )
				throw new Exception("Can't write kill list to list.xml.  The file has already been closed.");

			if ( !isHeaderWritten )
				Open();
			
			using ( StreamWriter sw = new StreamWriter(filePath, true))
			{
				sw.WriteLine(@"<KillList>");
				foreach ( string addr in killList )
					sw.WriteLine(string.Format(@"<address>{0}</address>", SecurityElement.Escape(addr)));
				sw.WriteLine(@"</KillList>");
			}
		}

		/// <summary>
		/// Finishes writing and closes the file that is being written.
		/// </summary>
		/// <remarks>This method should be called when all data has been written to the file(s).  It is unusable after this method has been called.</remarks>
		public void Close()
		{
			// Close on an untouched writer still produces a complete file containing only the
			// header.
			if ( !isHeaderWritten )
				Open();
			// This append uses Encoding.Default, while the earlier writes use the StreamWriter
			// default encoding.
			using ( StreamWriter sw = new StreamWriter(filePath, true, System.Text.Encoding.Default) )
				sw.WriteLine(@"</ListDataSet>");

			isClosed = true;
		}
	}
}
