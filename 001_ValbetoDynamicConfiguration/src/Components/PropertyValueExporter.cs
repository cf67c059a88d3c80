/*
 * Writes the current configuration values as XML: a properties element holding a property element,
 * with id and dataType attributes, for each visible and editable property in each visible group.
 * GetValue turns each typed value into text and WritePropertyValue writes it. Url values can also
 * carry bytes as base64 when GetUrlContent is overridden to return them.
 */
using System;
using System.Drawing;

namespace Valbeto.DynamicConfiguration.Components
{
	public class PropertyValueExporter
	{
		private ConfigurationDataBase _configurationData;

		public PropertyValueExporter(ConfigurationDataBase configurationData)
		{
			this._configurationData = configurationData;
		}

		public ConfigurationDataBase ConfigurationData
		{
			get { return this._configurationData; }
		}

		public virtual void ExportToXml(System.Xml.XmlTextWriter writer)
		{
			// The caller's writer is switched to indented output and flushed at the end, but it is
			// not closed.
			writer.Formatting = System.Xml.Formatting.Indented;
			writer.WriteStartElement("properties");

			foreach (PropertyGroup g in this.ConfigurationData.PropertyGroups)
			{
				if (g.Visible)
				{
					foreach (Property p in g.GetAllProperties())
					{
						if (p.Visible && p.Editable)
						{
							string value = this.GetValue(p);
							// Only null is skipped. An empty string, such as the text for an empty
							// colour, Guid or Url, still writes a property with an empty value.
							if (value != null)
							{
								writer.WriteStartElement("property");
								writer.WriteAttributeString("id", p.ID);
								writer.WriteAttributeString("dataType", p.DataType.ToString());

								this.WritePropertyValue(value, p, writer);

								writer.WriteEndElement();
							}
						}
					}
				}
			}

			writer.WriteEndElement();
			writer.Flush();
		}

		protected virtual string GetValue(Property property)
		{
			switch (property.DataType)
			{
				case PropertyType.Color:
					Color cValue = this.ConfigurationData.GetColorValue(property);
					// ColorTranslator.ToHtml keeps known colour names, so Color.Red gives Red,
					// while Color.FromArgb(255, 0, 0) gives #FF0000.
					return (cValue == Color.Empty) ? String.Empty : System.Drawing.ColorTranslator.ToHtml(cValue);
				case PropertyType.Bool:
					return this.ConfigurationData.GetBoolValue(property).ToString();
				case PropertyType.Date:
				case PropertyType.Time:
				case PropertyType.DateTime:
					return this.ConfigurationData.GetDateTimeValue(property).ToString("yyyy-MM-dd HH:mm:ss");
				case PropertyType.Double:
					// The R format with the invariant culture round-trips the double, so 0.1 is
					// written as 0.1, with a dot in every culture.
					return this.ConfigurationData.GetDoubleValue(property).ToString("R", System.Globalization.CultureInfo.InvariantCulture);
				case PropertyType.Guid:
					Guid gValue = this.ConfigurationData.GetGuidValue(property);
					return (gValue == Guid.Empty) ? String.Empty : gValue.ToString();
				case PropertyType.Int:
					return this.ConfigurationData.GetIntValue(property).ToString();
				case PropertyType.Url:
					Uri uValue = this.ConfigurationData.GetUrlValue(property);
					return (uValue == null) ? String.Empty : uValue.ToString();
				case PropertyType.Unit:
					return this.ConfigurationData.GetUnitValue(property).ToString();
				case PropertyType.String:
					return this.ConfigurationData.GetStringValue(property);
				case PropertyType.Custom:
					return this.ConfigurationData.GetCustomValue(property);
				case PropertyType.Html:
					return this.ConfigurationData.GetHtmlValue(property);
				default:
					// Any data type not listed above gives null, so ExportToXml leaves that
					// property out entirely.
					return null;
			}
		}

		protected virtual void WritePropertyValue(string value, Property property, System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("value");
			// Html is written raw inside CDATA. For example, a]]>b becomes
			// <![CDATA[a]]]]><![CDATA[>b]]>, two sections that read back as the original text.
			if (property.DataType == PropertyType.Html)
				writer.WriteRaw("<![CDATA[" + value.Replace("]]>", "]]]]><![CDATA[>") + "]]>"); // a "]]>" in the text splits the section
			else
				writer.WriteValue(value);
			writer.WriteEndElement();

			// The content element is only attempted for a non-empty Url value, and it follows the
			// value element inside the same property.
			if (property.DataType == PropertyType.Url && !String.IsNullOrEmpty(value))
			{
				byte[] contents = this.GetUrlContent(value, property);
				if (contents != null)
				{
					writer.WriteStartElement("content");
					writer.WriteCData(Convert.ToBase64String(contents));
					writer.WriteEndElement();
				}
			}
		}

		protected virtual byte[] GetUrlContent(string url, Property property)
		{
			// Returning null writes no content element; an override can return bytes to embed
			// under the URL's value.
			return null;
		}
	}
}
