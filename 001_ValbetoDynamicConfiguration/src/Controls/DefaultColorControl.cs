/*
 * Adapts the ColorSelector to the property-control contract. It holds the property and data being
 * edited, turns null into Color.Empty when a value is set, and returns the selected Color when
 * read. Whenever ColorChanged fires, it raises ConfigurationValueChanged with the current colour.
 */
using System;
using System.Web.UI;
using Valbeto.DynamicConfiguration.Components;
using Valbeto.Glow;

namespace Valbeto.DynamicConfiguration.Controls
{
	internal class DefaultColorControl : ColorSelector, IPropertyControl
	{
		/// <summary>
		/// Key under which handlers are stored in the control's Events list; one shared object
		/// serves all instances.
		/// </summary>
		private static readonly object EventConfigurationValueChanged = new object();

		private Property _configurationProperty = null;
		private ConfigurationDataBase _configurationData = null;

		private void DefaultColorControl_ColorChanged(object sender, EventArgs e)
		{
			this.OnConfigurationValueChanged(this.GetConfigurationPropertyValue());
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.ColorChanged += new EventHandler(this.DefaultColorControl_ColorChanged);
		}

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
			// A non-null value that is not a Color throws InvalidCastException on the unboxing
			// cast.
			this.Color = (value == null) ? System.Drawing.Color.Empty : (System.Drawing.Color)value;
		}

		public object GetConfigurationPropertyValue()
		{
			return this.Color;
		}

		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				this.Events.AddHandler(EventConfigurationValueChanged, value);
				// Attaching a listener turns AutoPostBack on so that a colour pick reaches the
				// server; removing the listener leaves it on.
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
