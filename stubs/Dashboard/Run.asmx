<%@ WebService Language="C#" Class="Dashboard.Run" %>
