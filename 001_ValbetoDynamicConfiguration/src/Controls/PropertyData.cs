/*
 * Renders the display name or description of one configuration property, chosen by the Property
 * value kept in ViewState. Unless they are set explicitly, the property and the configuration data
 * are looked up from the control's position through ConfigurationControlUtility and cached in
 * fields. The text comes from GetResourceOrText, given the resource name, the resource file and
 * the literal text.
 */
using System.Web.UI;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
	public class PropertyData : Control
	{
		private ConfigurationDataBase _configurationData;
		private Property _property;

		public PropertyProperty Property
		{
			// An unset entry reads as Unknown, which Render treats as nothing to show.
			get { return (PropertyProperty)(this.ViewState["Property"] ?? PropertyProperty.Unknown); }
			set { this.ViewState["Property"] = value; }
		}

		public ConfigurationDataBase ConfigurationData
		{
			get
			{
				if (this._configurationData == null)  this._configurationData = ConfigurationControlUtility.Instance().GetCurrentConfigurationData(this);
				return this._configurationData;
			}
			set
			{
				this._configurationData = value;
			}
		}

		public Property DataSource
		{
			get
			{
				if (this._property == null) this._property = ConfigurationControlUtility.Instance().GetCurrentProperty(this);
				return this._property;
			}
			set
			{
				this._property = value;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Nothing is written when either source cannot be found or when Property is still
			// Unknown.
			if (this.DataSource == null || this.ConfigurationData == null || this.Property == PropertyProperty.Unknown) return;

			switch (this.Property)
			{
				case PropertyProperty.Description:
					writer.Write(this.ConfigurationData.GetResourceOrText(this.DataSource.DescriptionResourceName, this.DataSource.DescriptionResourceFile, this.DataSource.DescriptionText));
					break;
				case PropertyProperty.Name:
					writer.Write(this.ConfigurationData.GetResourceOrText(this.DataSource.ResourceName, this.DataSource.ResourceFile, this.DataSource.Text));
					break;
			}
		}
	}
}
