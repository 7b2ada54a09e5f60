<%@ Page Language="C#" %>
<%@ Import Namespace="BridaNia.HubEdition.RuntimePlatform" %>
<html><body>
<% AppInfo app = AppInfo.GetAppInfo(); %>
<p>eSpace <%= HttpUtility.HtmlEncode(app.eSpaceName) %> (<%= app.eSpaceId %>), tenant <%= HttpUtility.HtmlEncode(app.Tenant.Name) %> (<%= app.Tenant.Id %>)</p>
</body></html>
