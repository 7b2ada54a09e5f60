using System;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using BridaNia.HubEdition.RuntimePlatform;
using BridaNia.HubEdition.RuntimePlatform.Web;

namespace Backend.Tests {
	/// <summary>
	/// The example application's Global with the AppInfo built without runtime limits: the tests
	/// begin behind the licence check.
	/// </summary>
	public class DebuggerTestApp : HttpApplication {
		protected virtual string PersonalArea {
			get { return ""; }
		}

		protected void Application_BeginRequest(object sender, EventArgs e) {
			Context.Items["osCurrentTenantName"] = "Example";
			Context.Items["osCurrentPTAName"] = PersonalArea;
			Context.Items["osIsLoadingScreen"] = false;
			if (AppInfo.GetAppInfo() == null)
				new AppInfo("Example", false);
		}

		protected void Application_EndRequest(object sender, EventArgs e) {
			DBTransactionManager.EndRequest(Context.Error == null);
		}
	}

	/// <summary>The same, in the personal area of the user admin.</summary>
	public class PersonalAreaTestApp : DebuggerTestApp {
		protected override string PersonalArea {
			get { return "admin"; }
		}
	}

	/// <summary>
	/// Stands in for generated code (parked.ashx): an action with locals, a screen widget and a
	/// nested function, breakpoints A, C (in the function), B, and the variable of timer1.
	/// </summary>
	public class ParkedRequest : IHttpHandler, IRequiresSessionState {
		public const string U = "d4aa4ed8-1974-4d85-ac55-436c63226957";
		public static int Runs = 42;

		public bool IsReusable {
			get { return false; }
		}

		public static void EvaluateFields(VarValue variable, object parent, string baseName, string fields) {
			if (fields.ToLower() == "runs")
				variable.Value = Runs;
		}

		public void ProcessRequest(HttpContext context) {
			Debugger.RegisterTimerClass("timer1", typeof(ParkedRequest).AssemblyQualifiedName);
			AppInfo.GetAppInfo().OsContext.Session["Example.Visits"] = 3;
			Page page = new Page();
			page.Controls.Add(new Control { ID = "wtList1" });
			object[] vars = { page, 7, new ListRecordRtWidget { LineCount = 10 } };
			string mode = context.Request["mode"];
			LocalState state = Debugger.Push("Example", U + ":f1", "Action1", new string[] { "$page", "Count", "List1" });
			try {
				if (Debugger.HasBreakpoint(U + ":A"))
					Debugger.HandleBreakpoint(vars);
				for (int i = 0; mode == "loop" && i < 200; i++, Thread.Sleep(50))
					if (Debugger.HasBreakpoint(U + ":L")) {
						Debugger.HandleBreakpoint(vars);
						break;
					}
				Function();
				if (mode == "handled" || mode == "unhandled")
					Debugger.HandleException(new Exception("boom"), mode == "unhandled");
				if (mode == "slow")
					Thread.Sleep(1000);
				if (Debugger.HasBreakpoint(U + ":B"))
					Debugger.HandleBreakpoint(vars);
				context.Response.Write("done");
			} catch (DebuggerException e) {
				context.Response.Write("stopped: " + e.Message);
			} finally {
				Debugger.Pop(state, false);
			}
		}

		private static void Function() {
			LocalState state = Debugger.Push("Example", U + ":f2", "Function1", new string[] { "x" });
			try {
				if (Debugger.HasBreakpoint(U + ":C"))
					Debugger.HandleBreakpoint(new object[] { 1 });
			} finally {
				Debugger.Pop(state, false);
			}
		}
	}
}
