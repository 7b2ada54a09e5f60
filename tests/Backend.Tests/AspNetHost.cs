/*
 * Serves an ASP.NET application folder to tests over loopback TCP. Create builds the host inside
 * the application domain that ApplicationHost makes for the folder. Start opens a listener on a
 * port the system picks and runs an accept loop on a background thread. Each accepted socket goes
 * to the thread pool, where Worker.Read parses the request off the socket and
 * HttpRuntime.ProcessRequest drives the Worker's overrides. The Worker holds the status line and
 * headers in head until the first body write, flush or end of request, sends them once with
 * Connection: close, and then closes the socket.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Backend.Tests {
	/// <summary>
	/// Test host: serves an ASP.NET application folder on 127.0.0.1 through the real ASP.NET
	/// pipeline (ApplicationHost's application domain, HttpRuntime.ProcessRequest). Each connection
	/// carries one HTTP/1.1 request and gets a "Connection: close" response, streamed as ASP.NET
	/// flushes it. The folder's bin/ must hold this assembly.
	/// </summary>
	public class AspNetHost : MarshalByRefObject {
		/// <summary>
		/// Shared by Start, Stop and the accept thread; stopping it makes the pending AcceptSocket
		/// throw, which the accept loop takes as its signal to end.
		/// </summary>
		private TcpListener listener;

		/// <summary>
		/// The object comes back as a proxy across application domains, with the folder as the
		/// application root at virtual path "/", which is why the class derives from
		/// MarshalByRefObject.
		/// </summary>
		public static AspNetHost Create(string physicalDir) {
			return (AspNetHost) ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", physicalDir);
		}

		/// <summary>Starts listening on a free port and returns it.</summary>
		public int Start() {
			// Port 0 asks the system for any free port; the return line reads the one it actually
			// assigned, after Start has bound it.
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// A background thread, so a host that is never stopped does not keep the test process
			// alive.
			new Thread(Accept) { IsBackground = true }.Start();
			return ((IPEndPoint) listener.LocalEndpoint).Port;
		}

		public void Stop() {
			listener.Stop();
		}

		public AppDomain Domain {
			get { return AppDomain.CurrentDomain; }
		}

		/// <summary>
		/// A null lease keeps the remoting object alive for as long as the caller holds its proxy,
		/// instead of letting it expire between calls.
		/// </summary>
		public override object InitializeLifetimeService() {
			return null;
		}

		private void Accept() {
			while (true) {
				Socket socket;
				try {
					socket = listener.AcceptSocket();
				} catch {
					return;
				}
				// One pool work item per connection, so a slow request never blocks accepting the
				// next one. Any exception from parsing or processing closes the socket here; on
				// success EndOfRequest closes it instead.
				ThreadPool.QueueUserWorkItem(delegate {
					try {
						HttpRuntime.ProcessRequest(Worker.Read(socket));
					} catch {
						socket.Close();
					}
				});
			}
		}

		/// <summary>
		/// Answers ASP.NET's questions about one request from what Read parsed, and writes the
		/// response straight to the socket; the base class gets TextWriter.Null because nothing
		/// goes through its writer.
		/// </summary>
		private class Worker : SimpleWorkerRequest {
			private readonly Socket socket;
			private readonly string verb, rawUrl;
			private readonly NameValueCollection headers;
			private readonly byte[] body;
			/// <summary>
			/// Status line and headers build up here; set to null once sent, so later SendHead
			/// calls send nothing.
			/// </summary>
			private StringBuilder head = new StringBuilder();

			private Worker(Socket socket, string verb, string rawUrl, string page, string query, NameValueCollection headers, byte[] body)
				: base(page, query, TextWriter.Null) {
				this.socket = socket;
				this.verb = verb;
				this.rawUrl = rawUrl;
				this.headers = headers;
				this.body = body;
			}

			public static Worker Read(Socket socket) {
				NetworkStream stream = new NetworkStream(socket);
				StringBuilder text = new StringBuilder();
				int b;
				// Reads one byte at a time, so none of the body is swallowed into the head; it
				// also stops if the client closes before the blank line.
				while (!text.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0)
					text.Append((char) b);
				// RemoveEmptyEntries drops the empty pieces left by the final blank line. For
				// "POST /App/t.asmx?a=1 HTTP/1.1", request holds verb, URL and version.
				string[] lines = text.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				string[] request = lines[0].Split(' ');
				NameValueCollection headers = new NameValueCollection();
				for (int i = 1; i < lines.Length; i++) {
					int colon = lines[i].IndexOf(':');
					// NameValueCollection keys ignore case, so later lookups by standard header
					// name match any client casing; a repeated header keeps its last value. A line
					// with no colon makes Substring throw, and the accept loop then closes the
					// socket.
					headers[lines[i].Substring(0, colon)] = lines[i].Substring(colon + 1).Trim();
				}
				// With no Content-Length the body is empty.
				byte[] body = new byte[Convert.ToInt32(headers["Content-Length"] ?? "0")];
				// Loops until the whole body is in or the stream ends; if the client closes early,
				// the rest of the array stays zero.
				for (int read = 0, n; read < body.Length && (n = stream.Read(body, read, body.Length - read)) > 0; read += n) { }
				// Splits at the first '?' only. "/App/t.asmx?a=1&b=?" gives page "App/t.asmx" and
				// query "a=1&b=?"; the page loses its leading slash because SimpleWorkerRequest
				// takes it relative to the application.
				string[] url = request[1].Split(new char[] { '?' }, 2);
				return new Worker(socket, request[0], request[1], url[0].TrimStart('/'), url.Length > 1 ? url[1] : "", headers, body);
			}

			public override string GetHttpVerbName() { return verb; }
			public override string GetRawUrl() { return rawUrl; }
			public override string GetHttpVersion() { return "HTTP/1.1"; }
			public override string GetKnownRequestHeader(int index) { return headers[GetKnownRequestHeaderName(index)]; }
			public override string GetUnknownRequestHeader(string name) { return headers[name]; }

			public override string[][] GetUnknownRequestHeaders() {
				string[][] result = new string[headers.Count][];
				for (int i = 0; i < headers.Count; i++)
					result[i] = new string[] { headers.GetKey(i), headers[i] };
				return result;
			}

			public override byte[] GetPreloadedEntityBody() { return body; }
			/// <summary>
			/// The body is fully preloaded, so ReadEntityBody never has more to give and returns 0.
			/// </summary>
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
			public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

			public override void SendStatus(int statusCode, string statusDescription) {
				// Inserted at the front, so the status line leads even if headers were added
				// before it.
				head.Insert(0, "HTTP/1.1 " + statusCode + " " + statusDescription + "\r\n");
			}

			public override void SendKnownResponseHeader(int index, string value) {
				SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
			}

			public override void SendUnknownResponseHeader(string name, string value) {
				// ASP.NET's own Connection header is dropped, because SendHead always appends
				// Connection: close.
				if (name != "Connection")
					head.Append(name + ": " + value + "\r\n");
			}

			public override void SendResponseFromMemory(byte[] data, int length) {
				// The head must reach the client before the first body bytes.
				SendHead();
				socket.Send(data, length, SocketFlags.None);
			}

			public override void FlushResponse(bool finalFlush) {
				SendHead();
			}

			/// <summary>
			/// Sends the head even when there was no body. Errors on a socket the client already
			/// dropped are ignored, and the socket is closed in every case.
			/// </summary>
			public override void EndOfRequest() {
				try {
					SendHead();
					socket.Shutdown(SocketShutdown.Both);
				} catch {
				}
				socket.Close();
			}

			/// <summary>A client that closed its end shows as readable with nothing to read.</summary>
			public override bool IsClientConnected() {
				try {
					return !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
				} catch {
					// A socket that is already disposed counts as a client that has gone.
					return false;
				}
			}

			private void SendHead() {
				if (head == null)
					return;
				// The appended blank line ends the head, which is encoded as ASCII.
				byte[] bytes = Encoding.ASCII.GetBytes(head.Append("Connection: close\r\n\r\n").ToString());
				head = null;
				socket.Send(bytes);
			}
		}
	}
}
