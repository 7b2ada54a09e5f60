using System;
using System.Web;
using BridaNia.HubEdition.RuntimePlatform;

namespace Example {
	/// <summary>
	/// What a generated application does for the runtime: builds the eSpace's AppInfo with runtime
	/// limits on, sets the per-request items the runtime reads, and ends the request's main
	/// transaction.
	/// </summary>
	public class Global : HttpApplication {
		public const string ESpaceName = "Example";
		private static readonly object appInfoLock = new object();

		protected void Application_BeginRequest(object sender, EventArgs e) {
			// A single-tenant eSpace: its tenant bears its name; no personal area.
			Context.Items["osCurrentTenantName"] = ESpaceName;
			Context.Items["osCurrentPTAName"] = "";
			Context.Items["osIsLoadingScreen"] = false;
			// The AppInfo is in application state while it is built, before its licence check:
			// no request may see it before it is complete.
			lock (appInfoLock) {
				if (AppInfo.GetAppInfo() == null) {
					try {
						new AppInfo(ESpaceName, true);
					} catch {
						AppInfo.SetAppInfo(Context, null);
						throw;
					}
				}
			}
		}

		protected void Application_EndRequest(object sender, EventArgs e) {
			DBTransactionManager.EndRequest(Context.Error == null);
		}
	}
}
