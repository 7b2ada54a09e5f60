<%@ WebService Language="C#" Class="BridaNia.HubEdition.RuntimePlatform.Debugger" %>
