 /*
  * Composite control for editing an integer property. It holds a child text box plus, when an
  * enclosing ConfigurationForm is found, a regex validator that uses the form's error message.
  * Children are built in CreateChildControls, which OnInit and every accessor force through
  * EnsureChildControls so that _textBox exists before use. On a text change the text is parsed and
  * ConfigurationValueChanged is raised.
  */
 using System;
 using System.Web.UI;
 using System.Web.UI.WebControls;
 using Valbeto.DynamicConfiguration.Components;

 namespace Valbeto.DynamicConfiguration.Controls
 {
	internal class DefaultIntControl : Control, IPropertyControl
	{
		#region Private Properties

		private TextBox _textBox;
		private RegularExpressionValidator _validator;

		private Property _configurationProperty;
		private ConfigurationDataBase _configurationData;

		#endregion

		#region Methods

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			_textBox = new TextBox();
			// The validator's ControlToValidate refers to this ID, so the two must change
			// together.
			_textBox.ID = "Text";
			this.Controls.Add(_textBox);

			// The form lookup climbs from this control, so the validator is added only if the
			// control already sits inside the form's data container when its children are first
			// built.
			ConfigurationForm form = ConfigurationControlUtility.Instance().GetCurrentConfigurationForm(this);
			if (form != null)
			{
				_validator = new RegularExpressionValidator();
				_validator.ID = "Validator";
				_validator.ControlToValidate = _textBox.ID;
				// Accepts an optional minus followed by digits: "-42" and "7" pass, "+4" and "3.5"
				// fail; like other ASP.NET validators it does not flag an empty box.
				_validator.ValidationExpression = @"^\-?[0-9]+$";
				_validator.ErrorMessage = form.InvalidIntErrorMessage;
				this.Controls.Add(_validator);
			}

			_textBox.TextChanged += new EventHandler(DefaultIntControl_TextChanged);
		}

		private void DefaultIntControl_TextChanged(object sender, EventArgs e)
		{
			if (Events[EventConfigurationValueChanged] != null) // parsed only for a listener
				OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Building children during init makes the text box exist before postback data is
			// loaded, so its TextChanged can fire.
			EnsureChildControls();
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
			// Guards calls that arrive before OnInit has built the text box.
			EnsureChildControls();
			_textBox.Text = (value == null) ? String.Empty : value.ToString();
		}

		public object GetConfigurationPropertyValue()
		{
			EnsureChildControls();
			// An empty box reads as 0, so "empty" and "zero" can't be told apart. Text that does not
			// parse, or lies outside the int range, keeps the stored value.
			int value;
			// The fallback reads ConfigurationData and ConfigurationProperty, so both must be set
			// before unparsable text such as "12abc" is read.
			return (!String.IsNullOrEmpty(_textBox.Text)) ? (int.TryParse(_textBox.Text, out value) ? value : ConfigurationData.GetIntValue(ConfigurationProperty)) : 0;
		}

		#endregion

		#region IPropertyConfigurationControl Members

		private static readonly object EventConfigurationValueChanged = new object();
		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				// The text box must exist here, because subscribing switches on its AutoPostBack
				// instead of this control's.
				EnsureChildControls();
				Events.AddHandler(EventConfigurationValueChanged, value);
				_textBox.AutoPostBack = true;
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
