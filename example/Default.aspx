<%@ Page Language="C#" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="Valbeto.DynamicConfiguration.Components" %>
<%@ Import Namespace="Example" %>
<script runat="server">
	protected void Page_Init(object sender, EventArgs e)
	{
		config.ConfigurationData = new ExampleConfigurationData(Server.MapPath("~/App_Data"));
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		config.DataBind();
	}

	protected void Save_Click(object sender, EventArgs e)
	{
		if (!IsValid)
			return;
		config.Commit();
		message.Text = "Saved.";
	}

	protected void Export_Click(object sender, EventArgs e)
	{
		StringWriter xml = new StringWriter();
		new PropertyValueExporter(config.ConfigurationData).ExportToXml(new XmlTextWriter(xml));
		values.Text = xml.ToString();
	}

	protected void Import_Click(object sender, EventArgs e)
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml(values.Text);
		int imported = new PropertyValueImporter(config.ConfigurationData).Import(document);
		config.ConfigurationData.Commit();
		config.ReloadControlValuesFromConfigurationData();
		message.Text = imported + " values imported.";
	}
</script>
<!DOCTYPE html>
<html>
<head>
	<title>Configuration form</title>
	<style type="text/css">
		body { font-family: sans-serif; }
		.property { margin: 6px 0; }
		.property label { display: inline-block; width: 130px; vertical-align: top; }
		.property small { color: #666; }
		.tab-hover { text-decoration: underline; }
	</style>
</head>
<body>
	<form id="page" runat="server">
		<p><a href="Glow.aspx">Glow controls</a></p>
		<h1>Configuration form</h1>
		<dc:ConfigurationForm ID="config" runat="server" EnableResizing="false" TabHoverCssClasses="tab-hover">
			<PropertyFormGroupHeaderTemplate>
				<p><em><dc:PropertyGroupData runat="server" Property="Description" /></em></p>
			</PropertyFormGroupHeaderTemplate>
			<PropertyFormSubGroupHeaderTemplate>
				<h3><dc:PropertySubGroupData runat="server" Property="Name" /></h3>
			</PropertyFormSubGroupHeaderTemplate>
			<PropertyFormPropertyTemplate>
				<div class="property">
					<label><dc:PropertyData runat="server" Property="Name" /></label>
					<dc:PropertyControl runat="server" />
					<small><dc:PropertyData runat="server" Property="Description" /></small>
				</div>
			</PropertyFormPropertyTemplate>
		</dc:ConfigurationForm>
		<p>
			<asp:Button ID="save" runat="server" Text="Save" OnClick="Save_Click" />
			<asp:Button ID="export" runat="server" Text="Export" OnClick="Export_Click" CausesValidation="false" />
			<asp:Button ID="import" runat="server" Text="Import" OnClick="Import_Click" CausesValidation="false" />
			<asp:Label ID="message" runat="server" EnableViewState="false" />
		</p>
		<p>Exported values (paste XML here to import):<br />
			<asp:TextBox ID="values" runat="server" TextMode="MultiLine" Rows="12" Columns="90" />
		</p>
	</form>
</body>
</html>
