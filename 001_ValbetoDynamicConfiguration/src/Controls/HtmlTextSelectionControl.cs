using System;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Valbeto.DynamicConfiguration.Components;
using Valbeto.Glow;

namespace Valbeto.DynamicConfiguration.Controls
{
	/// <summary>
	/// Represents a SelectionControl that allows for HTML/Rich List items
	/// </summary>
	public class HtmlTextSelectionControl : Valbeto.Glow.DropDownList, IPropertyControl, IPropertyValuesControl
	{
		/// <summary>
		/// A regular expression to test HTML contents
		/// </summary>
		protected static Regex htmlRegex = new Regex("<[^>]+>|\\&nbsp\\;", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// A regular expression to find sets of spaces (2 or more)
		/// </summary>
		protected static Regex spacer = new Regex(@"\s{2,}", RegexOptions.Compiled);

		private Property _configurationProperty;
		private ConfigurationDataBase _configurationData;

		/// <summary>
		/// Gets or sets the configuration property.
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
		public void SetConfigurationPropertyValue(Object value)
		{
			SelectedValue = (value == null ? string.Empty : value.ToString());
		}

		/// <summary>
		/// Gets the configuration property value
		/// </summary>
		/// <returns></returns>
		public Object GetConfigurationPropertyValue()
		{
			// Never returns null, so CommitValue can call ToString on the result.
			if (!string.IsNullOrEmpty(SelectedValue))
				return SelectedValue;
			return string.Empty;
		}

		#region Component Events

		private static readonly object EventConfigurationValueChanged = new object();

		/// <summary>
		/// Occurs when the value changes
		/// </summary>
		public event ConfigurationPropertyChanged ConfigurationValueChanged
		{
			// Unlike the date control this does not switch on auto postback; immediate rules fire
			// only when a postback happens.
			add { Events.AddHandler(EventConfigurationValueChanged, value); }
			remove { Events.RemoveHandler(EventConfigurationValueChanged, value); }
		}

		/// <summary>
		/// Raises the <see cref="ConfigurationValueChanged"/> event
		/// </summary>
		/// <param name="value"></param>
		protected virtual void OnConfigurationValueChanged(object value)
		{
			ConfigurationPropertyChanged changeHandler = (ConfigurationPropertyChanged)Events[EventConfigurationValueChanged];

			if (changeHandler != null)
				changeHandler(this, value);
		}
		#endregion

		/// <summary>
		/// Initializes the control and subscribes to selection changes.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			SelectedValueChanged += new EventHandler(HtmlTextSelectionControl_SelectedValueChanged);
		}

		private void HtmlTextSelectionControl_SelectedValueChanged(object sender, EventArgs e)
		{
			OnConfigurationValueChanged(GetConfigurationPropertyValue());
		}

		#region IPropertyControl Members


		/// <summary>
		/// Gets a reference to the server control
		/// </summary>
		public Control Control
		{
			get { return this; }
		}
		#endregion

		#region IPropertyValuesControl Members

		/// <summary>
		/// Sets the values that the control can have
		/// </summary>
		/// <param name="values"></param>
		public void SetPropertyValues(PropertyValue[] values)
		{
			// Clearing the items drops the selection, so it is saved and restored; a value missing
			// from the new list is not selected.
			string oldValue = SelectedValue;
			Items.Clear();
			foreach (PropertyValue value in values)
				Items.Add(new DropDownListItem(ConfigurationData.GetResourceOrText(value.ResourceName, value.ResourceFile, value.Text), System.Web.HttpUtility.HtmlDecode(RemoveHtml(ConfigurationData.GetResourceOrText(value.ResourceName, value.ResourceFile, value.Text))), value.Value));
			SelectedValue = oldValue;
		}

		#endregion

		#region Rendering

		protected override void OnPreRender(EventArgs e)
		{
			// Sizes come from free-form XML attributes; Unit.Parse, int.Parse and bool.Parse throw
			// on malformed text.
			if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["width"]))
				Width = Unit.Parse(ConfigurationProperty.Attributes["width"]);
			if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["height"]))
				Height = Unit.Parse(ConfigurationProperty.Attributes["height"]);
			if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["selectListHeight"]))
				SelectListHeight = int.Parse(ConfigurationProperty.Attributes["selectListHeight"]);
			if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["selectListWidth"]))
				SelectListWidth = int.Parse(ConfigurationProperty.Attributes["selectListWidth"]);
			if (ConfigurationProperty != null && !string.IsNullOrEmpty(ConfigurationProperty.Attributes["showHtmlWhenSelected"]))
				ShowHtmlWhenSelected = bool.Parse(ConfigurationProperty.Attributes["showHtmlWhenSelected"]);
			base.OnPreRender(e);
		}

		/// <summary>
		/// Removes the HTML from the text.
		/// </summary>
		/// <param name="html">The HTML.</param>
		/// <returns></returns>
		public string RemoveHtml(string html)
		{
			if (html == null || html.Trim().Length == 0)
				return string.Empty;
			// Tags are replaced with a space rather than removed so neighbouring words do not
			// join; e.g. "a<br/>b" gives "a b".
			return spacer.Replace(htmlRegex.Replace(html, " ").Trim(), " ");
		}
		#endregion

	}
}
