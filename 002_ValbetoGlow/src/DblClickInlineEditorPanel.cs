using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Valbeto.Glow
{
	/// <summary>
	/// A control for creating inline editor interfaces around a control. 
	/// </summary>
	public class DblClickInlineEditorPanel : InlineEditorPanel
	{
		
		/// <summary>
		/// Constructs a new <see cref="DblClickInlineEditorPanel" />.
		/// </summary>
		/// <param name="wrapperTagName">Tag to render to wrap the control.  This may be any valid HTML tag (ex: div or span).</param>
		public DblClickInlineEditorPanel( string wrapperTagName ) : base( wrapperTagName ) { }

		/// <summary>
		/// Constructs a new <see cref="DblClickInlineEditorPanel" />.
		/// </summary>
		public DblClickInlineEditorPanel() { }

		/// <summary>
		/// Param passed over to server side
		/// </summary>
		public string Parameter
		{
			// The parameter is kept in view state, so it survives postbacks and is handed to the
			// client script as 'param'.
			get
			{
				return WebControlUtils.GetStringFromViewState( ViewState, "param", string.Empty );
			}
			set
			{
				ViewState["param"] = value;
			}
		}
		
		/// <summary>
		/// The name of a CSS class to assign to the outer HTML Tag.
		/// </summary>
		public string CssClass
		{
			get
			{
				return WebControlUtils.GetStringFromViewState( ViewState, "cssClass", string.Empty );
			}
			set
			{
				ViewState["cssClass"] = value;
			}
		}
		
		/// <summary>
		/// The name of a CSS class to append to the outer container when the user hovers over the control.
		/// </summary>
		public string HoverCssClass
		{
			get
			{
				return WebControlUtils.GetStringFromViewState( ViewState, "hoverCssClass", string.Empty );
			}
			set
			{
				ViewState["hoverCssClass"] = value;
			}
		}

		/// <summary>
		/// The name of a CSS class to assign to the outer object when the control is in edit mode.
		/// </summary>
		public string EditingCssClass
		{
			get
			{
				return WebControlUtils.GetStringFromViewState( ViewState, "editingCssClass", string.Empty );
			}
			set
			{
				ViewState["editingCssClass"] = value;
			}
		}
		
		/// <summary>
		/// The tool tip shown over the control.
		/// </summary>
		public string ToolTip
		{
			get
			{
				// Without a stored value the tooltip defaults to "double click to edit", while the
				// other string properties default to empty.
				return WebControlUtils.GetStringFromViewState( ViewState, "toolTip", "double click to edit" );
			}
			set
			{
				ViewState["toolTip"] = value;
			}
		}
		

		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );
			if( InlineEditor == null )
				return; // Render reports the missing editor

			ClientScripts.RegisterScriptsForInlineEditor( this );
			
			// The script key is ClientID, so each panel on the page registers its own startup
			// script once; the three client function names are emitted unquoted as JavaScript
			// expressions, and an empty one becomes null.
			ClientScripts.RegisterStartupScript( this, typeof( DblClickInlineEditorPanel ), ClientID, string.Format( @"new YAHOO.glow.DblClickInlineEditorPanel( '{0}', {{ 'cssClass': '{1}', 'hoverCssClass': '{2}', 'editingCssClass': '{3}', 'title': '{4}', 'editorId': '{5}', 'fitToWindow':{6}, 'onEditClientFunction':{7}, 'onSaveClientFunction':{8}, 'onCloseClientFunction':{9}, 'param':'{10}' }} );",
				ClientID,
				WebControlUtils.EncodeForJavaScript( CssClass ),
				WebControlUtils.EncodeForJavaScript( HoverCssClass ),
				WebControlUtils.EncodeForJavaScript( EditingCssClass ),
				WebControlUtils.EncodeForJavaScript( ToolTip ),
				WebControlUtils.EncodeForJavaScript( this.InlineEditor.ClientID ),
				FitEditorToWindow.ToString().ToLower(),
				OnEditClientFunction == string.Empty ? "null" : OnEditClientFunction,
				OnSaveClientFunction == string.Empty ? "null" : OnSaveClientFunction,
				OnCloseClientFunction == string.Empty ? "null" : OnCloseClientFunction,
				WebControlUtils.EncodeForJavaScript( Parameter )), false
			);
		}

		protected override void Render( HtmlTextWriter writer )
		{
			// Rendering fails without an InlineEditor because the startup script needs its
			// ClientID as the editorId.
			if( InlineEditor == null )
				throw new InvalidOperationException( "An InlineEditor is required. Add an InlineEditor control to the InlineEditorPanel's Controls collection while declaring this control in the HTML markup." );

			writer.Write( "<{0} id='{1}'>", ContainerTagName, ClientID );

			// Child controls take precedence; Text is written only when the panel has no children.
			if( HasControls() )
				base.Render( writer );
			else
				writer.Write( Text );

			writer.Write( "</{0}>", ContainerTagName );

			// The hidden input is named by UniqueID, so the edited value posts back to LoadPostData;
			// the span carries UniqueID rather than ClientID, so its id differs from the wrapper's.
			writer.Write( @"<span id='{0}' class='glowitable'><input type='hidden' value='' name='{0}' id='__{1}' /></span>", UniqueID, ClientID );
		}
	}
}
