using System.Collections.Generic;
using System.Web.UI;

using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
	/// <summary>
	/// Represents a configuration setting/property control
	/// </summary>
	public sealed class PropertyControl : Control
	{
		/// <summary>
		/// Built lazily in CreateChildControls; stays null when the property is hidden or yields no
		/// control, and every later method then does nothing.
		/// </summary>
		private IPropertyControl _propertyControl;
		private Property _property;
		private ConfigurationDataBase _configurationData;

		/// <summary>
		/// Gets or sets the Property definition the control represents
		/// </summary>
		public Property Property
		{
			get
			{
				// Falls back to the surrounding context when nothing was assigned; a null result
				// here makes CreateChildControls leave ChildControlsCreated false so it runs again
				// later.
				if (_property == null)
					_property = ConfigurationControlUtility.Instance().GetCurrentProperty(this);
				return _property;
			}
			set { _property = value; }
		}

		/// <summary>
		/// Gets or sets the configuration data
		/// </summary>
		public ConfigurationDataBase ConfigurationData
		{
			get
			{
				if (_configurationData == null)
					_configurationData = ConfigurationControlUtility.Instance().GetCurrentConfigurationData(this);
				return _configurationData;
			}
			set { _configurationData = value; }
		}
		/// <summary>
		/// Creates control hierarchy necessary to render the control
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clears child control state first so a rebuild does not carry state from an earlier
			// hierarchy.
			ClearChildControlState();
			base.CreateChildControls();
			if (ConfigurationData != null && Property != null)
			{
				if (Property.Visible)
				{
					// Registering before the control is built lets a change on any property commit
					// and rebind every visible property on the page.
					RegisterPropertyControl(Page, Property, this);
					Control childControl = null;
					_propertyControl = Property.GetControl(ConfigurationData);
					if (_propertyControl != null)
					{
						if (Property.Rules != null && Property.Rules.Count > 0)
						{
							// One subscription is enough however many rules process immediately;
							// break stops a second handler from running the whole rule pass twice.
							foreach (PropertyRule rule in Property.Rules)
							{
								if (rule.ProcessImmediately)
								{
									_propertyControl.ConfigurationValueChanged += new ConfigurationPropertyChanged(Control_ConfigurationValueChanged);
									break;
								}
							}
						}
						childControl = _propertyControl.Control;
					}
					if (childControl != null)
						Controls.Add(childControl);
				}
			}
			else
				ChildControlsCreated = false;
		}

		/// <summary>
		/// Binds a data source to the invoked server control and all its child controls.
		/// </summary>
		public override void DataBind()
		{
			base.DataBind();
			// The parameterless overload never forces a reload, so posted values survive a
			// postback bind.
			DataBind(false);
		}

		/// <summary>
		/// Binds a data source to the invoked server control and all its child controls.  
		/// <param name="reloadData">If <see langword="true"/> binds data to controls regardless if the page is a postback, otherwise <see langword="false"/> when <see cref="Page.IsPostBack"/> is <see langword="true"/> will not reload values</param>
		/// </summary>
		public void DataBind(bool reloadData)
		{
			//ensure child controls are loaded
			EnsureChildControls();
			if (ConfigurationData != null && Property != null && _propertyControl != null)
			{
				//set value on control if the page is not a postback
				if (reloadData || !Page.IsPostBack)
				{
					// Read-only controls render straight from the configuration data, so only
					// editable controls are given a value.
					if (Property.Editable)
					{
						//value from selectable values list are always a string
						if (Property.SelectableValues != null && Property.SelectableValues.Count > 0)
						{
							// Selection controls match on the stored string form, not the typed
							// value.
							_propertyControl.SetConfigurationPropertyValue(ConfigurationData.GetStringValue(Property));
						}
						else
						{
							//otherwise, get the value out of the configuration data
							object value = ConfigurationData.GetObjectValue(Property);
							// Url, Html and String values are stored encoded and must be decoded
							// before editing; CommitValue stores the control value as it comes
							// back.
							switch (Property.DataType)
							{
								case PropertyType.Url:
									value = ConfigurationData.DecodeUrlValue(value as System.Uri);
									break;
								case PropertyType.Html:
									value = ConfigurationData.DecodeHtmlValue(value as string);
									break;
								case PropertyType.String:
									value = ConfigurationData.DecodeStringValue(value as string);
									break;
							}

							_propertyControl.SetConfigurationPropertyValue(value);
						}
					}
				}
			}

			base.DataBind();
		}

		private void Control_ConfigurationValueChanged(IPropertyControl propertyControl, object value)
		{
			// Runs only for properties that carry rules; other changes wait for an explicit
			// commit.
			if (propertyControl.ConfigurationProperty != null && propertyControl.ConfigurationProperty.Rules != null && propertyControl.ConfigurationProperty.Rules.Count > 0)
			{
				//commit the value on all the property controls
				foreach (PropertyControl c in PropertyControl.GetRegisteredPropertyControls(this.Page))
				{
					// Every control commits first so the rules see all pending edits, not just the
					// one that changed.
					c.CommitValue();
				}

				//add the matching rules to the list of rules to process
				ConfigurationData.AddRulesToProcess(propertyControl.ConfigurationProperty);
				
				//process the rules
				ConfigurationData.ProcessRules();
				
				//rebind the properties
				foreach (PropertyControl c in PropertyControl.GetRegisteredPropertyControls(this.Page))
				{
					// Forced reload, because on a postback a normal bind would keep the stale
					// posted values instead of the values the rules produced.
					c.DataBind(true);
				}
			}
		}

		/// <summary>
		/// Transfers the current value from the server control to its associated configuration container.
		/// </summary>
		public void CommitValue()
		{
			EnsureChildControls();
			// Hidden or read-only properties never write back, so their stored values stay
			// unchanged.
			if (Property == null || ConfigurationData == null || _propertyControl == null || !Property.Editable)
				return;
			if (Property.SelectableValues != null && Property.SelectableValues.Count > 0)
				ConfigurationData.SetStringValue(Property, _propertyControl.GetConfigurationPropertyValue().ToString());
			else
				ConfigurationData.SetObjectValue(Property, _propertyControl.GetConfigurationPropertyValue());
		}

		#region Static Control Registration Methods

		internal static void RegisterPropertyControl(Page page, Property property, PropertyControl control)
		{
			// Page.Items lives for one request only, so the registry is rebuilt on each request as
			// controls are created.
			Dictionary<Property, PropertyControl> propertyControls = page.Items["DynamicConfiguration.RegisteredPropertyControls"] as Dictionary<Property, PropertyControl>;
			if (propertyControls == null)
			{
				propertyControls = new Dictionary<Property, PropertyControl>();
				page.Items["DynamicConfiguration.RegisteredPropertyControls"] = propertyControls;
			}

			// Keyed by Property, so a second control for the same property replaces the first;
			// only the last one is committed and rebound.
			propertyControls[property] = control;
		}

		internal static List<PropertyControl> GetRegisteredPropertyControls(Page page)
		{
			Dictionary<Property, PropertyControl> propertyControls = page.Items["DynamicConfiguration.RegisteredPropertyControls"] as Dictionary<Property, PropertyControl>;
			// Returns a copy, so callers may commit or rebind while the registry is changed.
			List<PropertyControl> controls = new List<PropertyControl>();

			if (propertyControls != null)
			{
				foreach (PropertyControl control in propertyControls.Values)
					controls.Add(control);
			}

			return controls;
		}

		internal static PropertyControl GetRegisteredPropertyControl(Page page, Property property)
		{
			Dictionary<Property, PropertyControl> propertyControls = page.Items["DynamicConfiguration.RegisteredPropertyControls"] as Dictionary<Property, PropertyControl>;

			if (propertyControls != null && propertyControls.ContainsKey(property))
				return propertyControls[property];

			return null;
		}

		#endregion
	}
}
