/*
 * Runs pages in-process through ASP.NET's HttpRuntime-free handler path. The static constructor
 * seeds the application-domain data a host would set. Run wraps a PostRequest in an HttpContext,
 * makes it current for the call and returns the flushed output with line breaks removed. Post
 * builds an URL-encoded body from the earlier response's hidden "__" fields merged with the
 * caller's fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace Valbeto.Tests
{
	/// <summary>
	/// Runs a page through ASP.NET's own life cycle, as a GET or as a form post.
	/// </summary>
	public static class PageHost
	{
		/// <summary>
		/// A null body makes a GET; otherwise it is a POST whose whole body is preloaded, with a
		/// form content type and matching length so ASP.NET parses it as form fields.
		/// </summary>
		private class PostRequest : SimpleWorkerRequest
		{
			private readonly byte[] body;

			public PostRequest(string query, TextWriter output, byte[] body)
				: base("/", AppDomain.CurrentDomain.BaseDirectory, "Page.aspx", query, output)
			{
				this.body = body;
			}

			public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }

			public override string GetKnownRequestHeader(int index)
			{
				if (body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
				if (body != null && index == HeaderContentLength) return body.Length.ToString();
				return base.GetKnownRequestHeader(index);
			}

			public override string MapPath(string virtualPath)
			{
				// For example "/Page.aspx" maps to Page.aspx under the base directory.
				return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, virtualPath.TrimStart('/'));
			}

			public override byte[] GetPreloadedEntityBody() { return body; }
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		}

		static PageHost()
		{
			// What an ASP.NET host sets in its application domain.
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
			AppDomain.CurrentDomain.SetData(".appId", "Valbeto.Tests");
		}

		public static string Get(Page page)
		{
			return Run(page, null);
		}

		/// <summary>
		/// Posts the hidden fields of the earlier response with the given fields.
		/// </summary>
		public static string Post(Page page, string previousResponse, IDictionary<string, string> fields)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			// Matches only hidden inputs whose attributes come in the order type, name, id, value
			// and whose name is "__" plus capitals, such as __VIEWSTATE; values are HTML-decoded
			// because they were encoded in the markup.
			foreach (Match m in Regex.Matches(previousResponse, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				form[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
			// Caller fields overwrite hidden fields with the same name.
			foreach (KeyValuePair<string, string> field in fields)
				form[field.Key] = field.Value;

			StringBuilder body = new StringBuilder();
			// For example {"tree", "apple&pear"} becomes tree=apple%26pear, with pairs joined by
			// "&".
			foreach (KeyValuePair<string, string> field in form)
				body.Append(body.Length > 0 ? "&" : "").Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
			return Run(page, Encoding.UTF8.GetBytes(body.ToString()));
		}

		private static string Run(Page page, byte[] body)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new PostRequest("", output, body));
			// Cleared in finally so a failing request does not leave its context current for the
			// next test.
			HttpContext.Current = context;
			try
			{
				((IHttpHandler)page).ProcessRequest(context);
				// Writes the buffered response into the StringWriter. Whitespace around each
				// newline is then removed, so asserts can match tags that were written on separate
				// lines.
				context.Response.Flush();
			}
			finally
			{
				HttpContext.Current = null;
			}
			// Mono's HtmlTextWriter indents block tags; the line breaks and indents are dropped.
			return Regex.Replace(output.ToString(), @"\s*\n\s*", "");
		}
	}
}
