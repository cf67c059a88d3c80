using System;
using System.Web.UI;

[assembly: WebResource("Valbeto.Glow.jquery.js", "text/javascript")]
[assembly: WebResource("Valbeto.Glow.yahoo.js", "text/javascript")]
[assembly: WebResource("Valbeto.Glow.Glow.js", "text/javascript")]

namespace Valbeto.Glow
{
	/// <summary>
	/// Registers the Glow client scripts on the page and hands each registration to the active
	/// CallbackManager, so that a callback result carries it too.
	/// </summary>
	internal static class ClientScripts
	{
		/// <summary>
		/// Every control registers the same libraries in the same order, so Glow.js always runs
		/// after jQuery and YUI's YAHOO global, whichever control registers first.
		/// </summary>
		private static readonly string[] Resources = new string[] { "Valbeto.Glow.jquery.js", "Valbeto.Glow.yahoo.js", "Valbeto.Glow.Glow.js" };

		internal static void RegisterStartupScript(Control control, Type type, string key, string script, bool useDefaultPersisting)
		{
			control.Page.ClientScript.RegisterStartupScript(type, key, script, true);
			CallbackManager.RegisterStartupScript(control, type, key, script, useDefaultPersisting);
		}

		internal static void RegisterScriptsForCallbackManager(CallbackManager manager)
		{
			RegisterResources(manager);
		}

		internal static void RegisterScriptsForInlineEditor(Control control)
		{
			RegisterResources(control);
		}

		internal static void RegisterScriptsForDropDownList(DropDownList dropDownList)
		{
			RegisterResources(dropDownList);
		}

		private static void RegisterResources(Control control)
		{
			foreach (string resource in Resources)
			{
				control.Page.ClientScript.RegisterClientScriptResource(typeof(ClientScripts), resource);
				CallbackManager.RegisterWebResource(control, typeof(ClientScripts), resource);
			}
		}
	}
}
