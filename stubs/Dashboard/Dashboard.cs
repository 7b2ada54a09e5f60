// Stand-in for Team Dashboard's SOAP services that 004's listener calls (shared/DESIGN.md):
// Run.asmx, TestResult.asmx and TestExecution.asmx with the web methods it calls, under the SOAP
// actions and namespaces of 004's proxies. Runs, disabled tests and published results live in
// memory; Default.aspx lists them (?instance=<name> for one instance) and disables a test
// (?instance=<name>&kind=<test kind>&disable=<test full name>).
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Dashboard {
	public class Result {
		public int Id, RunId, InstanceId, Milliseconds = -1;
		public string TestName, TestKind, Description;
		public bool? Ok;
		public List<string> Published = new List<string>();
	}

	public static class Store {
		public const string NS = "http://www.bridania.com";
		public static readonly object Lock = new object();
		public static readonly List<string> Instances = new List<string>();   // id - 1 -> name
		public static readonly Dictionary<string, int> CurrentRun = new Dictionary<string, int>();
		public static readonly List<string[]> Disabled = new List<string[]>();   // instance, kind, test
		public static readonly List<Result> Results = new List<Result>();
		public static int Runs;

		public static string Instance(int id) {
			return id > 0 && id <= Instances.Count ? Instances[id - 1] : null;
		}

		// The latest result of the test in the run that is still open as asked, or else a new one.
		public static Result Latest(int runId, int instanceId, string test, string kind, Predicate<Result> open) {
			Result r = Results.FindLast(x => x.RunId == runId && x.InstanceId == instanceId && x.TestName == test && x.TestKind == kind && open(x));
			if (r == null) {
				r = new Result { Id = Results.Count + 1, RunId = runId, InstanceId = instanceId, TestName = test, TestKind = kind };
				Results.Add(r);
			}
			return r;
		}

		public static void Publish(int instanceId, int testResultId, string line) {
			lock (Lock) {
				Result r = Results.Find(x => x.Id == testResultId && x.InstanceId == instanceId);
				if (r == null) throw new ArgumentException("No test result " + testResultId + " of instance " + instanceId);
				r.Published.Add(line);
			}
		}
	}

	[XmlType(Namespace = Store.NS)]
	public class TestExecutionInfo {
		public string Name;
	}

	[XmlType(Namespace = Store.NS)]
	public class ObtainedMessage {
		public string Type, Message, Detail, Module;
	}

	[WebService(Namespace = "http://reg_dashboard/Run/")]
	public class Run : WebService {
		// The instance's id (given on first sight) and its current run (started on first ask).
		[WebMethod, SoapDocumentMethod(RequestNamespace = Store.NS, ResponseNamespace = Store.NS)]
		[return: XmlElement("RunId")]
		public int GetCurrentRunId(string InstanceName, out int InstanceId) {
			lock (Store.Lock) {
				if (!Store.Instances.Contains(InstanceName)) Store.Instances.Add(InstanceName);
				InstanceId = Store.Instances.IndexOf(InstanceName) + 1;
				if (!Store.CurrentRun.ContainsKey(InstanceName)) Store.CurrentRun[InstanceName] = ++Store.Runs;
				return Store.CurrentRun[InstanceName];
			}
		}
	}

	[WebService(Namespace = "http://reg_dashboard/TestExecution/")]
	public class TestExecution : WebService {
		[WebMethod, SoapDocumentMethod(RequestNamespace = Store.NS, ResponseNamespace = Store.NS)]
		public TestExecutionInfo[] GetTestsDisabledBulk(string InstanceName, string TestKind) {
			lock (Store.Lock)
				return Store.Disabled.FindAll(d => d[0] == InstanceName && d[1] == TestKind)
					.ConvertAll(d => new TestExecutionInfo { Name = d[2] }).ToArray();
		}
	}

	[WebService(Namespace = "http://reg_dashboard/TestResult/")]
	public class TestResult : WebService {
		[WebMethod, SoapDocumentMethod(RequestNamespace = Store.NS, ResponseNamespace = Store.NS)]
		[return: XmlElement("TestResultId")]
		public int BeginProcessingTest(int RunId, int InstanceId, string TestName, string TestKind) {
			lock (Store.Lock)
				return Store.Latest(RunId, InstanceId, TestName, TestKind, r => false).Id;
		}

		[WebMethod, SoapDocumentMethod(RequestNamespace = Store.NS, ResponseNamespace = Store.NS)]
		public void EndProcessingTest(int RunId, int InstanceId, string TestName, string TestKind, int Milliseconds) {
			lock (Store.Lock)
				Store.Latest(RunId, InstanceId, TestName, TestKind, r => r.Milliseconds < 0).Milliseconds = Milliseconds;
		}

		[WebMethod, SoapDocumentMethod(RequestNamespace = Store.NS, ResponseNamespace = Store.NS)]
		[return: XmlElement("TestResultId")]
		public int PublishNewTestResult(int RunId, int InstanceId, string TestName, string TestKind, bool TestOk, string ResultDescription, int Milliseconds) {
			lock (Store.Lock) {
				Result r = Store.Latest(RunId, InstanceId, TestName, TestKind, x => x.Ok == null);
				r.Ok = TestOk;
				r.Description = ResultDescription;
				r.Milliseconds = Milliseconds;
				return r.Id;
			}
		}

		[WebMethod, SoapDocumentMethod(RequestNamespace = Store.NS, ResponseNamespace = Store.NS)]
		public void PublishObtainedMessages(int InstanceId, int TestResultId, string UnitName, ObtainedMessage[] Messages) {
			foreach (ObtainedMessage m in Messages)
				Store.Publish(InstanceId, TestResultId, string.Format("message {0}: {1} {2} ({3}, {4})", UnitName, m.Type, m.Message, m.Detail, m.Module));
		}

		[WebMethod, SoapDocumentMethod(RequestNamespace = Store.NS, ResponseNamespace = Store.NS)]
		public void PublishObtainedMessagesWithError(int InstanceId, int TestResultId, string UnitName, string ErrorMessage) {
			Store.Publish(InstanceId, TestResultId, string.Format("messages error {0}: {1}", UnitName, ErrorMessage));
		}

		[WebMethod, SoapDocumentMethod(RequestNamespace = Store.NS, ResponseNamespace = Store.NS)]
		public void PublishObtainedOutput(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string Output) {
			Store.Publish(InstanceId, TestResultId, string.Format("output {0} [{1} {2}]: {3}", UnitName, BrowserName, Url, Output));
		}

		[WebMethod, SoapDocumentMethod(RequestNamespace = Store.NS, ResponseNamespace = Store.NS)]
		public void PublishObtainedOutputWithError(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string ErrorMessage) {
			Store.Publish(InstanceId, TestResultId, string.Format("output error {0} [{1} {2}]: {3}", UnitName, BrowserName, Url, ErrorMessage));
		}
	}

	public class Page : System.Web.UI.Page {
		protected override void Render(System.Web.UI.HtmlTextWriter w) {
			string only = Request["instance"], kind = Request["kind"], test = Request["disable"];
			lock (Store.Lock) {
				if (!string.IsNullOrEmpty(test) && !Store.Disabled.Exists(d => d[0] == only && d[1] == kind && d[2] == test))
					Store.Disabled.Add(new string[] { only, kind, test });
				w.Write("<html><head><title>Team Dashboard stand-in</title></head><body><h1>Team Dashboard stand-in</h1>"
					+ "<form method=\"get\">Disable test <input name=\"disable\"/> kind <input name=\"kind\"/> instance <input name=\"instance\"/> <input type=\"submit\"/></form>\n<pre>\n");
				w.WriteLine("Runs");
				foreach (KeyValuePair<string, int> run in Store.CurrentRun)
					if (only == null || run.Key == only)
						Line(w, "  instance {0} (id {1}): current run {2}", run.Key, Store.Instances.IndexOf(run.Key) + 1, run.Value);
				w.WriteLine("Disabled tests");
				foreach (string[] d in Store.Disabled)
					if (only == null || d[0] == only)
						Line(w, "  {0}, {1}: {2}", d[0], d[1], d[2]);
				w.WriteLine("Test results");
				foreach (Result r in Store.Results)
					if (only == null || Store.Instance(r.InstanceId) == only) {
						Line(w, "  #{0} run {1}, instance {2}, {3}, {4}: {5}{6}{7}", r.Id, r.RunId, r.InstanceId, r.TestKind, r.TestName,
							r.Milliseconds < 0 ? "begun" : "ended in " + r.Milliseconds + " ms", r.Ok == null ? "" : r.Ok.Value ? ", passed" : ", failed",
							string.IsNullOrEmpty(r.Description) ? "" : ": " + r.Description);
						foreach (string p in r.Published)
							Line(w, "      {0}", p);
					}
				w.Write("</pre></body></html>");
			}
		}

		static void Line(System.Web.UI.HtmlTextWriter w, string format, params object[] args) {
			w.WriteLine(HttpUtility.HtmlEncode(string.Format(format, args)));
		}
	}
}
