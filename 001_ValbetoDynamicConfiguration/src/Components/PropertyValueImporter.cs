using System;
using System.Drawing;
using System.Xml;

namespace Valbeto.DynamicConfiguration.Components
{
	/// <summary>
	/// Represents an object that can read exported configuration and set values
	/// </summary>
	public class PropertyValueImporter
	{
		private ConfigurationDataBase _configurationData;

		/// <summary>
		/// Constructs a new instance of the <see cref="PropertyValueImporter"/> class
		/// </summary>
		/// <param name="configurationData"></param>
		public PropertyValueImporter(ConfigurationDataBase configurationData)
		{
			_configurationData = configurationData;
		}

		/// <summary>
		/// Gets a reference to the underlying configuration data
		/// </summary>
		/// <value></value>
		public ConfigurationDataBase ConfigurationData
		{
			get { return _configurationData; }
		}

		/// <summary>
		/// Imports configuration values from a parent configuration node that matches the structure written by <see cref="PropertyValueExporter.ExportToXml"/>
		/// </summary>
		/// <param name="parentNode"></param>
		public virtual int Import(XmlNode parentNode)
		{
			// Returns 0 when there is no properties node, so an empty import is not an error.
			XmlNode propertiesNode = parentNode.SelectSingleNode("properties");
			if (propertiesNode == null)
				return 0;

			int totalImported = 0;


			foreach (XmlNode node in propertiesNode.ChildNodes)
			{
				if (node.Name == "property")
				{
					string propertyId = node.Attributes["id"] == null ? string.Empty : node.Attributes["id"].Value;
					// Compared lower-case against the enum name, so "DateTime" and "datetime" both
					// match.
					string propertyType = node.Attributes["dataType"] == null ? string.Empty : node.Attributes["dataType"].Value.ToLower();
					Property property = ConfigurationData.GetProperty(propertyId);

					//ensure the types match and the set method imports successfully
					if (property != null && property.DataType.ToString().ToLower() == propertyType && SetPropertyValue(property, node))
						totalImported++;
				}
			}

			return totalImported;
		}

		/// <summary>
		/// Sets the property value.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <param name="node">The node.</param>
		/// <returns></returns>
		public virtual bool SetPropertyValue(Property property, XmlNode node)
		{
			XmlNode valueNode = node.SelectSingleNode("value");
			if (valueNode == null)
				return false;

			switch (property.DataType)
			{
				case (PropertyType.Color):
					ConfigurationData.SetColorValue(property, string.IsNullOrEmpty(valueNode.InnerText) ? Color.Empty : ColorTranslator.FromHtml(valueNode.InnerText));
					return true;
				case (PropertyType.Bool):
					// Parse methods throw on malformed text, which ends the whole import instead
					// of skipping that property.
					ConfigurationData.SetBoolValue(property, bool.Parse(valueNode.InnerText));
					return true;
				case (PropertyType.Date):
				case (PropertyType.Time):
				case (PropertyType.DateTime):
					// DateTime.Parse uses the current culture, so exported dates must be in a
					// format that culture accepts.
					ConfigurationData.SetDateTimeValue(property, DateTime.Parse(valueNode.InnerText));
					return true;
				case (PropertyType.Double):
					ConfigurationData.SetDoubleValue(property, double.Parse(valueNode.InnerText, System.Globalization.CultureInfo.InvariantCulture));
					return true;
				case (PropertyType.Guid):
					ConfigurationData.SetGuidValue(property, string.IsNullOrEmpty(valueNode.InnerText) ? Guid.Empty : new Guid(valueNode.InnerText));
					return true;
				case (PropertyType.Int):
					ConfigurationData.SetIntValue(property, int.Parse(valueNode.InnerText));
					return true;
				case (PropertyType.Url):
					ConfigurationData.SetUrlValue(property, string.IsNullOrEmpty(valueNode.InnerText) ? null : new Uri(valueNode.InnerText, UriKind.RelativeOrAbsolute));

					XmlNode contentNode = node.SelectSingleNode("content");
					// Embedded content is written only when both the URL and its base64 payload
					// are present.
					if (contentNode != null && !string.IsNullOrEmpty(contentNode.InnerText) && !string.IsNullOrEmpty(valueNode.InnerText))
						WriteUrlContent(valueNode.InnerText, property, Convert.FromBase64String(contentNode.InnerText));

					return true;
				case (PropertyType.Unit):
					ConfigurationData.SetUnitValue(property, System.Web.UI.WebControls.Unit.Parse(valueNode.InnerText));
					return true;
				case (PropertyType.String):
					ConfigurationData.SetStringValue(property, valueNode.InnerText);
					return true;
				case (PropertyType.Html):
					ConfigurationData.SetHtmlValue(property, valueNode.InnerText);
					return true;
				case (PropertyType.Custom):
					ConfigurationData.SetCustomValue(property, valueNode.InnerText);
					return true;
			}
			return false;
		}

		/// <summary>
		/// Does nothing by default; override it to store imported URL content.
		/// </summary>
		public virtual void WriteUrlContent(string url, Property property, byte[] content)
		{

		}
	}
}
