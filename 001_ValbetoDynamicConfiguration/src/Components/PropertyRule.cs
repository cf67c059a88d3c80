/*
 * Holds one property rule: a rule type whose IPropertyRule instance is created on demand, a flag
 * for immediate processing, and any extra attributes. It is built either from a type or from an
 * XML node. For a node, the type and processImmediately attributes fill the fields and all other
 * attributes go to Attributes. Either way, construction throws unless the type yields an
 * IPropertyRule instance.
 */
using System;

namespace Valbeto.DynamicConfiguration.Components
{
	public class PropertyRule
	{
		private Type _type;
		private bool _processImmediately;
		private IPropertyRule _rule = null;
		private System.Collections.Specialized.NameValueCollection _attributes = new System.Collections.Specialized.NameValueCollection();

		public Type Type
		{
			get { return this._type; }
			// Clearing the cached instance makes the next Rule read build one from the new type.
			set { this._type = value; this._rule = null; }
		}

		public bool ProcessImmediately
		{
			get { return this._processImmediately; }
			set { this._processImmediately = value; }
		}

		public System.Collections.Specialized.NameValueCollection Attributes
		{
			get { return this._attributes; }
		}

		public IPropertyRule Rule
		{
			get
			{
				// The instance is created once and cached. A type that does not implement
				// IPropertyRule gives null through the as cast, so Rule stays null and creation is
				// tried again on each read.
				if (this._rule == null && this.Type != null)
					this._rule = Activator.CreateInstance(this.Type) as IPropertyRule;

				return this._rule;
			}
		}

		public PropertyRule(Type type, bool processImmediately)
		{
			this.Type = type;
			this.ProcessImmediately = processImmediately;

			if (this.Type == null || this.Rule == null)
				throw new InvalidOperationException("The type specified is missing or invalid.");
		}

		public PropertyRule(System.Xml.XmlNode node)
			: this(node, null)
		{
		}

		public PropertyRule(System.Xml.XmlNode node, IXmlConfigurationParserHelper parserHelper)
		{
			this.Type = null;
			if (node.Attributes["type"] != null && !String.IsNullOrEmpty(node.Attributes["type"].Value))
			{
				try
				{
					// Type.GetType returns null for an unknown name. Any exception from a
					// malformed name is swallowed, which leaves Type null so the check below
					// throws.
					this.Type = (node.Attributes["type"] == null) ? null : Type.GetType(node.Attributes["type"].Value);
				}
				catch { }
			}

			this.ProcessImmediately = false;
			if (node.Attributes["processImmediately"] != null && !String.IsNullOrEmpty(node.Attributes["processImmediately"].Value))
			{
				// A value that does not parse as true or false sets the field to false.
				Boolean.TryParse(node.Attributes["processImmediately"].Value, out this._processImmediately);
			}

			// Collect all other attributes.
			foreach (System.Xml.XmlAttribute a in node.Attributes)
			{
				if (a.Name != "type" && a.Name != "processImmediately")
				{
					this.Attributes[a.Name] = a.Value;
				}
			}

			if (parserHelper != null)
				parserHelper.PropertyRuleParsed(node, this);

			// The check runs after the helper callback, so a Type that the helper assigns is the
			// one validated.
			if (this.Type == null || this.Rule == null)
				throw new InvalidOperationException("The type specified is missing or invalid.");

			// Runs last, so the rule sees Attributes already filled and Type already checked.
			this.Rule.LoadConfiguration(this, node);
		}
	}
}
