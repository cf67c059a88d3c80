using Valbeto.DynamicConfiguration.Components;
using Valbeto.Glow;

namespace Valbeto.DynamicConfiguration.Controls
{
	

	/// <summary>
	/// A control that is used to view or edit the value of a <see cref="Property">configuration property</see>
	/// is of type <see cref="System.DateTime" />.
	/// </summary>
	internal class DefaultDateControl : DateTimeSelector, IPropertyControl
	{
		private void DefaultDateControl_Changed(object sender, System.EventArgs e)
		{
			OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

		/// <summary>
		/// Raises the Init event and sets up the date format, blank values and the calendar popup.
		/// </summary>
		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit (e);

			// Abbreviated month name, day without a leading zero and a four-digit year.
			DateTimeFormat = "MMM d, yyyy";
			// A blank selector stands for DateTime.MinValue in both directions, as set and get
			// below.
			AllowBlankValues = true;
			ShowCalendarPopup = true;
			DateTimeChanged += new System.EventHandler(DefaultDateControl_Changed);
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
				Events.AddHandler(EventConfigurationValueChanged, value);
				// Subscribing turns on AutoPostBack so a change posts back at once. Removing the
				// handler leaves it on.
				AutoPostBack = true;
			}
			remove
			{
				Events.RemoveHandler(EventConfigurationValueChanged, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="DefaultDateControl.ConfigurationValueChanged" /> event.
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
			// Null and DateTime.MinValue both show as blank. Any other value must be a DateTime or
			// the cast throws.
			if (value == null || (System.DateTime)value == System.DateTime.MinValue)
			{
				IsDateTimeBlank = true;
				return;
			}

			DateTime = (System.DateTime)value;
		}

		/// <summary>
		/// Returns the value of the object managed by this control.
		/// </summary>
		public object GetConfigurationPropertyValue()
		{
			// Blank returns DateTime.MinValue, never null, which matches how the set method treats
			// it.
			return IsDateTimeBlank ? System.DateTime.MinValue : DateTime;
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
