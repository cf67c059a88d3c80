/*
 * Multi-line text box for editing an HTML configuration property. Text changes are reported as
 * ConfigurationValueChanged with the current text, and attaching a handler turns on postback so
 * that those changes reach the server.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
	public class MultilineHtmlControl
		: TextBox, IPropertyControl
	{
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            this.TextChanged += new EventHandler(MultilineHtmlControl_TextChanged);

        }

        private void MultilineHtmlControl_TextChanged(object sender, EventArgs e)
        {
            OnConfigurationValueChanged(this.GetConfigurationPropertyValue());
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Multi-line mode is set on every pre-render, so it holds whatever TextMode was set
            // earlier.
            this.TextMode = TextBoxMode.MultiLine;
            
            // The "rows" and "columns" attributes size the box through int.Parse. If either is
            // missing or empty, the box uses 15 rows or 60 columns. For example, rows "8" with no
            // columns attribute gives an 8 by 60 box.
            if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["rows"]))
            {
                Rows = int.Parse(ConfigurationProperty.Attributes["rows"]);
            }
            else
            {
                Rows = 15;
            }

            if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["columns"]))
            {
                Columns = int.Parse(ConfigurationProperty.Attributes["columns"]);
            }
            else
            {
                Columns = 60;
            }

            base.OnPreRender(e);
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
		/// Null shows as an empty box. Any other object shows its ToString result.
		/// </summary>
		public void SetConfigurationPropertyValue(object value)
		{
            if (value == null)
                Text = string.Empty;
            else
                this.Text = value.ToString();
		}

		/// <summary>
		/// Never returns null. An empty box gives an empty string.
		/// </summary>
		public object GetConfigurationPropertyValue()
		{
            if (!string.IsNullOrEmpty(this.Text))
                return this.Text;
            else
                return string.Empty;
		}

		private static readonly object EventConfigurationValueChanged = new object();
		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				this.Events.AddHandler(EventConfigurationValueChanged, value);
                // Attaching a listener turns AutoPostBack on, so an edit posts the page back and
                // TextChanged can raise this event.
                this.AutoPostBack = true;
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

	}
}
