/*
 * Declares the shared contracts for editing configuration: a set of value kinds, an interface that
 * binds a web control to one Property and its ConfigurationDataBase, one for loading selectable
 * values, a rule hook, the change delegate, and callbacks that each take an XmlNode paired with a
 * group, subgroup, property, value or rule object.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Web.UI;

namespace Valbeto.DynamicConfiguration.Components
{
    public enum PropertyType
    {
        Custom,
        Bool,
        Int,
        Double,
        String,
        Html,
        Date,
        Time,
        DateTime,
        Guid,
        Color,
        Unit,
        Url
    }

    public interface IPropertyControl
    {
        Property ConfigurationProperty { get; set; }
        ConfigurationDataBase ConfigurationData { get; set; }

        System.Web.UI.Control Control { get; }
        void SetConfigurationPropertyValue(object value);
        object GetConfigurationPropertyValue();
        /// <summary>
        /// Raised by implementers when the user edits the value; both default controls turn on
        /// AutoPostBack as soon as a handler is added.
        /// </summary>
        event ConfigurationPropertyChanged ConfigurationValueChanged;
    }

    public interface IPropertyValuesControl
    {
        void SetPropertyValues(PropertyValue[] values);
    }

    public interface IPropertyRule
    {
        void ValueChanged(Property property, ConfigurationDataBase data);
        void LoadConfiguration(PropertyRule rule, XmlNode node);
    }

    public delegate void ConfigurationPropertyChanged(IPropertyControl propertyControl, object value);

    public interface IXmlConfigurationParserHelper
    {
        void PropertyGroupParsed(XmlNode node, PropertyGroup group);
        void PropertySubGroupParsed(XmlNode node, PropertySubGroup subGroup);
        void PropertyParsed(XmlNode node, Property property);
        void PropertyValueParsed(XmlNode node, PropertyValue value);
        void PropertyRuleParsed(XmlNode node, PropertyRule rule);
    }
}
