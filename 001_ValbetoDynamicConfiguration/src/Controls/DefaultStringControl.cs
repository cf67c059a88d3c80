/*
 * A TextBox that edits one configuration property as plain text. Values go in through
 * SetConfigurationPropertyValue and come out as the Text string. Subscribing to
 * ConfigurationValueChanged turns on AutoPostBack. After a postback that changed the text,
 * TextChanged fires, and the handlers stored in the control's Events collection are invoked with
 * the current text.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
    internal class DefaultStringControl : TextBox, IPropertyControl
    {
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            this.TextChanged += new System.EventHandler(DefaultStringControl_TextChanged);
        }

        void DefaultStringControl_TextChanged(object sender, System.EventArgs e)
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
            // Null becomes an empty box, and any other object is shown through ToString, so the
            // int 42 becomes "42" and is read back as a string, not an int.
            this.Text = (value == null ? string.Empty : value.ToString());
        }

        public object GetConfigurationPropertyValue()
        {
            // Callers get string.Empty rather than null even if Text is null.
            if (!string.IsNullOrEmpty(this.Text))
            {
                return this.Text;
            }
            return string.Empty;
        }

        /// <summary>
        /// The key for this event's handler list in the Events collection; because it is static,
        /// every instance uses the same key.
        /// </summary>
        private static readonly object EventConfigurationValueChanged = new object();

        public event ConfigurationPropertyChanged ConfigurationValueChanged
        {
            add
            {
                Events.AddHandler(EventConfigurationValueChanged, value);
                // Without AutoPostBack, an edit would not post back by itself, so the change event
                // would wait for some other postback.
                AutoPostBack = true;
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
    }
}
