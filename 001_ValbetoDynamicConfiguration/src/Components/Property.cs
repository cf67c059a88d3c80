using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;

using Valbeto.DynamicConfiguration.Controls;

namespace Valbeto.DynamicConfiguration.Components
{
	/// <summary>
	/// An instance of a configuration property/setting
	/// </summary>
	public class Property
	{
		private string _id;
		private string _resourceName;
		private string _resourceFile;
		private string _text;
		private string _descriptionResourceName;
		private string _descriptionResourceFile;
		private string _descriptionText;
		private int _orderNumber;
		private string _defaultValue;
		private PropertyType _dataType = PropertyType.String;
		/// <summary>
		/// Never null, so callers' null checks on SelectableValues and Rules never take that
		/// branch; an empty list means none.
		/// </summary>
		private List<PropertyValue> _values = new List<PropertyValue>();
		private List<PropertyRule> _rules = new List<PropertyRule>();
		private bool _editable = true;
		private bool _visible = true;
		private Type _controlType;
		private NameValueCollection _attributes = new NameValueCollection();

		/// <summary>
		/// Gets the id of the control/configuration payload
		/// </summary>
		public string ID
		{
			get { return _id; }
		}

		/// <summary>
		/// Gets or sets the text the control should be labeled with
		/// </summary>
		public string ResourceName
		{
			get { return _resourceName; }
			set { _resourceName = value; }
		}

		/// <summary>
		/// Gets or sets the text the control should be labeled with
		/// </summary>
		public string ResourceFile
		{
			get { return _resourceFile; }
			set { _resourceFile = value; }
		}

		/// <summary>
		/// Gets or sets the text the control should be labeled with
		/// </summary>
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		/// <summary>
		/// Gets or sets the description the control should show
		/// </summary>
		public string DescriptionResourceName
		{
			get { return _descriptionResourceName; }
			set { _descriptionResourceName = value; }
		}

		/// <summary>
		/// Gets or sets the description the control should show
		/// </summary>
		public string DescriptionResourceFile
		{
			get { return _descriptionResourceFile; }
			set { _descriptionResourceFile = value; }
		}

		/// <summary>
		/// Gets or sets the description the control should show
		/// </summary>
		public string DescriptionText
		{
			get { return _descriptionText; }
			set { _descriptionText = value; }
		}

		/// <summary>
		/// Gets or sets the order number of the control
		/// </summary>
		public int OrderNumber
		{
			get { return _orderNumber; }
			set { _orderNumber = value; }
		}

		/// <summary>
		/// Gets or sets the data type
		/// </summary>
		public PropertyType DataType
		{
			get { return _dataType; }
			set { _dataType = value; }
		}

		/// <summary>
		/// Gets a generic list of available values a property can have
		/// </summary>
		public List<PropertyValue> SelectableValues
		{
			get { return _values; }
		}

		/// <summary>
		/// Gets a generic list of rules associated with the property
		/// </summary>
		public List<PropertyRule> Rules
		{
			get { return _rules; }
		}

		/// <summary>
		/// Gets or sets the default value for the property
		/// </summary>
		public string DefaultValue
		{
			get { return _defaultValue; }
			set { _defaultValue = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the property can be edited after it is set
		/// </summary>
		/// <value></value>
		public bool Editable
		{
			get { return _editable; }
			set { _editable = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the property should be visible in the ui
		/// </summary>
		/// <value></value>
		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; }
		}

		/// <summary>
		/// Gets or sets the type of control to create if the <see cref="PropertyType"/> is set to Custom
		/// </summary>
		/// <value></value>
		public Type ControlType
		{
			get { return _controlType; }
			set { _controlType = value; }
		}

		/// <summary>
		/// Gets any additional attributes that were defined in the configuration xml
		/// </summary>
		public NameValueCollection Attributes
		{
			get { return _attributes; }
		}

		/// <summary>
		/// Gets an <see cref="IPropertyControl"/> that represents the property
		/// </summary>
		/// <param name="configurationData"></param>
		/// <returns></returns>
		public IPropertyControl GetControl(ConfigurationDataBase configurationData)
		{
			IPropertyControl propertyControl = null;

			// Non-editable properties always get the read-only control, ahead of any ControlType
			// or selectable values.
			if (!Editable)
			{
				propertyControl = new DefaultReadOnlyControl();
				propertyControl.ConfigurationData = configurationData;
				propertyControl.ConfigurationProperty = this;
			}
			//if there or selectable values
			else if (SelectableValues != null && SelectableValues.Count > 0)
			{
				//and no control type is specified
				if (ControlType == null)
				{
					//use the default list control
					propertyControl = new DefaultValueSelectionControl();
					propertyControl.ConfigurationData = configurationData;
					propertyControl.ConfigurationProperty = this;
				}
				else
				{
					// A ControlType that does not implement IPropertyControl yields null here and
					// the next line throws NullReferenceException.
					propertyControl = Activator.CreateInstance(ControlType) as IPropertyControl;
					propertyControl.ConfigurationData = configurationData;
					propertyControl.ConfigurationProperty = this;
				}
				// Selectable values are loaded only into controls that implement
				// IPropertyValuesControl.
				if (propertyControl is IPropertyValuesControl)
					((IPropertyValuesControl)propertyControl).SetPropertyValues(SelectableValues.ToArray());
			}
			//otherwise
			else
			{
				//if there is no data type specified
				if (ControlType == null)
				{
					switch (DataType)
					{
						case PropertyType.Color:
							propertyControl = new DefaultColorControl();
							break;
						case PropertyType.Bool:
							propertyControl = new DefaultBoolControl();
							break;
						case PropertyType.Custom:
							// Custom data needs an explicit control type, so a missing one fails
							// at once instead of rendering nothing.
							throw new InvalidOperationException("The control type for the '" + ID + "' control could not be loaded.  A ControlType should be defined for controls with DataType='Custom'.");
						case PropertyType.Date:
							propertyControl = new DefaultDateControl();
							break;
						case PropertyType.DateTime:
							propertyControl = new DefaultDateTimeControl();
							break;
						case PropertyType.Double:
							propertyControl = new DefaultDoubleControl();
							break;
						case PropertyType.Guid:
							propertyControl = new DefaultGuidControl();
							break;
						case PropertyType.Int:
							propertyControl = new DefaultIntControl();
							break;
						case PropertyType.String:
							propertyControl = new DefaultStringControl();
							break;
						case PropertyType.Time:
							propertyControl = new DefaultTimeControl();
							break;
						case PropertyType.Url:
							propertyControl = new DefaultUrlControl();
							break;
						case PropertyType.Unit:
							propertyControl = new DefaultUnitControl();
							break;
						case PropertyType.Html:
							propertyControl = new DefaultHtmlControl();
							break;
					}
				}
				else
				{
					// A type that does not implement IPropertyControl yields null; the property is
					// then rendered with no control.
					propertyControl = Activator.CreateInstance(ControlType) as IPropertyControl;
				}

				if (propertyControl != null)
				{
					propertyControl.ConfigurationData = configurationData;
					propertyControl.ConfigurationProperty = this;
				}
			}

			return propertyControl;
		}

		/// <summary>
		/// Constructs a new instance of the <see cref="Property"/> class
		/// </summary>
		public Property(string id, string text, PropertyType type, int orderNumber, string defaultValue)
		{
			_id = id;
			ResourceName = string.Empty;
			ResourceFile = string.Empty;
			Text = text;
			DescriptionResourceName = string.Empty;
			DescriptionResourceFile = string.Empty;
			DescriptionText = string.Empty;
			OrderNumber = orderNumber;
			DataType = type;
			DefaultValue = defaultValue;
			Editable = true;
			Visible = true;
			ControlType = null;
		}

		#region Xml configuration parsing

		/// <summary>
		/// Constructs a new instance of the <see cref="Property"/> class
		/// </summary>
		/// <param name="node"></param>
		/// <param name="defaultOrderNumber"></param>
		public Property(XmlNode node, int defaultOrderNumber)
			: this(node, defaultOrderNumber, null)
		{ }

		/// <summary>
		/// Constructs a new instance of the <see cref="Property"/> class
		/// </summary>
		/// <param name="node"></param>
		/// <param name="defaultOrderNumber"></param>
		/// <param name="parserHelper"></param>
		public Property(XmlNode node, int defaultOrderNumber, IXmlConfigurationParserHelper parserHelper)
		{
			_id = node.Attributes["id"] == null ? string.Empty : node.Attributes["id"].Value;
			ResourceName = node.Attributes["resourceName"] == null ? string.Empty : node.Attributes["resourceName"].Value;
			ResourceFile = node.Attributes["resourceFile"] == null ? string.Empty : node.Attributes["resourceFile"].Value;
			Text = node.Attributes["text"] == null ? string.Empty : node.Attributes["text"].Value;
			DescriptionResourceName = node.Attributes["descriptionResourceName"] == null ? string.Empty : node.Attributes["descriptionResourceName"].Value;
			DescriptionResourceFile = node.Attributes["descriptionResourceFile"] == null ? string.Empty : node.Attributes["descriptionResourceFile"].Value;
			DescriptionText = node.Attributes["descriptionText"] == null ? string.Empty : node.Attributes["descriptionText"].Value;
			DefaultValue = node.Attributes["defaultValue"] == null ? string.Empty : node.Attributes["defaultValue"].Value;
			// The default number holds unless orderNumber parses.
			OrderNumber = defaultOrderNumber;
			int orderNumber;
			if (node.Attributes["orderNumber"] != null && !string.IsNullOrEmpty(node.Attributes["orderNumber"].Value) && int.TryParse(node.Attributes["orderNumber"].Value, out orderNumber))
				OrderNumber = orderNumber;
			// An unknown dataType is swallowed and leaves the String default.
			DataType = PropertyType.String;
			if (node.Attributes["dataType"] != null && !string.IsNullOrEmpty(node.Attributes["dataType"].Value))
			{
				try
				{
					DataType = (PropertyType)Enum.Parse(typeof(PropertyType), node.Attributes["dataType"].Value, true);
				}
				catch
				{ }
			}
			// Editable is not reset here; it keeps the field initializer's true unless the
			// attribute parses, and so does Visible.
			bool boolValue;
			if (node.Attributes["editable"] != null && !string.IsNullOrEmpty(node.Attributes["editable"].Value) && bool.TryParse(node.Attributes["editable"].Value, out boolValue))
				Editable = boolValue;
			Visible = true;
			if (node.Attributes["visible"] != null && !string.IsNullOrEmpty(node.Attributes["visible"].Value) && bool.TryParse(node.Attributes["visible"].Value, out boolValue))
				Visible = boolValue;
			ControlType = null;
			if (node.Attributes["controlType"] != null && !string.IsNullOrEmpty(node.Attributes["controlType"].Value))
			{
				try
				{
					// Type.GetType returns null for a name it cannot resolve, which leaves the
					// property on its default control.
					ControlType = node.Attributes["controlType"] == null ? null : Type.GetType(node.Attributes["controlType"].Value);
				}
				catch
				{ }
			}
			foreach (XmlAttribute attribute in node.Attributes)
			{
				// Any attribute not consumed above goes into Attributes for controls to read, such
				// as width or selectListHeight.
				if (attribute.Name != "id" && attribute.Name != "resourceName" && attribute.Name != "resourceFile" && attribute.Name != "text" && attribute.Name != "descriptionResourceName" && attribute.Name != "descriptionResourceFile" && attribute.Name != "descriptionText" && attribute.Name != "orderNumber" && attribute.Name != "dataType" && attribute.Name != "defaultValue" && attribute.Name != "editable" && attribute.Name != "visible" && attribute.Name != "controlType")
					Attributes[attribute.Name] = attribute.Value;
			}

			foreach (XmlNode propertyNode in node.ChildNodes)
			{
				if (propertyNode.Name == "propertyValue")
					SelectableValues.Add(new PropertyValue(propertyNode, SelectableValues.Count + 1000000, parserHelper));
				else if (propertyNode.Name == "propertyRule")
					Rules.Add(new PropertyRule(propertyNode, parserHelper));
				else if (propertyNode.Name == "defaultValue")
					DefaultValue = propertyNode.InnerText;
			}
			SelectableValues.Sort(new PropertyValueSorter());
			// The helper runs after the property is fully built, so it sees the final values,
			// rules and attributes.
			if (parserHelper != null)
				parserHelper.PropertyParsed(node, this);
		}
		#endregion
	}
}
