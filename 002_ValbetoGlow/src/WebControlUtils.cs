using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace Valbeto.Glow
{
	/// <summary>
	/// Helpers shared by the Glow controls and the controls built on them.
	/// </summary>
	public static class WebControlUtils
	{
		private static readonly Regex HtmlTagRegex = new Regex("<[^>]*>", RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// Gets the string stored under the key, or the default when none is stored.
		/// </summary>
		public static string GetStringFromViewState(StateBag viewState, string key, string defaultValue)
		{
			object value = viewState[key];
			return value == null ? defaultValue : (string)value;
		}

		/// <summary>
		/// Gets the bool stored under the key, or the default when none is stored.
		/// </summary>
		public static bool GetBoolFromViewState(StateBag viewState, string key, bool defaultValue)
		{
			object value = viewState[key];
			return value == null ? defaultValue : (bool)value;
		}

		/// <summary>
		/// Makes the text safe inside a JavaScript string literal quoted with ' or ". Null gives "".
		/// </summary>
		public static string EncodeForJavaScript(string text)
		{
			if (string.IsNullOrEmpty(text))
				return string.Empty;

			StringBuilder encoded = new StringBuilder(text.Length + 16);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch (c)
				{
					case '\\':
						encoded.Append("\\\\");
						break;
					case '\'':
						encoded.Append("\\'");
						break;
					case '"':
						encoded.Append("\\\"");
						break;
					case '\r':
						encoded.Append("\\r");
						break;
					case '\n':
						encoded.Append("\\n");
						break;
					case '/':
						// "</" would end an enclosing script block.
						if (i > 0 && text[i - 1] == '<')
							encoded.Append("\\/");
						else
							encoded.Append(c);
						break;
					default:
						encoded.Append(c);
						break;
				}
			}
			return encoded.ToString();
		}

		/// <summary>
		/// Returns the text with its tags removed.
		/// </summary>
		public static string RemoveHtml(string html)
		{
			if (string.IsNullOrEmpty(html))
				return string.Empty;

			return HtmlTagRegex.Replace(html, string.Empty);
		}

		/// <summary>
		/// Finds the control with the given ID in the control's subtree, or null.
		/// </summary>
		public static Control FindControl(Control control, string id)
		{
			if (control == null || string.IsNullOrEmpty(id))
				return null;

			foreach (Control child in control.Controls)
			{
				if (child.ID == id)
					return child;

				Control found = FindControl(child, id);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
