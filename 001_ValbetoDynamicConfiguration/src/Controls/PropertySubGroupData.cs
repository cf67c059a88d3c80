/*
 * Does for a property subgroup what PropertyData does for a property. Render writes the subgroup's
 * name or description, picked by a Property value that is stored in ViewState and defaults to
 * Unknown. The text is resolved through GetResourceOrText.
 */
using System.Web.UI;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.DynamicConfiguration.Controls
{
	public class PropertySubGroupData : Control
	{
		private ConfigurationDataBase _configurationData;
		private PropertySubGroup _propertySubGroup = null;

		public PropertySubGroupProperty Property
		{
			get { return (PropertySubGroupProperty)(this.ViewState["Property"] ?? PropertySubGroupProperty.Unknown); }
			set { this.ViewState["Property"] = value; }
		}

		public ConfigurationDataBase ConfigurationData
		{
			get
			{
				// The lookup runs only while the field is null, so a lookup that found nothing is
				// tried again on the next read.
				if (this._configurationData == null) this._configurationData = ConfigurationControlUtility.Instance().GetCurrentConfigurationData(this);
				return this._configurationData;
			}
			set
			{
				this._configurationData = value;
			}
		}

		public PropertySubGroup DataSource
		{
			get
			{
				// A subgroup assigned through the setter skips this lookup entirely.
				if (this._propertySubGroup == null) this._propertySubGroup = ConfigurationControlUtility.Instance().GetCurrentPropertySubGroup(this);
				return this._propertySubGroup;
			}
			set
			{
				this._propertySubGroup = value;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// An unrecognised Property value passes this check but matches no case below, so
			// nothing is written.
			if (this.DataSource == null || this.ConfigurationData == null || this.Property == PropertySubGroupProperty.Unknown) return;

			switch (this.Property)
			{
				case PropertySubGroupProperty.Description:
					writer.Write(this.ConfigurationData.GetResourceOrText(this.DataSource.DescriptionResourceName, this.DataSource.DescriptionResourceFile, this.DataSource.DescriptionText));
					break;
				case PropertySubGroupProperty.Name:
					writer.Write(this.ConfigurationData.GetResourceOrText(this.DataSource.ResourceName, this.DataSource.ResourceFile, this.DataSource.Text));
					break;
			}
		}
	}
}
