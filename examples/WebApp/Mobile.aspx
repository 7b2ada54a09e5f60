<%@ Page Language="C#" Inherits="BridaNia.HubEdition.MobileWidgets.Adapters.OSMobilePage" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="MobileControls" %>
<%@ Register TagPrefix="os" Namespace="BridaNia.HubEdition.MobileWidgets" Assembly="BridaNia.HubEdition.MobileWidgets" %>
<%@ Register TagPrefix="example" TagName="Rows" Src="MobileRows.ascx" %>
<%@ Import Namespace="BridaNia.HubEdition.MobileWidgets" %>
<%@ Import Namespace="BridaNia.HubEdition.MobileWidgets.Adapters" %>
<%@ Import Namespace="BridaNia.HubEdition.RuntimePlatform" %>
<script runat="server">
	// The mobile widgets of 005 and 006 on one page, rendered in the family the device's user
	// agent picks (App_Browsers/Mobile.browser). ?redirect=<url> answers with
	// RuntimePlatformUtils.RedirectToExternalPage instead.
	void Page_Load(object sender, EventArgs e) {
		if (Request.QueryString["redirect"] != null)
			RuntimePlatformUtils.RedirectToExternalPage(Request.QueryString["redirect"], true);
		object visits = GetFromViewState("visits");
		SetInViewState("visits", visits == null ? 1 : (int) visits + 1);
		Visits.Value = "Requests of this page: " + GetFromViewState("visits");
		Family.Value = "Page adapter: " + ((object) Adapter).GetType().Name
			+ (RuntimePlatformUtils.GetMobilePageFromControl(Visits) == this ? ", found from its controls" : "");
		Runtime.Value = "Browser type [" + BuiltInFunction.GetBrowserType() + "], model [" + BuiltInFunction.GetMobileDeviceModel()
			+ "], manufacturer [" + BuiltInFunction.GetMobileDeviceManufacturer() + "]";
		// PhoneCall has an adapter on WML only (006's OSWmlPhoneCallAdapter).
		Call.Visible = OSWmlPageAdapter.DeviceQualifies(Context);
		if (!IsPostBack) {
			Main.QueryStringParams["tab"] = "2";
			string query = Request.Url.Query.TrimStart('?');
			Main.CalculateFormQueryStringHook(ref query);
			FormQuery.Value = "Form query string: " + query;
		}
		if (Name.Text.Length > 0)
			Greeting.Value = "Hello, " + Name.Text;
	}

	void Main_Timer(object sender, TimerEventArgs e) {
		Timer.Value = "Timer '" + e.Tag + "' fired";
	}
</script>
<os:OSForm ID="Main" runat="server" Delay="20" DelayTag="tick" OnTimer="Main_Timer">
	<os:Expression ID="Title" runat="server" Value="<b>Mobile widgets</b>" BreakAfter="true" />
	<os:Expression ID="Escaped" runat="server" Value="Fish & chips <for two>" Escape="true" BreakAfter="true" />
	<os:Expression ID="Family" runat="server" BreakAfter="true" />
	<os:Expression ID="Visits" runat="server" Escape="true" BreakAfter="true" />
	<os:Expression ID="Timer" runat="server" BreakAfter="true" />
	<os:Expression ID="FormQuery" runat="server" Escape="true" BreakAfter="true" />
	<os:Expression ID="Runtime" runat="server" Escape="true" BreakAfter="true" />
	<example:Rows ID="List" runat="server" />
	<mobile:Panel ID="Images" runat="server">
		<os:DynamicImage ID="Logo" runat="server" ImageType="Dynamic" Source="img/logo.png" TargetScreenSize="480" />
		<os:DynamicImage ID="Banner" runat="server" ImageType="External" Source="http://127.0.0.1/banner.gif" />
		<os:DynamicImage ID="Photo" runat="server" ImageType="Database" Entity="User" Attribute="Photo" EntityId="1" Source="photo.jpg" />
	</mobile:Panel>
	<os:OSTextBox ID="Name" runat="server" />
	<mobile:Command ID="Send" runat="server" Text="Send" />
	<os:Expression ID="Greeting" runat="server" Escape="true" BreakAfter="true" />
	<mobile:PhoneCall ID="Call" runat="server" Text="Help desk" PhoneNumber="+1 (555) 010-0000" AlternateUrl="Default.aspx" AlternateFormat="{0}: {1}" />
	<os:Link ID="Home" runat="server" NavigateUrl="Default.aspx" accesskey="0" soundstart="select" class="home">Home</os:Link>
</os:OSForm>
