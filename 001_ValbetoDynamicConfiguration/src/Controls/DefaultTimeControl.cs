/*
 * Wraps the DateTimeSelector as a time-only property control. It shows a 12-hour time with AM/PM,
 * hides the calendar and allows a blank value. DateTime.MinValue marks blank in both directions,
 * so setting MinValue and reading it back returns MinValue.
 */
using System;
using System.Web.UI;
using Valbeto.DynamicConfiguration.Components;
using Valbeto.Glow;

namespace Valbeto.DynamicConfiguration.Controls
{
	internal class DefaultTimeControl : DateTimeSelector, IPropertyControl
	{
		#region Variables

		private static readonly object EventConfigurationValueChanged = new object();

		private Property _configurationProperty = null;
		private ConfigurationDataBase _configurationData = null;

		#endregion

		#region Control Methods

		private void DefaultTimeControl_Changed(object sender, EventArgs e)
		{
			this.OnConfigurationValueChanged(this.GetConfigurationPropertyValue());
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// hh:mm tt shows, for example, 02:30 PM for a time of 14:30.
			this.DateTimeFormat = "hh:mm tt";
			this.AllowBlankValues = true;
			this.ShowCalendarPopup = false;
			this.DateTimeChanged += new EventHandler(this.DefaultTimeControl_Changed);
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
			// A non-null value that is not a DateTime throws InvalidCastException on the unboxing
			// cast.
			if (value == null || (DateTime)value == DateTime.MinValue)
			{
				this.IsDateTimeBlank = true;
			}
			else
			{
				this.DateTime = (DateTime)value;
			}
		}

		public object GetConfigurationPropertyValue()
		{
			return (this.IsDateTimeBlank) ? DateTime.MinValue : this.DateTime;
		}

		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				this.Events.AddHandler(EventConfigurationValueChanged, value);
				// Attaching a listener sets AutoPostBack, so edits post back to the server at
				// once; removing the listener leaves it set.
				this.AutoPostBack = true;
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
