using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace Valbeto.Glow
{
	/// <summary>
	/// Manages callbacks during the life of a web page
	/// </summary>
	public class CallbackManager : Control
	{
		/// <summary>
		/// Gets the active callback manager for the current request.  Will be null if an active request is not occurring at this time.
		/// </summary>
		public static CallbackManager ActiveCallbackManager
		{
			// The value is set only in OnInit, when the posted form carries a field named after
			// the manager's UniqueID. On any other request this returns null.
			get { return HttpContext.Current.Items["Valbeto_CallbackManager_ActiveCallbackManager"] as CallbackManager; }
		}

		internal static void RegisterWebResource(Control control, Type type, string resource)
		{
			// Outside a callback, registration is silently ignored.
			CallbackManager manager = ActiveCallbackManager;
			if (manager != null)
				manager.AddWebResourceUrl(control, type, resource);
		}

		internal static void RegisterControlScript(Control control, Type type, string key, string script, bool useDefaultPersisting)
		{
			CallbackManager manager = ActiveCallbackManager;
			if (manager != null)
				manager.AddControlScript(control, type, key, script, useDefaultPersisting);
		}

		internal static void RegisterStartupScript(Control control, Type type, string key, string script, bool useDefaultPersisting)
		{
			CallbackManager manager = ActiveCallbackManager;
			if (manager != null)
				manager.AddStartupScript(control, type, key, script, useDefaultPersisting);
		}

		internal bool PersistScripts = true;

		/// <summary>
		/// Creates a callback manager for all child controls on a page for callback support
		/// </summary>
		/// <param name="parentControl"></param>
		public CallbackManager(Control parentControl)
		{
			// Only this type check is made at construction. RaiseCallbackEvent and
			// GetCallbackResult are later invoked through this cast.
			if (!(parentControl is ICallbackEventHandler))
				throw new InvalidCastException("The parent control of a CallbackManager is required to be derived from ICallbackEventHandler.");

			CallbackTarget = parentControl;
			PersistScripts = true;
		}

		/// <summary>
		/// Creates a callback manager for all child controls on a page for callback support
		/// </summary>
		/// <param name="parentControl"></param>
		/// <param name="persistScripts">Automatically persists scripts registered by child controls</param>
		public CallbackManager(Control parentControl, bool persistScripts)
		{
			if (!(parentControl is ICallbackEventHandler))
				throw new InvalidCastException("The parent control of a CallbackManager is required to be derived from ICallbackEventHandler.");

			CallbackTarget = parentControl;
			PersistScripts = persistScripts;
		}

		internal Control CallbackTarget = null;
		internal bool IsCallbackRequest = false;
		internal string RawCallbackArgument;
		internal List<string> RegisteredScriptUrls = null;
		internal Dictionary<string, string> ControlScripts = null;
		internal Dictionary<string, string> ControlStartupScripts = null;
		internal bool CallbackRaised = false;

		/// <summary>
		/// Gets whether the current request is a callback.
		/// </summary>
		public bool IsCallback { get { return IsCallbackRequest; } }

		/// <summary>
		/// Gets the callback argument for the current callback
		/// </summary>
		public string CallbackArgument { get { return RawCallbackArgument; } }

		/// <summary>
		/// Called to process a callback
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			string eventMessage = Page.Request.Form[UniqueID];
			// CallbackRaised ensures the target's RaiseCallbackEvent runs at most once per
			// manager, even if OnInit runs again.
			if (eventMessage != null && !CallbackRaised)
			{
				// The collections are created only for callback requests. The Add* methods and
				// RenderCallbackResult rely on this, and they are reached only after this branch
				// has set the active manager.
				RawCallbackArgument = Page.Request.Form[UniqueID];
				RegisteredScriptUrls = new List<string>();
				ControlScripts = new Dictionary<string, string>();
				ControlStartupScripts = new Dictionary<string, string>();
				IsCallbackRequest = true;
				// Subscribes before raising the event, so the render delegate is installed for
				// this request even if the event handler registers nothing.
				Page.PreRender += new EventHandler(HandlePagePreRender);
				// Makes this manager the one returned by ActiveCallbackManager for the rest of the
				// request, so the static Register* calls made by child controls reach it.
				Context.Items["Valbeto_CallbackManager_ActiveCallbackManager"] = this;
				CallbackRaised = true;
				((ICallbackEventHandler)CallbackTarget).RaiseCallbackEvent(RawCallbackArgument);
			}
		}

		/// <summary>
		/// Called to process scripts registration prior to rendering a callback
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			ClientScripts.RegisterScriptsForCallbackManager(this);
			// The script is registered under ClientID, so each manager on the page defines its own
			// client functions, named after that ID.
			ClientScripts.RegisterStartupScript(this, typeof(CallbackManager), ClientID, string.Format(@"if (typeof(CallbackManager) == 'undefined') {{ CallbackManager = {{}}; }}
CallbackManager[""{0}""] = {{ uniqueId: ""{1}"", prepareData: CallbackManager_{0}_PrepareData, processData: CallbackManager_{0}_ProcessData, endCallback: CallbackManager_{0}_EndCallback }};

function CallbackManager_{0}_PrepareData()
{{
	return ""__EVENTTARGET=&__EVENTARGUMENT=&{1}="";
}}

function CallbackManager_{0}_ProcessData(data)
{{
	if (data != null && data != """")
	{{
		var frm = document.forms[0];
		if (frm != null)
		{{
			var frmActionAttr = document.createAttribute(""action"");
			frmActionAttr.value = """";
			frm.setAttributeNode(frmActionAttr);
		}}
		function checkForm(){{ return true; }};
		window.__doPostBack = checkForm;

		var callbackId = ""{0}"";
		window.setTimeout(function() {{
			eval(data);
			Valbeto_Glow.Scripts.Register(""{0}"");
		}}, 10);
	}}
}}

function CallbackManager_{0}_EndCallback()
{{ 
}}", ClientID, UniqueID, Page.Form.ClientID), false);
		}

		/// <summary>
		/// Renders the container, named by ClientID, that the callback result writes its markup into.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div id=\"{0}\">", ClientID);
			base.Render(writer);
			writer.Write("</div>");
		}

		/// <summary>
		/// Captures the src of script tags, quoted with either double or single quotes, into the
		/// group "Script".
		/// </summary>
		internal static Regex ResourceReferenceRegex = new Regex(@"<script[^>]*?src=(?:""(?<Script>[^""]+)""|'(?<Script>[^']+)')[^>]*?></script>", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Gets a javascript reference to callback with this manager
		/// </summary>
		/// <param name="control"></param>
		/// <param name="argument"></param>
		/// <param name="clientCallback"></param>
		/// <param name="context"></param>
		/// <param name="clientErrorCallback"></param>
		/// <param name="useAsync"></param>
		/// <returns></returns>
		public string GetCallbackEventReference(Control control, string argument, string clientCallback, string context, string clientErrorCallback, bool useAsync)
		{
			// Empty or null arguments are emitted as the JavaScript literal null. Non-empty values
			// are inserted verbatim, so they must already be valid JavaScript expressions.
			return string.Format(@"(new PostBackOptions(Valbeto_Glow.Forms.GetForm('{0}'), '', {1}, {2}, {3}, {4}, false, false)).CallbackManager = 'Valbeto_CallbackManager_FormSupport';",
				ClientID,
				string.IsNullOrEmpty(argument) ? "null" : argument,
				string.IsNullOrEmpty(clientCallback) ? "null" : clientCallback,
				string.IsNullOrEmpty(context) ? "null" : context,
				string.IsNullOrEmpty(clientErrorCallback) ? "null" : clientErrorCallback);
		}

		internal void AddWebResourceUrl(Control control, Type type, string resource)
		{
			// Only controls nested inside CallbackTarget are recorded, and never the manager
			// itself. Registrations from the rest of the page are left out of the callback result.
			if (PersistScripts && control != this && ContainsCallbackTarget(control))
			{
				string scriptUrl = Page.ClientScript.GetWebResourceUrl(type, resource);
				if (!RegisteredScriptUrls.Contains(scriptUrl))
					RegisteredScriptUrls.Add(scriptUrl);
			}
		}

		internal void AddControlScript(Control control, Type type, string key, string script, bool useDefaultPersisting)
		{
			if (PersistScripts && control != this && ContainsCallbackTarget(control))
				ControlScripts[type.FullName + ":" + key] = script;
		}

		internal void AddStartupScript(Control control, Type type, string key, string script, bool useDefaultPersisting)
		{
			if (PersistScripts && control != this && ContainsCallbackTarget(control))
				ControlStartupScripts[type.FullName + ":" + key] = script;
		}

		internal void HandlePagePreRender(object sender, EventArgs e)
		{
			if (IsCallback)
				CallbackTarget.Page.SetRenderMethodDelegate(new RenderMethod(this.RenderCallbackResult));
		}

		internal void RenderCallbackResult(HtmlTextWriter writer, Control parentControl)
		{
			// The content type, caching and Clear are set before the try block, so both the
			// success output and the error alert replace whatever was buffered for the page.
			CallbackTarget.Page.Response.ContentType = "text/plain";
			CallbackTarget.Page.Response.Cache.SetNoServerCaching();
			CallbackTarget.Page.Response.Clear();
			try
			{
				//capture child output
				string content = ((ICallbackEventHandler)CallbackTarget).GetCallbackResult();

				//build up current scripts on page to compare
				StringBuilder scriptEntries = new StringBuilder();
				StringBuilder loadedScriptUrls = new StringBuilder();
				// URLs collected through AddWebResourceUrl start the list of already-loaded
				// scripts that is sent to the client. Later loops append newly found references to
				// the same list.
				foreach (string script in RegisteredScriptUrls)
				{
					if (loadedScriptUrls.Length > 0)
						loadedScriptUrls.Append(",");
					loadedScriptUrls.Append("'");
					loadedScriptUrls.Append(WebControlUtils.EncodeForJavaScript(script));
					loadedScriptUrls.Append("'");
				}

				//find added scripts, build up initialization
				foreach (string script in ControlStartupScripts.Values)
				{
					// A startup script with no script tags is sent whole as a single client entry.
					// Otherwise it is split into script references and inline scripts, as in the
					// markup loop below.
					MatchCollection matches = ScriptBlockRegex.Matches(script);
					if (matches.Count == 0)
					{
						if (scriptEntries.Length > 0)
							scriptEntries.Append(",");
						scriptEntries.Append("'");
						scriptEntries.Append(WebControlUtils.EncodeForJavaScript(script));
						scriptEntries.Append("'");
					}
					else
					{
						foreach (Match m in matches)
						{
							if (m.Groups["contents"].Success)
							{
								foreach (Match reference in ResourceReferenceRegex.Matches(m.Groups["contents"].Value))
								{
									if (reference.Groups["Script"].Success)
									{
										string referenceUrl = reference.Groups["Script"].Value.Trim();
										// A reference is added only when its trimmed URL is not
										// yet known. This keeps the client's loadedScripts list
										// free of duplicates across startup scripts, control
										// scripts and markup.
										if (referenceUrl.Length > 0 && !RegisteredScriptUrls.Contains(referenceUrl))
										{
											RegisteredScriptUrls.Add(referenceUrl);

											if (loadedScriptUrls.Length > 0)
												loadedScriptUrls.Append(",");
											loadedScriptUrls.Append("'");
											loadedScriptUrls.Append(WebControlUtils.EncodeForJavaScript(referenceUrl));
											loadedScriptUrls.Append("'");
										}
									}
								}
							}

							if (m.Groups["notcontents"].Success)
							{
								string inlineScript = m.Groups["notcontents"].Value.Trim();
								if (inlineScript.Length > 0)
								{
									if (scriptEntries.Length > 0)
										scriptEntries.Append(",");
									scriptEntries.Append("'");
									scriptEntries.Append(WebControlUtils.EncodeForJavaScript(inlineScript));
									scriptEntries.Append("'");
								}
							}
						}
					}
				}
				//find added scripts, build up initialization
				foreach (string script in ControlScripts.Values)
				{
					MatchCollection matches = ScriptBlockRegex.Matches(script);
					if (matches.Count == 0)
					{
						if (scriptEntries.Length > 0)
							scriptEntries.Append(",");
						scriptEntries.Append("'");
						scriptEntries.Append(WebControlUtils.EncodeForJavaScript(script));
						scriptEntries.Append("'");
					}
					else
					{
						foreach (Match m in matches)
						{
							if (m.Groups["contents"].Success)
							{
								foreach (Match reference in ResourceReferenceRegex.Matches(m.Groups["contents"].Value))
								{
									if (reference.Groups["Script"].Success)
									{
										string referenceUrl = reference.Groups["Script"].Value.Trim();
										if (referenceUrl.Length > 0 && !RegisteredScriptUrls.Contains(referenceUrl))
										{
											RegisteredScriptUrls.Add(referenceUrl);

											if (loadedScriptUrls.Length > 0)
												loadedScriptUrls.Append(",");
											loadedScriptUrls.Append("'");
											loadedScriptUrls.Append(WebControlUtils.EncodeForJavaScript(referenceUrl));
											loadedScriptUrls.Append("'");
										}
									}
								}
							}

							if (m.Groups["notcontents"].Success)
							{
								string inlineScript = m.Groups["notcontents"].Value.Trim();
								if (inlineScript.Length > 0)
								{
									if (scriptEntries.Length > 0)
										scriptEntries.Append(",");
									scriptEntries.Append("'");
									scriptEntries.Append(WebControlUtils.EncodeForJavaScript(inlineScript));
									scriptEntries.Append("'");
								}
							}
						}
					}
				}

				int currentIndex = 0;
				StringBuilder contentBuilder = new StringBuilder();

				//build up markup, removing scripts we've already rendered a reference to
				Match contentMatch = ScriptBlockRegex.Match(content);
				// An unsuccessful Match has an empty Value, which ends the loop. A successful match
				// holds a script tag, so it is never empty and the loop always advances.
				while (contentMatch.Value != string.Empty)
				{
					// Text between matches is copied into the markup unchanged. Example: for
					// "<b>x</b><script>f();</script>", "<b>x</b>" is appended before the match.
					if (currentIndex != contentMatch.Index)
						contentBuilder.Append(content.Substring(currentIndex, contentMatch.Index - currentIndex));

					if (contentMatch.Groups["contents"].Success)
					{
						foreach (Match reference in ResourceReferenceRegex.Matches(contentMatch.Groups["contents"].Value))
						{
							if (reference.Groups["Script"].Success)
							{
								string referenceUrl = reference.Groups["Script"].Value.Trim();
								if (referenceUrl.Length > 0 && !RegisteredScriptUrls.Contains(referenceUrl))
								{
									RegisteredScriptUrls.Add(referenceUrl);

									if (loadedScriptUrls.Length > 0)
										loadedScriptUrls.Append(",");
									loadedScriptUrls.Append("'");
									loadedScriptUrls.Append(WebControlUtils.EncodeForJavaScript(referenceUrl));
									loadedScriptUrls.Append("'");
								}
							}
						}
					}

					if (contentMatch.Groups["notcontents"].Success)
					{
						string inlineScript = contentMatch.Groups["notcontents"].Value.Trim();
						if (inlineScript.Length > 0)
						{
							if (scriptEntries.Length > 0)
								scriptEntries.Append(",");
							scriptEntries.Append("'");
							// Inline scripts of the markup are queued as script entries. Because
							// they carry no 'eval:' or 'add...' prefix, the client falls through
							// to the final eval branch for these entries.
							scriptEntries.Append(WebControlUtils.EncodeForJavaScript(inlineScript));
							scriptEntries.Append("'");
						}
					}

					// Matching resumes at the end of the previous match, so each character of the
					// content is examined once and is either copied as markup or consumed as
					// script.
					currentIndex = contentMatch.Index + contentMatch.Length;
					contentMatch = ScriptBlockRegex.Match(content, currentIndex);
				}

				// Appends whatever follows the last match, for example all of a markup that holds
				// no script.
				if (currentIndex < content.Length)
					contentBuilder.Append(content.Substring(currentIndex));

				writer.Write(string.Format(
@"try {{
	var head = function() {{
		var heads = document.getElementsByTagName('head');
		if (heads != undefined && heads != null && heads.length > 0)
			return heads[0];
		return document.body;
	}};
	var loadedScripts = [{1}];
	var s = [{2}];

	function pageNamespace() {{ return Globalize || loadExternalStyleSheet || CallbackManager || null; }};
	function isPageLoaded() {{ return typeof pageNamespace() != ""undefined"" && pageNamespace() != null; }};

	var waitCounter = 0;
	var maxWaitCounter = 20000;
	var retryTimeout = 10;
	var maxRetryTimeout = 500;
	var retryInterval;

	function waitForDependencies() {{
		if (waitCounter < maxWaitCounter) {{
			waitCounter += retryTimeout;

			//if is loaded, execute callback
			if (isPageLoaded()) {{
				addMarkup();
			}}
			//otherwise wait for loaded
			else {{
				retryTimeout = retryTimeout * 1.5;
				window.setTimeout(function() {{ waitForDependencies() }}, (retryTimeout > maxRetryTimeout) ? maxRetryTimeout : retryTimeout);
			}}
		}}
	}}

	function addJavascript(src) {{
		var scr = document.createElement('script');
		scr.src = src;
		scr.type = 'text/javascript';
		head().appendChild(scr);
		loadedScripts.push(src);
	}}

	function addCss(link, media) {{
		var lnk = document.createElement('link');
		lnk.href = link;
		lnk.rel = 'stylesheet';
		lnk.type = 'text/css';
		lnk.media = ((media == undefined || media == null) ? '' : media);
		head().appendChild(lnk);
	}}

	function addMarkup(){{
		var snippet = (typeof(callbackId) != 'undefined') ? document.getElementById(callbackId) : null;
		if (snippet != undefined && snippet != null)
		{{
			snippet.innerHTML = '{0}';
			for (var i = 0; i < s.length; i ++)
			{{
				if (s[i].toLowerCase().indexOf('addjavascript:') == 0)
					addJavascript(s[i].substring(14));
				else if (s[i].toLowerCase().indexOf('addcss:') == 0)
					addCss(s[i].substring(7));
				else if (s[i].toLowerCase().indexOf('addtyped.js:') == 0)
					addJavascript(s[i].substring(12));
				else if (s[i].toLowerCase().indexOf('addtyped.css:') == 0)
				{{
					var cssParts = s[i].substring(13).split(':||:');
					if (cssParts != undefined && cssParts != null && cssParts.length > 0)
					{{
						if (cssParts.length > 1)
							addCss(cssParts[1], cssParts[0]);
						else
							addCss(cssParts[0]);
					}}
				}}
				else if (s[i].toLowerCase().indexOf('eval:') == 0)
					eval(s[i].substring(5));
				else
					eval(s[i]);
			}}
		}}
	}}

	waitForDependencies();
}} catch (exc) {{
	alert('resultHandler threw an error: ' + (exc.description || exc.message || exc));
}}", WebControlUtils.EncodeForJavaScript(contentBuilder.ToString()), loadedScriptUrls.ToString(), scriptEntries.ToString()));
			}
			catch (Exception ex)
			{
				//capture and pass on the error message
				writer.Write(string.Format(
@"try {{
	alert('The element bound to the callback threw an error: ' + '{0}');
}} catch (exc) {{
	alert('render failure');
}}", WebControlUtils.EncodeForJavaScript(ex.Message)));
			}
		}

		internal bool ContainsCallbackTarget(Control control)
		{
			return ContainsControl(CallbackTarget, control);
		}

		/// <summary>
		/// Performs a depth-first search of the whole subtree under parent. The parent itself is
		/// not counted, so ContainsControl(x, x) returns false unless x appears inside its own
		/// subtree.
		/// </summary>
		internal bool ContainsControl(Control parent, Control control)
		{
			if (parent != null && parent.Controls.Count > 0)
			{
				foreach (Control child in parent.Controls)
				{
					if (child == control)
						return true;
					if (ContainsControl(child, control))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A script tag with a src yields "contents"; an inline script block yields its body as
		/// "notcontents". Everything else is markup and matches neither.
		/// </summary>
		internal static Regex ScriptBlockRegex = new Regex(@"(?<contents><script[^>]*?\ssrc=[^>]*></script>)|<script[^>]*>(?<notcontents>.*?)</script>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
    }
}
