/*
 * A DropDownList that lets the user pick one configuration value from a list filled by
 * SetPropertyValues. Each item's label is resolved through the bound ConfigurationDataBase, so
 * ConfigurationData must be set before SetPropertyValues is called. Subscribing to
 * ConfigurationValueChanged turns on AutoPostBack. On postback, SelectedIndexChanged raises that
 * event with the selected value.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using Valbeto.DynamicConfiguration.Components;
using System.Security.Permissions;

namespace Valbeto.DynamicConfiguration.Controls
{
    internal class DefaultValueSelectionControl : DropDownList, IPropertyControl, IPropertyValuesControl
    {
        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // A change is also reported when the posted __EVENTTARGET names this control, so
            // SelectedIndexChanged, and with it ConfigurationValueChanged, fires even when the
            // same value is reselected.
            return (base.LoadPostData(postDataKey, postCollection) || this.Page.Request.Form["__EVENTTARGET"] == postDataKey);
        }
        
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            this.SelectedIndexChanged += new System.EventHandler(DefaultValueSelectionControl_SelectedIndexChanged);
        }
        
        void DefaultValueSelectionControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            OnConfigurationValueChanged(GetConfigurationPropertyValue());
        } 

        private Property _configurationProperty;
        public Property ConfigurationProperty
        {
            get { return _configurationProperty; }
            set { _configurationProperty = value; }
        }

        private ConfigurationDataBase _configurationData;
        public ConfigurationDataBase ConfigurationData
        {
            get { return _configurationData; }
            set { _configurationData = value; }
        }

        public void SetConfigurationPropertyValue(object value)
        {
            string stringValue = value == null ? string.Empty : value.ToString();
            // A value that is not among the items is ignored and the current selection stays, so
            // setting a value before SetPropertyValues has loaded the items has no effect.
            if (this.Items.FindByValue(stringValue) != null)
            {
                this.SelectedValue = stringValue;
            }
        }

        public object GetConfigurationPropertyValue()
        {
            // Having no selection and selecting an item whose value is empty both return
            // string.Empty.
            if (!string.IsNullOrEmpty(this.SelectedValue))
            {
                return this.SelectedValue;
            }
            return string.Empty;
        }

        private static readonly object EventConfigurationValueChanged = new object();

        public event ConfigurationPropertyChanged ConfigurationValueChanged
        {
            add
            {
                Events.AddHandler(EventConfigurationValueChanged, value);
                this.AutoPostBack = true;
            }
            remove
            {
                Events.RemoveHandler(EventConfigurationValueChanged, value);
            }
        }

        protected virtual void OnConfigurationValueChanged(object value)
        {
            ConfigurationPropertyChanged handler = (ConfigurationPropertyChanged)Events[EventConfigurationValueChanged];
            if (handler != null) handler(this, value);
        }

        public System.Web.UI.Control Control
        {
            get { return this; }
        }

        public void SetPropertyValues(PropertyValue[] values)
        {
            // The selection is saved before Clear and restored afterward if the new list still has
            // an item with that value; otherwise the list's default selection applies.
            string selectedValue = this.SelectedValue;
            this.Items.Clear();
            foreach (PropertyValue value in values)
            {
                // Each label comes from GetResourceOrText using the value's resource name,
                // resource file and fallback text, while the item's value is PropertyValue.Value.
                this.Items.Add(new ListItem(this.ConfigurationData.GetResourceOrText(value.ResourceName, value.ResourceFile, value.Text), value.Value));
            }

            if (this.Items.FindByValue(selectedValue) != null)
            {
                this.SelectedValue = selectedValue;
            }
        }
    }
}
