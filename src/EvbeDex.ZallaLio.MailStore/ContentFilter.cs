/*
 * Filters are built from either name strings or enum values, and each holds a field, a comparison
 * type, a search string or threshold, and an action. GetContentFilterAction walks a filter array
 * against one parsed message plus a spam weight supplied by the caller. It returns the action of
 * the first filter that matches, or a fresh None action with bypassInbox false when none does.
 * Spam-weight filters compare numbers, body filters ask the message reader, and every other field
 * gets its text from GetFilterText and is compared as a string. Filters are only read there, and
 * nothing is kept between calls.
 */
using System;
using EvbeDex.ZallaLio.Mime;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// What a matching filter does to a message. bypassInbox tells whether the message skips normal
    /// inbox delivery, and target is the folder or address the action uses.
    /// </summary>
    [Serializable]
    public class ContentFilterAction
    {
        public bool                     bypassInbox = false;
        public ContentFilterActionType  type = ContentFilterActionType.None;
        /// <summary>
        /// Stays empty when the two-argument constructor is used.
        /// </summary>
        public String                   target = "";

        public ContentFilterAction(bool bypassInbox, ContentFilterActionType type)
        {
            this.bypassInbox = bypassInbox;
            this.type = type;
        }
        public ContentFilterAction(bool bypassInbox, ContentFilterActionType type, String target)
        {
            this.bypassInbox = bypassInbox;
            this.type = type;
            this.target = target;
        }

        public override String ToString()
        {
            // Only the action type name is returned; bypassInbox and target do not appear.
            return type.ToString();
        }
    }

    public class ContentFilter
    {
        public ContentFilterFieldType   field;
        public ContentFilterType        type;
        public ContentFilterAction      action;
        public String                   searchString = "";
        /// <summary>
        /// Read only by spam-weight filters, which ignore searchString; other fields ignore the
        /// threshold.
        /// </summary>
        public int                      threshold = 0;

        /// <summary>
        /// Parses the names case-insensitively. Unknown field, type or action names throw.
        /// </summary>
        public ContentFilter(String searchString, int threshold, String field, String type, String action, String target)
        {
            this.searchString   = searchString;
            this.threshold      = threshold;

            // Each parser calls ToUpper on its argument before switching, so a null name fails
            // there rather than at the throw.
            this.field          = GetField(field);
            this.type           = GetContentType(type);
            this.action         = GetAction(action, target);
        }
        /// <summary>
        /// The action still goes through the name-based GetAction, so action types outside its four
        /// names throw, None included.
        /// </summary>
        public ContentFilter(String searchString, int threshold, ContentFilterFieldType field, ContentFilterType type, ContentFilterActionType action, String target)
        {
            this.searchString   = searchString;
            this.threshold      = threshold;
            
            this.field          = field;
            this.type           = type;
            this.action         = GetAction(action, target);
        }

        private ContentFilterFieldType GetField(String field)
        {
            switch(field.ToUpper())
            {
                case "BODYTEXT" :
                    return ContentFilterFieldType.BodyText;
                case "FROMADDRESS" :
                    return ContentFilterFieldType.FromAddress;
                case "HEADERTEXT" :
                    return ContentFilterFieldType.HeaderText;
                case "SENDER" :
                    return ContentFilterFieldType.Sender;
                case "SENDINGSERVERIP" :
                    return ContentFilterFieldType.SendingServerIP;
                case "SPAMWEIGHT" :
                    return ContentFilterFieldType.SpamWeight;
                case "SUBJECT" :
                    return ContentFilterFieldType.Subject;
                case "TOADDRESS" :
                    return ContentFilterFieldType.ToAddress;
            }

            // Any name not listed falls through the switch to this generic exception, so a typo in
            // stored settings stops construction.
            throw new Exception("Bad arguments");
        }
        private ContentFilterType GetContentType(String type)
        {
            switch(type.ToUpper())
            {
                case "BEGINSWITH":
                    return ContentFilterType.BeginsWith;
                case "CONTAINS":
                    return ContentFilterType.Contains;
                case "DOESNTEQUAL":
                    return ContentFilterType.DoesntEqual;
                case "ENDSWITH":
                    return ContentFilterType.EndsWith;
                case "EQUALS":
                    return ContentFilterType.Equals;
                case "DOESNTCONTAIN":
                    return ContentFilterType.DoesntContain;
            }

            throw new Exception("Bad arguments");
        }
        private ContentFilterAction GetAction(String action, String target)
        {
            // Three of the four actions set bypassInbox to true.
            switch(action.ToUpper())
            {
                case "BOUNCEMESSAGETOSENDER":
                    return new ContentFilterAction(true, ContentFilterActionType.BounceMessageToSender, target);
                case "DELETEMESSAGE":
                    return new ContentFilterAction(true, ContentFilterActionType.DeleteMessage, target);
                case "FORWARDMESSAGE":
                    // Forwarding is the only action that still delivers to the inbox.
                    return new ContentFilterAction(false, ContentFilterActionType.ForwardMessage, target);
                case "MOVETOFOLDER":
                    return new ContentFilterAction(true, ContentFilterActionType.MoveToFolder, target);
            }

            throw new Exception("Bad arguments");
        }
        private ContentFilterAction GetAction(ContentFilterActionType actionType, String target)
        {
            // The enum goes through its name, for example ForwardMessage becomes "ForwardMessage"
            // and then "FORWARDMESSAGE", which hits the matching case.
            return GetAction(actionType.ToString(), target);
        }

        // Static Functions
        public static ContentFilterAction GetContentFilterAction(MimeReader message, ContentFilter[] filters, int spamWeight)
        {
            // matched can only be true just before a return. Each filter that reaches the switch
            // therefore starts with it false, and a type outside the six cases never matches.
            String fieldText = "";
            String search;
            bool matched = false;

            // Filters are tried in array order and the first match wins, so earlier filters take
            // priority over later ones. An empty array gives the None action.
            foreach (ContentFilter filter in filters)
            {
                // Spam-weight filters ignore the search text and match when the weight is at least
                // the threshold.
                if(filter.field == ContentFilterFieldType.SpamWeight)
                {
                    if(spamWeight >= filter.threshold)
                        return filter.action;
                }
                else if(filter.field == ContentFilterFieldType.BodyText)
                {
                    // Only DoesntContain is treated specially for body text; every other type,
                    // including BeginsWith and Equals, is handled as a plain contains test.
                    if(filter.type == ContentFilterType.DoesntContain)
                    {
                        if(!message.Contains(filter.searchString))
                            return filter.action;
                    }
                    else
                    {
                        // The search string is passed as given, not upper-cased, so any case
                        // handling for body text is left to the message reader.
                        if(message.Contains(filter.searchString))
                            return filter.action;
                    }
                }
                else
                {
                    // Other fields are compared upper-cased so the match ignores case. This relies
                    // on GetFilterText also returning upper-cased text.
                    search = filter.searchString.ToUpper();
                    // SpamWeight never reaches this call because that field is handled in the
                    // first branch.
                    fieldText = GetFilterText(filter.field, message);
                
                    switch (filter.type)
                    {
                        case ContentFilterType.BeginsWith :
                            matched = fieldText.StartsWith(search);
                            break;
                        case ContentFilterType.Contains :
                            // For example, search "SALE" against the subject "BIG SALE TODAY"
                            // finds index 4, so the filter matches.
                            matched = fieldText.IndexOf(search) != -1;
                            break;
                        case ContentFilterType.DoesntEqual :
                            matched = (fieldText != search);
                            break;
                        case ContentFilterType.DoesntContain :
                            // The negative types match whenever the text is absent, so they fire
                            // for most messages and only skip those that do carry the text.
                            matched = (fieldText.IndexOf(search) == -1);
                            break;
                        case ContentFilterType.EndsWith :
                            matched = fieldText.EndsWith(search);
                            break;
                        case ContentFilterType.Equals :
                            matched = (fieldText == search);
                            break;
                    }

                    if(matched)
                        return filter.action;
                }
            }

            // Returning an action rather than null lets callers read bypassInbox and type without
            // a null check; this result does not bypass the inbox.
            return new ContentFilterAction(false, ContentFilterActionType.None);
        }
        /// <summary>
        /// Returns the header text a filter compares against. An unrecognised field yields an empty
        /// string.
        /// </summary>
        private static String GetFilterText(ContentFilterFieldType field, MimeReader message)
        {
            switch(field)
            {
                case ContentFilterFieldType.FromAddress :
                    // Header values are upper-cased so they line up with the upper-cased search
                    // text.
                    return message.Header["from"].ToUpper();
                case ContentFilterFieldType.HeaderText :
                    return message.Header.ToString().ToUpper();
                case ContentFilterFieldType.Sender :
                    return message.Header.ReturnPath.ToUpper();
                case ContentFilterFieldType.SpamWeight :
                    // This value is not upper-cased, and the spam-weight branch of
                    // GetContentFilterAction never asks for it.
                    return message.Header["x-zallalio-spam"];
                case ContentFilterFieldType.Subject :
                    return message.Header["subject"].ToUpper();
                case ContentFilterFieldType.ToAddress :
                    return message.Header["to"].ToUpper();
                case ContentFilterFieldType.SendingServerIP :
                    // Returned as is, without ToUpper.
                    return message.Header.SendersIP;
                default :
                    return "";
            }
        }
    }
}
