/*
 * Builds a property group either from code or from one XML element. Known attributes fill typed
 * fields, every other attribute goes into Attributes, and "property" and "propertySubGroup"
 * children become two lists that are sorted. A child without an orderNumber defaults to its
 * position among both kinds of children plus 1000000, so these defaults rise in document order.
 * GetAllProperties then merges the direct properties with each subgroup's properties into one flat
 * list by OrderNumber. ParseAll builds every "propertyGroup" element of a node list this way and
 * sorts the groups.
 */
using System;

namespace Valbeto.DynamicConfiguration.Components
{
	public class PropertyGroup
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
		private System.Collections.Generic.List<PropertySubGroup> _propertySubGroups = new System.Collections.Generic.List<PropertySubGroup>();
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
		/// This returns the live list, not a copy, so anything added through it shows up in
		/// GetAllProperties without being re-sorted.
		/// </summary>
		public System.Collections.Generic.List<Property> Properties
		{
			get { return this._properties; }
		}

		public System.Collections.Generic.List<PropertySubGroup> PropertySubGroups
		{
			get { return this._propertySubGroups; }
		}

		public System.Collections.Specialized.NameValueCollection Attributes
		{
			get { return this._attributes; }
		}

		/// <summary>
		/// Works like one merge step of a merge sort, comparing the OrderNumber at the head of each
		/// list, so the result is ordered only if both lists are already ascending. A subgroup adds
		/// all its properties as one block in its own list order, whether or not it is Visible.
		/// Example: properties at 1 and 5 and a subgroup at 3 holding a and b give p1, a, b, p5. A
		/// new list is built on each call, and empty lists give an empty result.
		/// </summary>
		public System.Collections.Generic.List<Property> GetAllProperties()
		{
			System.Collections.Generic.List<Property> all = new System.Collections.Generic.List<Property>();
			int propertyIndex = 0;
			int subGroupIndex = 0;
			while (propertyIndex < this.Properties.Count || subGroupIndex < this.PropertySubGroups.Count)
			{
				if (propertyIndex < this.Properties.Count && subGroupIndex < this.PropertySubGroups.Count)
				{
					// On a tie the subgroup is taken first, because a property goes first only
					// when its number is strictly smaller.
					if (this.Properties[propertyIndex].OrderNumber < this.PropertySubGroups[subGroupIndex].OrderNumber)
					{
						all.Add(this.Properties[propertyIndex]);
						propertyIndex += 1;
					}
					else
					{
						all.AddRange(this.PropertySubGroups[subGroupIndex].Properties);
						subGroupIndex += 1;
					}
				}
				else if (propertyIndex < this.Properties.Count)
				{
					all.Add(this.Properties[propertyIndex]);
					propertyIndex += 1;
				}
				else
				{
					all.AddRange(this.PropertySubGroups[subGroupIndex].Properties);
					subGroupIndex += 1;
				}
			}

			return all;
		}

		public PropertyGroup(string id, string text, int orderNumber)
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

		public PropertyGroup(System.Xml.XmlNode node, int defaultOrderNumber)
			: this(node, defaultOrderNumber, null)
		{
		}

		/// <summary>
		/// parserHelper may be null, in which case no callback is made.
		/// </summary>
		public PropertyGroup(System.Xml.XmlNode node, int defaultOrderNumber, IXmlConfigurationParserHelper parserHelper)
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
			// The default stays when orderNumber is missing, empty or not an Int32, for example
			// "abc" or a number beyond the Int32 range.
			if (node.Attributes["orderNumber"] != null && !String.IsNullOrEmpty(node.Attributes["orderNumber"].Value) && Int32.TryParse(node.Attributes["orderNumber"].Value, out orderNumber))
				this.OrderNumber = orderNumber;

			this.Visible = true;
			// Only "true" or "false", in any letter case, is taken; any other text leaves the
			// group visible.
			if (node.Attributes["visible"] != null && !String.IsNullOrEmpty(node.Attributes["visible"].Value))
			{
				bool visible;
				if (Boolean.TryParse(node.Attributes["visible"].Value, out visible))
					this._visible = visible;
			}

			// Collect all other attributes.
			foreach (System.Xml.XmlAttribute a in node.Attributes)
			{
				// Names are compared case-sensitively, so an attribute spelled "Visible" is not
				// parsed and is kept in Attributes instead.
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

			// The default counts both kinds of children added so far: a property, a subgroup and a
			// property, none numbered, get 1000000, 1000001 and 1000002. Comments, text and other
			// elements are skipped and not counted.
			foreach (System.Xml.XmlNode child in node.ChildNodes)
			{
				if (child.Name.Equals("property"))
					this.Properties.Add(new Property(child, this.Properties.Count + this.PropertySubGroups.Count + 1000000, parserHelper));
				else if (child.Name.Equals("propertySubGroup"))
					this.PropertySubGroups.Add(new PropertySubGroup(child, this.Properties.Count + this.PropertySubGroups.Count + 1000000, parserHelper));
			}

			// Sort all the properties.
			this.Properties.Sort(new PropertySorter());
			this.PropertySubGroups.Sort(new PropertySubGroupSorter());

			// The helper runs last, so it sees the group with all its children parsed and sorted.
			if (parserHelper != null)
				parserHelper.PropertyGroupParsed(node, this);
		}

		/// <summary>
		/// Only children named "propertyGroup" are built; a group without an orderNumber defaults
		/// to its index among the groups found plus 1000000.
		/// </summary>
		public static PropertyGroup[] ParseAll(System.Xml.XmlNodeList nodes, IXmlConfigurationParserHelper parserHelper)
		{
			System.Collections.Generic.List<PropertyGroup> list = new System.Collections.Generic.List<PropertyGroup>();
			foreach (System.Xml.XmlNode node in nodes)
				if (node.Name.Equals("propertyGroup"))
					list.Add(new PropertyGroup(node, list.Count + 1000000, parserHelper));

			// Sort all the property groups.
			list.Sort(new PropertyGroupSorter());

			return list.ToArray();
		}

		public static PropertyGroup[] ParseAll(System.Xml.XmlNodeList nodes)
		{
			return ParseAll(nodes, null);
		}
	}
}
