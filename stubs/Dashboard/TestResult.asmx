<%@ WebService Language="C#" Class="Dashboard.TestResult" %>
