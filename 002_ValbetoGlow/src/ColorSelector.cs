using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Web.UI.WebControls;

namespace Valbeto.Glow
{
	/// <summary>
	/// A text box holding a colour in HTML form, such as "#FF0000" or "Red".
	/// </summary>
	public class ColorSelector : TextBox
	{
		private static readonly object EventColorChanged = new object();

		/// <summary>
		/// Gets or sets the colour; Color.Empty when the box is blank.
		/// </summary>
		public Color Color
		{
			get { return ParseColor(Text); }
			set { Text = value == Color.Empty ? string.Empty : ColorTranslator.ToHtml(value); }
		}

		public event EventHandler ColorChanged
		{
			add { Events.AddHandler(EventColorChanged, value); }
			remove { Events.RemoveHandler(EventColorChanged, value); }
		}

		protected virtual void OnColorChanged(EventArgs e)
		{
			EventHandler handler = Events[EventColorChanged] as EventHandler;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Text that is not a colour is not taken; the change is raised only when the colour
		/// differs.
		/// </summary>
		protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null)
				return false;

			Color oldColor = Color;
			if (posted.Trim().Length > 0 && ParseColor(posted) == Color.Empty)
				return false;

			base.LoadPostData(postDataKey, postCollection);
			return ParseColor(Text) != oldColor;
		}

		protected override void RaisePostDataChangedEvent()
		{
			base.RaisePostDataChangedEvent();
			OnColorChanged(EventArgs.Empty);
		}

		private static Color ParseColor(string text)
		{
			if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
				return Color.Empty;
			try
			{
				return ColorTranslator.FromHtml(text.Trim());
			}
			catch (Exception)
			{
				return Color.Empty;
			}
		}
	}
}
