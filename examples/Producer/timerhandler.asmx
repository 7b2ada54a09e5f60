<%@ WebService Language="C#" Class="TimerHandler" %>
using System.Web.Services;

// Runs a timer of this application: answers the key's length plus the timeout, so a caller sees
// both arguments arrive; an empty key is a SOAP fault.
[WebService(Namespace = "http://tempuri.org/")]
public class TimerHandler : WebService {
	[WebMethod]
	public int ExecuteTimer(string ssKey, int timeout) {
		if (ssKey == "") throw new System.ArgumentException("no timer key");
		return ssKey.Length + timeout;
	}
}
