/*
 * Drop-down editor for a configuration property whose choices are CSS values. Each item shows its
 * text styled with that value, and the chosen value is reported through ConfigurationValueChanged.
 * SetPropertyValues fills the list from PropertyValue entries and reads display text through
 * ConfigurationData, so ConfigurationProperty and ConfigurationData must be set before it is
 * called. At pre-render, sizing and display options are taken from the property's Attributes.
 */
using System;
using Valbeto.Glow;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
	public class CssValueSelectionControl
		: DropDownList, IPropertyControl, IPropertyValuesControl
	{
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Each selection change is raised again as ConfigurationValueChanged, carrying the
            // current value.
            this.SelectedValueChanged += new EventHandler(CssValueSelectionControl_SelectedValueChanged);

        }

        private void CssValueSelectionControl_SelectedValueChanged(object sender, EventArgs e)
        {
            OnConfigurationValueChanged(this.GetConfigurationPropertyValue());
        }

		private Property _configurationProperty = null;
		public Property ConfigurationProperty
		{
			get { return _configurationProperty; }
			set { _configurationProperty = value; }
		}

		private ConfigurationDataBase _configurationData = null;
		public ConfigurationDataBase ConfigurationData
		{
			get { return _configurationData; }
			set { _configurationData = value; }
		}

		/// <summary>
		/// A null value clears the selection by selecting the empty string. Any other object
		/// selects the item whose value equals its ToString result.
		/// </summary>
		public void SetConfigurationPropertyValue(object value)
		{
            if (value == null)
                SelectedValue = string.Empty;
            else
                this.SelectedValue = value.ToString();
            
		}

		/// <summary>
		/// Never returns null. No selection gives an empty string.
		/// </summary>
		public object GetConfigurationPropertyValue()
		{
            if (!string.IsNullOrEmpty(this.SelectedValue))
                return this.SelectedValue;
            else
                return string.Empty;
		}

		/// <summary>
		/// Static key for this event in the control's Events list, so a single key object is shared
		/// by every instance.
		/// </summary>
		private static readonly object EventConfigurationValueChanged = new object();
		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				this.Events.AddHandler(EventConfigurationValueChanged, value);
			}
			remove
			{
                this.Events.RemoveHandler(EventConfigurationValueChanged, value);
			}
		}
		protected virtual void OnConfigurationValueChanged(object value)
		{
            ConfigurationPropertyChanged handler = (ConfigurationPropertyChanged)this.Events[EventConfigurationValueChanged];
			if ( handler != null )
				handler(this, value);
		}

		public System.Web.UI.Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// Replaces every item with one per PropertyValue, keeping the earlier selection when its
		/// value is still among the new items.
		/// </summary>
		public void SetPropertyValues(PropertyValue[] values)
		{
            // The optional "cssPropertyName" attribute gives the style's property name. With
            // "font-weight", a value of "bold" and the text "Bold", the item markup is <div
            // style="font-weight: bold;">Bold</div>. Without the attribute, the style holds only
            // "bold;".
            string cssPropertyName = ConfigurationProperty.Attributes["cssPropertyName"];

            if (cssPropertyName == null)
                cssPropertyName = string.Empty;
            else
                cssPropertyName += ": ";

            
            // The selection is saved before Items.Clear and restored afterwards, because clearing
            // the items would otherwise lose it.
            string originalValue = this.SelectedValue;

            this.Items.Clear();

			foreach (PropertyValue propertyValue in values)
			{
                // Each item gets three arguments: the styled markup, with its display text
                // HTML-encoded; the plain display text; and the CSS value.
                this.Items.Add(
						new DropDownListItem(
								string.Format(
                                    "<div style=\"{0}{1};\">{2}</div>", 
                                    cssPropertyName, 
                                    propertyValue.Value, 
                                    System.Web.HttpUtility.HtmlEncode(
													ConfigurationData.GetResourceOrText(
												        propertyValue.ResourceName,
												        propertyValue.ResourceFile,
												        propertyValue.Text
                                                    )
                                    )
                                
								),
                                ConfigurationData.GetResourceOrText(
                                    propertyValue.ResourceName,
                                    propertyValue.ResourceFile,
                                    propertyValue.Text
                                ),
								propertyValue.Value
							)
					);
			}

            this.SelectedValue = originalValue;
		}

        /// <summary>
        /// Options come from the property's Attributes and are applied only when present and
        /// non-empty. Width and height go through Unit.Parse, the list sizes through int.Parse and
        /// showStyleWhenSelected through bool.Parse. Each of these throws on text it cannot read.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["width"]))
            {
                Width = System.Web.UI.WebControls.Unit.Parse(ConfigurationProperty.Attributes["width"]);
            }

            if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["height"]))
            {
                Height = System.Web.UI.WebControls.Unit.Parse(ConfigurationProperty.Attributes["height"]);
            }

            if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["selectListHeight"]))
            {
                SelectListHeight = int.Parse(ConfigurationProperty.Attributes["selectListHeight"]);
            }

            if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["selectListWidth"]))
            {
                SelectListWidth = int.Parse(ConfigurationProperty.Attributes["selectListWidth"]);
            }

            if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["showStyleWhenSelected"]))
            {
                // The attribute is named showStyleWhenSelected, but it sets the
                // ShowHtmlWhenSelected property.
                ShowHtmlWhenSelected = bool.Parse(ConfigurationProperty.Attributes["showStyleWhenSelected"]);
            }


            base.OnPreRender(e);
        }

    }
}
