using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
	/// <summary>
	/// A control that is used to view or edit the value of a <see cref="Property">configuration property</see>
	/// is of type <see cref="System.Guid" />.
	/// </summary>
	internal class DefaultGuidControl : Control, IPropertyControl
	{
		private TextBox _textBox;
		private RegularExpressionValidator _validator;

		/// <summary>
		/// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
		/// </summary>
		protected override void CreateChildControls ()
		{
			base.CreateChildControls();

			_textBox = new TextBox();
			_textBox.ID = "Text";
			_textBox.Columns = 40;
			Controls.Add(_textBox);

			// The validator is added only inside a ConfigurationForm, because its error message
			// comes from the form.
			ConfigurationForm form = ConfigurationControlUtility.Instance().GetCurrentConfigurationForm(this);

			if (form != null)
			{
				_validator = new RegularExpressionValidator();
				_validator.ID = "Validator";
				_validator.ControlToValidate = _textBox.ID;
				// Accepts only 8-4-4-4-12 hex digits with hyphens, such as
				// 00000000-0000-0000-0000-000000000000. Braces or an unhyphenated form are
				// rejected. An empty box is not checked by this validator.
				_validator.ValidationExpression = @"^[0-9a-fA-F]{8,8}\-[0-9a-fA-F]{4,4}\-[0-9a-fA-F]{4,4}\-[0-9a-fA-F]{4,4}\-[0-9a-fA-F]{12,12}$";
				_validator.ErrorMessage = form.InvalidGuidErrorMessage;
				Controls.Add(_validator);
			}

			// The event is wired where the text box is created, so it is attached whenever the box
			// exists.
			_textBox.TextChanged += new System.EventHandler(DefaultGuidControl_TextChanged);
		}

		private void DefaultGuidControl_TextChanged(object sender, EventArgs e)
		{
			if (Events[EventConfigurationValueChanged] != null) // parsed only for a listener
				OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

		/// <summary>
		/// Raises the Init event and ensures that the child controls are created.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			// Creates the text box during Init so it is in place before view state and posted data
			// are loaded.
			EnsureChildControls();
		}

		#region Events

		#region ConfigurationValueChanged

		private static readonly object EventConfigurationValueChanged = new object();
		
		/// <summary>
		/// Occurs when the value of the property managed by the control is changed.
		/// </summary>
		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				// The text box must exist before AutoPostBack is set on it.
				EnsureChildControls();
				Events.AddHandler(EventConfigurationValueChanged, value);
				_textBox.AutoPostBack = true;
			}
			remove
			{
				Events.RemoveHandler(EventConfigurationValueChanged, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="DefaultGuidControl.ConfigurationValueChanged" /> event.
		/// </summary>
		protected virtual void OnConfigurationValueChanged(object value)
		{
			ConfigurationPropertyChanged handler = (ConfigurationPropertyChanged)Events[EventConfigurationValueChanged];
			if (handler != null) handler(this, value);
		}

		#endregion

		#endregion

		#region Overrides

		/// <summary>
		/// Indicates which <see cref="Property" /> managed by the configuration data is managed by the <see cref="IPropertyControl" />.
		/// </summary>
		public Property ConfigurationProperty
		{
			get { return _configurationProperty; }
			set { _configurationProperty = value; }
		}

		private Property _configurationProperty = null;

		/// <summary>
		/// Indicates which data source managers the <see cref="Property" />
		/// that is managed by the <see cref="IPropertyControl" />.
		/// </summary>
		public ConfigurationDataBase ConfigurationData
		{
			get { return _configurationData; }
			set { _configurationData = value; }
		}

		private ConfigurationDataBase _configurationData = null;

		/// <summary>
		/// Sets the text display value of the <see cref="IPropertyControl" />.
		/// </summary>
		/// <param name="value">The value to display</param>
		public void SetConfigurationPropertyValue(object value)
		{
			EnsureChildControls();
			// Null shows as an empty box.
			_textBox.Text = value == null ? string.Empty : value.ToString();
		}

		/// <summary>
		/// Returns the value of the object managed by this control.
		/// </summary>
		public object GetConfigurationPropertyValue()
		{
			EnsureChildControls();
			// Empty text returns Guid.Empty. Text that is no Guid keeps the stored value.
			Guid value;
			return string.IsNullOrEmpty(_textBox.Text) ? Guid.Empty : Guid.TryParse(_textBox.Text, out value) ? value : ConfigurationData.GetGuidValue(ConfigurationProperty);
		}

		#endregion

		#region IPropertyControl Members

		/// <summary>
		/// Gets the <see cref="System.Web.UI.Control">System.Web.UI.Control</see>
		/// which is registered as an <see cref="IPropertyControl">IPropertyControl</see>.
		/// </summary>
		public System.Web.UI.Control Control
		{
			get
			{
				return this;
			}
		}

		#endregion
	}
}
