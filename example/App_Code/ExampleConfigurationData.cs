/*
 * Keeps a settings store backed by two files in an App_Data folder: definition.xml gives the
 * property groups and values.xml gives the stored strings. The constructor reads both files, and a
 * missing values file leaves the store empty, so every property falls back to its default. Reads
 * and writes use an in-memory dictionary, and InternalCommit writes that whole dictionary back to
 * values.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using Valbeto.DynamicConfiguration.Components;

namespace Example
{
	/// <summary>
	/// The example's settings store: the definition is App_Data/definition.xml, the values are kept
	/// in App_Data/values.xml. Clones share the file and the values read from it.
	/// </summary>
	public class ExampleConfigurationData : ConfigurationDataBase
	{
		private readonly string valuesFile;
		private readonly PropertyGroup[] groups;
		private readonly Dictionary<string, string> values;

		public ExampleConfigurationData(string appDataFolder)
		{
			XmlDocument definition = new XmlDocument();
			definition.Load(Path.Combine(appDataFolder, "definition.xml"));
			groups = PropertyGroup.ParseAll(definition.DocumentElement.ChildNodes);

			valuesFile = Path.Combine(appDataFolder, "values.xml");
			values = new Dictionary<string, string>();
			// Without values.xml the dictionary starts empty, so every read returns the caller's
			// default.
			if (File.Exists(valuesFile))
			{
				XmlDocument stored = new XmlDocument();
				stored.Load(valuesFile);
				// Each child element's id attribute is the key and its text is the value; a
				// repeated id keeps the last text read.
				foreach (XmlElement value in stored.DocumentElement.ChildNodes)
					values[value.GetAttribute("id")] = value.InnerText;
			}
		}

		private ExampleConfigurationData(ExampleConfigurationData source)
		{
			valuesFile = source.valuesFile;
			groups = source.groups;
			// The clone gets the same dictionary instance, so a value set through a clone is also
			// seen by the source.
			values = source.values;
		}

		public override PropertyGroup[] PropertyGroups
		{
			get { return groups; }
		}

		public override ConfigurationDataBase Clone()
		{
			return new ExampleConfigurationData(this);
		}

		protected override string GetValueInternal(string propertyName, string defaultValue)
		{
			string value;
			return values.TryGetValue(propertyName, out value) ? value : defaultValue;
		}

		protected override void SetValueInternal(string propertyName, string value)
		{
			// A null value removes the key, so later reads return the default.
			if (value == null)
				values.Remove(propertyName);
			else
				values[propertyName] = value;
		}

		protected override void InternalCommit()
		{
			// The writer overwrites values.xml with one value element per dictionary entry.
			using (XmlTextWriter writer = new XmlTextWriter(valuesFile, System.Text.Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartElement("values");
				foreach (KeyValuePair<string, string> value in values)
				{
					writer.WriteStartElement("value");
					writer.WriteAttributeString("id", value.Key);
					writer.WriteString(value.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		public override string GetResourceOrText(string resourceName, string resourceFile, string text)
		{
			if (string.IsNullOrEmpty(resourceName))
				return text;
			// The text is returned when no resource name is given or the lookup does not give a
			// string.
			return HttpContext.GetGlobalResourceObject(resourceFile, resourceName) as string ?? text;
		}
	}
}
