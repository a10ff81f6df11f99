/*
 * Turns the tokens of a mail search command into SearchKey objects and applies them to a mailbox's
 * messages. DoSearch accepts an optional CHARSET prefix, then reads tokens left to right,
 * consuming one or two operands for keys that need them, and gives up at the first bad token. A
 * message is reported only when every key matches, so the keys form an implicit AND. Each hit
 * pairs its Uid with its 1-based position in the mailbox's message list.
 */
using System;
using System.Collections;
using System.IO;

namespace EvbeDex.ZallaLio.MailStore
{
	public class MailboxAnalyzer
	{
		/// <summary>
		/// Strips one level of quoting: when the token starts with a double quote, the first and
		/// last characters are dropped, whether or not the last is a quote, and the escapes \\ and
		/// \" are undone. Example: the token "a\"b", outer quotes included, becomes a"b. Any other
		/// token, and a lone quote character, comes back as is.
		/// </summary>
		private string CleanQuotedString(string quotedString)
		{
			if (quotedString.Length > 1 && quotedString[0] == '"')
			{
				return quotedString.Substring(1, quotedString.Length - 2).Replace("\\\\", "\\").Replace("\\\"", "\"");
			}
			else
			{
				return quotedString;
			}
		}

		/// <summary>
		/// Returns false with rejectionInfo set and matchedMessages empty when the charset is not
		/// US-ASCII, a token is unknown, an operand is missing, or a date, size or set fails to
		/// parse. Otherwise it returns true, with one MessageID per matching message, possibly
		/// none.
		/// </summary>
		public bool DoSearch(Mailbox mailbox, string[] searchArguments, out ArrayList matchedMessages, out string rejectionInfo)
		{
			int searchKeyID = -1;
			string commonArguement, commonArguement2;
			// Shallow copy of the mailbox's list, so the matching loop walks a fixed snapshot; the
			// MailMessage objects are the same ones the mailbox holds.
			ArrayList messages = (ArrayList)mailbox.MessageArr.Clone();
			ArrayList searchKeys = new ArrayList();
			
			matchedMessages = new ArrayList();
			rejectionInfo = "";
			
			// Example: CHARSET US-ASCII SEEN sets searchKeyID to 1, so the pre-increment below
			// starts parsing at index 2. The charset name is compared case-insensitively. A lone
			// CHARSET token skips this branch and is rejected by the default case.
			if (searchArguments.Length > 1 && searchArguments[0].ToUpper() == "CHARSET")
			{
				if (searchArguments[1].ToUpper() != "US-ASCII")
				{
					rejectionInfo = "charset not supported";
					return false;
				}
				
				searchKeyID = 1;
			}
			
			// Each case that takes operands advances searchKeyID past them itself, so this
			// pre-increment lands on the next keyword; without a prefix parsing starts at index 0.
			while (++searchKeyID < searchArguments.Length)
			{
				switch (searchArguments[searchKeyID].ToUpper())
				{
					// ALL adds no key; with no keys every message matches.
					case "ALL":
						continue;
					
					case "ANSWERED":
						searchKeys.Add(new FlagKey("ANSWERED", false));
						continue;
						
					// BCC, CC, FROM, SUBJECT and TO each need one operand after the keyword. It is
					// unquoted and matched as a case-insensitive substring of that header field,
					// and the search is rejected if it is absent.
					case "BCC":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							searchKeys.Add(new HeaderKey("BCC", commonArguement));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "BEFORE":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							try
							{
								// DateTime.Parse follows the current culture, and a date without a
								// time means midnight, so BEFORE keeps internal dates strictly
								// earlier than the start of that day. Any parse failure rejects
								// the whole search, as in the other date keys.
								DateTime date = DateTime.Parse(commonArguement);
								searchKeys.Add(new InternalDateKey(date, true, false, false));
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "BODY":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							searchKeys.Add(new BodyKey(commonArguement));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "CC":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							searchKeys.Add(new HeaderKey("CC", commonArguement));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "DELETED":
						searchKeys.Add(new FlagKey("DELETED", false));
						continue;
										
					case "DRAFT":
						searchKeys.Add(new FlagKey("DRAFT", false));
						continue;
						
					case "FLAGGED":
						searchKeys.Add(new FlagKey("FLAGGED", false));
						continue;
						
					case "FROM":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							searchKeys.Add(new HeaderKey("FROM", commonArguement));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					// HEADER needs two operands. Example: HEADER X-Tag "blue" at index 0 moves
					// searchKeyID to 2, takes X-Tag from index 1 unchanged and blue, unquoted,
					// from index 2.
					case "HEADER":
						if (searchArguments.Length > searchKeyID + 2)
						{
							searchKeyID += 2;
							commonArguement = searchArguments[searchKeyID - 1];
							commonArguement2 = CleanQuotedString(searchArguments[searchKeyID]);
							searchKeys.Add(new HeaderKey(commonArguement, commonArguement2));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					
					case "KEYWORD":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							// Only backslashes are removed; quotes stay. FlagKey recognises just
							// the six system flag names, so a keyword such as $Label1 builds a key
							// that matches no message.
							commonArguement = searchArguments[searchKeyID].Replace("\\", "");
							searchKeys.Add(new FlagKey(commonArguement, false));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "LARGER":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = searchArguments[searchKeyID];
							try
							{
								// Convert.ToInt32 throws on text that is not an integer or lies
								// outside int range, for example 3000000000, and both cases reject
								// the search.
								int size = Convert.ToInt32(commonArguement);
								searchKeys.Add(new SizeKey(size, false));
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "NEW":
						// NEW adds two keys that must both hold: recent set and seen clear.
						searchKeys.Add(new FlagKey("RECENT", false));
						searchKeys.Add(new FlagKey("SEEN", true));
						continue;
						
					case "OLD":
						// OLD needs only the recent flag to be clear.
						searchKeys.Add(new FlagKey("RECENT", true));
						continue;
					
					case "ON":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							try
							{
								DateTime date = DateTime.Parse(commonArguement);
								searchKeys.Add(new InternalDateKey(date, false, true, false));
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "RECENT":
						searchKeys.Add(new FlagKey("RECENT", false));
						continue;
						
					case "SEEN":
						searchKeys.Add(new FlagKey("SEEN", false));
						continue;
						
					case "SENTBEFORE":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							try
							{
								DateTime date = DateTime.Parse(commonArguement);
								searchKeys.Add(new RFC822DateKey(date, true, false, false));
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "SENTON":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							try
							{
								DateTime date = DateTime.Parse(commonArguement);
								searchKeys.Add(new RFC822DateKey(date, false, true, false));
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "SENTSINCE":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							try
							{
								DateTime date = DateTime.Parse(commonArguement);
								// On plus after: the Date header falls on the given day or at any
								// later time.
								searchKeys.Add(new RFC822DateKey(date, false, true, true));
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "SINCE":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							try
							{
								DateTime date = DateTime.Parse(commonArguement);
								// The same on-plus-after combination, applied to the internal
								// date.
								searchKeys.Add(new InternalDateKey(date, false, true, true));
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "SMALLER":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = searchArguments[searchKeyID];
							try
							{
								int size = Convert.ToInt32(commonArguement);
								searchKeys.Add(new SizeKey(size, true));
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "SUBJECT":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							searchKeys.Add(new HeaderKey("SUBJECT", commonArguement));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
					
					case "TEXT":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							searchKeys.Add(new TextKey(commonArguement));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
					
					case "TO":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = CleanQuotedString(searchArguments[searchKeyID]);
							searchKeys.Add(new HeaderKey("TO", commonArguement));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
						
					case "UID":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							commonArguement = searchArguments[searchKeyID];
							try
							{
								// The set text is resolved by mailbox.GetMessageSet with its
								// second argument true and copied into an ArrayList for
								// MessageIDKey, which matches on Uid. Any exception from either
								// step rejects the search.
								searchKeys.Add(new MessageIDKey(new ArrayList(mailbox.GetMessageSet(commonArguement, true)), true));
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
					
					case "UNANSWERED":
						searchKeys.Add(new FlagKey("ANSWERED", true));
						continue;
						
					case "UNDELETED":
						searchKeys.Add(new FlagKey("DELETED", true));
						continue;
						
					case "UNDRAFT":
						searchKeys.Add(new FlagKey("DRAFT", true));
						continue;
						
					case "UNFLAGGED":
						searchKeys.Add(new FlagKey("FLAGGED", true));
						continue;
						
					case "UNKEYWORD":
						if (searchArguments.Length > searchKeyID + 1)
						{
							searchKeyID++;
							// Same lookup with not set; a name FlagKey does not know still gives
							// false for every message, so UNKEYWORD $Label1 matches nothing.
							commonArguement = searchArguments[searchKeyID].Replace("\\", "");
							searchKeys.Add(new FlagKey(commonArguement, true));
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;
					
					case "UNSEEN":
						searchKeys.Add(new FlagKey("SEEN", true));
						continue;
						
					// Any token not handled above, for example OR, NOT, a parenthesised group or a
					// bare sequence set, rejects the whole search.
					default:
						rejectionInfo = "invalid arguments";
						return false;
				}
			}
			
			MailMessage message = null;
			SearchKey key;
			
			// i + 1 is the message's position in the snapshot; skipped messages still use up their
			// number, so positions stay aligned with the mailbox order.
			for (int i = 0; i < messages.Count; i++)
			{
				message = (MailMessage)messages[i];
				
				// A message whose file is missing is never tested or reported.
				if (!File.Exists(message.FilePath))
					continue;
				
				int j;
				// Stops at the first key that fails, leaving j below searchKeys.Count; the test
				// that follows relies on this.
				for (j = 0; j < searchKeys.Count; j++)
				{
					key = (SearchKey)searchKeys[j];
					if (!key.Match(message))
					{
						break;
					}
				}
				
				// A message is recorded only when no key failed, so with no keys every message is.
				if (j == searchKeys.Count)
					matchedMessages.Add(new MessageID(message.Uid, i + 1));
			}
			
			return true;
		}
	}
}
