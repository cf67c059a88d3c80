<%@ Page Language="C#" %>
<%@ Register TagPrefix="example" Namespace="Example" %>
<script runat="server">
	protected void Page_Init(object sender, EventArgs e)
	{
		fonts.Items.Add(new Valbeto.Glow.DropDownListItem("<span style=\"font-family:Georgia,serif\">Georgia</span>", "Georgia", "georgia"));
		fonts.Items.Add(new Valbeto.Glow.DropDownListItem("<span style=\"font-family:Verdana,sans-serif\">Verdana</span>", "Verdana", "verdana"));
		fonts.Items.Add(new Valbeto.Glow.DropDownListItem("<span style=\"font-family:'Courier New',monospace\"><b>Courier</b> New</span>", "Courier New", "courier"));
	}

	protected void Fonts_SelectedValueChanged(object sender, EventArgs e)
	{
		fontMessage.Text = "SelectedValueChanged: " + fonts.SelectedValue;
	}

	protected void Page_PreRender(object sender, EventArgs e)
	{
		panelText.Text = Server.HtmlEncode(panel.Text);
		dblClickText.Text = Server.HtmlEncode(dblClickPanel.Text);
	}
</script>
<!DOCTYPE html>
<html>
<head>
	<title>Glow controls</title>
	<style type="text/css">
		body { font-family: sans-serif; }
		.editable { border: 1px dashed #aaa; padding: 2px; }
		.hover { background: #ffd; }
		.editing { background: #dfd; }
	</style>
</head>
<body>
	<form id="page" runat="server">
		<p><a href="Default.aspx">Configuration form</a></p>

		<h2>DropDownList</h2>
		<glow:DropDownList ID="fonts" runat="server" SelectListWidth="200" OnSelectedValueChanged="Fonts_SelectedValueChanged" />
		<asp:Button ID="postFont" runat="server" Text="Post" />
		<asp:Label ID="fontMessage" runat="server" EnableViewState="false" />

		<h2>Inline editors</h2>
		<glow:InlineEditor ID="editor" runat="server" />
		<p>Click to edit:</p>
		<glow:InlineEditorPanel ID="panel" runat="server" InlineEditorId="editor">Click this text to edit it.</glow:InlineEditorPanel>
		<p>Text after postback: <asp:Literal ID="panelText" runat="server" /></p>
		<p>Double-click to edit:</p>
		<glow:DblClickInlineEditorPanel ID="dblClickPanel" runat="server" InlineEditorId="editor" CssClass="editable" HoverCssClass="hover" EditingCssClass="editing" FitEditorToWindow="true">Double-click this text to edit it.</glow:DblClickInlineEditorPanel>
		<p>Text after postback: <asp:Literal ID="dblClickText" runat="server" /></p>

		<h2>Tree</h2>
		<glow:Tree ID="tree" runat="server">
			<glow:TreeNode runat="server" Text="Fruit" Value="fruit">
				<glow:TreeNode runat="server" Text="Apple" Value="apple">
					<glow:TreeNode runat="server" Text="Cox" Value="cox" />
				</glow:TreeNode>
				<glow:TreeNode runat="server" Text="Pear" Value="pear" />
			</glow:TreeNode>
			<glow:TreeNode runat="server" Text="Nuts" Value="nuts" />
		</glow:Tree>
		<asp:Button ID="postTree" runat="server" Text="Post" />

		<h2>OrderedList</h2>
		<glow:OrderedList ID="steps" runat="server">
			<glow:OrderedListItem runat="server" Value="1" Text="Write the page" />
			<glow:OrderedListItem runat="server" Value="2" Text="Start the site" />
			<glow:OrderedListItem runat="server" Value="3" Text="Open it in a browser" />
		</glow:OrderedList>

		<h2>CallbackManager</h2>
		<example:CallbackPanel ID="callback" runat="server" />
	</form>
</body>
</html>
