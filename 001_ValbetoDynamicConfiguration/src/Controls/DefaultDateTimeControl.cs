using System;
using System.Web.UI;
using Valbeto.DynamicConfiguration.Components;

using Valbeto.Glow;

namespace Valbeto.DynamicConfiguration.Controls
{
	internal class DefaultDateTimeControl : DateTimeSelector, IPropertyControl
	{
		private Property _configurationProperty;
		private ConfigurationDataBase _configurationData;

		/// <summary>
		/// Converts the selector's own change event into the configuration change event with the
		/// blank-aware value.
		/// </summary>
		private void DefaultDateTimeControl_Changed(object sender, EventArgs e)
		{
			OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// The format shows minutes and AM/PM, so the editor keeps the time as well as the
			// date.
			DateTimeFormat = "MMM d, yyyy hh:mm tt";
			AllowBlankValues = true;
			ShowCalendarPopup = true;
			DateTimeChanged += new EventHandler(DefaultDateTimeControl_Changed);
		}

		/// <summary>
		/// Gets or sets the configuration property
		/// </summary>
		/// <value></value>
		public Property ConfigurationProperty
		{
			get { return _configurationProperty; }
			set { _configurationProperty = value; }
		}

		/// <summary>
		/// Gets or sets the configuration data
		/// </summary>
		/// <value></value>
		public ConfigurationDataBase ConfigurationData
		{
			get { return _configurationData; }
			set { _configurationData = value; }
		}

		/// <summary>
		/// sets the configuration property value
		/// </summary>
		/// <param name="value"></param>
		public void SetConfigurationPropertyValue(object value)
		{
			// DateTime.MinValue is the stored marker for no value, so it shows as a blank field; a
			// non-DateTime value throws on the cast.
			if (value == null || (DateTime)value == DateTime.MinValue)
			{
				IsDateTimeBlank = true;
				return;
			}

			base.DateTime = (DateTime)value;
		}

		/// <summary>
		/// Gets the configuration property value
		/// </summary>
		/// <returns></returns>
		public object GetConfigurationPropertyValue()
		{
			// A blank field goes back as DateTime.MinValue so a later bind shows it blank again.
			if (IsDateTimeBlank)
				return DateTime.MinValue;
			return base.DateTime;
		}

		/// <summary>
		/// Occurs when the value changes
		/// </summary>
		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				Events.AddHandler(EventConfigurationValueChanged, value);

				// Subscribing turns on auto postback so the rule pass runs as soon as the date
				// changes.
				AutoPostBack = true;
			}
			remove
			{
				Events.RemoveHandler(EventConfigurationValueChanged, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="ConfigurationValueChanged"/> event
		/// </summary>
		/// <param name="value"></param>
		protected virtual void OnConfigurationValueChanged(object value)
		{
			// Handlers sit in the control's Events list under a private static key shared by all
			// instances.
			ConfigurationPropertyChanged changeHandler = (ConfigurationPropertyChanged)Events[EventConfigurationValueChanged];

			if (changeHandler != null)
				changeHandler(this, value);
		}

		/// <summary>
		/// Gets a reference to the server control
		/// </summary>
		public Control Control
		{
			get { return this; }
		}

		private static readonly object EventConfigurationValueChanged = new object();
	}
}
