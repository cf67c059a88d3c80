 /*
  * A drop-down list that lets a property be chosen from images. SetPropertyValues rebuilds the
  * items from PropertyValue entries, rendering each as an HTML table holding an image and
  * optionally its caption. Attributes on ConfigurationProperty tune the control:
  * includeTextWithImage when items are built, and width, height, list size and
  * showImageWhenSelected just before rendering. A change in the selected value raises
  * ConfigurationValueChanged with that value. Unlike the text-box controls, subscribing does not
  * turn on AutoPostBack.
  */
 using System;
 using Valbeto.Glow;
 using Valbeto.DynamicConfiguration.Components;
 using System.Web.UI;
 using System.Web.UI.WebControls;

 namespace Valbeto.DynamicConfiguration.Controls
 {
	public class ImageSelectionControl : Valbeto.Glow.DropDownList, IPropertyControl, IPropertyValuesControl
	{
		#region Private Properties

		private static readonly object EventConfigurationValueChanged = new object();

		private Property _configurationProperty;
		private ConfigurationDataBase _configurationData;

		#endregion

		#region Methods

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.SelectedValueChanged += new EventHandler(ImageSelectionControl_SelectedValueChanged);
		}

		private void ImageSelectionControl_SelectedValueChanged(object sender, EventArgs e)
		{
			OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

		#endregion

		#region IPropertyControl Members

		public Property ConfigurationProperty
		{
			get
			{
				return _configurationProperty;
			}
			set
			{
				_configurationProperty = value;
			}
		}

		public ConfigurationDataBase ConfigurationData
		{
			get
			{
				return _configurationData;
			}
			set
			{
				_configurationData = value;
			}
		}

		public void SetConfigurationPropertyValue(object value)
		{
			// A null value selects the empty value.
			this.SelectedValue = (value == null) ? String.Empty : value.ToString();
		}

		public object GetConfigurationPropertyValue()
		{
			// An empty selection yields String.Empty, never null.
			if (!String.IsNullOrEmpty(this.SelectedValue))
				return this.SelectedValue;

			return String.Empty;
		}

		#endregion

		#region IPropertyConfigurationControl Members

		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			add
			{
				Events.AddHandler(EventConfigurationValueChanged, value);
			}
			remove
			{
				Events.RemoveHandler(EventConfigurationValueChanged, value);
			}
		}

		protected virtual void OnConfigurationValueChanged(object value)
		{
			ConfigurationPropertyChanged handler = Events[EventConfigurationValueChanged] as ConfigurationPropertyChanged;
			if (handler != null)
				handler(this, value);
		}

		public Control Control
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region IPropertyValuesControl Members

		public void SetPropertyValues(PropertyValue[] values)
		{
			// Saved because clearing the items drops the selection; it is set back once the list
			// has been rebuilt.
			string selectedValue = SelectedValue;
			this.Items.Clear();

			bool includeText = true;

			// Boolean.Parse accepts "true" or "false" in any case and throws a FormatException on
			// other text; a missing attribute keeps the caption shown.
			if (ConfigurationProperty != null && !String.IsNullOrEmpty(ConfigurationProperty.Attributes["includeTextWithImage"]))
				includeText = Boolean.Parse(ConfigurationProperty.Attributes["includeTextWithImage"]);

			string listItemHtmlTemplate;

			// Placeholders: {0} is the resolved image URL, {1} the width, {2} the height and {3}
			// the HTML-encoded caption, which the image-only template still uses as alt text.
			if (includeText)
				listItemHtmlTemplate = "<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tbody><tr valign=\"top\"><td class=\"CommonThemePreviewTextColumn\"><div>{3}</div></td><td class=\"CommonThemePreviewImageColumn\" align=\"center\" valign=\"center\"><img src=\"{0}\" border=\"0\" alt=\"{3}\" style=\"width:{1};height:{2}\" /></td></tr></table>";
			else
				listItemHtmlTemplate = "<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tbody><tr valign=\"top\"><td class=\"CommonThemePreviewImageColumn\" align=\"center\" valign=\"center\"><img src=\"{0}\" border=\"0\" alt=\"{3}\" style=\"width:{1};height:{2}\" /></td></tr></table>";

			foreach (PropertyValue pv in values)
			{
				// Defaults to 200 by 150 pixels; imageWidth="120px" gives Unit.Parse a width that
				// renders back as "120px" in the style.
				Unit width = Unit.Pixel(200);
				if (!String.IsNullOrEmpty(pv.Attributes["imageWidth"]))
					width = Unit.Parse(pv.Attributes["imageWidth"]);

				Unit height = Unit.Pixel(150);
				if (!String.IsNullOrEmpty(pv.Attributes["imageHeight"]))
					height = Unit.Parse(pv.Attributes["imageHeight"]);

				string imageUrl = "";
				if (!String.IsNullOrEmpty(pv.Attributes["imageUrl"]))
					imageUrl = pv.Attributes["imageUrl"];

				// Entries without an imageUrl are left out of the list entirely, so they can never
				// be selected.
				if (!String.IsNullOrEmpty(imageUrl))
				{
					// Each item gets the HTML form, the plain caption and pv.Value; the caption is
					// resolved through GetResourceOrText and encoded only inside the HTML, and
					// ResolveUrl maps app-relative "~/" paths.
					this.Items.Add(new DropDownListItem(String.Format(listItemHtmlTemplate, ResolveUrl(imageUrl), width.ToString(), height.ToString(), System.Web.HttpUtility.HtmlEncode(ConfigurationData.GetResourceOrText(pv.ResourceName, pv.ResourceFile, pv.Text))), ConfigurationData.GetResourceOrText(pv.ResourceName, pv.ResourceFile, pv.Text), pv.Value));
				}
			}

			SelectedValue = selectedValue;
		}

		/// <summary>
		/// Attributes are parsed on every render; malformed numbers or units make Int32.Parse or
		/// Unit.Parse throw.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			if (ConfigurationProperty != null && !String.IsNullOrEmpty(ConfigurationProperty.Attributes["width"]))
				this.Width = Unit.Parse(ConfigurationProperty.Attributes["width"]);

			if (ConfigurationProperty != null && !String.IsNullOrEmpty(ConfigurationProperty.Attributes["height"]))
				this.Height = Unit.Parse(ConfigurationProperty.Attributes["height"]);

			if (ConfigurationProperty != null && !String.IsNullOrEmpty(ConfigurationProperty.Attributes["selectListHeight"]))
				base.SelectListHeight = Int32.Parse(ConfigurationProperty.Attributes["selectListHeight"]);

			if (ConfigurationProperty != null && !String.IsNullOrEmpty(ConfigurationProperty.Attributes["selectListWidth"]))
				base.SelectListWidth = Int32.Parse(ConfigurationProperty.Attributes["selectListWidth"]);

			if (ConfigurationProperty != null && !String.IsNullOrEmpty(ConfigurationProperty.Attributes["showImageWhenSelected"]))
				ShowHtmlWhenSelected = Boolean.Parse(ConfigurationProperty.Attributes["showImageWhenSelected"]);

			// The base class runs last, so the sizes and flags set above are in place when it
			// prepares rendering.
			base.OnPreRender(e);
		}

		#endregion
	}

 }
