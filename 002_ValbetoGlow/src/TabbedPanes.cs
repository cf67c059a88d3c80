/*
 * Lays out its child TabbedPane controls as a strip of tabs above a pane area and keeps the chosen
 * index in view state. Switching tabs happens in the browser: the registered script restyles the
 * tabs and panes and writes the index into a hidden field named after UniqueID, which LoadPostData
 * reads back on the next postback. The panes share one grid cell, so hidden panes that are only
 * invisible still hold the area at the tallest pane's height. With resizing on, hidden panes are
 * also removed from the layout.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;

namespace Valbeto.Glow
{
	/// <summary>
	/// Shows its <see cref="TabbedPane" />s under a strip of tabs, one pane at a time. Clicking a
	/// tab shows its pane; the choice posts back in a hidden field. Every pane stays in the form,
	/// so the inputs of hidden panes post back too.
	/// </summary>
	public class TabbedPanes : Control, INamingContainer, IPostBackDataHandler
	{
		/// <summary>
		/// The block carries its own style and script tags, so it is registered with addScriptTags
		/// false. Select sets each tab's class to its data-selected or data-normal value; Hover
		/// appends and removes the data-hover classes.
		/// </summary>
		private const string ClientScript = @"<style type=""text/css"">
.glow-tabs { list-style: none; margin: 0; padding: 0; border-bottom: 1px solid #999; }
.glow-tab { display: inline-block; margin: 0 2px -1px 0; padding: 3px 10px; border: 1px solid #999; background: #e4e4e4; cursor: pointer; }
.glow-tab-selected { background: #fff; border-bottom-color: #fff; }
.glow-panes { display: grid; padding: 8px; }
.glow-pane { grid-area: 1 / 1; }
</style>
<script type=""text/javascript"">
function Valbeto_Glow_TabbedPanes_Select(id, index, resize) {
	document.getElementById(id + '_selected').value = index;
	var tabs = document.getElementById(id + '_tabs').children;
	var panes = document.getElementById(id + '_panes').children;
	for (var i = 0; i < panes.length; i++) {
		panes[i].style.visibility = (i == index) ? '' : 'hidden';
		panes[i].style.display = (i == index || !resize) ? '' : 'none';
		tabs[i].className = tabs[i].getAttribute(i == index ? 'data-selected' : 'data-normal');
	}
}
function Valbeto_Glow_TabbedPanes_Hover(tab, over) {
	var hover = tab.getAttribute('data-hover');
	if (hover) tab.className = over ? tab.className + ' ' + hover : tab.className.replace(' ' + hover, '');
}
</script>";

		/// <summary>
		/// Every child must be a TabbedPane, since SelectedTab and Render cast each one.
		/// </summary>
		public ControlCollection Panes
		{
			get { return Controls; }
		}

		/// <summary>
		/// Gets or sets the tab whose pane is shown; the first pane's when none is set.
		/// </summary>
		public TabbedPaneTab SelectedTab
		{
			get
			{
				int index = SelectedIndex;
				return index < 0 ? null : ((TabbedPane)Panes[index]).Tab;
			}
			set
			{
				// Tabs are compared by reference: a tab that is not found leaves the selection
				// alone, and a tab shared by two panes selects the later one.
				for (int i = 0; i < Panes.Count; i++)
					if (((TabbedPane)Panes[i]).Tab == value)
						ViewState["SelectedIndex"] = i;
			}
		}

		internal int SelectedIndex
		{
			get
			{
				object index = ViewState["SelectedIndex"];
				if (Panes.Count == 0)
					return -1;
				// Example: with three panes, a stored 5 or nothing stored gives 0, and no panes
				// gives -1.
				return (index == null || (int)index >= Panes.Count) ? 0 : (int)index;
			}
		}

		/// <summary>
		/// Whether the pane area fits the pane shown; otherwise it keeps the height of the
		/// tallest pane.
		/// </summary>
		public bool EnableResizing
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "EnableResizing", true); }
			set { ViewState["EnableResizing"] = value; }
		}

		public string PanesCssClass
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "PanesCssClass", string.Empty); }
			set { ViewState["PanesCssClass"] = value; }
		}

		public string TabCssClasses
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "TabCssClasses", string.Empty); }
			set { ViewState["TabCssClasses"] = value; }
		}

		public string TabHoverCssClasses
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "TabHoverCssClasses", string.Empty); }
			set { ViewState["TabHoverCssClasses"] = value; }
		}

		public string TabSelectedCssClasses
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "TabSelectedCssClasses", string.Empty); }
			set { ViewState["TabSelectedCssClasses"] = value; }
		}

		public string TabSetCssClass
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "TabSetCssClass", string.Empty); }
			set { ViewState["TabSetCssClass"] = value; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// The fixed key makes the block appear once per page, however many TabbedPanes the
			// page holds.
			Page.ClientScript.RegisterClientScriptBlock(typeof(TabbedPanes), "TabbedPanes", ClientScript, false);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			int selected = SelectedIndex;
			// Lower-cased so that it reads as a JavaScript true or false literal in the onclick
			// calls.
			string resize = EnableResizing.ToString().ToLower();
			string normal = ("glow-tab " + TabCssClasses).Trim();
			// Example: TabCssClasses "a" and TabSelectedCssClasses "b" give "glow-tab a" and
			// "glow-tab a glow-tab-selected b"; with both empty, Trim drops the trailing space.
			string selectedClasses = (normal + " glow-tab-selected " + TabSelectedCssClasses).Trim();

			// Naming the hidden field with UniqueID is what makes the page hand its value to
			// LoadPostData.
			writer.Write(@"<div id=""{0}""><input type=""hidden"" name=""{1}"" id=""{0}_selected"" value=""{2}"" />", ClientID, UniqueID, selected);
			writer.Write(@"<ul id=""{0}_tabs"" class=""{1}"">", ClientID, HttpUtility.HtmlAttributeEncode(("glow-tabs " + TabSetCssClass).Trim()));
			for (int i = 0; i < Panes.Count; i++)
			{
				TabbedPaneTab tab = ((TabbedPane)Panes[i]).Tab;
				writer.Write(@"<li class=""{0}"" data-normal=""{1}"" data-selected=""{2}"" data-hover=""{3}"" onclick=""Valbeto_Glow_TabbedPanes_Select('{4}', {5}, {6})"" onmouseover=""Valbeto_Glow_TabbedPanes_Hover(this, true)"" onmouseout=""Valbeto_Glow_TabbedPanes_Hover(this, false)"">{7}</li>",
					HttpUtility.HtmlAttributeEncode(i == selected ? selectedClasses : normal),
					HttpUtility.HtmlAttributeEncode(normal),
					HttpUtility.HtmlAttributeEncode(selectedClasses),
					HttpUtility.HtmlAttributeEncode(TabHoverCssClasses),
					ClientID, i, resize,
					HttpUtility.HtmlEncode(tab == null ? string.Empty : tab.Text));
			}
			writer.Write(@"</ul><div id=""{0}_panes"" class=""{1}"">", ClientID, HttpUtility.HtmlAttributeEncode(("glow-panes " + PanesCssClass).Trim()));
			for (int i = 0; i < Panes.Count; i++)
			{
				writer.Write(@"<div class=""glow-pane"" style=""{0}"">", i == selected ? string.Empty : (EnableResizing ? "display:none;visibility:hidden" : "visibility:hidden"));
				Panes[i].RenderControl(writer);
				writer.Write("</div>");
			}
			writer.Write("</div></div>");
		}

		#region IPostBackDataHandler Members

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			int index;
			// Negative or non-numeric values are ignored, and a too-large index is stored but read
			// as 0. Returning false means RaisePostDataChangedEvent is not called, so a tab switch
			// raises no event.
			if (int.TryParse(postCollection[postDataKey], out index) && index >= 0)
				ViewState["SelectedIndex"] = index;
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		#endregion
	}

	/// <summary>
	/// One pane of a <see cref="TabbedPanes" />: its tab and its content.
	/// </summary>
	public class TabbedPane : Control
	{
		/// <summary>
		/// Held in a plain field, not in view state, so it must be set again on each request.
		/// </summary>
		private TabbedPaneTab _tab;

		public TabbedPaneTab Tab
		{
			get { return _tab; }
			set { _tab = value; }
		}

		public Control Content
		{
			// Content is the first child control, and setting it replaces all the children.
			get { return HasControls() ? Controls[0] : null; }
			set
			{
				Controls.Clear();
				Controls.Add(value);
			}
		}
	}

	/// <summary>
	/// The tab of a <see cref="TabbedPane" />.
	/// </summary>
	public class TabbedPaneTab
	{
		private string _text;

		public TabbedPaneTab(string text)
		{
			_text = text;
		}

		public string Text
		{
			get { return _text; }
		}
	}
}
