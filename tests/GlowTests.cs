/*
 * Each test renders controls through a full ASP.NET request using PageHost and checks the markup.
 * A TestPage adds the controls to a server form in its init callback. Posting tests then send the
 * returned hidden fields, plus chosen values, to a newly built page. They read the captured
 * controls and the new markup to confirm the posted state arrived. Every request needs its own
 * page and controls, so posting tests build them twice, often through a factory lambda.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Valbeto.Glow;
using Xunit;

namespace Valbeto.Tests
{
	/// <summary>
	/// A page holding one server form, filled by the test.
	/// </summary>
	public class TestPage : Page
	{
		/// <summary>
		/// Run once per request from OnInit with the new form as its argument; the test adds its
		/// controls there.
		/// </summary>
		private readonly Action<Control> build;

		public TestPage(Action<Control> build)
		{
			this.build = build;
		}

		protected override void OnInit(EventArgs e)
		{
			HtmlForm form = new HtmlForm();
			form.ID = "form";
			Controls.Add(form);
			// The test's controls join the tree before base.OnInit raises Init, so they are in
			// place before the page loads view state and posted values.
			build(form);
			base.OnInit(e);
		}
	}

	public class GlowTests
	{
		/// <summary>
		/// Implements the library's ICallbackEventHandler rather than System.Web.UI's. It owns a
		/// CallbackManager child with the ID "manager", records the argument the manager raises and
		/// returns markup with scripts so the test can see how the two are separated.
		/// </summary>
		private class CallbackPanel : Control, Valbeto.Glow.ICallbackEventHandler
		{
			public CallbackManager Manager;
			public string Argument;

			public CallbackPanel()
			{
				ID = "panel";
				// The manager gets this panel as its target; the callback test expects a posted
				// "manager" field to reach RaiseCallbackEvent here.
				Manager = new CallbackManager(this);
				Manager.ID = "manager";
				Controls.Add(Manager);
			}

			public void RaiseCallbackEvent(string eventArgument)
			{
				Argument = eventArgument;
			}

			public string GetCallbackResult()
			{
				// One script tag has a type attribute and one does not; the test expects both
				// bodies in the script array and only the bold markup in innerHTML.
				return "<b>Hello " + Argument + "</b><script type=\"text/javascript\">first();</script><script>second();</script>";
			}
		}

		/// <summary>
		/// The first argument of each item holds markup and the second plain text. The GET asserts
		/// show the option text uses the plain text, while the markup goes into the script items
		/// with "&lt;/" written as "&lt;\/". A new list is made per call because each request needs
		/// its own control.
		/// </summary>
		private static DropDownList CreateList()
		{
			DropDownList list = new DropDownList();
			list.ID = "list";
			list.Items.Add(new DropDownListItem("<b>One</b>", "One", "1"));
			list.Items.Add(new DropDownListItem("<i>Two</i>", "Two", "2"));
			return list;
		}

		[Fact]
		public void DropDownListRendersItemsAndTakesPostedValue()
		{
			string html = PageHost.Get(new TestPage(form => form.Controls.Add(CreateList())));
			Assert.Contains("<select id=\"list-select\" name=\"list\"><option value=\"1\" selected=\"selected\">One</option><option value=\"2\">Two</option></select>", html);
			Assert.Contains("items: [ \"<b>One<\\/b>\",\"<i>Two<\\/i>\" ], selectListWidth:'0', selectListHeight:'0'", html);

			DropDownList posted = null;
			bool changed = false;
			// The assignment inside the lambda captures the posted page's list for the asserts
			// below, and the handler is subscribed during OnInit, before posted data is processed.
			html = PageHost.Post(new TestPage(form => {
				form.Controls.Add(posted = CreateList());
				posted.SelectedValueChanged += (sender, e) => changed = true;
			}), html, new Dictionary<string, string> { { "list", "2" } });
			// Posting "2" differs from the "1" selected on the GET, so SelectedValueChanged must
			// fire.
			Assert.Equal("2", posted.SelectedValue);
			Assert.True(changed);
			Assert.Contains("<option value=\"2\" selected=\"selected\">Two</option>", html);
		}

		[Fact]
		public void InlineEditorPanelsTakePostedSavedText()
		{
			InlineEditorPanel panel = null;
			DblClickInlineEditorPanel dblClickPanel = null;
			// The factory reassigns panel and dblClickPanel on each call, so after the post they
			// refer to the posted page's controls.
			Func<TestPage> create = () => new TestPage(form => {
				InlineEditor editor = new InlineEditor();
				editor.ID = "editor";
				form.Controls.Add(editor);
				panel = new InlineEditorPanel();
				panel.ID = "panel";
				panel.InlineEditorId = "editor";
				panel.Text = "Old";
				form.Controls.Add(panel);
				dblClickPanel = new DblClickInlineEditorPanel("span");
				dblClickPanel.ID = "dblclick";
				dblClickPanel.InlineEditorId = "editor";
				form.Controls.Add(dblClickPanel);
			});

			string html = PageHost.Get(create());
			Assert.Contains("Valbeto.Glow.Instances.get('panel').setInfo(undefined,undefined,undefined);Valbeto.Glow.Instances.get('panel').setEditor(Valbeto.Glow.Instances.get('editor'));Valbeto.Glow.Instances.get('panel').sizeWithinWindow=false;", html);
			Assert.Contains("<div id=\"panel\">Old</div>", html);
			// This hidden input, named by the panel's ID, is the field the post below fills.
			Assert.Contains("<input type='hidden' value='' name='dblclick'", html);

			// Posted values take the form "saved|" plus URI-escaped text; the asserts expect the
			// panels to unescape it, turning the escaped "New <i>text</i>" back into the raw
			// string.
			html = PageHost.Post(create(), html, new Dictionary<string, string> {
				{ "panel", "saved|" + Uri.EscapeDataString("New <i>text</i>") },
				{ "dblclick", "saved|" + Uri.EscapeDataString("Double") },
			});
			Assert.Equal("New <i>text</i>", panel.Text);
			Assert.Equal("Double", dblClickPanel.Text);
			Assert.Contains("<div id=\"panel\">New <i>text</i></div>", html);
		}

		[Fact]
		public void TreeRendersIndentedNodesAndKeepsPostedSelection()
		{
			Func<TestPage> create = () => new TestPage(form => {
				Tree tree = new Tree();
				tree.ID = "tree";
				TreeNode fruit = new TreeNode("Fruit", "fruit");
				// The "&" in this value checks attribute encoding in the rendered option and
				// matching of the posted value.
				TreeNode apple = new TreeNode("Apple", "apple&pear");
				apple.Nodes.Add(new TreeNode("Cox", "cox"));
				fruit.Nodes.Add(apple);
				tree.Nodes.Add(fruit);
				tree.Nodes.Add(new TreeNode("Nuts", "nuts"));
				form.Controls.Add(tree);
			});

			string html = PageHost.Get(create());
			// Each nesting level adds two &#160; before the text: Apple at depth one gets two and
			// Cox at depth two gets four.
			Assert.Contains("<select id=\"tree\" name=\"tree\"><option value=\"fruit\">Fruit</option><option value=\"apple&amp;pear\">&#160;&#160;Apple</option><option value=\"cox\">&#160;&#160;&#160;&#160;Cox</option><option value=\"nuts\">Nuts</option></select>", html);

			// PageHost URL-encodes the "&", so "apple&pear" arrives as one value rather than
			// splitting into two fields.
			html = PageHost.Post(create(), html, new Dictionary<string, string> { { "tree", "apple&pear" } });
			Assert.Contains("<option value=\"apple&amp;pear\" selected=\"selected\">", html);
			Assert.DoesNotContain("<option value=\"fruit\" selected", html);
		}

		[Fact]
		public void OrderedListRendersItemsInListOrder()
		{
			string html = PageHost.Get(new TestPage(form => {
				OrderedList list = new OrderedList();
				list.ID = "steps";
				list.Items.Add(new OrderedListItem { Text = "First", Value = "1" });
				list.Items.Add(new OrderedListItem { Text = "Third", Value = "3" });
				// Insert at index 1 places Second between First and Third, and the asserted markup
				// follows the collection's order.
				list.Items.Insert(1, new OrderedListItem { Text = "Second", Value = "2" });
				form.Controls.Add(list);
			}));
			Assert.Contains("<ol id=\"steps\"><li>First</li><li>Second</li><li>Third</li></ol>", html);
		}

		[Fact]
		public void CallbackManagerRaisesTargetAndReturnsItsMarkup()
		{
			CallbackPanel panel = null;
			string html = PageHost.Get(new TestPage(form => form.Controls.Add(panel = new CallbackPanel())));
			Assert.Contains("<div id=\"manager\"></div>", html);
			Assert.Contains("(new PostBackOptions(Valbeto_Glow.Forms.GetForm('manager')", panel.Manager.GetCallbackEventReference(panel, "'x'", null, null, null, true));

			// The callback argument travels in the field named by the manager's ID, and the result
			// is the whole response body.
			string result = PageHost.Post(new TestPage(form => form.Controls.Add(panel = new CallbackPanel())), html,
				new Dictionary<string, string> { { "manager", "World" } });
			Assert.Equal("World", panel.Argument);
			// A callback response is script wrapped in try, not page markup.
			Assert.StartsWith("try {", result);
			Assert.Contains("snippet.innerHTML = '<b>Hello World<\\/b>';", result);
			Assert.Contains("var s = ['first();','second();'];", result);
		}
	}
}
