/*
 * Tracks one sender and recipient pair for message logging: MessageTrackItem holds the stats and
 * sent flags, and MessageEndPointsItem holds the addresses and works out, once and on first
 * request, whether both addresses share a domain.
 */
using System;
using System.Timers;
using Microsoft.Win32;
using EvbeDex.ZallaLio.MailStore;
using EvbeDex.ZallaLio.Mime;
using EvbeDex.ZallaLio.SmtpClient;

/********************************
 * Filename: MessageTrackItem.cs
 * Used in tracking messages to prevent duplicate logging to statistics database
 ********************************/

namespace EvbeDex.ZallaLio.RelayServer
{
	/// <summary>
	/// Timestamped item used with message delivery tracking and logging
	/// </summary>
	public class MessageTrackItem
	{
		public bool						writtenToStats	= false;
		public bool						sent			= false;
		public MessageEndPointsItem		endPoint		= null;

		public MessageTrackItem(string from, string to)
		{
			this.writtenToStats	= false;
			this.sent			= false;
			this.endPoint		= new MessageEndPointsItem(from, to);
		}
	}

	/// <summary>
	/// Timestamped item
	/// </summary>
	public class MessageEndPointsItem
	{
		#region Public Variables
		public string						from			= "";
		public string						to				= "";
		/// <summary>
		/// Lowercased copy of the recipient, made in the constructor, which throws if to is null.
		/// </summary>
		public string						toLow			= "";
		#endregion
		#region Internal Variables
		private bool						isIntraDomainTraffic		= false;
		private bool						isIntraDomainTrafficCalculated = false;
		#endregion

		public bool IsIntraDomainTraffic
		{
			get
			{
				if(!isIntraDomainTrafficCalculated)
				{
					string[] fromSplit	= from.Split('@');
					if(fromSplit.Length == 2)
					{
						string[] toSplit	= to.Split('@');
						if(toSplit.Length == 2)
							isIntraDomainTraffic = (fromSplit[1].ToLower() == toSplit[1].ToLower());
					}
					// Set even when parsing fails, so the first answer is cached and later changes
					// to the public from or to fields are ignored.
					isIntraDomainTrafficCalculated = true;
				}
				return isIntraDomainTraffic;
			}
		}

		public MessageEndPointsItem(string from, string to)
		{
			this.from		= from;
			this.to			= to;
			this.toLow		= to.ToLower();
		}
	}
}
