using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
	/// <summary>
	/// A control that is used to view or edit the value of a <see cref="Property">configuration property</see>
	/// is of type <see cref="System.Uri" />.
	/// </summary>
	internal class DefaultUrlControl : Control, IPropertyControl
	{
		private TextBox _textBox;
		private CustomValidator _validator;

		/// <summary>
		/// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
		/// </summary>
		protected override void CreateChildControls()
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
				_validator = new CustomValidator();
				_validator.ID = "Validator";
				_validator.ControlToValidate = _textBox.ID;
				_validator.ErrorMessage = form.InvalidUrlErrorMessage;
				_validator.ServerValidate += new ServerValidateEventHandler(Validator_ServerValidate);
				Controls.Add(_validator);
			}

			_textBox.TextChanged += new EventHandler(DefaultUrlControl_TextChanged);
		}

		private void Validator_ServerValidate(object source, ServerValidateEventArgs args)
		{
			Uri uri;
			args.IsValid = Uri.TryCreate(args.Value, UriKind.RelativeOrAbsolute, out uri);
		}

		private void DefaultUrlControl_TextChanged(object sender, EventArgs e)
		{
			if (Events[EventConfigurationValueChanged] != null)
				OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

		/// <summary>
		/// Raises the Init event and ensures that the child controls are created.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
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
		/// Raises the <see cref="DefaultUrlControl.ConfigurationValueChanged" /> event.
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
			_textBox.Text = value == null ? string.Empty : value.ToString();
		}

		/// <summary>
		/// Returns the value of the object managed by this control; null for an empty box, and the
		/// stored value for text that is no URL.
		/// </summary>
		public object GetConfigurationPropertyValue()
		{
			EnsureChildControls();
			Uri value;
			return string.IsNullOrEmpty(_textBox.Text) ? null : Uri.TryCreate(_textBox.Text, UriKind.RelativeOrAbsolute, out value) ? value : ConfigurationData.DecodeUrlValue(ConfigurationData.GetUrlValue(ConfigurationProperty));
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
