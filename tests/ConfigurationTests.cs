/*
 * Tests the configuration components without a page, against DictionaryConfigurationData and its
 * XML definition. The tests check how PropertyGroup.ParseAll orders groups, properties and values
 * and the order in which it reports them to a parser helper. They check how typed getters and
 * setters store strings and fall back to defaults, how ValueAutomationRule runs on Commit, and
 * that exported values import into a second store under a different culture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Valbeto.DynamicConfiguration.Components;
using Valbeto.DynamicConfiguration.Rules;
using Xunit;

namespace Valbeto.Tests
{
	public class ConfigurationTests
	{
		/// <summary>
		/// Records each parser callback as text, so the test can check the order of the calls.
		/// </summary>
		private class RecordingParserHelper : IXmlConfigurationParserHelper
		{
			public List<string> Parsed = new List<string>();
			public void PropertyGroupParsed(XmlNode node, PropertyGroup group) { Parsed.Add("group " + group.ID); }
			public void PropertySubGroupParsed(XmlNode node, PropertySubGroup subGroup) { Parsed.Add("subgroup " + subGroup.ID); }
			public void PropertyParsed(XmlNode node, Property property) { Parsed.Add("property " + property.ID); }
			public void PropertyValueParsed(XmlNode node, PropertyValue value) { Parsed.Add("value " + value.Value); }
			public void PropertyRuleParsed(XmlNode node, PropertyRule rule) { Parsed.Add("rule"); }
		}

		[Fact]
		public void ParseAllBuildsOrderedGroupsFromXml()
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(DictionaryConfigurationData.Definition);
			RecordingParserHelper helper = new RecordingParserHelper();
			PropertyGroup[] groups = PropertyGroup.ParseAll(document.DocumentElement.ChildNodes, helper);

			// Groups are ordered by orderNumber and not by document order: look has 1 and general
			// has 2.
			Assert.Equal(new[] { "look", "general" }, Array.ConvertAll(groups, g => g.ID));
			PropertyGroup general = groups[1];
			Assert.Equal("gear", general.Attributes["icon"]);
			// The property list takes in the subgroup's properties at the subgroup's place: title
			// (1), then count and ratio (subgroup 2), then mode (3).
			Assert.Equal(new[] { "title", "count", "ratio", "mode" }, general.GetAllProperties().ConvertAll(p => p.ID).ToArray());
			Assert.Equal("Numbers", general.PropertySubGroups[0].Text);

			// Properties holds only the group's direct properties, title and mode, so index 1 is
			// mode.
			Property mode = general.Properties[1];
			// Selectable values are sorted by orderNumber, so simple (1) comes before advanced
			// (2).
			Assert.Equal(new[] { "simple", "advanced" }, mode.SelectableValues.ConvertAll(v => v.Value).ToArray());
			Assert.True(mode.Rules[0].ProcessImmediately);
			Assert.IsType<ValueAutomationRule>(mode.Rules[0].Rule);
			Assert.Equal(PropertyType.Int, general.PropertySubGroups[0].Properties[0].DataType);
			Assert.False(groups[0].GetAllProperties().Find(p => p.ID == "version").Editable);

			// Children are reported before their parent, and values in document order (advanced,
			// then simple) before sorting.
			Assert.Equal(new[] { "property title", "property count", "property ratio", "subgroup numbers", "value advanced", "value simple", "rule", "property mode", "group general" },
				helper.Parsed.GetRange(0, 9).ToArray());
		}

		[Fact]
		public void TypedValuesFallBackToDefaultsAndStoreOnlyOverrides()
		{
			DictionaryConfigurationData data = new DictionaryConfigurationData();
			Property count = data.GetProperty("count");

			Assert.Equal(5, data.GetIntValue(count));
			data.SetIntValue(count, 7);
			Assert.Equal("7", data.Values["count"]);
			data.SetIntValue(count, 5);
			// Setting a value equal to the default stores null, so only overrides are kept.
			Assert.Null(data.Values["count"]);
			data.SetIntValue(count, 9);
			data.ClearValue(count);
			Assert.Equal(5, data.GetIntValue(count));

			data.SetGuidValue("id", Guid.Empty);
			// Guid.Empty is stored as an empty string and read back as Guid.Empty.
			Assert.Equal("", data.Values["id"]);
			Assert.Equal(Guid.Empty, data.GetGuidValue(data.GetProperty("id")));
			data.SetColorValue("color", Color.Empty);
			Assert.Equal(Color.Empty, data.GetColorValue(data.GetProperty("color")));
			data.SetColorValue("color", Color.Red);
			Assert.Equal(Color.Red.ToArgb(), data.GetColorValue(data.GetProperty("color")).ToArgb());

			data.SetDateTimeValue("start", new DateTime(2026, 3, 4, 5, 6, 7));
			// Date-times are stored as "yyyy-MM-dd HH:mm:ss".
			Assert.Equal("2026-03-04 05:06:07", data.Values["start"]);
			Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), data.GetObjectValue(data.GetProperty("start")));
		}

		[Fact]
		public void ValueAutomationRuleSetsValuesOnCommit()
		{
			DictionaryConfigurationData data = new DictionaryConfigurationData();
			data.SetStringValue("title", "Mine");
			data.SetStringValue("mode", "advanced");
			data.SetBoolValue("enabled", true);
			data.Commit();

			// Without forceSetValues only empty values are set: count keeps its default.
			Assert.Equal(5, data.GetIntValue(data.GetProperty("count")));
			// Ratio has no default, so the rule for mode "advanced" sets it to 0.5.
			Assert.Equal(0.5, data.GetDoubleValue(data.GetProperty("ratio")));
			// forceSetValues overwrites a value the user set.
			Assert.Equal("Enabled", data.GetStringValue(data.GetProperty("title")));
			Assert.Equal("yes", data.Values["committed"]);
			Assert.False(data.HasRulesToProcess);
		}

		[Fact]
		public void ExportedValuesImportIntoAnotherStore()
		{
			DictionaryConfigurationData source = new DictionaryConfigurationData();
			source.SetIntValue("count", 12);
			source.SetColorValue("color", Color.FromArgb(0x12, 0x34, 0x56));
			source.SetHtmlValue("notes", "<b>bold</b> ]]> end");
			source.SetUrlValue("home", new Uri("http://example.org/a"));
			source.SetUnitValue("width", System.Web.UI.WebControls.Unit.Pixel(30));
			source.SetDateTimeValue("when", new DateTime(2026, 1, 2, 3, 4, 0));

			StringWriter xml = new StringWriter();
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// The culture switch covers both setting the double and the export, and the previous
			// culture is restored afterwards.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			// A site that writes decimal commas exports; one that does not imports.
			try
			{
				source.SetDoubleValue("ratio", 0.1 + 0.2);
				new PropertyValueExporter(source).ExportToXml(new XmlTextWriter(xml));
			}
			finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
			// The "]]>" in the HTML value forces the CDATA section to be split.
			Assert.Contains("<![CDATA[<b>bold</b> ]]", xml.ToString());
			// The non-editable version property is not exported.
			Assert.DoesNotContain("\"version\"", xml.ToString());

			DictionaryConfigurationData target = new DictionaryConfigurationData();
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml.ToString());
			int imported = new PropertyValueImporter(target).Import(document);

			// Thirteen of the fourteen defined properties are imported, which is every property
			// except version, including the ones still at their defaults.
			Assert.Equal(13, imported);
			// The exact double 0.30000000000000004 survives export under de-DE and import under
			// another culture.
			Assert.Equal(0.1 + 0.2, target.GetDoubleValue(target.GetProperty("ratio")));
			Assert.Equal(12, target.GetIntValue(target.GetProperty("count")));
			Assert.Equal("#123456", ColorTranslator.ToHtml(target.GetColorValue(target.GetProperty("color"))));
			Assert.Equal("<b>bold</b> ]]> end", target.GetHtmlValue(target.GetProperty("notes")));
			Assert.Equal(new Uri("http://example.org/a"), target.GetUrlValue(target.GetProperty("home")));
			Assert.Equal(System.Web.UI.WebControls.Unit.Pixel(30), target.GetUnitValue(target.GetProperty("width")));
			Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 0), target.GetDateTimeValue(target.GetProperty("when")));
		}
	}
}
