/*
 * Edits a double property through a child text box. A regular expression validator is added when
 * an enclosing configuration form is found, and its error message comes from that form. Reading
 * the value parses the text, falling back to the stored value when the text does not parse. A text
 * change raises ConfigurationValueChanged with that value, but only while a listener is attached.
 * EnsureChildControls runs before each use of the text box, so the box exists whatever the call
 * order.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
	internal class DefaultDoubleControl : Control, IPropertyControl
	{
		#region Variables

		private static readonly object EventConfigurationValueChanged = new object();

		private TextBox _textBox;
		private RegularExpressionValidator _validator;
		private Property _configurationProperty = null;
		private ConfigurationDataBase _configurationData = null;

		#endregion

		#region Control Methods

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			this._textBox = new TextBox();
			this._textBox.ID = "Text";
			this.Controls.Add(this._textBox);

			ConfigurationForm form = ConfigurationControlUtility.Instance().GetCurrentConfigurationForm(this);
			if (form != null)
			{
				this._validator = new RegularExpressionValidator();
				this._validator.ID = "Validator";
				this._validator.ControlToValidate = this._textBox.ID;
				// Accepts an optional minus, then digits with at most one dot that must have a
				// digit after it. For example, -1.5, .5 and 3 pass, while 1., +1 and 1e5 fail.
				this._validator.ValidationExpression = @"^\-?[0-9]*\.?[0-9]+$";
				this._validator.ErrorMessage = form.InvalidDoubleErrorMessage;
				this.Controls.Add(this._validator);
			}

			this._textBox.TextChanged += new EventHandler(DefaultDoubleControl_TextChanged);
		}


		private void DefaultDoubleControl_TextChanged(object sender, EventArgs e)
		{
			if (this.Events[EventConfigurationValueChanged] != null) // parsed only for a listener
				this.OnConfigurationValueChanged(this.GetConfigurationPropertyValue());
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Building the children during Init lets the text box take part in loading postback
			// data and raising TextChanged.
			this.EnsureChildControls();
		}

		#endregion

		#region IPropertyControl Members

		public Property ConfigurationProperty
		{
			get { return this._configurationProperty; }
			set { this._configurationProperty = value; }
		}

		public ConfigurationDataBase ConfigurationData
		{
			get { return this._configurationData; }
			set { this._configurationData = value; }
		}

		public void SetConfigurationPropertyValue(object value)
		{
			this.EnsureChildControls();
			this._textBox.Text = (value == null) ? String.Empty : value.ToString();
		}

		public object GetConfigurationPropertyValue()
		{
			this.EnsureChildControls();
			double value; // text that does not parse keeps the stored value; the validator reports it
			// Empty text yields 0.0. Double.TryParse here uses the current culture.
			return String.IsNullOrEmpty(this._textBox.Text) ? 0.0 : Double.TryParse(this._textBox.Text, out value) ? value : this._configurationData.GetDoubleValue(this._configurationProperty);
		}

		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				this.EnsureChildControls();
				this.Events.AddHandler(EventConfigurationValueChanged, value);
				// Only the text box posts back automatically, and only once a listener is
				// attached.
				this._textBox.AutoPostBack = true;
			}
			remove
			{
				this.Events.RemoveHandler(EventConfigurationValueChanged, value);
			}
		}

		protected virtual void OnConfigurationValueChanged(object value)
		{
			(this.Events[EventConfigurationValueChanged] as ConfigurationPropertyChanged)?.Invoke(this, value);
		}

		#endregion

		#region IControl Members

		public Control Control
		{
			get { return this; }
		}

		#endregion
	}
}
