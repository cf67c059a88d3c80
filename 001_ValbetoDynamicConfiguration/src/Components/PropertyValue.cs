/*
 * Builds one option entry for a property control, such as a drop-down item, either directly from a
 * value, text and order number or from an XML node. The XML constructor reads the known
 * attributes, falls back to empty strings and a caller-supplied order number, and copies every
 * other attribute into Attributes. An optional parser helper is called last, with the finished
 * object.
 */
using System.Collections.Specialized;
using System.Web.UI;
using System.Xml;

namespace Valbeto.DynamicConfiguration.Components
{
	/// <summary>
	/// This object is used to create lists of values for <see cref="Controls.PropertyControl">property controls</see>,
	/// such as the options of a drop-down list.
	/// </summary>
	public class PropertyValue
	{
		/// <summary>
		/// Created with the object and exposed only through a getter, so Attributes is never null,
		/// even for the non-XML constructor.
		/// </summary>
		private NameValueCollection _attributes = new NameValueCollection();

		public string Value 
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		private string _value;

		public string ResourceName
		{
			get
			{
				return _resourceName;
			}
			set
			{
				_resourceName = value;
			}
		}

		private string _resourceName;

		public string ResourceFile
		{
			get
			{
				return _resourceFile;
			}
			set
			{
				_resourceFile = value;
			}
		}

		private string _resourceFile;

		public string Text 
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}

		private string _text;

		public int OrderNumber
		{
			get
			{
				return _orderNumber;
			}
			set
			{
				_orderNumber = value;
			}
		}

		private int _orderNumber;

		public NameValueCollection Attributes 
		{
			get
			{
				return _attributes;
			}
		}

		/// <summary>
		/// Resource name and file are set empty, so only the given text describes this entry.
		/// </summary>
		public PropertyValue(string value, string text, int orderNumber)
		{
			Value = value;
			ResourceName = string.Empty;
			ResourceFile = string.Empty;
			Text = text;
			OrderNumber = orderNumber;
		}

		/// <summary>
		/// Passes a null helper, so no parse callback runs.
		/// </summary>
		public PropertyValue(XmlNode node, int defaultOrderNumber) : this(node, defaultOrderNumber, null)
		{
			
		}

		/// <summary>
		/// Each missing attribute becomes an empty string rather than null. For example, &lt;item
		/// value="a" text="A" css="x"/&gt; gives Value "a", Text "A", empty resource fields, the
		/// default order number, and Attributes["css"] = "x".
		/// </summary>
		public PropertyValue(XmlNode node, int defaultOrderNumber, IXmlConfigurationParserHelper parserHelper)
		{
			Value = node.Attributes["value"] == null ? string.Empty : node.Attributes["value"].Value;
			ResourceName = node.Attributes["resourceName"] == null ? string.Empty : node.Attributes["resourceName"].Value;
			ResourceFile = node.Attributes["resourceFile"] == null ? string.Empty : node.Attributes["resourceFile"].Value;
			Text = node.Attributes["text"] == null ? string.Empty : node.Attributes["text"].Value;
			OrderNumber = defaultOrderNumber;

			// An absent, empty or unparsable attribute keeps the default.
			int orderNumber;
			if (node.Attributes["orderNumber"] != null && !string.IsNullOrEmpty(node.Attributes["orderNumber"].Value) && int.TryParse(node.Attributes["orderNumber"].Value, out orderNumber))
				OrderNumber = orderNumber;

			// Attribute names are compared case-sensitively, so an attribute written as "Value"
			// lands in Attributes rather than in Value.
			foreach (XmlAttribute attribute in node.Attributes)
			{
				if (attribute.Name != "value" && attribute.Name != "resourceName" && attribute.Name != "resourceFile" && attribute.Name != "text" && attribute.Name != "orderNumber")
					Attributes[attribute.Name] = attribute.Value;
			}

			// Runs after every field and extra attribute is set, so the helper sees the fully
			// populated object.
			if (parserHelper != null)
				parserHelper.PropertyValueParsed(node, this);
		}
	}
}
