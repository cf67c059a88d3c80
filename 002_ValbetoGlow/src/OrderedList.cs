/*
 * Turns the child tags of its markup into Items and renders them as an ol whose id is the
 * ClientID, with each item as an li holding its HTML-encoded Text. An item's Value is kept in view
 * state but is not rendered.
 */
using System;
using System.Web.UI;

namespace Valbeto.Glow
{
	/// <summary>
	/// Renders its <see cref="OrderedListItem" />s as an HTML ordered list.
	/// </summary>
	[ParseChildren(false)]
	public class OrderedList : Control
	{
		internal OrderedListItemCollection ListItems;

		public OrderedList()
		{
			ListItems = new OrderedListItemCollection(this);
		}

		public OrderedListItemCollection Items
		{
			get { return ListItems; }
		}

		protected override void AddParsedSubObject(object obj)
		{
			// Literal text between the tags is dropped, and any other kind of child throws.
			if (obj is OrderedListItem)
				Items.Add((OrderedListItem)obj);
			else if (!(obj is LiteralControl))
				throw new InvalidOperationException("Valbeto.Glow.OrderedList cannot have children of type " + obj.GetType().FullName + ". Only OrderedListItem controls are allowed");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.RenderBeginTag(HtmlTextWriterTag.Ol);
			// Only the entries of Items are written, since Render does not call the base
			// rendering.
			foreach (OrderedListItem item in Items)
				item.RenderControl(writer);
			writer.RenderEndTag();
		}
	}

	/// <summary>
	/// One entry of an <see cref="OrderedList" />.
	/// </summary>
	public class OrderedListItem : Control
	{
		public string Value
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "Value", string.Empty); }
			set { ViewState["Value"] = value; }
		}

		public string Text
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "Text", string.Empty); }
			set { ViewState["Text"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Li);
			System.Web.HttpUtility.HtmlEncode(Text, writer);
			writer.RenderEndTag();
		}
	}
}
