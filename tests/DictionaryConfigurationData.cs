/*
 * Provides the tests with an in-memory settings store built from a fixed XML definition. Values
 * live in a public string dictionary that clones share, so a page built on a clone writes to the
 * test's own instance. A stored null counts as missing and reads return the default, and a commit
 * only adds a "committed" marker.
 */
using System.Collections.Generic;
using System.Xml;
using Valbeto.DynamicConfiguration.Components;

namespace Valbeto.Tests
{
	/// <summary>
	/// A settings store of the tests' own: strings in a dictionary that its clones share.
	/// </summary>
	public class DictionaryConfigurationData : ConfigurationDataBase
	{
		/// <summary>
		/// General has orderNumber 2 and Look has 1, so Look comes first. The mode rule runs
		/// immediately on postback, and the enabled rule overwrites title because it sets
		/// forceSetValues.
		/// </summary>
		public const string Definition = @"<configuration>
	<propertyGroup id='general' text='General' orderNumber='2' icon='gear'>
		<property id='title' text='Title' defaultValue='Home' orderNumber='1' />
		<propertySubGroup id='numbers' text='Numbers' orderNumber='2'>
			<property id='count' text='Count' dataType='Int' defaultValue='5' />
			<property id='ratio' text='Ratio' dataType='Double' />
		</propertySubGroup>
		<property id='mode' text='Mode' defaultValue='simple' orderNumber='3'>
			<propertyValue value='advanced' text='Advanced' orderNumber='2' />
			<propertyValue value='simple' text='Simple' orderNumber='1' />
			<propertyRule type='Valbeto.DynamicConfiguration.Rules.ValueAutomationRule, Valbeto.DynamicConfiguration' processImmediately='true'>
				<checkValue value='advanced'><!-- both numbers --><set id='count' value='10' /><set id='ratio' value='0.5' /></checkValue>
			</propertyRule>
		</property>
	</propertyGroup>
	<propertyGroup id='look' text='Look' orderNumber='1'>
		<property id='enabled' text='Enabled' dataType='Bool'>
			<propertyRule type='Valbeto.DynamicConfiguration.Rules.ValueAutomationRule, Valbeto.DynamicConfiguration' forceSetValues='true'>
				<checkValue value='True'><set id='title' value='Enabled' /></checkValue>
			</propertyRule>
		</property>
		<property id='color' text='Color' dataType='Color' />
		<property id='id' text='Id' dataType='Guid' />
		<property id='start' text='Start' dataType='Date' />
		<property id='time' text='Time' dataType='Time' />
		<property id='when' text='When' dataType='DateTime' />
		<property id='home' text='Home' dataType='Url' />
		<property id='width' text='Width' dataType='Unit' />
		<property id='notes' text='Notes' dataType='Html' />
		<property id='version' text='Version' editable='false' defaultValue='1.0' />
	</propertyGroup>
</configuration>";

		/// <summary>
		/// The dictionary is public so tests can read raw strings, and a key holding null means
		/// "use the default".
		/// </summary>
		public Dictionary<string, string> Values = new Dictionary<string, string>();
		private readonly PropertyGroup[] groups;

		public DictionaryConfigurationData()
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(Definition);
			groups = PropertyGroup.ParseAll(document.DocumentElement.ChildNodes);
		}

		private DictionaryConfigurationData(DictionaryConfigurationData source)
		{
			groups = source.groups;
			// Clones share the same dictionary, so values set through a clone show up in the
			// test's store.
			Values = source.Values;
		}

		public override PropertyGroup[] PropertyGroups
		{
			get { return groups; }
		}

		protected override void InternalCommit()
		{
			// The marker tells the tests whether a commit ran.
			Values["committed"] = "yes";
		}

		public override ConfigurationDataBase Clone()
		{
			return new DictionaryConfigurationData(this);
		}

		protected override string GetValueInternal(string propertyName, string defaultValue)
		{
			string value;
			// A missing key and a null value both give the default.
			return Values.TryGetValue(propertyName, out value) && value != null ? value : defaultValue;
		}

		protected override void SetValueInternal(string propertyName, string value)
		{
			// Null is stored under the key instead of removing it, so Values[key] returns null
			// after a reset to the default.
			Values[propertyName] = value;
		}

		public override string GetResourceOrText(string resourceName, string resourceFile, string text)
		{
			// Resources are ignored, and the given text is always returned.
			return text;
		}
	}
}
