using System;
using System.Web.UI;

namespace Valbeto.Glow
{
	/// <summary>
	/// The editing box an <see cref="InlineEditorPanel" /> opens: hidden until editing, a text
	/// area, a Save and a Close button. The client script finds its parts by ClientID.
	/// </summary>
	public class InlineEditor : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write(@"<div id=""{0}"" class=""glow-inline-editor"" style=""display:none;position:absolute;z-index:1000;background:#fff;border:1px solid #888;padding:4px"">", ClientID);
			writer.Write(@"<textarea id=""{0}_text"" rows=""6"" cols=""50""></textarea><br />", ClientID);
			writer.Write(@"<input type=""button"" id=""{0}_save"" value=""Save"" /> ", ClientID);
			writer.Write(@"<input type=""button"" id=""{0}_close"" value=""Close"" />", ClientID);
			writer.Write("</div>");
		}
	}
}
