using System.Security.Permissions;
using System.Web.UI.WebControls;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
	/// <summary>
	/// A control that is used to view or edit the value of a <see cref="Property">configuration property</see>
	/// is of type <see cref="bool" />.
	/// </summary>
	internal class DefaultBoolControl : CheckBox, IPropertyControl
	{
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
		/// Raises the <see cref="ConfigurationValueChanged" /> event.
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
			// Unboxes directly, so a null or non-bool value throws.
			Checked = (bool)value;
		}

		/// <summary>
		/// Returns the value of the object managed by this control.
		/// </summary>
		public object GetConfigurationPropertyValue()
		{
			return Checked;
		}

		#endregion

		/// <summary>
		/// Occurs after the control has been initialized (<see cref="System.Web.UI.Control.OnInit" />).
		/// </summary>
		/// <param name="e">An object containing event arguments</param>
		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit (e);

			// Wired in OnInit so the handler is attached before postback change events are raised.
			CheckedChanged += new System.EventHandler(DefaultBoolControl_CheckChanged);
		}

		void DefaultBoolControl_CheckChanged(object sender, System.EventArgs e)
		{
			OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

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
