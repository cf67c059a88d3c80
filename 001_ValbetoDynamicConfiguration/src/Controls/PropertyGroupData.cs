 /*
  * Renders one piece of text for the enclosing property group: its name or its description, chosen
  * by Property. Each text is resolved through ConfigurationData.GetResourceOrText. Unless they are
  * assigned, DataSource and ConfigurationData are looked up lazily from the nearest bound ancestor
  * and then cached in fields.
  */
 using System.Web.UI;
 using Valbeto.DynamicConfiguration.Components;

 namespace Valbeto.DynamicConfiguration.Controls
 {

	public class PropertyGroupData : Control
	{

		#region Private Properties
		
		private ConfigurationDataBase _configurationData;
		private PropertyGroup _propertyGroup;

		#endregion

		#region Public Properties
		
		public PropertyGroupProperty Property
		{
			get
			{
				// Kept in ViewState so the choice survives postbacks; it reads as Unknown until
				// set.
				return (PropertyGroupProperty)(ViewState["Property"] ?? PropertyGroupProperty.Unknown);
			}
			set
			{
				ViewState["Property"] = value;
			}
		}

		public ConfigurationDataBase ConfigurationData
		{
			get
			{
				// The ancestor lookup runs only while the field is null, so a failed lookup is
				// simply tried again on the next access.
				if (_configurationData == null)
					_configurationData = ConfigurationControlUtility.Instance().GetCurrentConfigurationData(this);

				return _configurationData;
			}
			set
			{
				_configurationData = value;
			}
		}

		public PropertyGroup DataSource
		{
			get
			{
				if (_propertyGroup == null)
					_propertyGroup = ConfigurationControlUtility.Instance().GetCurrentPropertyGroup(this);

				return _propertyGroup;
			}
			set
			{
				_propertyGroup = value;
			}
		}

		#endregion

		#region Methods

		protected override void Render(HtmlTextWriter writer)
		{
			// Renders nothing rather than failing when the group, the data or the chosen text is
			// missing.
			if (DataSource == null || ConfigurationData == null || Property == PropertyGroupProperty.Unknown)
				return;

			// Enum values other than Description and Name fall through and render nothing.
			switch (Property)
			{
				case PropertyGroupProperty.Description:
					writer.Write(ConfigurationData.GetResourceOrText(DataSource.DescriptionResourceName, DataSource.DescriptionResourceFile, DataSource.DescriptionText));
					break;

				case PropertyGroupProperty.Name:
					writer.Write(ConfigurationData.GetResourceOrText(DataSource.ResourceName, DataSource.ResourceFile, DataSource.Text));
					break;
			}
		}

		#endregion
		
	}

 }
