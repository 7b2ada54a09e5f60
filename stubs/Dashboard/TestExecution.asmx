<%@ WebService Language="C#" Class="Dashboard.TestExecution" %>
