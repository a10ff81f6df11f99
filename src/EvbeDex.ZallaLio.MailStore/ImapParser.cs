using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Contains methods used to parse imap arguments.
	/// </summary>
	public class ImapParser
	{
		/// <summary>
		/// Returns the text between the first '[' and the first ']', or an empty string when either
		/// is missing or they are out of order, so a caller can treat "no section" and "malformed
		/// section" alike.
		/// </summary>
		private static string StripBodySection(string fetchItem)
		{
			int firstBracketIndex		= fetchItem.IndexOf('[');
			int secondBracketIndex	= fetchItem.IndexOf(']');
			if(firstBracketIndex == -1 || secondBracketIndex == -1 || secondBracketIndex <= firstBracketIndex)
				return "";
			return fetchItem.Substring(firstBracketIndex + 1, secondBracketIndex - firstBracketIndex - 1);
		}
		
		/// <summary>
		/// Splits a body section request such as BODY[HEADER.FIELDS (FROM)]&lt;0.100&gt; into a
		/// section name, its arguments and an optional byte range.
		/// </summary>
		public static BodySection ParseBodySection(string partItem)
		{
			string bodyItem	= StripBodySection(partItem).ToUpper();
			BodySection bodySection = new BodySection();
			// define default params
			bodySection.responseItem = partItem;
			
			// HEADER.FIELDS.NOT must be tested before HEADER.FIELDS, and both before HEADER,
			// because each later name is a prefix of the earlier one.
			if(bodyItem.StartsWith("HEADER.FIELDS.NOT"))
			{
				bodySection.sectionName	= "HEADER.FIELDS.NOT";
				// Replace removes every occurrence, not just the leading one, so only the
				// parenthesized field list is left for parsing.
				bodyItem	= bodyItem.Replace("HEADER.FIELDS.NOT", "");
				bodySection.sectionArgs	= ParseArgumentLine(StripParenthesis(bodyItem));
			}
			else if(bodyItem.StartsWith("HEADER.FIELDS"))
			{
				bodySection.sectionName	= "HEADER.FIELDS";
				bodyItem	= bodyItem.Replace("HEADER.FIELDS", "");
				bodySection.sectionArgs	= ParseArgumentLine(StripParenthesis(bodyItem));
			}
			else if(bodyItem.StartsWith("HEADER"))
			{
				bodySection.sectionName	= "HEADER";
				bodySection.sectionArgs	= new string[]{};
			}
			else if(bodyItem.StartsWith("MIME"))
			{
				bodySection.sectionName	= "MIME";
				bodySection.sectionArgs	= new string[]{};
			}
			else if(bodyItem.StartsWith("TEXT"))
			{
				bodySection.sectionName	= "TEXT";
				bodySection.sectionArgs	= new string[]{};
			}
			else
			{
				bodySection.sectionName			= "SUBSECTION";
				// Anything unrecognised, including a dotted part number like 1.2.3, is split on
				// '.' into the part path; an empty section yields no arguments.
				bodySection.sectionArgs			= bodyItem.Length > 0 ? bodyItem.Split('.') : new string[]{};
			}

			// The range of any section is read from the raw item, not from the bracket contents.
			// With "<10.200>" startOffset becomes 10 and maxBytes 200; a range without exactly two
			// numbers, or with non-numeric values, is ignored.
			int startOffsetArgPos	= partItem.IndexOf("<");
			if(startOffsetArgPos != -1 && partItem.EndsWith(">"))
			{
				// then this request comes with a start offset
				string offsetArg		= partItem.Substring(startOffsetArgPos + 1, partItem.Length - startOffsetArgPos - 2);
				string[] offsets		= offsetArg.Split('.');
				if(offsets.Length == 2)
				{
					try
					{
						bodySection.startOffset	= Convert.ToInt32(offsets[0]);
						bodySection.maxBytes	= Convert.ToInt32(offsets[1]);
					}
					catch{}
				}
			}
			// The response name keeps only the text up to ']' and re-adds just the start
			// offset, so "BODY[]<10.200>" is answered as "BODY[]<10>".
			bodySection.responseItem 	= partItem.Substring(0, partItem.IndexOf("]") + 1);
			// A startOffset of -1 here means no range was given; it is then reset to 0 so
			// callers always read from a valid offset.
			if(bodySection.startOffset != -1)
				bodySection.responseItem	+= string.Format("<{0}>", bodySection.startOffset);
			else
				bodySection.startOffset	= 0;

			return bodySection;
		}
		
		/// <summary>
		/// Removes one outer pair of parentheses only when both are present after trimming; inner
		/// lists are left intact.
		/// </summary>
		public static string StripParenthesis(string parenthesizedList)
		{
			parenthesizedList	= parenthesizedList.Trim();
			if(parenthesizedList.StartsWith("(") && parenthesizedList.EndsWith(")"))
				parenthesizedList	= parenthesizedList.Substring(1, parenthesizedList.Length - 2);
			return parenthesizedList;
		}

		/// <summary>
		/// Parses out the arguments in an imap command
		/// </summary>
		/// <param name="argumentLine">The imap command arguments to parse</param>
		/// <returns>The parsed imap arguments</returns>
		public static string[] ParseArgumentLine(string argumentLine)
		{
			// Escaped backslashes and quotes are masked with two-character placeholders of equal
			// length, so positions still match argumentLine while quoted-string ends are searched
			// in this copy.
			string maskedLine		= argumentLine.Replace("\\\\", "**").Replace("\\\"", "**");
			ArrayList argumentList	= new ArrayList();
			
			int startPos		= 0;
			int endPos			= 0;
			int parenthesis		= 0;

			endPos				= -1;
			while(++endPos < argumentLine.Length)
			{
				switch(argumentLine[endPos])
				{
					case '\"':
						// we've hit a '"' so the argument ends with another one unless the first two chars are '""'
						startPos	= endPos;
						// A lone '"' at the end of the line cannot start a valid string.
						if(++endPos >= argumentLine.Length)
							throw new Exception("Malformed Imap argument line");
						if(argumentLine[endPos] == '\"')
						{
							// empty string
							argumentList.Add("\"\"");
							endPos++;
						}
						else
						{
							// actual arg
							while(++endPos < argumentLine.Length && maskedLine[endPos] != '\"'){}
							if(endPos >= argumentLine.Length)
								throw new Exception("Malformed Imap argument line");
							// A closing quote or ')' must be followed by a space or the end of the
							// line; text glued on after it is rejected.
							if(endPos + 1 < argumentLine.Length && argumentLine[endPos + 1] != ' ')
								throw new Exception("Malformed Imap argument line");
							// Quoted arguments keep their surrounding quotes.
							argumentList.Add(argumentLine.Substring(startPos, endPos + 1 - startPos));
						}
						break;
					case ' ':
						// just delimiters
						break;
					case '(':
						// then we're looking for the matching ')'
						startPos		= endPos;
						if(++endPos >= argumentLine.Length)
							throw new Exception("Malformed Imap argument line");
						if(argumentLine[endPos] == ')')
						{
							// empty list
							argumentList.Add("()");
							endPos++;
						}
						else
						{
							// The character after '(' is already read, so a list that opens with
							// a list, as in "((A) B)", counts it here.
							parenthesis	= argumentLine[endPos] == '(' ? 2 : 1;
							// Counts nested parentheses so "(A (B C))" is returned as one
							// argument; quotes inside the list are not treated specially.
							while(parenthesis > 0 && ++endPos < argumentLine.Length)
							{
								switch(argumentLine[endPos])
								{
									case ')':
										parenthesis --;
										break;
									case '(':
										parenthesis ++;
										break;
								}
							}
							if(endPos >= argumentLine.Length)
								throw new Exception("Malformed Imap argument line");
							if(endPos + 1 < argumentLine.Length && argumentLine[endPos + 1] != ' ')
								throw new Exception("Malformed Imap argument line");
							argumentList.Add(argumentLine.Substring(startPos, endPos + 1 - startPos));
						}
						break;
					default:
						// then we're looking for the first space to end the argument
						startPos	= endPos;
						while(++endPos < argumentLine.Length)
						{
							if(argumentLine[endPos] == ' ') break;
							// Spaces inside square brackets do not end an atom, so
							// BODY[HEADER.FIELDS (FROM TO)] stays one argument.
							if(argumentLine[endPos] == '[')
							{
								endPos	= ImapHelper.GetSquareBracketEndIndex(argumentLine, endPos);
								if(endPos == -1)
									throw new Exception("Mailformed Imap argument line");
							}
						}
						
						// When the loop stops on a space, endPos points at it and the outer loop's
						// increment skips it.
						argumentList.Add(argumentLine.Substring(startPos, endPos - startPos));
						break;
				}
			}
			
			return (string[])argumentList.ToArray(typeof(string));
		}
		
		/// <summary>
		/// Parses out an imap fetch argument into separate items.  Note that this does not
		/// parse the actual fetch item argument, just separates the items within the argument.
		/// </summary>
		/// <param name="fetchItemArg">The fetch item argument.</param>
		/// <returns>The fetch items in the argument</returns>
		/// <example>
		/// (ENVELOPE FLAGS RFC822.SIZE)
		/// </example>
		public static string[] ParseFetchItems(string fetchItemArg)
		{
			ArrayList	fetchItems	= new ArrayList();
			fetchItemArg			= fetchItemArg.Trim();
			if(fetchItemArg.StartsWith("("))
				fetchItemArg	= fetchItemArg.Substring(1);
			if(fetchItemArg.EndsWith(")"))
				fetchItemArg	= fetchItemArg.Substring(0, fetchItemArg.Length - 1);
			// ALL, FAST and FULL are macros and are matched only when they make up the whole
			// argument.
			fetchItemArg		= fetchItemArg.ToUpper().Trim();
			if(fetchItemArg == "ALL")
			{
				return new string[] {"FLAGS", "INTERNALDATE", "RFC822.SIZE", "ENVELOPE"};
			}
			else if(fetchItemArg == "FAST")
			{
				return new string[] {"FLAGS", "INTERNALDATE", "RFC822.SIZE"};
			}
			else if(fetchItemArg == "FULL")
			{
				return new string[] {"FLAGS", "INTERNALDATE", "RFC822.SIZE", "ENVELOPE", "BODY"};
			}
			else
			{
				try
				{
					// Items are matched by prefix, so BODYSTRUCTURE must be checked before BODY.
					// Any unknown item makes the whole result null instead of a partial list.
					while(fetchItemArg.Length > 0)
					{
						if(fetchItemArg.StartsWith("ENVELOPE"))
						{
							fetchItems.Add("ENVELOPE");
							fetchItemArg	= fetchItemArg.Substring(8).Trim();
						}
						else if(fetchItemArg.StartsWith("FLAGS"))
						{
							fetchItems.Add("FLAGS");
							fetchItemArg	= fetchItemArg.Substring(5).Trim();
						}
						else if(fetchItemArg.StartsWith("INTERNALDATE"))
						{
							fetchItems.Add("INTERNALDATE");
							fetchItemArg	= fetchItemArg.Substring(12).Trim();
						}
						else if(fetchItemArg.StartsWith("RFC822"))
							fetchItems.Add(GrabRFC822(ref fetchItemArg));
						else if(fetchItemArg.StartsWith("BODYSTRUCTURE"))
						{
							fetchItems.Add("BODYSTRUCTURE");
							fetchItemArg	= fetchItemArg.Substring(13).Trim();
						}
						else if(fetchItemArg.StartsWith("BODY"))
							fetchItems.Add(GrabBody(ref fetchItemArg));
						else if(fetchItemArg.StartsWith("UID"))
						{
							fetchItems.Add("UID");
							fetchItemArg	= fetchItemArg.Substring(3).Trim();
						}
						else 
							throw new Exception("Invalid fetch argument");
					}
				}
				catch
				{
					return null;
				}
				
				return (string[])fetchItems.ToArray(typeof(string));
			}
		}

		// RFC822[.HEADER]
		private static string GrabRFC822(ref string fetchItemArg)
		{
			// Only reached from ParseFetchItems after its own prefix check.
			if(!fetchItemArg.StartsWith("RFC822"))
				throw new Exception("I wrote bad code");
			
			string	fetchItem	= "";
			// Each length is the exact size of the matched keyword; 6 is bare RFC822, 11 covers
			// the .PEEK, .SIZE and .TEXT forms, 13 is .HEADER.
			int itemLength	= 6;
			if(fetchItemArg.StartsWith("RFC822.PEEK"))
				itemLength	= 11;
			else if(fetchItemArg.StartsWith("RFC822.HEADER"))
				itemLength	= 13;
			else if(fetchItemArg.StartsWith("RFC822.SIZE"))
				itemLength	= 11;
			else if(fetchItemArg.StartsWith("RFC822.TEXT"))
				itemLength	= 11;

			fetchItem		= fetchItemArg.Substring(0, itemLength);
			fetchItemArg	= fetchItemArg.Substring(itemLength).Trim();
			return fetchItem;
		}
		
		// rfc822        = "RFC822" 
		//				[".HEADER" / ".SIZE" / ".TEXT"]
		// body          = "BODY" 
		//				["STRUCTURE"]/[".PEEK"]...
		//				["[" section "]"]
		//				["<" number "." nz-number ">"]
		private static string GrabBody(ref string fetchItemArg)
		{
			if(!fetchItemArg.StartsWith("BODY"))
				throw new Exception("Invalid fetch argument");

			// 4 is the length of "BODY" and 9 of "BODY.PEEK"; pos ends just after the last
			// character of the item.
			int pos	= 4;
			if(fetchItemArg.StartsWith("BODY.PEEK"))
				pos	= 9;
			// get the section number, if there is one.
			if(fetchItemArg.Length > pos && fetchItemArg[pos] == '[')
			{
				while(true)
				{
					if(++pos >= fetchItemArg.Length)
						throw new Exception("Invalid fetch argument");
					if(fetchItemArg[pos] == ']')
					{
						pos ++;
						break;
					}
				}
			}
			else if(pos == 9)
				// '.PEEK' must be followed by a '['
				throw new Exception("Invalid fetch argument");
			
			// get the 'start-octet', if there is one.
			if(fetchItemArg.Length > pos && fetchItemArg[pos] == '<')
			{
				while(true)
				{
					if(++pos >= fetchItemArg.Length)
						throw new Exception("Invalid fetch argument");
					if(fetchItemArg[pos] == '>')
					{
						pos ++;
						break;
					}
				}
			}
			

			// Returns the item with its section and range intact and advances fetchItemArg past
			// it.
			string fetchItem	= fetchItemArg.Substring(0, pos);
			fetchItemArg	= fetchItemArg.Substring(pos).Trim();

			return fetchItem;
		}
	}
}
