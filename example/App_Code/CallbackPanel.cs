using System;
using System.Web;
using System.Web.UI;
using Valbeto.Glow;

namespace Example
{
	/// <summary>
	/// A control that a CallbackManager calls back: its button sends the name typed beside it, and
	/// the markup built from that name is shown in the manager's container without a postback.
	/// </summary>
	public class CallbackPanel : Control, Valbeto.Glow.ICallbackEventHandler, INamingContainer
	{
		private CallbackManager manager;
		private string argument;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			manager = new CallbackManager(this);
			manager.ID = "manager";
			manager.Controls.Add(new LiteralControl("<i>No callback yet.</i>"));
			Controls.Add(manager);
		}

		public void RaiseCallbackEvent(string eventArgument)
		{
			argument = eventArgument;
		}

		public string GetCallbackResult()
		{
			return string.Format("<b>Hello, {0}!</b> The server answered at {1:HH:mm:ss}.", HttpUtility.HtmlEncode(argument), DateTime.Now);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<input type=\"text\" id=\"{0}_name\" value=\"World\" /> ", ClientID);
			writer.Write("<input type=\"button\" id=\"{0}_send\" value=\"Call back\" onclick=\"{1}\" />",
				ClientID, HttpUtility.HtmlAttributeEncode(manager.GetCallbackEventReference(this, "document.getElementById('" + ClientID + "_name').value", null, null, null, true)));
			base.Render(writer);
		}
	}
}
