/*
 * Tests calls from a consumer request to another application on the server. It covers the
 * generated TimerHandler SOAP proxy against the producer, how WSEnhancementsElement picks a web
 * reference's URL and credentials from the request, and how RuntimePlatformUtils gets a producer
 * session and remembers that it did. Request builds a fake HttpContext, with a session and made
 * current only when asked. Configure puts one element into that request's items. Canned is a
 * loopback server that answers from a script and records request heads. Tests that point session
 * lookups at it overwrite the ApplicationServerPort setting, and TearDown restores the value saved
 * in ReadFirst.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Services.Protocols;
using System.Web.SessionState;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>Calls between applications on this server (issue 11). The producer is
	/// examples/Producer, which the start serves at /Producer, on IISAdmin.GetHostName's host (the
	/// ApplicationServerPort row); or Canned, a server the test hosts on 127.0.0.1, whose port the
	/// test puts in that setting for the time of the test.</summary>
	[TestFixture]
	public class CallsTests
	{
		/// <summary>
		/// The setting's value before any test ran; TearDown writes it back after every test.
		/// </summary>
		string port;
		/// <summary>
		/// Rebuilt on each read from the host name the platform reports.
		/// </summary>
		string Timers { get { return "http://" + IISAdmin.GetHostName() + "/Producer/timerhandler.asmx"; } }

		// Read outside any request (FakeRequest's notes): Settings keeps the port, WebRequest its
		// prefixes.
		[OneTimeSetUp]
		public void ReadFirst()
		{
			port = Settings.Get(Settings.Configs.ApplicationServerPort);
			WebRequest.Create("http://localhost/");
		}

		[TearDown]
		public void End()
		{
			// Clears any context a test made current, so the next test starts outside a request.
			HttpContext.Current = null;
			Settings.Set(Settings.Configs.ApplicationServerPort, port);
		}

		/// <summary>A request of the consumer. Mono's System.Web can't read configuration (which a
		/// SOAP call reads) under a made-up HttpContext.Current, so it is current only with a session.</summary>
		static HeContext Request(bool inSession)
		{
			// Without a session the context stays off HttpContext.Current and is reached only
			// through the returned HeContext.
			HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Example/Home.aspx", ""), new HttpResponse(new StringWriter()));
			if (inSession) {
				// A new in-process session with a fresh id, a 20-minute timeout, marked new and
				// writable, so each Request(true) starts a different session.
				SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
					new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseUri, SessionStateMode.InProc, false));
				HttpContext.Current = context;
			}
			return new HeContext(context);
		}

		static void Configure(HeContext ctx, WSEnhancementsElement elem)
		{
			// The table is keyed by the element's Wrname. Each call replaces any table an earlier
			// call stored, so only the last element given is configured.
			Hashtable table = new Hashtable();
			table[elem.Wrname] = elem;
			ctx.Context.Items["WSEnhancementsHashtable"] = table;
		}

		[Test]
		public void TimerRunsInTheProducer()
		{
			TimerHandler timers = new TimerHandler();
			timers.Url = Timers;
			// Covers both the synchronous call and the Begin/End pair. An empty key comes back
			// from the producer as a SoapException.
			Assert.AreEqual(1207, timers.ExecuteTimer("Nightly", 1200));
			Assert.AreEqual(65, timers.EndExecuteTimer(timers.BeginExecuteTimer("Hourly", 59, null, null)));
			SoapException fault = Assert.Throws<SoapException>(() => timers.ExecuteTimer("", 1200));
			StringAssert.Contains("no timer key", fault.Message);
		}

		[Test]
		public void WebReferenceTakesTheUrlAndCredentialsOfTheRequest()
		{
			HeContext ctx = Request(false);
			Configure(ctx, new WSEnhancementsElement("Timers", Timers));
			TimerHandler timers = new TimerHandler();
			timers.Credentials = new NetworkCredential("old", "old");
			// The backup URL points at port 1, where nothing listens. The call succeeds only
			// because the configured URL replaced it; the element has no credentials, so the old
			// ones are cleared to null.
			WSEnhancementsElement.RefreshWSElement(ctx, timers, "Timers", "http://127.0.0.1:1/none.asmx");
			Assert.AreEqual(Timers, timers.Url);
			Assert.IsNull(timers.Credentials);
			Assert.AreEqual(1207, timers.ExecuteTimer("Nightly", 1200));
		}

		[Test]
		public void UnconfiguredWebReferenceKeepsTheBackupUrl()
		{
			HeContext ctx = Request(false);
			// A backup URL is kept with no table, with a table that lacks the name, with an
			// element that has credentials but no URL, and with one whose URL is blank.
			Assert.AreEqual("http://backup/", WSEnhancementsElement.getWSUrl(ctx, "Timers", "http://backup/"));
			Configure(ctx, new WSEnhancementsElement("Other", Timers));
			Assert.AreEqual("http://backup/", WSEnhancementsElement.getWSUrl(ctx, "Timers", "http://backup/"));
			WSEnhancementsElement blank = new WSEnhancementsElement("Timers", "user", "pass");
			Configure(ctx, blank);
			Assert.AreEqual("http://backup/", WSEnhancementsElement.getWSUrl(ctx, "Timers", "http://backup/"));
			blank.Url = "";
			Assert.AreEqual("http://backup/", WSEnhancementsElement.getWSUrl(ctx, "Timers", "http://backup/"));
			// An element given wins over the request's.
			Assert.AreEqual(Timers, WSEnhancementsElement.getWSUrl(ctx, "Timers", "http://backup/", new WSEnhancementsElement("Timers", Timers)));
		}

		/// <summary>The credentials answer the service's Basic challenge.</summary>
		[Test]
		public void CredentialsReachTheService()
		{
			// The first connection gets a 401 with a Basic challenge and the second gets the SOAP
			// answer, so Requests[0] is the attempt without credentials and Requests[1] is the
			// retry that carries them.
			using (Canned server = new Canned("401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"timers\"", Canned.Soap(7)))
			{
				HeContext ctx = Request(false);
				Configure(ctx, new WSEnhancementsElement("Timers", "timer", "s3cret"));
				TimerHandler timers = new TimerHandler();
				WSEnhancementsElement.RefreshWSElement(ctx, timers, "Timers", "http://127.0.0.1:" + server.Port + "/App/timerhandler.asmx");
				Assert.AreEqual(7, timers.ExecuteTimer("Nightly", 1200));
				StringAssert.Contains("SOAPAction: \"http://tempuri.org/ExecuteTimer\"", server.Requests[0]);
				// The Basic scheme's value is the Base64 of "user:password" in ASCII, built here
				// from the element's credentials.
				StringAssert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("timer:s3cret")), server.Requests[1]);
			}
		}

		/// <summary>A consumer starts the producer's session once per session of its own.</summary>
		[Test]
		public void ProducerSessionOncePerSession()
		{
			Request(true);
			// The first ask in a session is true and a repeat is false. Another producer is
			// tracked on its own, and a new session (the next Request(true)) starts over.
			Assert.IsTrue(RuntimePlatformUtils.TestAndSetProducerSession("Producer"));
			string session = RuntimePlatformUtils.GetSession("Producer", "", false);
			StringAssert.IsMatch("^[0-9A-F]{24}$", session);
			Assert.IsFalse(RuntimePlatformUtils.TestAndSetProducerSession("Producer"));
			Assert.IsTrue(RuntimePlatformUtils.TestAndSetProducerSession("Other"));
			Request(true);
			Assert.IsTrue(RuntimePlatformUtils.TestAndSetProducerSession("Producer"));
			// A current context with no session always answers false, however often it is asked.
			HttpContext.Current = Request(false).Context;
			Assert.IsFalse(RuntimePlatformUtils.TestAndSetProducerSession("Producer"));
			Assert.IsFalse(RuntimePlatformUtils.TestAndSetProducerSession("Producer"));
		}

		[Test]
		public void MultitenantSessionComesFromTheTenantsPing()
		{
			// The single answer redirects to a Location carrying an (S(...)) segment; the id
			// returned is the text inside it.
			using (Canned server = new Canned("302 Found\r\nLocation: /App/(S(abc123))/T1/_ping.aspx"))
			{
				Settings.Set(Settings.Configs.ApplicationServerPort, server.Port.ToString());
				Assert.AreEqual("abc123", RuntimePlatformUtils.GetSession("App", "T1", true));
				// For a tenant, the lookup sends a HEAD to the tenant's _ping.aspx under the
				// application, on the port set above.
				StringAssert.StartsWith("HEAD /App/T1/_ping.aspx HTTP/1.1", server.Requests[0]);
			}
		}

		[Test]
		public void SessionFromOtherAnswers()
		{
			// Three connections, answered in order by the three calls below. A 200 with no
			// redirect gives an empty session, a Location with two (S(...)) segments throws an
			// Exception that mentions parentheses, and a 404 surfaces as a WebException.
			using (Canned server = new Canned("200 OK", "302 Found\r\nLocation: /App/(S(a))/(S(b))/_ping.aspx", "404 Not Found"))
			{
				Settings.Set(Settings.Configs.ApplicationServerPort, server.Port.ToString());
				Assert.AreEqual("", RuntimePlatformUtils.GetSession("App", "", false));
				StringAssert.Contains("parenthesis", Assert.Throws<Exception>(() => RuntimePlatformUtils.GetSession("App", "", false)).Message);
				Assert.Throws<WebException>(() => RuntimePlatformUtils.GetSession("App", "", false));
			}
		}

		/// <summary>Answers the connections it gets, in turn, with the statuses and headers given
		/// (and a body after a blank line), and keeps the request heads.</summary>
		sealed class Canned : IDisposable
		{
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			public readonly List<string> Requests = new List<string>();

			public Canned(params string[] answers)
			{
				listener.Start();
				// One background thread answers the script in order, one connection per answer;
				// connections beyond the script are never accepted. The SocketException raised
				// when Dispose stops the listener ends the thread quietly.
				new Thread(() => { try { foreach (string answer in answers) Answer(answer); } catch (SocketException) { } }) { IsBackground = true }.Start();
			}

			public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

			public static string Soap(int result)
			{
				// A 200 whose body is a SOAP envelope with an ExecuteTimerResponse in the
				// tempuri.org namespace, carrying the given result.
				return "200 OK\r\nContent-Type: text/xml; charset=utf-8\r\n\r\n<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
					+ "<ExecuteTimerResponse xmlns=\"http://tempuri.org/\"><ExecuteTimerResult>" + result + "</ExecuteTimerResult></ExecuteTimerResponse></soap:Body></soap:Envelope>";
			}

			void Answer(string answer)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					StringBuilder head = new StringBuilder();
					while (!head.ToString().EndsWith("\r\n\r\n"))
						head.Append((char)stream.ReadByte());
					// Locked because the test thread reads Requests while this thread adds to it.
					lock (Requests) Requests.Add(head.ToString());
					// A client that sent Expect: 100-continue waits for this interim answer before
					// it sends the body.
					if (head.ToString().Contains("100-continue"))
						Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
					System.Text.RegularExpressions.Match length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
					// The body is read and thrown away, as many bytes as Content-Length gives, so
					// the client finishes sending before the answer goes out.
					for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--)
						stream.ReadByte();
					// Splits at the first blank line into status plus headers and body. The
					// appended CRLFs make two parts even with no body: "404 Not Found" gives "404
					// Not Found" and "". With a body they trail it and are counted in its length.
					string[] parts = (answer + "\r\n\r\n").Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
					// Content-Length counts UTF-8 bytes, not characters; Connection: close tells
					// the client not to reuse the socket.
					Write(stream, "HTTP/1.1 " + parts[0] + "\r\nContent-Length: " + Encoding.UTF8.GetByteCount(parts[1]) + "\r\nConnection: close\r\n\r\n" + parts[1]);
				}
			}

			static void Write(Stream stream, string text)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				stream.Write(bytes, 0, bytes.Length);
			}

			/// <summary>
			/// Stopping the listener makes a pending AcceptTcpClient throw, which ends the
			/// answering thread.
			/// </summary>
			public void Dispose() { listener.Stop(); }
		}
	}
}
