<%@ Control Language="C#" Inherits="BridaNia.HubEdition.MobileWidgets.Adapters.OSMobileUserControl" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="MobileControls" %>
<%@ Register TagPrefix="os" Namespace="BridaNia.HubEdition.MobileWidgets" Assembly="BridaNia.HubEdition.MobileWidgets" %>
<%@ Import Namespace="BridaNia.HubEdition.MobileWidgets" %>
<script runat="server">
	// An Iterator over four names, three to a page. Pick, or following a name's link (which
	// posts back to the hidden Command beside it, <link id>_cmd), calls RowCommand with the row.
	void Page_Load(object sender, EventArgs e) {
		if (!IsPostBack) {
			Rows.DataSource = new string[] { "Alpha", "Bravo", "Charlie", "Delta" };
			Rows.DataBind();
		}
	}

	public void RowCommand(object sender, IteratorCommandEventArgs e) {
		object picks = GetFromViewState("picks");
		SetInViewState("picks", picks == null ? 1 : (int) picks + 1);
		Picked.Value = "Row " + e.SelectedIndex + " (" + e.CommandSource.ID + "), pick " + GetFromViewState("picks") + " of this control";
	}
</script>
<os:Iterator ID="Rows" runat="server" PageSize="3" UseBullets="true" OnItemCommand="RowCommand">
	<ItemTemplate>
		<mobile:Panel ID="Row" runat="server" BreakAfter="false">
			<os:Link ID="Open" runat="server" NavigateUrl="OS:Mobile.aspx" BreakAfter="false"><%# Container.DataItem %></os:Link>
			<mobile:Command ID="Open_cmd" runat="server" Visible="false" />
			<mobile:Command ID="Pick" runat="server" Text="Pick" BreakAfter="false" />
		</mobile:Panel>
	</ItemTemplate>
	<InvisibleTemplate>
		<os:Expression ID="Key" runat="server" Value="<%# Container.DataItem %>" />
	</InvisibleTemplate>
</os:Iterator>
<os:Expression ID="Picked" runat="server" Escape="true" BreakAfter="true" />
