 /*
  * A property rule that, when a watched property takes a configured value, sets other properties
  * to values tied to that match. LoadConfiguration reads the checkValue elements of an XML node
  * into CheckValue entries, each holding SetValue pairs, and reads a forceSetValues flag from the
  * rule's attributes. ValueChanged applies the first entry equal to the property's current value.
  * Targets whose values the user has changed are skipped unless the flag is set. IsAutomatedValue
  * makes that call by treating empty values, and values this rule itself can assign, as automated.
  */
 using System;
 using System.Collections.Generic;
 using System.Xml;
 using Valbeto.DynamicConfiguration.Components;

 namespace Valbeto.DynamicConfiguration.Rules
 {

	public class ValueAutomationRule : IPropertyRule
	{
		/// <summary>
		/// One value to compare against, with the ordered assignments to make when the watched
		/// property equals it.
		/// </summary>
		public class CheckValue
		{
			private List<SetValue> _valuesToSet;
			private string _checkValue;

			public CheckValue(string checkValue)
			{
				_checkValue = checkValue;
				_valuesToSet = new List<SetValue>();
			}

			public string Value
			{
				get
				{
					return _checkValue;
				    }
			}

			public List<SetValue> ValuesToSet
			{
				get
				{
					return _valuesToSet;
				    }
			}
		}
		
		/// <summary>
		/// A target property ID with the raw string value to write into it.
		/// </summary>
		public class SetValue
		{
			private string _propertyId;
			private string _propertyValue;

			public SetValue(string propertyId, string propertyValue)
			{
				_propertyId = propertyId;
				_propertyValue = propertyValue;
			    }

			public string PropertyId
			{
				get
				{
					return _propertyId;
				    }
			}

			public string PropertyValue
			{
				get
				{
					return _propertyValue;
				    }
			}

		}

		/// <summary>
		/// Filled only by LoadConfiguration, which appends; loading twice would duplicate every
		/// entry.
		/// </summary>
		private List<CheckValue> _checkValues = new List<CheckValue>();
		/// <summary>
		/// Stays false unless the rule's forceSetValues attribute says otherwise.
		/// </summary>
		private bool _forceSetValues;

		#region IPropertyRule Members

		public void ValueChanged(Property property, ConfigurationDataBase data)
		{
			object currentValue = data.GetObjectValue(property);

			foreach (CheckValue checkValue in _checkValues)
			{
				// The configured string is parsed into the property's data type before comparing,
				// so text such as "true" is compared as a typed value.
				if (data.ObjectValuesAreEqual(property.DataType, currentValue, data.ParseObjectValue(checkValue.Value, property.DataType)))
				{
					foreach (SetValue setValue in checkValue.ValuesToSet)
					{
						//Set a new value if it we are configured to "Force Set" or the current value is being automatically set
						Property propertyToSet = data.GetProperty(setValue.PropertyId);

						if (_forceSetValues || IsAutomatedValue(propertyToSet, data.GetObjectValue(propertyToSet), data))
						{
							// The raw string is written, leaving conversion to SetObjectValue.
							data.SetObjectValue(propertyToSet, setValue.PropertyValue);
						}
					}

					// Only the first matching CheckValue applies; later entries with the same
					// value are never reached.
					return;
				}
			}
		}

		public void LoadConfiguration(PropertyRule rule, XmlNode node)
		{
			// Boolean.Parse throws a FormatException on anything other than true or false.
			if (rule.Attributes["forceSetValues"] != null)
				_forceSetValues = Boolean.Parse(rule.Attributes["forceSetValues"]);

			foreach (XmlNode checkValueNode in node.ChildNodes)
			{
				// Children with other names, including comments and text nodes, are ignored.
				if (checkValueNode.Name == "checkValue")
				{
					// A missing value attribute becomes an empty string to compare against.
					CheckValue checkValue = new CheckValue(checkValueNode.Attributes["value"] != null && checkValueNode.Attributes["value"].Value != null ? checkValueNode.Attributes["value"].Value : String.Empty);

					// Every child element is read as a value to set, whatever its name.
					foreach (XmlNode valueToSetNode in checkValueNode.ChildNodes)
					{
						// Skips comments and whitespace nodes so that only elements become
						// assignments.
						if (valueToSetNode.NodeType != XmlNodeType.Element)
							continue;
						// A missing id or value attribute becomes an empty string.
						checkValue.ValuesToSet.Add(new SetValue(valueToSetNode.Attributes["id"] != null && valueToSetNode.Attributes["id"].Value != null ? valueToSetNode.Attributes["id"].Value : String.Empty, valueToSetNode.Attributes["value"] != null && valueToSetNode.Attributes["value"].Value != null ? valueToSetNode.Attributes["value"].Value : String.Empty));
					}

					_checkValues.Add(checkValue);
				}
			}
		}

		/// <summary>
		/// Reports whether a target's current value may be overwritten: empty, or equal to any
		/// value this rule assigns to that property.
		/// </summary>
		public bool IsAutomatedValue(Property p, object value, ConfigurationDataBase data)
		{
			//Use this rule if value is empty
			if (data.ObjectValuesAreEqual(p.DataType, value, null))
				return true;

			// Searches every CheckValue, not only the one that matched: if "a" sets X to "1" and
			// "b" sets X to "2", an X holding "2" counts as automated when "a" fires and becomes
			// "1".
			foreach (CheckValue checkValue in _checkValues)
			{
				foreach (SetValue valueToSet in checkValue.ValuesToSet)
				{
					if (valueToSet.PropertyId == p.ID && data.ObjectValuesAreEqual(p.DataType, value, data.ParseObjectValue(valueToSet.PropertyValue, p.DataType)))
						return true;
				}
			}

			return false;
		}

		#endregion
	}

 }
