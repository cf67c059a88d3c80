/*
 * Reads one "propertySubGroup" element, or is built from code, with the same descriptive fields
 * and pass-through Attributes as a property group but with only a flat list of properties. Only
 * "property" children are taken; a nested subgroup or any other child is ignored. Each property
 * without an orderNumber defaults to its position plus 1000000. The list is sorted before the
 * optional parser helper receives the finished subgroup.
 */
using System;

namespace Valbeto.DynamicConfiguration.Components
{
	public class PropertySubGroup
	{
		private string _id;
		private string _resourceName;
		private string _resourceFile;
		private string _text;
		private string _descriptionResourceName;
		private string _descriptionResourceFile;
		private string _descriptionText;
		private int _orderNumber;
		private bool _visible = true;
		private System.Collections.Generic.List<Property> _properties = new System.Collections.Generic.List<Property>();
		private System.Collections.Specialized.NameValueCollection _attributes = new System.Collections.Specialized.NameValueCollection();

		public string ID
		{
			get { return this._id; }
		}

		public string ResourceName
		{
			get { return this._resourceName; }
			set { this._resourceName = value; }
		}

		public string ResourceFile
		{
			get { return this._resourceFile; }
			set { this._resourceFile = value; }
		}

		public string Text
		{
			get { return this._text; }
			set { this._text = value; }
		}

		public string DescriptionResourceName
		{
			get { return this._descriptionResourceName; }
			set { this._descriptionResourceName = value; }
		}

		public string DescriptionResourceFile
		{
			get { return this._descriptionResourceFile; }
			set { this._descriptionResourceFile = value; }
		}

		public string DescriptionText
		{
			get { return this._descriptionText; }
			set { this._descriptionText = value; }
		}

		public int OrderNumber
		{
			get { return this._orderNumber; }
			set { this._orderNumber = value; }
		}

		public bool Visible
		{
			get { return this._visible; }
			set { this._visible = value; }
		}

		/// <summary>
		/// This is the live list; a containing group's GetAllProperties copies it as one block in
		/// this order.
		/// </summary>
		public System.Collections.Generic.List<Property> Properties
		{
			get { return this._properties; }
		}

		public System.Collections.Specialized.NameValueCollection Attributes
		{
			get { return this._attributes; }
		}

		/// <summary>
		/// A subgroup built from code starts with no properties and with String.Empty descriptions
		/// and resource names.
		/// </summary>
		public PropertySubGroup(string id, string text, int orderNumber)
		{
			this._id = id;
			this.ResourceName = String.Empty;
			this.ResourceFile = String.Empty;
			this.Text = text;
			this.DescriptionResourceName = String.Empty;
			this.DescriptionResourceFile = String.Empty;
			this.DescriptionText = String.Empty;
			this.OrderNumber = orderNumber;
			this.Visible = true;
		}

		public PropertySubGroup(System.Xml.XmlNode node, int defaultOrderNumber)
			: this(node, defaultOrderNumber, null)
		{
		}

		/// <summary>
		/// parserHelper may be null, in which case PropertySubGroupParsed is not called.
		/// </summary>
		public PropertySubGroup(System.Xml.XmlNode node, int defaultOrderNumber, IXmlConfigurationParserHelper parserHelper)
		{
			this._id = (node.Attributes["id"] == null) ? String.Empty : node.Attributes["id"].Value;
			this.ResourceName = (node.Attributes["resourceName"] == null) ? String.Empty : node.Attributes["resourceName"].Value;
			this.ResourceFile = (node.Attributes["resourceFile"] == null) ? String.Empty : node.Attributes["resourceFile"].Value;
			this.Text = (node.Attributes["text"] == null) ? String.Empty : node.Attributes["text"].Value;
			this.DescriptionResourceName = (node.Attributes["descriptionResourceName"] == null) ? String.Empty : node.Attributes["descriptionResourceName"].Value;
			this.DescriptionResourceFile = (node.Attributes["descriptionResourceFile"] == null) ? String.Empty : node.Attributes["descriptionResourceFile"].Value;
			this.DescriptionText = (node.Attributes["descriptionText"] == null) ? String.Empty : node.Attributes["descriptionText"].Value;

			this.OrderNumber = defaultOrderNumber;
			int orderNumber;
			// Example: orderNumber="7" gives 7, while a missing, empty or unparsable value such as
			// "7.5" keeps defaultOrderNumber.
			if (node.Attributes["orderNumber"] != null && !String.IsNullOrEmpty(node.Attributes["orderNumber"].Value) && Int32.TryParse(node.Attributes["orderNumber"].Value, out orderNumber))
				this.OrderNumber = orderNumber;

			this.Visible = true;
			// Only "true" or "false", in any letter case, changes visibility; any other text
			// leaves the subgroup visible.
			if (node.Attributes["visible"] != null && !String.IsNullOrEmpty(node.Attributes["visible"].Value))
			{
				bool visible;
				if (Boolean.TryParse(node.Attributes["visible"].Value, out visible))
					this._visible = visible;
			}

			// Collect all other attributes.
			foreach (System.Xml.XmlAttribute a in node.Attributes)
			{
				// The nine names parsed above are left out and are matched case-sensitively; every
				// other attribute is copied with its value.
				if (a.Name != "id" &&
					a.Name != "resourceName" &&
					a.Name != "resourceFile" &&
					a.Name != "text" &&
					a.Name != "descriptionResourceName" &&
					a.Name != "descriptionResourceFile" &&
					a.Name != "descriptionText" &&
					a.Name != "orderNumber" &&
					a.Name != "visible")
				{
					this.Attributes[a.Name] = a.Value;
				}
			}

			foreach (System.Xml.XmlNode child in node.ChildNodes)
			{
				// The default counts only properties added so far: unnumbered ones get 1000000,
				// 1000001 and so on, rising in document order.
				if (child.Name.Equals("property"))
					this.Properties.Add(new Property(child, this.Properties.Count + 1000000, parserHelper));
			}

			// Sort all the properties.
			this.Properties.Sort(new PropertySorter());

			// Called after sorting, so the helper sees the final property order.
			if (parserHelper != null)
				parserHelper.PropertySubGroupParsed(node, this);
		}
	}
}
