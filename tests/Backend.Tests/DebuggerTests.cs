/*
 * Runs a debug session end to end. The example web app is copied into a temp folder and hosted
 * once per fixture. Tests start sessions over plain SOAP or through the _Debugger proxy created in
 * the app's domain, and read events from a streamed HTTP response. Requests to parked.ashx run in
 * the background so they can stop at breakpoints. Shared state is token (set by Start), events,
 * and the request tasks that EndSession waits on so none stays parked into the next test. The
 * usual order: Session, AddBreakpoints, Request, wait for AtBreakpointEvent, then continue or step
 * and expect "done".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using BridaNia.HubEdition.RuntimePlatform;
using NUnit.Framework;

namespace Backend.Tests {
	/// <summary>
	/// A debug session against the example application (its web.config and _debugger.asmx),
	/// served on 127.0.0.1 through the ASP.NET pipeline by AspNetHost: SOAP through the _Debugger
	/// proxy, events from _debuggerevents.axd, requests parked in parked.ashx.
	/// </summary>
	[TestFixture, NonParallelizable]
	public class DebuggerTests {
		/// <summary>
		/// U comes from ParkedRequest; SC is the second eSpace UID, which the tests start sessions
		/// for as a producer.
		/// </summary>
		private const string U = ParkedRequest.U, SC = "b9c806e7-5b5e-4ae9-ad74-1d8486ef1f20";
		/// <summary>
		/// token holds the session token while a session is open; EndSession stops that session and
		/// resets it to null.
		/// </summary>
		private string dir, url, token;
		private int port;
		private AspNetHost host;
		private _Debugger dbg;
		private EventStream events;
		/// <summary>
		/// Every background request, awaited by EndSession.
		/// </summary>
		private readonly List<Task<string>> requests = new List<Task<string>>();

		/// <summary>Writes the application folder and serves it (also for tries by hand).</summary>
		public static AspNetHost HostExample(string root, string dir, string app, out int port) {
			// Copies web.config and _debugger.asmx and writes a Global.asax whose application
			// class is Backend.Tests plus app. It also writes a parked.ashx bound to
			// ParkedRequest. Every file of the test assembly's folder goes into bin so those test
			// types load in the hosted app.
			Directory.CreateDirectory(Path.Combine(dir, "bin"));
			foreach (string f in new string[] { "web.config", "_debugger.asmx" })
				File.Copy(Path.Combine(root, "examples/WebApp", f), Path.Combine(dir, f), true);
			File.WriteAllText(Path.Combine(dir, "Global.asax"), "<%@ Application Inherits=\"Backend.Tests." + app + "\" %>");
			File.WriteAllText(Path.Combine(dir, "parked.ashx"), "<%@ WebHandler Class=\"Backend.Tests.ParkedRequest\" %>");
			foreach (string f in Directory.GetFiles(Path.GetDirectoryName(typeof(DebuggerTests).Assembly.Location)))
				File.Copy(f, Path.Combine(dir, "bin", Path.GetFileName(f)), true);
			AspNetHost host = AspNetHost.Create(dir);
			port = host.Start();
			return host;
		}

		[OneTimeSetUp]
		public void Serve() {
			// A random temp folder per fixture.
			dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			host = HostExample(Root, dir, "DebuggerTestApp", out port);
			url = "http://127.0.0.1:" + port + "/";
			// In the application's domain, where Debugger forwards through it (in this domain
			// SoapHttpClientProtocol would turn the configuration over to ASP.NET's).
			dbg = (_Debugger) host.Domain.CreateInstanceAndUnwrap(typeof(_Debugger).Assembly.FullName, typeof(_Debugger).FullName);
			dbg.Url = url + "_debugger.asmx";
		}

		[OneTimeTearDown]
		public void Unload() {
			Unload(host, dir);
		}

		private static string Root {
			// examples/WebApp is looked up five levels above the test output folder.
			get { return Path.Combine(TestContext.CurrentContext.TestDirectory, "../../../../.."); }
		}

		private static void Unload(AspNetHost host, string dir) {
			// Stops the host, unloads its domain, then deletes the folder.
			host.Stop();
			AppDomain.Unload(host.Domain);
			Directory.Delete(dir, true);
		}

		[TearDown]
		public void EndSession() {
			// Stopped over plain SOAP so parked threads resume before the wait below.
			if (token != null)
				Soap(url, "StopDebugSession", "debugSessionToken", token);
			token = null;
			if (events != null)
				events.Dispose();
			events = null;
			// A request still parked after 30 s fails the test here instead of hanging the next
			// one.
			Assert.IsTrue(Task.WaitAll(requests.ToArray(), 30000), "a request stayed parked");
			requests.Clear();
		}

		[Test]
		public void StartDebugSession_GivesTokenOrErrorCode() {
			string first = Start(U, "admin", "admin");
			// A token is 36 characters, the length of a GUID's text form.
			Assert.AreEqual(36, first.Length, first);
			// The user name is matched without case, so the same user gets the same token.
			Assert.AreEqual(first, Start(U, "ADMIN", "admin"), "the same user joins the session");
			// While admin's session holds the public area, another user gets the busy error naming
			// admin.
			Assert.AreEqual("ERROR: Debugger_PublicAreaBusy|admin", Start(U, "ana", "x"));
			// A producer eSpace: the running one (RunningInfo.EspaceUID) is checked as well.
			Assert.AreEqual(first, Start(SC, "admin", "admin"));
			// A wrong password and an unknown eSpace get the same error code.
			Assert.AreEqual("ERROR: Debugger_ProducerNoDebugPermission", Start(U, "admin", "wrong"));
			Assert.AreEqual("ERROR: Debugger_ProducerNoDebugPermission", Start("no-such-espace", "admin", "admin"));
			// A stream opened with an unknown token gets a StopDebugSessionEvent whose msgId is
			// Debugger_CannotJoinSession.
			using (EventStream other = new EventStream(port, "wrong", U))
				Assert.AreEqual("Debugger_CannotJoinSession", other.Next("StopDebugSessionEvent").GetAttribute("msgId"));
		}

		/// <summary>RunningInfo takes the personal area once per application: one of its own.</summary>
		[Test]
		public void StartDebugSession_InPersonalArea_OnlyItsOwner() {
			// A second host in its own folder serves PersonalAreaTestApp on another port; it is
			// unloaded in finally even when the assert fails.
			string ptaDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			int ptaPort;
			AspNetHost pta = HostExample(Root, ptaDir, "PersonalAreaTestApp", out ptaPort);
			try {
				// A user other than the area's owner gets WrongUserForPTA naming admin.
				Assert.AreEqual("ERROR: Debugger_WrongUserForPTA|admin", Soap("http://127.0.0.1:" + ptaPort + "/", "StartDebugSession", "eSpaceUID", U, "userName", "ana", "password", "admin"));
			} finally {
				Unload(pta, ptaDir);
			}
		}

		[Test]
		public void CheckPermission_ActivePlatformUserAndKnownESpace() {
			IntegratedDebugger check = new IntegratedDebugger();
			// Name matching ignores case, password matching does not; an unknown user, an unknown
			// eSpace or a null name all give false.
			Assert.IsTrue(check.CheckPermission("admin", "admin", U));
			Assert.IsTrue(check.CheckPermission("Admin", "admin", SC));
			Assert.IsFalse(check.CheckPermission("admin", "Admin", U));
			Assert.IsFalse(check.CheckPermission("ana", "admin", U));
			Assert.IsFalse(check.CheckPermission("admin", "admin", "no-such-espace"));
			Assert.IsFalse(check.CheckPermission(null, "admin", U));
		}

		[Test]
		public void Breakpoint_ParksRequest_StreamSendsAtBreakpointEvent() {
			Task<string> request;
			// Breakpoints A and B; the request stops at A, and the first stack frame names the
			// Example eSpace and Action1.
			XmlElement ev = Park("", out request, "A", "B");
			Assert.AreEqual(new[] { "Example", "Action1", "Normal" }, new[] { Frame(ev, 1).GetAttribute("eSpace"), Frame(ev, 1).GetAttribute("function"), ev.GetAttribute("breakpointType") });
			// The IDE may poll for the events with its token too.
			StringAssert.StartsWith("<", Soap(url, "GetDebugEvent", "debugSessionToken", token, "lastEventReceived", "0"));
			// 300 ms without an answer shows the request is held.
			Assert.IsFalse(request.Wait(300), "parked");
			// B is removed so the continued request runs to its end; commands answer an empty
			// string on success.
			Assert.AreEqual("", dbg.RemoveBreakpoint(token, U + ":B"));
			Assert.AreEqual("", dbg.ContinueThread(token, ev.GetAttribute("threadId")));
			Assert.IsNotNull(events.Next("ContinueEvent"));
			// Continuing gives a ContinueEvent, then a ThreadEndEvent for the same thread.
			Assert.AreEqual(ev.GetAttribute("threadId"), events.Next("ThreadEndEvent").GetAttribute("threadId"));
			Assert.AreEqual("done", Result(request));
			dbg.ClearBreakpoints(token);
			Assert.AreEqual("done", Result(Request("")), "no breakpoint left");
			// A wrong token is refused, and so is "Debugger" alone.
			Assert.AreEqual("ERROR: Debugger_CannotJoinSession", dbg.AddBreakpoints("wrong", U + ":A"));
			Assert.AreEqual("ERROR: Debugger_CannotJoinSession", dbg.AddBreakpoints("Debugger", U + ":A"), "the peers' prefix alone");
		}

		[Test]
		public void Evaluate_VariablesOfParkedThread() {
			Task<string> request;
			string thread = Park("", out request, "A").GetAttribute("threadId");
			XmlDocument doc = new XmlDocument();
			// Asks for two locals with detail, a session variable, a site property, a timer value
			// and a local that does not exist.
			doc.LoadXml(dbg.Evaluate(token, thread, "<vars><local name='Count' level='0' detail='1'/><local name='List1' level='0' detail='1'/>"
				+ "<session name='Example.Visits'/><site name='Example.TenantName'/><timer name='timer1.Runs'/><local name='None' level='0'/></vars>"));
			Assert.AreEqual("7", doc.SelectSingleNode("//local[@name='Count']").InnerText);
			XmlElement widget = (XmlElement) doc.SelectSingleNode("//local[@name='List1']/Widget");
			// Text values come back quoted, numbers bare.
			Assert.AreEqual("\"wtList1\"", widget.GetAttribute("Id"));
			Assert.AreEqual("10", widget.GetAttribute("LineCount"));
			Assert.AreEqual("3", doc.SelectSingleNode("//session").InnerText);
			Assert.AreEqual("\"Example\"", doc.SelectSingleNode("//site").InnerText);
			Assert.AreEqual("42", doc.SelectSingleNode("//timer").InnerText);
			// The missing local is answered with a placeholder text instead of an error.
			Assert.AreEqual("-unavailable in current context-", doc.SelectSingleNode("//local[@name='None']").InnerText);
			Resume(thread, request);
		}

		[Test]
		public void Steps_IntoOutOver() {
			Task<string> request;
			string thread = Park("", out request, "A").GetAttribute("threadId");
			// Stepping into from A stops at C inside Function1, one frame deeper.
			dbg.StepInto(token, thread);
			XmlElement ev = events.Next("AtBreakpointEvent");
			Assert.AreEqual(new[] { U + ":C", "Function1" }, new[] { Frame(ev, 2).GetAttribute("breakpoint"), Frame(ev, 2).GetAttribute("function") });
			dbg.StepOut(token, thread);
			// Stepping out returns to B in the caller.
			Assert.AreEqual(U + ":B", NextBreakpoint());
			Resume(thread, request);

			thread = Park("", out request, "A").GetAttribute("threadId");
			// Stepping over from A passes C without stopping: a ContinueEvent, then the stop at B.
			dbg.StepOver(token, thread);
			Assert.IsNotNull(events.Next("ContinueEvent"), "C stepped over");
			Assert.AreEqual(U + ":B", NextBreakpoint());
			Resume(thread, request);
		}

		[Test]
		public void RunTo_ThenStop_EndsThreadWithDebuggerException() {
			Task<string> request;
			string thread = Park("", out request, "A").GetAttribute("threadId");
			// Runs to B; Stop then ends the thread, and the request answers with the stop
			// exception's message after "stopped: ".
			Assert.AreEqual("", dbg.RunTo(token, thread, U + ":B"));
			Assert.AreEqual(U + ":B", NextBreakpoint());
			dbg.Stop(token, thread);
			Assert.AreEqual(thread, events.Next("ThreadEndEvent").GetAttribute("threadId"));
			Assert.AreEqual("stopped: Thread has been stopped", Result(request));
		}

		[Test]
		public void SuspendAllThreads_ParksRunningRequest() {
			Task<string> request;
			// mode=loop keeps the request running once continued, so only suspension stops it
			// again.
			string thread = Park("mode=loop", out request, "A").GetAttribute("threadId");
			dbg.ContinueThread(token, thread);
			Assert.IsNotNull(events.Next("ContinueEvent"), "running in the loop");
			dbg.SuspendAllThreads(token);
			// A BeforeSuspendEvent for the thread comes before the stop at L.
			Assert.AreEqual(thread, events.Next("BeforeSuspendEvent").GetAttribute("threadId"));
			Assert.AreEqual(U + ":L", NextBreakpoint());
			Resume(thread, request);
		}

		/// <summary>ThreadData cleared the parameter, not the field: a resumed thread still read as
		/// suspended, took a second Continue and ran through its next breakpoint.</summary>
		[Test]
		public void Continue_OnRunningThread_IsIgnored() {
			Task<string> request;
			// mode=slow keeps the thread running between A and B long enough for the second
			// Continue to arrive while it runs.
			string thread = Park("mode=slow", out request, "A", "B").GetAttribute("threadId");
			dbg.ContinueThread(token, thread);
			Assert.IsNotNull(events.Next("ContinueEvent"));
			dbg.ContinueThread(token, thread);
			// The second Continue has no effect: the thread still stops at B and stays there for
			// 500 ms.
			Assert.AreEqual(U + ":B", NextBreakpoint());
			Assert.IsFalse(request.Wait(500), "parked at B");
			Resume(thread, request);
		}

		/// <summary>A command on a thread that is not there ends that thread; nothing is registered for
		/// the SOAP workers that asked, on which later requests run.</summary>
		[Test]
		public void Continue_OnUnknownThread_EndsThatThread() {
			Session();
			for (int i = 0; i < 4; i++) {
				// Each unknown thread id gets its own ThreadEndEvent.
				dbg.ContinueThread(token, "T999" + i);
				Assert.AreEqual("T999" + i, events.Next("ThreadEndEvent").GetAttribute("threadId"));
			}
			Task<string> request;
			string thread = Park("", out request, "A").GetAttribute("threadId");
			// A later request still evaluates on its own thread and reads Visits as 3.
			StringAssert.Contains("<session name=\"Example.Visits\">3</session>", dbg.Evaluate(token, thread, "<vars><session name='Example.Visits'/></vars>"));
			Resume(thread, request);
		}

		[Test]
		public void HandleException_BreakOnAllOrUnhandled() {
			Session();
			// BreakOnAll stops on the handled exception "boom", with isUnhandled False and Action1
			// as the throwing frame.
			dbg.SetHandleExceptionMode(token, "BreakOnAll");
			Task<string> request = Request("mode=handled");
			XmlElement ev = events.Next("ExceptionThrownEvent");
			Assert.AreEqual("boom", ev.GetAttribute("message"));
			Assert.AreEqual("False", ev.GetAttribute("isUnhandled"));
			Assert.AreEqual("Action1", Frame(ev, 1).GetAttribute("function"));
			Resume(ev.GetAttribute("threadId"), request);
			dbg.SetHandleExceptionMode(token, "BreakOnUnhandled");
			// Under BreakOnUnhandled the handled case runs to "done", and only mode=unhandled
			// stops, with isUnhandled True.
			Assert.AreEqual("done", Result(Request("mode=handled")), "a handled exception passes");
			request = Request("mode=unhandled");
			ev = events.Next("ExceptionThrownEvent");
			Assert.AreEqual("True", ev.GetAttribute("isUnhandled"));
			Resume(ev.GetAttribute("threadId"), request);
		}

		[Test]
		public void StopDebugSession_ResumesThreads_AndSendsStopEvent() {
			Task<string> request;
			Park("", out request, "A", "B");
			// Stopping while parked at A with B still set sends the stop event and lets the
			// request finish.
			Soap(url, "StopDebugSession", "debugSessionToken", token);
			Assert.IsNotNull(events.Next("StopDebugSessionEvent"));
			Assert.AreEqual("done", Result(request), "B no longer breaks");
			Assert.AreEqual("ERROR: Debugger_SessionEnded", dbg.AddBreakpoints(token, U + ":A"));
			// token is nulled so EndSession does not stop the session again.
			token = null;
			// A stream opened after the end gets Debugger_SessionEnded.
			using (EventStream late = new EventStream(port, "any", U))
				Assert.AreEqual("Debugger_SessionEnded", late.Next("StopDebugSessionEvent").GetAttribute("msgId"));
		}

		/// <summary>The stream notices the drop within its 10 s slice; the parked thread checks every
		/// 5 s and stops the session 20 s after the last client left.</summary>
		[Test]
		public void DroppedClient_StopsSessionAfterGraceTime() {
			Task<string> request;
			Park("", out request, "A");
			// Closing the socket drops the only client.
			events.Dispose();
			events = null;
			// 60 s covers the timings above: up to 10 s to notice, then 20 s of grace checked
			// every 5 s, about 35 s at most.
			Assert.IsTrue(request.Wait(60000));
			Assert.AreEqual("done", request.Result);
			Assert.AreEqual("ERROR: Debugger_SessionEnded", dbg.AddBreakpoints(token, U + ":A"));
			// The session ended by itself, so EndSession must not use the token.
			token = null;
		}

		private string Start(string eSpaceUID, string user, string password) {
			// Error answers start with ERROR and leave token as it was.
			string answer = Soap(url, "StartDebugSession", "eSpaceUID", eSpaceUID, "userName", user, "password", password);
			if (!answer.StartsWith("ERROR"))
				token = answer;
			return answer;
		}

		private void Session() {
			Assert.AreEqual(36, Start(U, "admin", "admin").Length);
			events = new EventStream(port, token, U);
		}

		/// <summary>Sets the breakpoints (a session with its stream first) and parks a request at the first.</summary>
		private XmlElement Park(string query, out Task<string> request, params string[] breakpoints) {
			// A session and its stream are opened only when none is open.
			if (token == null)
				Session();
			// Breakpoint ids are joined with commas: A and B give U:A,U:B.
			Assert.AreEqual("", dbg.AddBreakpoints(token, U + ":" + string.Join("," + U + ":", breakpoints)));
			request = Request(query);
			XmlElement ev = events.Next("AtBreakpointEvent");
			// Next gives null after 15 s without an AtBreakpointEvent.
			Assert.IsNotNull(ev, "no AtBreakpointEvent");
			return ev;
		}

		/// <summary>The breakpoint of the innermost frame of the next AtBreakpointEvent.</summary>
		private string NextBreakpoint() {
			// The last StackElem in document order is the innermost frame.
			return events.Next("AtBreakpointEvent").SelectSingleNode("(.//StackElem)[last()]/@breakpoint").Value;
		}

		private void Resume(string thread, Task<string> request) {
			dbg.ContinueThread(token, thread);
			Assert.AreEqual("done", Result(request));
		}

		private static XmlElement Frame(XmlElement ev, int depth) {
			// Insert repeats "/StackElem" depth times: depth 2 gives "Stack/StackElem/StackElem".
			return (XmlElement) ev.SelectSingleNode("Stack" + new StringBuilder().Insert(0, "/StackElem", depth));
		}

		private Task<string> Request(string query) {
			// Runs on the thread pool so the test can go on while the request is parked; kept in
			// requests for EndSession.
			Task<string> request = Task.Run(() => new WebClient().DownloadString(url + "parked.ashx?" + query));
			requests.Add(request);
			return request;
		}

		private static string Result(Task<string> request) {
			// Waits up to 15 s before failing with "request still parked".
			Assert.IsTrue(request.Wait(15000), "request still parked");
			return request.Result;
		}

		private static string Soap(string url, string method, params string[] args) {
			// Arguments alternate name and value; each value is escaped with
			// SecurityElement.Escape into an element named after its parameter.
			StringBuilder xml = new StringBuilder();
			for (int i = 0; i < args.Length; i += 2)
				xml.AppendFormat("<{0}>{1}</{0}>", args[i], SecurityElement.Escape(args[i + 1]));
			WebClient client = new WebClient();
			client.Headers["Content-Type"] = "text/xml; charset=utf-8";
			client.Headers["SOAPAction"] = "\"http://tempuri.org/" + method + "\"";
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(client.UploadString(url + "_debugger.asmx", "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body><"
				+ method + " xmlns='http://tempuri.org/'>" + xml + "</" + method + "></soap:Body></soap:Envelope>"));
			// The InnerText of the whole envelope is the single string the method returns.
			return doc.DocumentElement.InnerText;
		}

		/// <summary>An HTTP GET of _debuggerevents.axd read as it streams, one event per "&lt;end/&gt;".</summary>
		private class EventStream : IDisposable {
			/// <summary>
			/// Plain TCP rather than WebClient, so events can be read while the response is still
			/// open.
			/// </summary>
			private readonly TcpClient client = new TcpClient();
			private readonly BlockingCollection<string> received = new BlockingCollection<string>();

			public EventStream(int port, string token, string eSpaceUID) {
				client.Connect("127.0.0.1", port);
				StreamWriter writer = new StreamWriter(client.GetStream());
				writer.Write("GET /_debuggerevents.axd?debugSessionToken=" + token + "&eSpaceUID=" + eSpaceUID + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
				writer.Flush();
				StreamReader reader = new StreamReader(client.GetStream());
				// The line just before each "<end/>" is queued as the event; other lines only
				// replace last. Closing the socket ends the loop through one of the caught
				// exceptions, and CompleteAdding then makes TryTake give up at once.
				new Thread(() => {
					string line, last = null;
					try {
						while ((line = reader.ReadLine()) != null)
							if (line == "<end/>")
								received.Add(last);
							else
								last = line;
					} catch (IOException) {
					} catch (ObjectDisposedException) {
					}
					received.CompleteAdding();
				}) { IsBackground = true }.Start();
			}

			/// <summary>The next event of that kind, skipping others; null after 15 s.</summary>
			public XmlElement Next(string kind) {
				// One deadline covers the whole search, so skipped events do not extend the 15 s.
				DateTime end = DateTime.Now.AddSeconds(15);
				string item;
				while (received.TryTake(out item, (int) Math.Max(0, (end - DateTime.Now).TotalMilliseconds)))
					if (item.StartsWith("<" + kind + " ") || item.StartsWith("<" + kind + "/")) {
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(item);
						return doc.DocumentElement;
					}
				return null;
			}

			public void Dispose() {
				// Closing the client also ends the reader thread.
				client.Close();
			}
		}
	}
}
