 /*
  * Edits a Unit property, such as a width, through a PatternedTextBox that is given a pattern and
  * allowed to be blank. SetConfigurationPropertyValue turns a Unit into text: a whole number
  * followed by a suffix for its unit type. GetConfigurationPropertyValue parses the text back, and
  * a blank box yields Unit.Empty. Text changes raise ConfigurationValueChanged, and subscribing
  * turns on AutoPostBack.
  */
 using System;
 using System.Web.UI;
 using System.Web.UI.WebControls;
 using Valbeto.DynamicConfiguration.Components;
 using Valbeto.Glow;

 namespace Valbeto.DynamicConfiguration.Controls
 {

	internal class DefaultUnitControl : PatternedTextBox, IPropertyControl
	{

		#region Private Properties

		private Property _configurationProperty;
		private ConfigurationDataBase _configurationData;

		#endregion

		#region Methods

		private void DefaultUnitControl_Changed(object sender, EventArgs e)
		{
			OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Set after base.OnInit, on every init, so it replaces any pattern assigned earlier.
			this.Pattern = "<0-1600> <px,pt,%,pc,in,mm,cm,em,ex>";
			this.AllowBlankValues = true;

			this.TextChanged += new EventHandler(DefaultUnitControl_Changed);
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
			// The value must be null or a boxed Unit; any other type makes the cast throw an
			// InvalidCastException.
			if (value == null || ((Unit)value) == Unit.Empty)
			{
				this.Text = "";
			}
			else
			{
				Unit unit = (Unit)value;
				// The "0" format rounds to a whole number, so Unit.Point(10.4) shows as "10 pt"
				// and 12.6 px as "13 px".
				string text = unit.Value.ToString("0");

				// Each of the nine UnitType members has a case, so every non-empty unit gets a
				// suffix.
				switch (unit.Type)
				{
					case UnitType.Cm:
						text += " cm";
						break;
					case UnitType.Em:
						text += " em";
						break;
					case UnitType.Ex:
						text += " ex";
						break;
					case UnitType.Inch:
						text += " in";
						break;
					case UnitType.Mm:
						text += " mm";
						break;
					case UnitType.Percentage:
						text += " %";
						break;
					case UnitType.Pica:
						text += " pc";
						break;
					case UnitType.Pixel:
						text += " px";
						break;
					case UnitType.Point:
						text += " pt";
						break;
				}

				this.Text = text;
			}
		}

		public object GetConfigurationPropertyValue()
		{
			// Non-blank text goes straight to Unit.Parse, which throws on text it cannot read.
			return this.IsBlank ? Unit.Empty : Unit.Parse(this.Text);
		}

		#endregion

		#region IPropertyConfigurationControl Members

		private static readonly object EventConfigurationValueChanged = new object();
		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				Events.AddHandler(EventConfigurationValueChanged, value);
				// Subscribing switches on postback so that a change reaches the server as soon as
				// it is made.
				AutoPostBack = true;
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
