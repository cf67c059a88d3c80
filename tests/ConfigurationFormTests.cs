/*
 * Drives a ConfigurationForm through full GET and POST cycles against a shared
 * DictionaryConfigurationData. FormPage builds the same control tree on every request, so the
 * names taken from the first page still match later posts. Each test renders the form, posts
 * values under those names, and then checks both the store's strings and the returned markup. The
 * tests cover tab order and selection, conversion of each data type, validators that block a
 * commit, and immediate rules that set values on a postback without Save.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Valbeto.DynamicConfiguration.Components;
using Valbeto.DynamicConfiguration.Controls;
using Xunit;

namespace Valbeto.Tests
{
	public class ConfigurationFormTests
	{
		/// <summary>
		/// A page as an author writes it: a form bound to a store, bound on every request, and a
		/// Save button that commits when the page is valid.
		/// </summary>
		private class FormPage : Page
		{
			public ConfigurationForm Config;
			private readonly DictionaryConfigurationData store;

			public FormPage(DictionaryConfigurationData store)
			{
				this.store = store;
			}

			protected override void OnInit(EventArgs e)
			{
				HtmlForm html = new HtmlForm();
				html.ID = "form";
				Controls.Add(html);
				Config = new ConfigurationForm();
				Config.ID = "config";
				Config.ConfigurationData = store;
				// Each group and subgroup header shows its name, and each property row shows its
				// name followed by its editor.
				Config.PropertyFormGroupHeaderTemplate = new CompiledTemplateBuilder(c => c.Controls.Add(new PropertyGroupData { Property = PropertyGroupProperty.Name }));
				Config.PropertyFormSubGroupHeaderTemplate = new CompiledTemplateBuilder(c => c.Controls.Add(new PropertySubGroupData { Property = PropertySubGroupProperty.Name }));
				Config.PropertyFormPropertyTemplate = new CompiledTemplateBuilder(c => {
					c.Controls.Add(new PropertyData { Property = PropertyProperty.Name });
					c.Controls.Add(new PropertyControl());
				});
				html.Controls.Add(Config);
				Button save = new Button();
				save.ID = "save";
				save.Text = "Save";
				// The commit runs only when every validator passes, so an invalid number leaves
				// the store without its "committed" marker.
				save.Click += (sender, args) => { if (IsValid) Config.Commit(); };
				html.Controls.Add(save);
				base.OnInit(e);
			}

			protected override void OnLoad(EventArgs e)
			{
				base.OnLoad(e);
				// The form is bound on every request, postbacks included, and this happens after
				// the base load.
				Config.DataBind();
			}

			/// <summary>
			/// The posted name of the editor of the property.
			/// </summary>
			public string NameOf(string propertyId)
			{
				PropertyControl control = Find(this, propertyId);
				// The editor is taken to be the first child of the PropertyControl.
				Control editor = control.Controls[0];
				Control text = editor.FindControl("Text");
				// Editors that hold a child with the ID "Text" post under that child's name; any
				// other editor posts under its own name.
				return (text ?? editor).UniqueID;
			}

			/// <summary>
			/// Searches depth first and returns the first PropertyControl whose property ID
			/// matches.
			/// </summary>
			private static PropertyControl Find(Control parent, string propertyId)
			{
				foreach (Control child in parent.Controls)
				{
					PropertyControl found = child as PropertyControl;
					if (found != null && found.Property.ID == propertyId)
						return found;
					found = Find(child, propertyId);
					if (found != null)
						return found;
				}
				return null;
			}
		}

		[Fact]
		public void FormRendersEditorsInTabsAndCommitsPostedValues()
		{
			DictionaryConfigurationData store = new DictionaryConfigurationData();
			FormPage page = new FormPage(store);
			// The first GET runs with an empty store, so every editor shows its default value.
			string html = PageHost.Get(page);
			// Look, with orderNumber 1, is listed before General, with orderNumber 2, and is
			// selected as the first tab.
			Assert.Matches("<li class=\"glow-tab glow-tab-selected\"[^>]*>Look</li><li class=\"glow-tab\"[^>]*>General</li>", html);
			// The read-only version property is shown as its default text "1.0" directly after its
			// name.
			Assert.Contains("Version1.0</div>", html);
			Assert.Contains("<option selected=\"selected\" value=\"simple\">Simple</option>", html);
			Assert.Contains("value=\"5\" name=\"" + page.NameOf("count") + "\"", html);

			// A fresh page is built for the postback, and it reuses the field names read from the
			// first page.
			html = PageHost.Post(new FormPage(store), html, new Dictionary<string, string> {
				{ "save", "Save" },
				{ page.NameOf("title"), "My title" },
				{ page.NameOf("count"), "42" },
				{ page.NameOf("ratio"), "1.25" },
				{ page.NameOf("mode"), "advanced" },
				{ page.NameOf("color"), "#123456" },
				{ page.NameOf("id"), "0f8fad5b-d9cb-469f-a165-70867728950e" },
				{ page.NameOf("start"), "Mar 4, 2026" },
				{ page.NameOf("time"), "03:30 PM" },
				{ page.NameOf("when"), "Mar 4, 2026 03:30 PM" },
				{ page.NameOf("home"), "http://example.org/" },
				{ page.NameOf("width"), "120 px" },
				{ page.NameOf("notes"), "Some notes" },
			});

			Assert.Equal("yes", store.Values["committed"]);
			Assert.Equal("My title", store.Values["title"]);
			Assert.Equal("42", store.Values["count"]);
			Assert.Equal("1.25", store.Values["ratio"]);
			Assert.Equal("advanced", store.Values["mode"]);
			// The enabled checkbox is not posted, so it is stored as unchecked, "False".
			Assert.Equal("False", store.Values["enabled"]);
			Assert.Equal("#123456", store.Values["color"]);
			Assert.Equal("0f8fad5b-d9cb-469f-a165-70867728950e", store.Values["id"]);
			// A Date editor stores midnight, and "Mar 4, 2026" becomes "2026-03-04 00:00:00".
			Assert.Equal("2026-03-04 00:00:00", store.Values["start"]);
			// A Time editor fixes only the time of day, so only the " 15:30:00" ending is checked.
			Assert.EndsWith(" 15:30:00", store.Values["time"]);
			Assert.Equal("2026-03-04 15:30:00", store.Values["when"]);
			Assert.Equal("http://example.org/", store.Values["home"]);
			// The posted "120 px" is stored in its compact form "120px".
			Assert.Equal("120px", store.Values["width"]);
			Assert.Equal("Some notes", store.Values["notes"]);
			Assert.Contains("value=\"Mar 4, 2026 03:30 PM\"", html);
		}

		[Fact]
		public void FormStopsInvalidNumbersAndAppliesImmediateRulesOnPostBack()
		{
			DictionaryConfigurationData store = new DictionaryConfigurationData();
			FormPage first = new FormPage(store);
			string html = PageHost.Get(first);

			html = PageHost.Post(new FormPage(store), html, new Dictionary<string, string> {
				{ "save", "Save" },
				{ first.NameOf("count"), "4x2" },
				{ first.NameOf("ratio"), "1x5" },
			});
			// Both "4x2" and "1x5" fail their validators, so two red asterisks are shown and
			// nothing is saved.
			Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(html, "_Validator_\\d+\" style=\"color:Red;\">\\*</span>").Count);
			Assert.False(store.Values.ContainsKey("committed"));
			Assert.False(store.Values.ContainsKey("count"));
			Assert.False(store.Values.ContainsKey("ratio"));

			// The mode list posts back on its own; its rule sets the empty ratio at once.
			html = PageHost.Post(new FormPage(store), html, new Dictionary<string, string> {
				{ "__EVENTTARGET", first.NameOf("mode") },
				{ first.NameOf("count"), "5" },
				{ first.NameOf("ratio"), "" },
				{ first.NameOf("mode"), "advanced" },
			});
			// Only __EVENTTARGET names the mode list and Save is not posted; the immediate rule
			// still fills the empty ratio with 0.5 and stores it.
			Assert.Equal("0.5", store.Values["ratio"]);
			Assert.Contains("value=\"0.5\" name=\"" + first.NameOf("ratio") + "\"", html);
			Assert.False(store.Values.ContainsKey("committed"));

			// Text that is not of its editor's type keeps the stored value when the rule commits every editor.
			html = PageHost.Post(new FormPage(store), html, new Dictionary<string, string> {
				{ "__EVENTTARGET", first.NameOf("mode") },
				{ first.NameOf("count"), "4x2" },
				{ first.NameOf("ratio"), "1x5" },
				{ first.NameOf("id"), "no guid" },
				{ first.NameOf("home"), "http://" },
				{ first.NameOf("mode"), "simple" },
			});
			// The invalid texts leave the stored ratio 0.5 and the stored count 5 in place.
			Assert.Equal("0.5", store.Values["ratio"]);
			Assert.Equal(5, store.GetIntValue(store.GetProperty("count")));
		}
	
		[Fact]
		public void FormEditorsDoNotTakeTextThatIsNotTheirType()
		{
			DictionaryConfigurationData store = new DictionaryConfigurationData();
			store.SetUnitValue("width", Unit.Pixel(30));
			store.SetDateTimeValue("start", new DateTime(2026, 5, 6));
			store.SetColorValue("color", System.Drawing.Color.Red);
			FormPage first = new FormPage(store);
			string html = PageHost.Get(first);

			html = PageHost.Post(new FormPage(store), html, new Dictionary<string, string> {
				{ "save", "Save" },
				{ "config$ctl00", "1" },
				{ first.NameOf("width"), "5000 px" },
				{ first.NameOf("start"), "not a date" },
				{ first.NameOf("when"), "" },
				{ first.NameOf("color"), "no colour" },
			});
			Assert.Equal("yes", store.Values["committed"]);
			// Both "5000 px" and "not a date" are rejected, so the values stored before the post
			// remain.
			Assert.Equal("30px", store.Values["width"]);
			Assert.Equal("2026-05-06 00:00:00", store.Values["start"]);
			// An empty When field is stored as the minimum DateTime.
			Assert.Equal("0001-01-01 00:00:00", store.Values["when"]);
			Assert.Equal("Red", store.Values["color"]);
			Assert.Contains("value=\"30 px\"", html);
			Assert.Contains("value=\"May 6, 2026\"", html);
			// The tab posted as selected is still selected.
			Assert.Matches("<li class=\"glow-tab\"[^>]*>Look</li><li class=\"glow-tab glow-tab-selected\"[^>]*>General</li>", html);

			html = PageHost.Post(new FormPage(store), html, new Dictionary<string, string> {
				{ "save", "Save" },
				{ first.NameOf("width"), "12 furlongs" },
				{ first.NameOf("start"), "" },
			});
			Assert.Equal("30px", store.Values["width"]);
			// An empty field clears the date to the minimum DateTime, whereas text of the wrong
			// type ("12 furlongs") leaves the stored width unchanged.
			Assert.Equal("0001-01-01 00:00:00", store.Values["start"]);
		}
	}
}
