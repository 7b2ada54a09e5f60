<%@ Page Language="C#" EnableSessionState="True" %>
<%-- Answers as ASP.NET's cookieless session state does: 302 to this page under (S(<session id>)).
     Mono's own cookieless mode writes (<session id>) instead, so the page redirects by itself. --%>
<% Response.Redirect(Request.ApplicationPath + "/(S(" + Session.SessionID + "))/_ping.aspx"); %>
