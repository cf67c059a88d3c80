using System;
using System.Web;
using System.Web.UI;

namespace Valbeto.Glow
{
	/// <summary>
	/// An item of a <see cref="DropDownList" />: its HTML is shown in the client list, its Text
	/// and Value in the select it replaces.
	/// </summary>
	public class DropDownListItem : Control
	{
		public DropDownListItem()
		{
		}

		public DropDownListItem(string html, string text, string value)
		{
			Html = html;
			Text = text;
			Value = value;
		}

		public string Html
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "Html", string.Empty); }
			set { ViewState["Html"] = value; }
		}

		public string Text
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "Text", string.Empty); }
			set { ViewState["Text"] = value; }
		}

		public string Value
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "Value", string.Empty); }
			set { ViewState["Value"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Value);

			DropDownList owner = Parent as DropDownList;
			if (owner != null && owner.SelectedValue == Value)
				writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");

			writer.RenderBeginTag(HtmlTextWriterTag.Option);
			HttpUtility.HtmlEncode(Text, writer);
			writer.RenderEndTag();
		}
	}
}
