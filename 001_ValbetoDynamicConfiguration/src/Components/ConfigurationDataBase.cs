/*
 * Stores and reads named configuration values as strings and converts them to and from typed
 * values: bool, int, double, date/time, Guid, color, URL, web Unit, and plain, custom or HTML
 * text. Subclasses supply the storage through GetValueInternal, SetValueInternal and
 * InternalCommit, and supply the property definitions through PropertyGroups. The typed getters
 * and setters all go through GetValue and SetValue, which look up a Property definition to apply
 * its DefaultValue. When a value with rules really changes, SetValue queues that property. Commit
 * then runs the queued rules before it hands over to InternalCommit, so values changed by rules
 * are committed in the same call.
 */
using System;
using System.Collections.Generic;

namespace Valbeto.DynamicConfiguration.Components
{
	/// <summary>
	/// A property name that matches a Property definition gets default handling and rule queuing.
	/// Any other name is read and written straight through to the storage hooks.
	/// </summary>
	public abstract class ConfigurationDataBase
	{
        /// <summary>
        /// Lookup from property ID to definition. It starts null and is filled on the first
        /// GetProperty call, then reused for the life of the instance.
        /// </summary>
        private Dictionary<string, Property> _properties = null;
		public Property GetProperty(string propertyName)
		{
            // The dictionary is built only once. Groups or properties added to PropertyGroups
            // afterwards are never seen. If PropertyGroups is null at that moment, the empty
            // dictionary is kept and never rebuilt.
            if (_properties == null)
            {
                _properties = new Dictionary<string, Property>();
                if (this.PropertyGroups != null)
                {
                    foreach (PropertyGroup group in this.PropertyGroups)
                    {
                        foreach (Property p in group.GetAllProperties())
                        {
                            // Assigning by indexer rather than Add means a duplicate ID does not
                            // throw: the property from the later group or position wins.
                            _properties[p.ID] = p;

                        }
                    }
                }
            }

            // An unknown name gives null, and callers treat null as "store or read by raw name". A
            // null propertyName throws, because Dictionary.ContainsKey rejects null keys.
            if (_properties.ContainsKey(propertyName))
                return _properties[propertyName];

            return null;
		}

		/// <summary>
		/// Rules go first, so any values they change are already in storage when InternalCommit
		/// persists it.
		/// </summary>
		public void Commit()
		{
            if (this.HasRulesToProcess)
                ProcessRules();

            InternalCommit();
		}

		protected abstract void InternalCommit();

        public abstract ConfigurationDataBase Clone();

		protected abstract string GetValueInternal(string propertyName, string defaultValue);
		protected abstract void SetValueInternal(string propertyName, string value);
		public abstract string GetResourceOrText(string resourceName, string resourceFile, string text);

        /// <summary>
        /// Properties whose value changed and that carry rules, in the order they changed. The
        /// Contains checks before each Enqueue keep a property in the queue at most once at a time.
        /// </summary>
        private Queue<Property> _rulesToProcess = new Queue<Property>();

        public bool HasRulesToProcess
        {
            get
            {
                return (_rulesToProcess.Count > 0);
            }
        }

        /// <summary>
        /// Drains the queue in first-in, first-out order. A rule's ValueChanged may set other
        /// values, which adds their properties to this same queue. The while condition is
        /// re-checked after each property, so those are processed in the same call.
        /// </summary>
        public void ProcessRules()
        {
            while (this.HasRulesToProcess)
            {
                // The property leaves the queue before its rules run. If a rule sets this property
                // to yet another value, it is queued again and its rules run once more.
                Property prop = _rulesToProcess.Dequeue();
                if (prop.Rules != null)
                {
                    foreach (PropertyRule rule in prop.Rules)
                    {
                        rule.Rule.ValueChanged(prop, this);
                    }
                }
            }
        }

        /// <summary>
        /// Queues a property without checking whether its value changed. A null property, a
        /// property with no rules or a property already in the queue is ignored.
        /// </summary>
        public void AddRulesToProcess(Property property)
        {
            if (property != null && 
                property.Rules != null && 
                property.Rules.Count > 0 && 
                !_rulesToProcess.Contains(property))
            {
                _rulesToProcess.Enqueue(property);
            }
        }

		/// <summary>
		/// Hands the definition's own DefaultValue to the storage, which returns it when nothing is
		/// stored under the ID.
		/// </summary>
		protected virtual string GetValue(Property property)
		{
			return GetValueInternal(property.ID, property.DefaultValue);
		}

		/// <summary>
		/// For a known property, the caller's defaultValue is ignored and the definition's
		/// DefaultValue is used. The typed getters pass null here, so for a known name they fall
		/// back to the definition's default first.
		/// </summary>
		protected virtual string GetValue(string propertyName, string defaultValue)
		{
			Property property = GetProperty(propertyName);
			if ( property != null )
				return GetValue(property);
			else
				return GetValueInternal(propertyName, defaultValue);
		}

		/// <summary>
		/// Writes through the storage hook and queues the property's rules only when the effective
		/// value changed.
		/// </summary>
		protected virtual void SetValue(Property property, string value)
		{
            // The old value is read before writing and already includes the default. For example,
            // with DefaultValue "10" and nothing stored, oldValue is "10".
            string oldValue = GetValue(property);


            // Writing the non-empty default stores null instead, so the entry is cleared and later
            // reads fall back to the default. With DefaultValue "10", setting "10" stores null.
            // Setting "12" stores "12".
            if (!string.IsNullOrEmpty(property.DefaultValue) && (property.DefaultValue == value))
                SetValueInternal(property.ID, null);
            else
                SetValueInternal(property.ID, value);

            // The comparison is on the effective string. In the example above, setting "10" over
            // an unset value leaves oldValue equal to value and queues nothing. Setting "12"
            // queues the property if it has rules.
            if (oldValue != value &&
                property.Rules != null &&
                property.Rules.Count > 0 &&
                !_rulesToProcess.Contains(property))
                _rulesToProcess.Enqueue(property);

		}

		/// <summary>
		/// An unknown name is stored as given, with no default stripping and no rule queuing.
		/// </summary>
		protected virtual void SetValue(string propertyName, string value)
		{
			Property property = GetProperty(propertyName);
			if ( property != null )
				SetValue(property, value);
			else
				SetValueInternal(propertyName, value);
            
		}

		/// <summary>
		/// Both ClearValue overloads write null straight to storage, without going through
		/// SetValue, so clearing never queues rules.
		/// </summary>
		public virtual void ClearValue(string propertyName)
		{
			SetValueInternal(propertyName,null);
		}

		public virtual void ClearValue(Property property)
		{
			SetValueInternal(property.ID,null);
		}


		/// <summary>
		/// The typed getters with a name share one pattern. A value that is missing, empty or
		/// rejected by TryParse gives the caller's defaultValue. A known name first falls back to
		/// the definition's DefaultValue string, and that string must also parse.
		/// </summary>
		public virtual bool GetBoolValue(string propertyName, bool defaultValue)
		{
			string value = GetValue(propertyName,null);
			bool retVal;
			if ( string.IsNullOrEmpty(value) || ! bool.TryParse(value,out retVal) )
				return defaultValue;
			return retVal;
		}

		/// <summary>
		/// The definition's DefaultValue must be empty or a string bool.Parse accepts, because it
		/// is parsed eagerly here and bool.Parse throws on anything else. The same holds for the
		/// int, double, DateTime, Guid, color, Uri and Unit overloads below.
		/// </summary>
		public virtual bool GetBoolValue(Property property)
		{
			return GetBoolValue(property.ID, (!string.IsNullOrEmpty(property.DefaultValue)) ? bool.Parse(property.DefaultValue) : false);
		}

		public virtual void SetBoolValue(string propertyName, bool value)
		{
			// bool.ToString writes "True" or "False", which bool.TryParse reads back without
			// regard to case.
			SetValue(propertyName, value.ToString());
		}

		public virtual void SetBoolValue(Property property, bool value)
		{
			SetValue(property, value.ToString());
		}


		public virtual int GetIntValue(string propertyName, int defaultValue)
		{
			string value = GetValue(propertyName,null);
			int retVal;
			if ( string.IsNullOrEmpty(value) || ! int.TryParse(value,out retVal) )
				return defaultValue;
			return retVal;
		}

		public virtual int GetIntValue(Property property)
		{
			return GetIntValue(property.ID, (!string.IsNullOrEmpty(property.DefaultValue)) ? int.Parse(property.DefaultValue) : 0);
		}

		public virtual void SetIntValue(string propertyName, int value)
		{
			SetValue(propertyName, value.ToString());
		}

		public virtual void SetIntValue(Property property, int value)
		{
			SetValue(property, value.ToString());
		}


		public virtual double GetDoubleValue(string propertyName, double defaultValue)
		{
			string value = GetValue(propertyName,null);
			double retVal;
			if ( string.IsNullOrEmpty(value) || ! double.TryParse(value,out retVal) )
				return defaultValue;
			return retVal;
		}

		public virtual double GetDoubleValue(Property property)
		{
			return GetDoubleValue(property.ID, (!string.IsNullOrEmpty(property.DefaultValue)) ? double.Parse(property.DefaultValue) : 0.0d);
		}

		public virtual void SetDoubleValue(string propertyName, double value)
		{
			// The "R" round-trip format makes double.TryParse give back the same double that was
			// written.
			SetValue(propertyName, value.ToString("R"));
		}

		public virtual void SetDoubleValue(Property property, double value)
		{
			SetValue(property, value.ToString("R"));
		}


		public virtual System.DateTime GetDateTimeValue(string propertyName, System.DateTime defaultValue)
		{
			string value = GetValue(propertyName,null);
			System.DateTime retVal;
			if ( string.IsNullOrEmpty(value) || ! System.DateTime.TryParse(value,out retVal) )
				return defaultValue;
			return retVal;
		}

		public virtual System.DateTime GetDateTimeValue(Property property)
		{
			return GetDateTimeValue(property.ID, (!string.IsNullOrEmpty(property.DefaultValue)) ? System.DateTime.Parse(property.DefaultValue) : System.DateTime.MinValue);
		}

		public virtual void SetDateTimeValue(string propertyName, System.DateTime value)
		{
			// Fractional seconds and the DateTime kind are dropped. For example, 13:05:09.750 is
			// stored as "… 13:05:09" and reads back as 13:05:09.000.
			SetValue(propertyName, value.ToString("yyyy-MM-dd HH:mm:ss"));
		}

		public virtual void SetDateTimeValue(Property property, System.DateTime value)
		{
			SetValue(property, value.ToString("yyyy-MM-dd HH:mm:ss"));
		}


		/// <summary>
		/// An absent value gives the caller's default, while a stored empty string means
		/// Guid.Empty, which is how SetGuidValue writes it. Text the Guid constructor rejects also
		/// gives the default.
		/// </summary>
		public virtual System.Guid GetGuidValue(string propertyName, System.Guid defaultValue)
		{
			string value = GetValue(propertyName,null);
			if ( value == null )
				return defaultValue;
			if ( value == string.Empty )
				return System.Guid.Empty;
			try
			{
				return new System.Guid(value);
			}
			catch
			{
				return defaultValue;
			}
		}

		public virtual System.Guid GetGuidValue(Property property)
		{
			return GetGuidValue(property.ID, (!string.IsNullOrEmpty(property.DefaultValue)) ? new System.Guid(property.DefaultValue) : System.Guid.Empty);
		}

		public virtual void SetGuidValue(string propertyName, System.Guid value)
		{
			// Guid.Empty is stored as an empty string rather than as zeros, so GetGuidValue maps
			// it back to Guid.Empty.
			SetValue(propertyName, (value != System.Guid.Empty) ? value.ToString() : string.Empty  );
		}

		public virtual void SetGuidValue(Property property, System.Guid value)
		{
			SetValue(property, (value != System.Guid.Empty) ? value.ToString() : string.Empty);
		}


		/// <summary>
		/// Works like GetGuidValue: null gives the default, an empty string gives Color.Empty, and
		/// text that ColorTranslator.FromHtml cannot parse gives the default.
		/// </summary>
		public virtual System.Drawing.Color GetColorValue(string propertyName, System.Drawing.Color defaultValue)
		{
			string value = GetValue(propertyName,null);
			if ( value == null )
				return defaultValue;
			if ( value == string.Empty )
				return System.Drawing.Color.Empty;
			try
			{
				return System.Drawing.ColorTranslator.FromHtml(value);
			}
			catch
			{
				return defaultValue;
			}
		}

		public virtual System.Drawing.Color GetColorValue(Property property)
		{
			return GetColorValue(property.ID, (!string.IsNullOrEmpty(property.DefaultValue)) ? System.Drawing.ColorTranslator.FromHtml(property.DefaultValue) : System.Drawing.Color.Empty);
		}

		public virtual void SetColorValue(string propertyName, System.Drawing.Color value)
		{
			// ColorTranslator.ToHtml writes a known color as its name and other colors as a
			// "#RRGGBB" string. Color.Empty is stored as an empty string.
			SetValue(propertyName, (value != System.Drawing.Color.Empty) ? System.Drawing.ColorTranslator.ToHtml(value) : string.Empty);
		}

		public virtual void SetColorValue(Property property, System.Drawing.Color value)
		{
			SetValue(property, (value != System.Drawing.Color.Empty) ? System.Drawing.ColorTranslator.ToHtml(value) : string.Empty);
		}


		/// <summary>
		/// An empty stored string reads back as a null Uri, matching how SetUrlValue stores null.
		/// UriKind.RelativeOrAbsolute accepts relative paths as well as absolute URLs.
		/// </summary>
		public virtual Uri GetUrlValue(string propertyName, Uri defaultValue)
		{
			string value = GetValue(propertyName,null);
			if ( value == null )
				return defaultValue;
			if ( value == string.Empty )
				return null;
            try
            {
                return new Uri(value, UriKind.RelativeOrAbsolute);
            }
            catch
            {
                return defaultValue;
            }
		}

		public virtual Uri GetUrlValue(Property property)
		{
            return GetUrlValue(property.ID, (!string.IsNullOrEmpty(property.DefaultValue)) ? new Uri(property.DefaultValue, UriKind.RelativeOrAbsolute) : null);
		}

		public virtual void SetUrlValue(string propertyName, Uri value)
		{
			// The URL passes through the EncodeUrlValue hook before storage. A null result is
			// stored as an empty string.
			Uri encodedValue = EncodeUrlValue(value);

			SetValue(propertyName,(encodedValue != null) ? encodedValue.ToString() : string.Empty);
		}

		public virtual void SetUrlValue(Property property, Uri value)
		{
			Uri encodedValue = EncodeUrlValue(value);
			
			SetValue(property,(encodedValue != null) ? encodedValue.ToString() : string.Empty);
		}




		/// <summary>
		/// After the null check, the IsNullOrEmpty test can only match an empty string, which reads
		/// back as Unit.Empty.
		/// </summary>
		public virtual System.Web.UI.WebControls.Unit GetUnitValue(string propertyName, System.Web.UI.WebControls.Unit defaultValue)
		{
			string value = GetValue(propertyName,null);
			if ( value == null )
				return defaultValue;
			if ( string.IsNullOrEmpty(value) )
				return System.Web.UI.WebControls.Unit.Empty;
			try
			{
				return System.Web.UI.WebControls.Unit.Parse(value);
			}
			catch
			{
				return defaultValue;
			}
		}

		public virtual System.Web.UI.WebControls.Unit GetUnitValue(Property property)
		{
			return GetUnitValue(property.ID, (!string.IsNullOrEmpty(property.DefaultValue)) ? System.Web.UI.WebControls.Unit.Parse(property.DefaultValue) : System.Web.UI.WebControls.Unit.Empty);
		}

		public virtual void SetUnitValue(string propertyName, System.Web.UI.WebControls.Unit value)
		{
			SetValue(propertyName, value.ToString());
		}

		public virtual void SetUnitValue(Property property, System.Web.UI.WebControls.Unit value)
		{
			SetValue(property, value.ToString());
		}




		/// <summary>
		/// Custom text is returned exactly as stored. Only a missing value falls back, so an empty
		/// stored string comes back empty.
		/// </summary>
		public virtual string GetCustomValue(string propertyName, string defaultValue)
		{
			string value = GetValue(propertyName,null);
			if ( value == null )
				return defaultValue;
			return value;
		}

		public virtual string GetCustomValue(Property property)
		{
            return GetCustomValue(property.ID, property.DefaultValue);
		}

		public virtual void SetCustomValue(string propertyName, string value)
		{
            SetValue(propertyName, value);
		}

		public virtual void SetCustomValue(Property property, string value)
		{
            SetValue(property, value);
		}


        public virtual string GetStringValue(string propertyName, string defaultValue)
        {
            string value = GetValue(propertyName, null);
            if (value == null)
                return defaultValue;
            return value;
        }

        public virtual string GetStringValue(Property property)
        {
            return GetStringValue(property.ID, property.DefaultValue);
        }

        /// <summary>
        /// Text passes through the EncodeStringValue hook before it reaches SetValue. Reads return
        /// the stored text as is.
        /// </summary>
        public virtual void SetStringValue(string propertyName, string value)
        {
            string encodedValue = EncodeStringValue(value);

            SetValue(propertyName, encodedValue);
        }

        public virtual void SetStringValue(Property property, string value)
        {
            string encodedValue = EncodeStringValue(value);

            SetValue(property, encodedValue);
        }


        public virtual string GetHtmlValue(string propertyName, string defaultValue)
        {
            string value = GetValue(propertyName, null);
            if (value == null)
                return defaultValue;
            return value;
        }

        public virtual string GetHtmlValue(Property property)
        {
            // Reads through GetStringValue, so an override of GetStringValue also changes what
            // this overload returns.
            return GetStringValue(property.ID, property.DefaultValue);
        }

        public virtual void SetHtmlValue(string propertyName, string value)
        {
            // Text passes through the EncodeHtmlValue hook before storage.
            string encodedValue = EncodeHtmlValue(value);

            SetValue(propertyName, encodedValue);
        }

        public virtual void SetHtmlValue(Property property, string value)
        {
            string encodedValue = EncodeHtmlValue(value);

            SetValue(property, encodedValue);
        }


		/// <summary>
		/// A name with no Property definition is ignored, because the target type is unknown.
		/// </summary>
		public virtual void SetObjectValue(string propertyName, string value)
		{
			Property prop = GetProperty(propertyName);
			if ( prop != null )
				SetObjectValue(prop,value);
		}

		/// <summary>
		/// Parses the text with ParseObjectValue for the property's DataType, then stores the
		/// result through the matching typed setter. Unparsable text is stored as that type's
		/// fallback: for an Int property, "abc" becomes 0 and is stored as "0". A DataType outside
		/// these cases writes nothing.
		/// </summary>
		public virtual void SetObjectValue(Property property, string value)
		{
			switch ( property.DataType )
			{
				case PropertyType.Color:
					this.SetColorValue(property,(System.Drawing.Color) ParseObjectValue(value,property.DataType));
					break;
				case PropertyType.Bool:
					this.SetBoolValue(property,(bool) ParseObjectValue(value,property.DataType));
					break;
				case PropertyType.Date:
				// Date, Time and DateTime share one conversion and one storage format.
				case PropertyType.Time:
				case PropertyType.DateTime:
					this.SetDateTimeValue(property,(System.DateTime) ParseObjectValue(value,property.DataType));
					break;
				case PropertyType.Double:
					this.SetDoubleValue(property,(double) ParseObjectValue(value,property.DataType));
					break;
				case PropertyType.Guid:
					this.SetGuidValue(property,(System.Guid) ParseObjectValue(value,property.DataType));
					break;
				case PropertyType.Int:
					this.SetIntValue(property,(int) ParseObjectValue(value,property.DataType));
					break;
				case PropertyType.Url:
					this.SetUrlValue(property,(System.Uri) ParseObjectValue(value,property.DataType));
					break;
				case PropertyType.Unit:
					this.SetUnitValue(property,(System.Web.UI.WebControls.Unit) ParseObjectValue(value,property.DataType));
					break;
                case PropertyType.Html:
                    this.SetHtmlValue(property, (string)ParseObjectValue(value, property.DataType));
                    break;
				case PropertyType.Custom:
					this.SetCustomValue(property,(string) ParseObjectValue(value,property.DataType));
                    break;
                case PropertyType.String:
                    this.SetStringValue(property, (string)ParseObjectValue(value, property.DataType));
                    break;


			}
		}

		/// <summary>
		/// Stores a typed object through the matching setter when its runtime type fits the
		/// DataType, and clears the stored value otherwise. The `is` tests need the exact boxed
		/// type: a boxed long 5 for an Int property fails `is int` and clears the value.
		/// </summary>
		public virtual void SetObjectValue(Property property, object value)
		{
			switch ( property.DataType )
			{
				case PropertyType.Color:
                    // For Color, null is accepted and stored as Color.Empty, meaning an empty
                    // string, while any other type clears the value.
                    if (value is System.Drawing.Color || value == null)
                        this.SetColorValue(property, (value != null) ? (System.Drawing.Color)value : System.Drawing.Color.Empty);
                    else
                        this.ClearValue(property);
					break;
				case PropertyType.Bool:
					if ( value is bool )
						this.SetBoolValue(property,(bool) value);
                    else
                        this.ClearValue(property);
					break;
				case PropertyType.Date:
				case PropertyType.Time:
				case PropertyType.DateTime:
					if ( value is System.DateTime )
						this.SetDateTimeValue(property,(System.DateTime) value);
                    else
                        this.ClearValue(property);
					break;
				case PropertyType.Double:
					if ( value is double )
						this.SetDoubleValue(property,(double) value);
                    else
                        this.ClearValue(property);
					break;
				case PropertyType.Guid:
					if ( value is System.Guid )
						this.SetGuidValue(property,(System.Guid) value);
                    else
                        this.ClearValue(property);
					break;
				case PropertyType.Int:
					if ( value is int )
						this.SetIntValue(property,(int) value);
                    else
                        this.ClearValue(property);
					break;
				case PropertyType.Url:
                    // A null Uri passes through to SetUrlValue, which stores an empty string.
                    if (value is System.Uri || value == null)
                        this.SetUrlValue(property, (System.Uri)value);
                    else
                        this.ClearValue(property);
					break;
				case PropertyType.Unit:
					if ( value is System.Web.UI.WebControls.Unit )
						this.SetUnitValue(property,(System.Web.UI.WebControls.Unit) value);
                    else
                        this.ClearValue(property);
					break;
                // The text types accept any non-null object and store its ToString result.
                case PropertyType.Html:
                    if (value != null)
                        this.SetHtmlValue(property, value.ToString());
                    else
                        this.ClearValue(property);
                    break;
				case PropertyType.Custom:
					if ( value != null )
						this.SetCustomValue(property,value.ToString());
                    else
                        this.ClearValue(property);
                    break;

                case PropertyType.String:
                    if (value != null)
                        this.SetStringValue(property, value.ToString());
                    else
                        this.ClearValue(property);
                    break;

}
		}


		/// <summary>
		/// Returns the typed value boxed as object, with the same fallbacks as the typed getters.
		/// </summary>
		public virtual object GetObjectValue(Property property)
		{
			switch ( property.DataType )
			{
				case PropertyType.Color:
					return this.GetColorValue(property);
				case PropertyType.Bool:
					return this.GetBoolValue(property);
				case PropertyType.Date:
				case PropertyType.Time:
				case PropertyType.DateTime:
					return this.GetDateTimeValue(property);
				case PropertyType.Double:
					return this.GetDoubleValue(property);
				case PropertyType.Guid:
					return this.GetGuidValue(property);
				case PropertyType.Int:
					return this.GetIntValue(property);
				case PropertyType.Url:
					return this.GetUrlValue(property);
				case PropertyType.Unit:
					return this.GetUnitValue(property);
                case PropertyType.Html:
                    return this.GetHtmlValue(property);
				case PropertyType.Custom:
                    return this.GetCustomValue(property);
                case PropertyType.String:
                    return this.GetStringValue(property);

			}
			// A DataType outside the cases above gives null.
			return null;
		}

		/// <summary>
		/// Only known property names are read. An unknown name gives the caller's defaultValue
		/// without touching storage.
		/// </summary>
		public virtual object GetObjectValue(string propertyName, object defaultValue)
		{
			Property prop = GetProperty(propertyName);
			if ( prop != null )
				return GetObjectValue(prop);
			return defaultValue;
		}


		/// <summary>
		/// Turns text into the boxed type for propertyType and never lets a parse failure escape.
		/// Null, empty or unparsable text gives the type's empty value: Color.Empty, false,
		/// DateTime.MinValue, 0.0, Guid.Empty, 0, a null Uri or Unit.Empty.
		/// </summary>
		public virtual object ParseObjectValue(string value, PropertyType propertyType)
		{
			switch ( propertyType )
			{
				case PropertyType.Color:
					if ( string.IsNullOrEmpty(value) )
						return System.Drawing.Color.Empty;
					try
					{
						return System.Drawing.ColorTranslator.FromHtml(value);
					}
					catch
					{
						return System.Drawing.Color.Empty;
					}
				// Empty text and unparsable text both give false, so "false" and "abc" cannot be
				// told apart in the result.
				case PropertyType.Bool:
					if ( string.IsNullOrEmpty(value) )
						return false;
					bool boolValue;
					if ( bool.TryParse(value, out boolValue) )
						return boolValue;
					else
						return false;
				case PropertyType.Date:
				case PropertyType.Time:
				case PropertyType.DateTime:
					if ( string.IsNullOrEmpty(value) )
						return System.DateTime.MinValue;
					System.DateTime dateTimeValue;
					if ( System.DateTime.TryParse(value, out dateTimeValue) )
						return dateTimeValue;
					else
						return System.DateTime.MinValue;
				case PropertyType.Double:
					if ( string.IsNullOrEmpty(value) )
						return 0.0;
					double doubleValue;
					if ( double.TryParse(value, out doubleValue) )
						return doubleValue;
					else
						return 0.0;
				case PropertyType.Guid:
					if ( string.IsNullOrEmpty(value) )
						return System.Guid.Empty;
					try
					{
						return new System.Guid(value);
					}
					catch
					{
						return System.Guid.Empty;
					}
				case PropertyType.Int:
					if ( string.IsNullOrEmpty(value) )
						return 0;
					int intValue;
					if ( int.TryParse(value, out intValue) )
						return intValue;
					else
						return 0;
				case PropertyType.Url:
					if ( string.IsNullOrEmpty(value) )
						return null;
					try
					{
                        return new Uri(value, UriKind.RelativeOrAbsolute);
					}
					catch
					{
						return null;
					}
				case PropertyType.Unit:
					if ( string.IsNullOrEmpty(value) )
						return System.Web.UI.WebControls.Unit.Empty;
					try
					{
						return System.Web.UI.WebControls.Unit.Parse(value);
					}
					catch
					{
						return System.Web.UI.WebControls.Unit.Empty;
					}
                // The text types return the input unchanged, apart from null, which becomes an
                // empty string.
                case PropertyType.Html:
                case PropertyType.Custom:
                case PropertyType.String:
					if ( value == null )
						return string.Empty;
					return value;
			}
			// Reached only for a property type not listed above.
			return null;
		}

		/// <summary>
		/// Compares two values of the given property type. Either value may be the typed object, a
		/// string or null, and both are brought to the same typed form before comparing.
		/// </summary>
		public bool ObjectValuesAreEqual(PropertyType propertyType, object o1, object o2)
		{
            if (o1 == null && o2 == null)
                return true;

            // A null side is replaced by the type's empty value. So for Int, null equals 0; for
            // Color, null equals Color.Empty; and for the text types, null equals "".
            if (o1 == null)
                o1 = this.ParseObjectValue(null, propertyType);
            if (o2 == null)
                o2 = this.ParseObjectValue(null, propertyType);

                switch (propertyType)
			    {
				    case PropertyType.Color:
                        System.Drawing.Color c1, c2;

                        // A value of any other runtime type is turned into text and parsed. For
                        // example, with Int, o1 = "5" and o2 = 5 give i1 = 5 and i2 = 5, so the
                        // result is true.
                        if (o1 is System.Drawing.Color)
                            c1 = (System.Drawing.Color)o1;
                        else
                            c1 = (System.Drawing.Color)this.ParseObjectValue(o1.ToString(), propertyType);

                        if (o2 is System.Drawing.Color)
                            c2 = (System.Drawing.Color)o2;
                        else
                            c2 = (System.Drawing.Color)this.ParseObjectValue(o2.ToString(), propertyType);

                        return c1 == c2;

				    case PropertyType.Bool:
                        bool b1, b2;

                        if (o1 is bool)
                            b1 = (bool)o1;
                        else
                            b1 = (bool)this.ParseObjectValue(o1.ToString(), propertyType);

                        if (o2 is bool)
                            b2 = (bool)o2;
                        else
                            b2 = (bool)this.ParseObjectValue(o2.ToString(), propertyType);

                        return b1 == b2;

				    case PropertyType.Date:
				    case PropertyType.Time:
				    case PropertyType.DateTime:
                        System.DateTime dt1, dt2;

                        if (o1 is System.DateTime)
                            dt1 = (System.DateTime)o1;
                        else
                            dt1 = (System.DateTime)this.ParseObjectValue(o1.ToString(), propertyType);

                        if (o2 is System.DateTime)
                            dt2 = (System.DateTime)o2;
                        else
                            dt2 = (System.DateTime)this.ParseObjectValue(o2.ToString(), propertyType);

                        return dt1 == dt2;

				    case PropertyType.Double:
                        double d1, d2;

                        if (o1 is double)
                            d1 = (double)o1;
                        else
                            d1 = (double)this.ParseObjectValue(o1.ToString(), propertyType);

                        if (o2 is double)
                            d2 = (double)o2;
                        else
                            d2 = (double)this.ParseObjectValue(o2.ToString(), propertyType);

                        return d1 == d2;


				    case PropertyType.Guid:
                        Guid g1, g2;

                        if (o1 is Guid)
                            g1 = (Guid)o1;
                        else
                            g1 = (Guid)this.ParseObjectValue(o1.ToString(), propertyType);

                        if (o2 is Guid)
                            g2 = (Guid)o2;
                        else
                            g2 = (Guid)this.ParseObjectValue(o2.ToString(), propertyType);

                        return g1 == g2;


				    case PropertyType.Int:
                        int i1, i2;

                        if (o1 is int)
                            i1 = (int)o1;
                        else
                            i1 = (int)this.ParseObjectValue(o1.ToString(), propertyType);

                        if (o2 is int)
                            i2 = (int)o2;
                        else
                            i2 = (int)this.ParseObjectValue(o2.ToString(), propertyType);

                        return i1 == i2;

				    case PropertyType.Url:
                        Uri u1, u2;

                        // For Url, the empty value is null, so a null side stays null here. A null
                        // side against a real Uri compares unequal.
                        if (o1 is Uri || o1 == null)
                            u1 = (Uri)o1;
                        else
                            u1 = (Uri)this.ParseObjectValue(o1.ToString(), propertyType);

                        if (o2 is Uri || o2 == null)
                            u2 = (Uri)o2;
                        else
                            u2 = (Uri)this.ParseObjectValue(o2.ToString(), propertyType);

                        // Uri defines an == operator that compares the URIs by value, not by
                        // reference.
                        return u1 == u2;


				    case PropertyType.Unit:
					    System.Web.UI.WebControls.Unit un1, un2;

                        if (o1 is System.Web.UI.WebControls.Unit)
                            un1 = (System.Web.UI.WebControls.Unit)o1;
                        else
                            un1 = (System.Web.UI.WebControls.Unit)this.ParseObjectValue(o1.ToString(), propertyType);

                        if (o2 is System.Web.UI.WebControls.Unit)
                            un2 = (System.Web.UI.WebControls.Unit)o2;
                        else
                            un2 = (System.Web.UI.WebControls.Unit)this.ParseObjectValue(o2.ToString(), propertyType);

                        return un1 == un2;

                    // Null has already been replaced by "", so ToString cannot meet a null here.
                    case PropertyType.Html:
                    case PropertyType.Custom:
                    case PropertyType.String:
                        string t1, t2;

                        t1 = o1.ToString();
                        t2 = o2.ToString();

                        return t1 == t2;

			    }
			    // Reached for a property type not listed above, which compares as unequal whenever
			    // either side is non-null.
			    return false;
		}

		/// <summary>
		/// Encode and Decode hooks return their input unchanged in this class. Subclasses can
		/// override them to transform values. The setters above call the Encode hooks before
		/// storing.
		/// </summary>
		public virtual Uri EncodeUrlValue(Uri value)
		{
			return value;
		}

		public virtual Uri DecodeUrlValue(Uri value)
		{
			return value;
		}

        public virtual string EncodeStringValue(string value)
        {
            return value;
        }

        public virtual string DecodeStringValue(string value)
        {
            return value;
        }

        public virtual string EncodeHtmlValue(string value)
        {
            return value;
        }

        public virtual string DecodeHtmlValue(string value)
        {
            return value;
        }



        /// <summary>
        /// Definitions GetProperty reads once to build its lookup. Each property's ID,
        /// DefaultValue, DataType and Rules drive the logic above.
        /// </summary>
        public abstract PropertyGroup[] PropertyGroups{get;}
	}
}
