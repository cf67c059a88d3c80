 /*
  * Edits a string property in a multi-line text box. Just before each render, OnPreRender sets
  * multi-line mode and takes the size from the property's "rows" and "columns" attributes, using
  * 15 rows by 60 columns when an attribute is missing. A text change raises
  * ConfigurationValueChanged with the text, and subscribing turns on AutoPostBack. Handlers live
  * in the control's Events collection under a private static key.
  */
 using System;
 using System.Web.UI.WebControls;
 using Valbeto.DynamicConfiguration.Components;
 using System.Web.UI;

 namespace Valbeto.DynamicConfiguration.Controls
 {
	public class MultilineStringControl : TextBox, IPropertyControl
	{
		#region Private Properties

		private Property _configurationProperty;
		private ConfigurationDataBase _configurationData;

		#endregion

		#region Methods

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.TextChanged += new EventHandler(MultilineStringControl_TextChanged);
		}

		private void MultilineStringControl_TextChanged(object sender, EventArgs e)
		{
			OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Applied at every prerender, so values assigned earlier in the page cycle are
			// overwritten.
			this.TextMode = TextBoxMode.MultiLine;
			
			// rows="5" gives 5 rows and a missing attribute gives 15; non-numeric text makes
			// int.Parse throw.
			if (ConfigurationProperty != null && !String.IsNullOrEmpty(ConfigurationProperty.Attributes["rows"]))
				this.Rows = int.Parse(ConfigurationProperty.Attributes["rows"]);
			else
				this.Rows = 15;
			
			if (ConfigurationProperty != null && !String.IsNullOrEmpty(ConfigurationProperty.Attributes["columns"]))
				this.Columns = int.Parse(ConfigurationProperty.Attributes["columns"]);
			else
				this.Columns = 60;

			base.OnPreRender(e);
		}
		
		#endregion

		#region IPropertyControl Members

		public Property ConfigurationProperty
		{
			get
			{
				return _configurationProperty;
			}
			set
			{
				_configurationProperty = value;
			}
		}

		public ConfigurationDataBase ConfigurationData
		{
			get
			{
				return _configurationData;
			}
			set
			{
				_configurationData = value;
			}
		}

		public void SetConfigurationPropertyValue(object value)
		{
			// A null value clears the box.
			this.Text = (value == null) ? String.Empty : value.ToString();
		}

		public object GetConfigurationPropertyValue()
		{
			// An empty box yields String.Empty, never null.
			if (!String.IsNullOrEmpty(this.Text))
				return this.Text;

			return String.Empty;
		}

		#endregion

		#region IPropertyConfigurationControl Members

		private static readonly object EventConfigurationValueChanged = new object();
		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				Events.AddHandler(EventConfigurationValueChanged, value);
				// AutoPostBack stays on after a handler is removed.
				this.AutoPostBack = true;
			}
			remove
			{
				Events.RemoveHandler(EventConfigurationValueChanged, value);
			}
		}

		protected virtual void OnConfigurationValueChanged(object value)
		{
			ConfigurationPropertyChanged handler = Events[EventConfigurationValueChanged] as ConfigurationPropertyChanged;
			if (handler != null)
				handler(this, value);
		}

		public Control Control
		{
			get
			{
				return this;
			}
		}

		#endregion
	}
 }
