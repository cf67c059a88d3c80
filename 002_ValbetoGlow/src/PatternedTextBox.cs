using System;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;

namespace Valbeto.Glow
{
	/// <summary>
	/// A text box that takes only text fitting its Pattern: "&lt;m-n&gt;" is a whole number from m to
	/// n, "&lt;a,b,...&gt;" one of the listed words, and any other character stands for itself. Posted
	/// text that doesn't fit is not taken: the box keeps its text and TextChanged isn't raised.
	/// </summary>
	public class PatternedTextBox : TextBox
	{
		private static readonly Regex PartRegex = new Regex(@"<(?:(?<min>-?\d+)-(?<max>-?\d+)|(?<words>[^>]*))>", RegexOptions.Compiled);

		public string Pattern
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "Pattern", string.Empty); }
			set { ViewState["Pattern"] = value; }
		}

		public bool AllowBlankValues
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "AllowBlankValues", false); }
			set { ViewState["AllowBlankValues"] = value; }
		}

		public bool IsBlank
		{
			get { return Text.Trim().Length == 0; }
		}

		protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null || !Fits(posted.Trim()))
				return false;

			return base.LoadPostData(postDataKey, postCollection);
		}

		/// <summary>
		/// Whether the text fits the pattern, or is blank and blanks are allowed.
		/// </summary>
		internal bool Fits(string text)
		{
			if (text.Length == 0)
				return AllowBlankValues;

			MatchCollection parts = PartRegex.Matches(Pattern);
			StringBuilder expression = new StringBuilder("^");
			int index = 0;
			foreach (Match part in parts)
			{
				expression.Append(Regex.Escape(Pattern.Substring(index, part.Index - index)));
				if (part.Groups["words"].Success)
				{
					string[] words = part.Groups["words"].Value.Split(',');
					for (int i = 0; i < words.Length; i++)
						words[i] = Regex.Escape(words[i].Trim());
					expression.Append("(" + string.Join("|", words) + ")");
				}
				else
					expression.Append(@"(?<n" + part.Index + @">-?\d+)");
				index = part.Index + part.Length;
			}
			expression.Append(Regex.Escape(Pattern.Substring(index))).Append("$");

			Match match = Regex.Match(text, expression.ToString());
			if (!match.Success)
				return false;

			foreach (Match part in parts)
			{
				if (part.Groups["words"].Success)
					continue;
				long number;
				if (!long.TryParse(match.Groups["n" + part.Index].Value, out number) || number < long.Parse(part.Groups["min"].Value) || number > long.Parse(part.Groups["max"].Value))
					return false;
			}
			return true;
		}
	}
}
