/*
 * Renders a server-side select element whose options come from DropDownListItem children. It also
 * hands each item's HTML to a client-side DropDownList script that is created on document ready.
 * The selected value is kept in view state and falls back to the first item's value. It is updated
 * from the form field posted under UniqueID, and the page's post-back data cycle calls
 * LoadPostData and then, on a change, RaisePostDataChangedEvent to raise SelectedValueChanged.
 * ClientID gains a suffix only while attributes are written, so the select element's id matches
 * the selectId passed to the script.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Valbeto.Glow
{
	/// <summary>
	/// ParseChildren(false) makes markup children arrive as controls through AddParsedSubObject
	/// instead of being read as properties.
	/// </summary>
	[
	ParseChildren(false)
	]
	public class DropDownList : WebControl, IPostBackDataHandler
	{
		public DropDownList() : base(HtmlTextWriterTag.Select)
		{

		}

		/// <summary>
		/// Items is the Controls collection itself, so it can hold other controls; the loops below
		/// skip anything that is not a DropDownListItem.
		/// </summary>
		public ControlCollection Items
		{
			get
			{
				return Controls;
			}
		}

		public override string ClientID
		{
			get
			{
				// For example, a base id of "ddl1" is written on the select element as
				// "ddl1-select", the same value the startup script receives as selectId.
				if (IsRenderingAttributes)
				{
					return base.ClientID + "-select";
				}

				return base.ClientID;
			}
		}

		internal static readonly object SelectedValueChangedKey = new object();

		public virtual bool ShowHtmlWhenSelected
		{
			get
			{
				return (ViewState["ShowHtmlWhenSelected"] == null) ? true : (bool)ViewState["ShowHtmlWhenSelected"];
			}
			set
			{
				ViewState["ShowHtmlWhenSelected"] = value;
			}
		}

		public virtual int SelectListWidth
		{
			get
			{
				return (ViewState["SelectListWidth"] == null) ? 0 : (int)ViewState["SelectListWidth"];
			}
			set
			{
				// Negative sizes are clamped to 0, which is also the value returned when nothing
				// has been set.
				ViewState["SelectListWidth"] = value < 0 ? 0 : value;
			}
		}

		public virtual int SelectListHeight
		{
			get
			{
				return (ViewState["SelectListHeight"] == null) ? 0 : (int)ViewState["SelectListHeight"];
			}
			set
			{
				ViewState["SelectListHeight"] = value < 0 ? 0 : value;
			}
		}

		public virtual string SelectedValue
		{
			get
			{
				// With no stored value, the first DropDownListItem's Value is used, or an empty
				// string when there are no items.
				return (ViewState["SelectedValue"] == null) ? GetDefaultValue() : (string)ViewState["SelectedValue"];
			}
			set
			{
				ViewState["SelectedValue"] = value;
			}
		}

		public string OnChangeClientFunction
		{
			get
			{
				return WebControlUtils.GetStringFromViewState(ViewState, "OnChangeClientFunction", string.Empty);
			}
			set
			{
				ViewState["OnChangeClientFunction"] = value;
			}
		}

		protected override void AddParsedSubObject(object obj)
		{
			// Literal text such as whitespace between item tags is dropped silently; any other
			// child type throws.
			if (obj is DropDownListItem)
			{
				base.AddParsedSubObject(obj);
			}
			else if (!(obj is LiteralControl))
			{
				throw new InvalidOperationException("DropDownList cannot have children of type '" + obj.GetType().FullName + "'. Only DropDownListItem controls are allowed");
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// An ID must exist before ClientID is read for the script key and the create call.
			EnsureID();

			Valbeto.Glow.ClientScripts.RegisterScriptsForDropDownList(this);

			// Builds a comma-separated list of quoted, JavaScript-encoded item HTML, so two items
			// give "a","b".
			StringBuilder flattenedItems = new StringBuilder();
			foreach (Control child in Controls)
			{
				if (child is DropDownListItem)
				{
					if (flattenedItems.Length > 0)
					{
						flattenedItems.Append(",");
					}
					flattenedItems.Append("\"");
					DropDownListItem item = child as DropDownListItem;
					flattenedItems.Append(WebControlUtils.EncodeForJavaScript(item.Html));
					flattenedItems.Append("\"");
				}
			}

			// Keying the script by ClientID gives each control its own create call, and the
			// lowercased bool becomes a JavaScript literal.
			Valbeto.Glow.ClientScripts.RegisterStartupScript(this, typeof(DropDownList), ClientID, String.Format(
				@"jQuery(document).ready(function() {{ if (typeof(DropDownList) != 'undefined') {{ DropDownList.create({{ id:'{0}', selectId:'{1}', showHtmlWhenSelected:{2}, items: [ {3} ], selectListWidth:'{4}', selectListHeight:'{5}' }}); }} }} );",
				ClientID,
				ClientID + "-select",
				ShowHtmlWhenSelected.ToString().ToLower(),
				flattenedItems.ToString(),
				SelectListWidth.ToString(),
				SelectListHeight.ToString()
				), false);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			// The flag is set only around the base call, so just the id attribute gets the
			// suffixed ClientID.
			IsRenderingAttributes = true;
			base.AddAttributesToRender(writer);
			IsRenderingAttributes = false;

			if (!string.IsNullOrEmpty(OnChangeClientFunction))
			{
				writer.AddAttribute("onchange", OnChangeClientFunction + "(this.value); return false;");
			}
			
			// The name is UniqueID, so the posted value arrives under the key that LoadPostData
			// reads.
			writer.AddAttribute("name", this.UniqueID);
		}

		public event EventHandler SelectedValueChanged
		{
			add
			{
				Events.AddHandler(SelectedValueChangedKey, value);
			}
			remove
			{
				Events.RemoveHandler(SelectedValueChangedKey, value);
			}
		}

		protected virtual void OnSelectedValueChanged(EventArgs e)
		{
			EventHandler eventHandler = Events[SelectedValueChangedKey] as EventHandler;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			// Returning true only on a difference is what makes the page later call
			// RaisePostDataChangedEvent. A missing key stores null, and the getter then falls back
			// to the default item.
			string oldValue = SelectedValue;
			string newValue = postCollection[postDataKey];
			
			if (newValue != oldValue)
			{
				SelectedValue = newValue;
				return true;
			}
			else
			{
				SelectedValue = newValue;
				return false;
			}
		}

		public void RaisePostDataChangedEvent()
		{
			OnSelectedValueChanged(EventArgs.Empty);
		}

		protected virtual string GetDefaultValue()
		{
			foreach (Control child in Controls)
			{
				if (child is DropDownListItem)
				{
					return ((DropDownListItem)child).Value;
				}
			}
			return String.Empty;
		}

		internal bool IsRenderingAttributes;
	}
}
