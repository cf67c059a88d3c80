/*
 * A server control that shows static content and links it, by ID within its naming container, to
 * an InlineEditor control. Before rendering it registers client scripts and a startup script that
 * attaches the client-side panel object to the editor and passes in the window-fit flag and the
 * edit, save and close callbacks. Render writes a container element holding either the child
 * controls or Text, followed by a hidden input named after UniqueID. On postback, LoadPostData
 * reads that input and takes saved content back into Text. Text and child controls are kept apart:
 * setting Text clears the children, and parsing folds literal markup into Text until a non-literal
 * child arrives.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

#pragma warning disable 1591
namespace Valbeto.Glow
{
	public class InlineEditorPanel:
		Control,
		IPostBackDataHandler
	{
		/// <summary>
		/// Container tag, read through ContainerTagName so subclasses can override it.
		/// </summary>
		internal string WrapperTagName = "div";
		/// <summary>
		/// Holds the editor resolved from InlineEditorId; cleared when the ID changes so the next
		/// read looks it up again.
		/// </summary>
		internal InlineEditor CachedEditor;

		public InlineEditorPanel()
		{
		}

		public InlineEditorPanel(string wrapperTagName)
		{
			this.WrapperTagName = wrapperTagName;
		}

		protected virtual string ContainerTagName {
			get { return WrapperTagName; }
		}

		public string Text
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "Text", string.Empty); }
			set {
				// Render writes Text only when there are no child controls, so children are
				// dropped here to make the new Text show.
				if(HasControls())
					this.Controls.Clear();

				ViewState["Text"] = value;
			}
		}

		public string OnEditClientFunction
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "OnEditClientFunction", string.Empty); }
			set { ViewState["OnEditClientFunction"] = value; }
		}

		public string OnSaveClientFunction
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "OnSaveClientFunction", string.Empty); }
			set { ViewState["OnSaveClientFunction"] = value; }
		}

		public string OnCloseClientFunction
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "OnCloseClientFunction", string.Empty); }
			set { ViewState["OnCloseClientFunction"] = value; }
		}

		public bool FitEditorToWindow
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "FitEditorToWindow", false); }
			set { ViewState["FitEditorToWindow"] = value; }
		}

		public string InlineEditorId {
			get { return WebControlUtils.GetStringFromViewState(ViewState, "InlineEditorId", string.Empty); }
			set {
				// Only a changed ID clears the cache; assigning the same ID keeps the editor
				// already resolved.
				if(this.InlineEditorId != value) {
					ViewState["InlineEditorId"] = value;
					CachedEditor = null;
				}
			}
		}

		public InlineEditor InlineEditor {
			get {
				// Lookup is lazy, and it repeats on every read while nothing is found because a
				// null result leaves the cache empty; an empty ID returns null without searching.
				if(CachedEditor == null && this.InlineEditorId != string.Empty)
					CachedEditor = WebControlUtils.FindControl(this.NamingContainer, this.InlineEditorId) as InlineEditor;

				return CachedEditor;
			}
			set {
				if(value == null)
					throw new ArgumentNullException("Valbeto.Glow.Editor can not be set to null");

				CachedEditor = value;
				// The ID is stored as well, so after a view state round trip the editor can be
				// found again by ID.
				ViewState["InlineEditorId"] = value.ID;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if(this.InlineEditor == null)
				return; // Render reports the missing editor

			ClientScripts.RegisterScriptsForInlineEditor(this);
			// The key is ClientID, so there is one startup script per panel. An empty callback
			// becomes JavaScript undefined, and a non-empty one is inserted as written, so it must
			// be a valid script expression. FitEditorToWindow is written as "true" or "false".
			ClientScripts.RegisterStartupScript(
				this,
				typeof(InlineEditorPanel),
				this.ClientID,
				string.Format(@"Valbeto.Glow.init(function() {{ Valbeto.Glow.Instances.get('{0}').setInfo({3},{4},{5});Valbeto.Glow.Instances.get('{0}').setEditor(Valbeto.Glow.Instances.get('{1}'));Valbeto.Glow.Instances.get('{0}').sizeWithinWindow={2};}},['editorinmemory']); ",
				this.ClientID,
				WebControlUtils.EncodeForJavaScript(this.InlineEditor.ClientID),
				this.FitEditorToWindow.ToString().ToLower(),
				OnEditClientFunction == string.Empty ? "undefined" : OnEditClientFunction,
				OnSaveClientFunction == string.Empty ? "undefined" : OnSaveClientFunction,
				OnCloseClientFunction == string.Empty ? "undefined" : OnCloseClientFunction
				),
				false);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if(this.InlineEditor == null) {
				throw new InvalidOperationException("Valbeto.Glow.InlineEditorPanel can not render without an available Valbeto.Glow.InlineEditor");
			}

			writer.Write(@"<{0} id=""{1}"">",
				this.ContainerTagName,
				this.ClientID);

			if(this.HasControls())
				base.Render(writer);
			else
				writer.Write(this.Text);

			writer.Write(@"</{0}>",
				this.ContainerTagName);

			// Naming the input after UniqueID makes its posted value reach LoadPostData under
			// postDataKey.
			writer.Write(@"<input type=""hidden"" name=""{0}"" id=""__{1}"" />",
				this.UniqueID,
				this.ClientID);
		}

		protected override void AddParsedSubObject(object obj)
		{
			// Once any child exists, every later parsed object is added as a child.
			if(this.HasControls()) {
				base.AddParsedSubObject(obj);
				return;
			}

			if(obj is LiteralControl) {
				this.Text = ((LiteralControl)obj).Text;
				return;
			}

			// When a non-literal child arrives, existing Text is first moved into a LiteralControl
			// ahead of it to keep document order. For example, "Hello" followed by a Label gives
			// an empty Text and the children Literal("Hello") and Label.
			string existing = this.Text;
			if(existing.Length > 0) {
				this.Text = string.Empty;
				base.AddParsedSubObject(new LiteralControl(existing));
			}
			base.AddParsedSubObject(obj);
		}

		#region IPostBackDataHandler Members

		public void RaisePostDataChangedEvent()
		{
			//ignore
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string val = postCollection[postDataKey];
			// Only values starting with "saved|" update Text; the six-character prefix is skipped
			// before decoding, so "saved|a%20b" becomes "a b".
			if(val != null && val.StartsWith("saved|", StringComparison.Ordinal))
				this.Text = HttpUtility.UrlDecode(val.Substring(6));

			// Returning false means no post-data-changed event is raised.
			return false;
		}

		#endregion
	}
}
#pragma warning restore 1591
