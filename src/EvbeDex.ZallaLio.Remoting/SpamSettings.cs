/*
 * Serializable spam settings and content filter rules. SpamSettingsData holds global check
 * settings and a list of SpamIp4rLookupData entries, SpamCheckData names a weighted check, and
 * ContentFilterRule describes one rule: a field, a match type, a search string and an action with
 * an optional argument. Rules round-trip through GetHash and FromHash as six pipe-separated parts,
 * with FromHash parsing the names back through SetField, SetType and SetAction, and ToString
 * renders a readable sentence through GetFriendlyString.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Summary description for SpamSettingsData.
	/// </summary>
	[Serializable]
	public class SpamSettingsData
	{
		public int					timeOut					= 2;
		public bool					reverseDnsEnabled		= true;
		public bool					verifySenderEnabled		= true;
		/// <summary>
		/// Starts as an empty array rather than null.
		/// </summary>
		public SpamIp4rLookupData[] ip4rLookups				= new SpamIp4rLookupData[0];
		public bool					skipIntraDomainSpamCheck	= true;


		public SpamSettingsData()
		{ }
	}

	[Serializable]
	public class SpamIp4rLookupData
	{
		protected string _name = "";
		protected string _description = "";
		protected string _domainLookup = "";

		public string name
		{ get { return _name; } set { _name = value; } }

		public string description
		{ get { return _description; } set { _description = value; } }

		public string domainLookup
		{ get { return _domainLookup; } set { _domainLookup = value; } }


		public SpamIp4rLookupData()
		{ }

		public SpamIp4rLookupData(string name, string description, string domainLookup)
		{
			this.name = name; this.description = description; this.domainLookup = domainLookup;
		}
	}

	[Serializable]
	public class SpamCheckData
	{
		protected string	name			= "";
		protected string	description		= "";
		protected int		weight			= 0;

		public string Name
		{ get { return name;} set{ name = value;} }

		public string Description
		{ get { return description;} set{ description = value;} }

		public int Weight
		{ get { return weight;} set{ weight = value;} }

		public SpamCheckData()
		{ }

		public SpamCheckData(string name, int weight)
		{
			this.name = name; description = ""; this.weight = weight;
		}

		public SpamCheckData(string name, string description, int weight)
		{
			this.name = name; this.description = description; this.weight = weight;
		}

		public override string ToString()
		{
			// E.g. name "rdns" with weight 3 reads "rdns [Weight=3]".
			return string.Format("{0} [Weight={1}]", this.Name, this.Weight);
		}
	}


	/// <summary>
	/// Summary description for ContentFilterRule.
	/// </summary>
	[Serializable]
	public class ContentFilterRule
	{
		public enum ContentFilterField{Subject, FromAddress, BodyText, ToAddress, Sender, HeaderText, SendingServerIP, SpamWeight}
		public enum ContentFilterType{Equals, DoesntEqual, BeginsWith, EndsWith, Contains, DoesntContain}
		public enum ContentFilterAction{DeleteMessage, ForwardMessage, BounceMessageToSender, MoveToFolder}

		public ContentFilterRule()
		{ }

		public string GetHash()
		{
			string result;

			// SearchString and ActionArgument are URL-encoded so a '|' inside them becomes %7C and
			// the split in FromHash still yields six parts; the argument is written only for
			// MoveToFolder and ForwardMessage, otherwise the fifth part is empty.
			result =	System.Web.HttpUtility.UrlEncode(SearchString) + "|"
				+		Field.ToString() + "|"
				+		Type.ToString() + "|"
				+		Action.ToString() + "|"
				+		((Action==ContentFilterAction.MoveToFolder || Action==ContentFilterAction.ForwardMessage) ? System.Web.HttpUtility.UrlEncode(this.ActionArgument) : "") + "|"
				+		this.SpamWeight.ToString();

			return result;
		}

		public static ContentFilterRule FromHash(string hash)
		{
			string[]				hashSplit	= hash.Split('|');
			ContentFilterRule		result;

			// Exactly six parts are required; any other count throws.
			if(hashSplit.Length != 6)
				throw new Exception("Invalid ContentFilterRule Hash: '" + hash + "'");

			result = new ContentFilterRule();

			result.SearchString		= System.Web.HttpUtility.UrlDecode(hashSplit[0]);

			// The enum names written by GetHash are read back by substring matching, so the order
			// of the checks in each setter decides the result.
			result.SetField(hashSplit[1]);
			result.SetType(hashSplit[2]);
			result.SetAction(hashSplit[3]);
			result.ActionArgument	= System.Web.HttpUtility.UrlDecode(hashSplit[4]);
			result.SpamWeight		= Convert.ToInt32(hashSplit[5]);

			return result;
		}

		public override string ToString()
		{
			string result;

			if(Field == ContentFilterField.SpamWeight)
				result = "If spam weight is greater than or equal to " + SpamWeight + " then " + GetFriendlyString(Action.ToString(), true);
			else
				result = "If " + GetFriendlyString(Field.ToString(), true) + " " + GetFriendlyString(Type.ToString(), true) + " \"" + this.SearchString + "\" then " + GetFriendlyString(Action.ToString(), true);

			return result;
		}

		protected string GetFriendlyString(string s, bool ToLower)
		{
			string	result		= s.ToLower();
			bool	addExtra	= false;

			// DoesntContain is handled before the word splitting, which would otherwise give
			// "Doesnt Contain" without the apostrophe.
			if(result.IndexOf("doesnt") > -1 && result.IndexOf("contain") > -1)
			{
				result = "Doesn't Contain";

				if(ToLower)
					result = result.ToLower();

				return result;
			}

			System.Text.StringBuilder	sb = new System.Text.StringBuilder(s.Length * 2);
			foreach(char c in s)
			{
				// Inserts a space before each capital after the first, so "BounceMessageToSender"
				// becomes "Bounce Message To Sender".
				if(char.IsUpper(c) && sb.Length > 0)
					sb.Append(' ');

				sb.Append(c);
			}

			if(sb.ToString().ToLower().EndsWith("to folder"))
			{
				// Drops the six characters of "Folder", turning "Move To Folder" into "Move To "
				// ready for the argument.
				sb.Length -= 6;
				addExtra = true;
			}
			else if(sb.ToString().ToLower().EndsWith("forward message"))
			{
				sb.Append(" to ");
				addExtra = true;
			}

			result = sb.ToString();

			// Lowercasing happens before the argument is appended, so the argument keeps its own
			// case.
			if(ToLower)
				result = result.ToLower();

			if(addExtra)
				result = result + this.ActionArgument;

			return result;
		}

		public void SetField(string val)
		{
			string compare = val.ToLower().Replace(" ", "");

			if(compare.IndexOf("subject") > -1)
				this.Field = ContentFilterField.Subject;
			else if(compare.IndexOf("fromaddress") > -1)
				this.Field = ContentFilterField.FromAddress;
			else if(compare.IndexOf("body") > -1)
				this.Field = ContentFilterField.BodyText;
			else if(compare.IndexOf("toaddress") > -1)
				this.Field = ContentFilterField.ToAddress;
			else if(compare.IndexOf("sender") > -1)
				this.Field = ContentFilterField.Sender;
			else if(compare.IndexOf("header") > -1)
				this.Field = ContentFilterField.HeaderText;
			else if(compare.IndexOf("sending") > -1 && compare.IndexOf("server") > -1)
				this.Field = ContentFilterField.SendingServerIP;
			else if(compare.IndexOf("spam") > -1)
				this.Field = ContentFilterField.SpamWeight;
			else
				throw new Exception("Invalid Content Filter Field: '" + val + "'");
		}

		public void SetType(string val)
		{
			string compare = val.ToLower().Replace(" ", "");

			// "equals" cannot match DoesntEqual, whose text has no final s, so the two are told
			// apart.
			if(compare.IndexOf("equals") > -1)
				this.Type = ContentFilterType.Equals;
			else if(compare.IndexOf("doesntequal") > -1)
				this.Type = ContentFilterType.DoesntEqual;
			else if(compare.IndexOf("begin") > -1)
				this.Type = ContentFilterType.BeginsWith;
			else if(compare.IndexOf("end") > -1)
				this.Type = ContentFilterType.EndsWith;
			else if(compare.IndexOf("doesntcontain") > -1)
				this.Type = ContentFilterType.DoesntContain;
			else if(compare.IndexOf("contain") > -1)
				this.Type = ContentFilterType.Contains;
			else
				throw new Exception("Invalid Content Filter Field: '" + val + "'");
		}

		public void SetAction(string val)
		{
			string compare = val.ToLower().Replace(" ", "");

			if(compare.IndexOf("delete") > -1)
				this.Action = ContentFilterAction.DeleteMessage;
			else if(compare.IndexOf("forward") > -1)
				this.Action = ContentFilterAction.ForwardMessage;
			else if(compare.IndexOf("bounce") > -1)
				this.Action = ContentFilterAction.BounceMessageToSender;
			else if(compare.IndexOf("move") > -1)
				this.Action = ContentFilterAction.MoveToFolder;
			else
				throw new Exception("Invalid Content Filter Field: '" + val + "'");
		}

		/// <summary>
		/// Field, Type and Action have no initializer, so they start at the first member of each
		/// enum: Subject, Equals and DeleteMessage.
		/// </summary>
		public ContentFilterField	Field;
		public ContentFilterType	Type;
		public ContentFilterAction	Action;
		public string				SearchString	= "";
		public string				ActionArgument	= "";
		/// <summary>
		/// Defaults to -1 until set or read back from a hash.
		/// </summary>
		public int					SpamWeight		= -1;
	}
}
