/*
 * Shows a property's stored value as plain read-only text instead of an editor;
 * Property.GetControl returns it whenever Editable is false. Render reads the value from
 * ConfigurationData with the getter for the property's DataType, or shows the matching selectable
 * value's label, and writes it HTML-encoded. The value setter, getter and change event do nothing,
 * and PropertyControl skips non-editable properties when binding and committing.
 */
using System;
using System.Web.UI;
using Valbeto.DynamicConfiguration.Components;
using System.Web;
using System.Drawing;
using System.Web.UI.WebControls;

namespace Valbeto.DynamicConfiguration.Controls
{
	internal class DefaultReadOnlyControl : Control, IPropertyControl
	{
		private Property _configurationProperty;
		private ConfigurationDataBase _configurationData;

		/// <summary>
		/// Renders to the markup stream
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Property.GetControl sets both references; if either is missing, nothing is rendered.
			if (ConfigurationData != null && ConfigurationProperty != null)
			{
				if (ConfigurationProperty.SelectableValues != null && ConfigurationProperty.SelectableValues.Count > 0)
				{
					// Selectable values are stored as strings, so the stored string is replaced by
					// the first entry whose Value matches it. For example, stored "2" with an
					// entry of Value "2" and Text "Two" renders "Two". With no match, the raw
					// stored string is shown.
					string value = ConfigurationData.GetStringValue(ConfigurationProperty);
					if (ConfigurationProperty.SelectableValues != null && ConfigurationProperty.SelectableValues.Count > 0)
					{
						foreach (PropertyValue selectableValue in ConfigurationProperty.SelectableValues)
						{
							if (selectableValue.Value == value)
							{
								value = ConfigurationData.GetResourceOrText(selectableValue.ResourceName, selectableValue.ResourceFile, selectableValue.Text);
								break;
							}
						}
					}

					// A null or empty result writes nothing at all.
					if (!string.IsNullOrEmpty(value))
						writer.Write(HttpUtility.HtmlEncode(value));
				}
				else
				{
					switch (ConfigurationProperty.DataType)
					{
						case PropertyType.Bool:
							writer.Write(HttpUtility.HtmlEncode(ConfigurationData.GetBoolValue(ConfigurationProperty).ToString()));
							break;
						case PropertyType.Color:
							// Color.Empty renders as an empty string rather than going through
							// ColorTranslator.ToHtml.
							Color color = ConfigurationData.GetColorValue(ConfigurationProperty);
							writer.Write(HttpUtility.HtmlEncode(color == Color.Empty ? string.Empty : ColorTranslator.ToHtml(color)));
							break;
						// Custom and Unit properties render no text in read-only mode.
						case PropertyType.Custom:
							break;
						case PropertyType.Date:
							// Date, DateTime and Time read the same stored DateTime and differ
							// only in format string, formatted with the current culture.
							writer.Write(HttpUtility.HtmlEncode(ConfigurationData.GetDateTimeValue(ConfigurationProperty).ToString("MMM d, yyyy")));
							break;
						case PropertyType.DateTime:
							writer.Write(HttpUtility.HtmlEncode(ConfigurationData.GetDateTimeValue(ConfigurationProperty).ToString("MMM d, yyyy h:mm tt")));
							break;
						case PropertyType.Double:
							writer.Write(HttpUtility.HtmlEncode(ConfigurationData.GetDoubleValue(ConfigurationProperty).ToString()));
							break;
						case PropertyType.Guid:
							writer.Write(HttpUtility.HtmlEncode(ConfigurationData.GetGuidValue(ConfigurationProperty).ToString()));
							break;
						case PropertyType.Int:
							writer.Write(HttpUtility.HtmlEncode(ConfigurationData.GetIntValue(ConfigurationProperty).ToString()));
							break;
						case PropertyType.Url:
							// A null Url writes nothing; otherwise the encoded result of
							// DecodeUrlValue is written.
							Uri url = ConfigurationData.GetUrlValue(ConfigurationProperty);
							if (url != null)
								writer.Write(HttpUtility.HtmlEncode(ConfigurationData.DecodeUrlValue(url).ToString()));
							break;
						case PropertyType.Html:
							// Html is the only case written without HtmlEncode, so the decoded
							// markup renders as HTML.
							writer.Write(ConfigurationData.DecodeHtmlValue(ConfigurationData.GetHtmlValue(ConfigurationProperty)));
							break;
						case PropertyType.String:
							writer.Write(HttpUtility.HtmlEncode(ConfigurationData.DecodeStringValue(ConfigurationData.GetStringValue(ConfigurationProperty))));
							break;
						case PropertyType.Time:
							writer.Write(HttpUtility.HtmlEncode(ConfigurationData.GetDateTimeValue(ConfigurationProperty).ToString("h:mm tt")));
							break;
						case PropertyType.Unit:
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the configuration property
		/// </summary>
		/// <value></value>
		public Property ConfigurationProperty
		{
			get { return _configurationProperty; }
			set { _configurationProperty = value; }
		}

		/// <summary>
		/// Gets or sets the configuration data
		/// </summary>
		/// <value></value>
		public ConfigurationDataBase ConfigurationData
		{
			get { return _configurationData; }
			set { _configurationData = value; }
		}

		/// <summary>
		/// sets the configuration property value
		/// </summary>
		/// <param name="value"></param>
		public void SetConfigurationPropertyValue(object value)
		{
		}

		/// <summary>
		/// Gets the configuration property value
		/// </summary>
		/// <returns></returns>
		public object GetConfigurationPropertyValue()
		{
			// Returns null because there is no edited value; CommitValue returns before reading it
			// when the property is not editable.
			return null;
		}

		/// <summary>
		/// Occurs when the value changes
		/// </summary>
		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			// Handlers are discarded, so the immediate rule processing that PropertyControl
			// subscribes never fires from this control.
			add { }
			remove { }
		}

		/// <summary>
		/// Gets a reference to the server control
		/// </summary>
		public Control Control
		{
			get { return this; }
		}
	}
}
