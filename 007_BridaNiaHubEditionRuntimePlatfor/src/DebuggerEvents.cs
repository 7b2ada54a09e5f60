using System;
using System.Web;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public class DebuggerEventsData
	{
		/// <summary>
		/// Each request thread keeps its own instance, so concurrent event connections do not share
		/// a context.
		/// </summary>
		[ThreadStatic]
		private static DebuggerEventsData _instance;
		private string _eSpaceUID;
		private HttpContext _context;
		private string _debugSessionToken;

		private DebuggerEventsData(HttpContext context)
		{
			_context = context;
		}

		public string eSpaceUID
		{
			set { _eSpaceUID = value; }
			get { return _eSpaceUID; }
		}
		
		public HttpContext context
		{
			get { return _context; }
		}

		public string debugSessionToken
		{
			set { _debugSessionToken = value; }
			get { return _debugSessionToken; }
		}

		/// <summary>
		/// Two entries are equal when they have the same session token and the same eSpaceUID; the
		/// context is not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!( obj is DebuggerEventsData))
				return false;

			DebuggerEventsData de = (DebuggerEventsData)obj;

			return this._debugSessionToken == de._debugSessionToken && this._eSpaceUID == de._eSpaceUID;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static void inicializeInstance(HttpContext context)
		{
			lock(typeof(DebuggerEventsData))
			{
				_instance = new DebuggerEventsData(context);
			}
		}

		public static DebuggerEventsData instance
		{
			get {
				lock(typeof(DebuggerEventsData))
				{
					return _instance;
				}
			}
		}
	}

	/// <summary>
	/// Long-lived handler that streams debug events to the development tool, one XML message at a
	/// time, each ending with an "&lt;end/&gt;" marker.
	/// </summary>
	public class DebuggerEvents : IHttpHandler
	{
		private static bool loopForever = true;
		
		public void ProcessRequest(HttpContext context)
		{
			DebuggerEventsData.inicializeInstance(context);

			if (loopForever)
			{
				RuntimePlatformUtils.SetScriptTimeout(Debugger.REQUEST_TIMEOUT); // Set timeout to 1hour
			}

			// Get the debug session token from the HTTP request.
			DebuggerEventsData.instance.debugSessionToken = DebuggerEventsData.instance.context.Request.Params["debugSessionToken"];
			
			// Flush the response stream immediatly, so that the client knows we are still there
			SendData("");

			// Check if there is a debug session running.
			if (Debugger.DebugSessionToken == null)
			{
				SendEvent(new StopDebugSessionEvent("Debugger_SessionEnded"));
				return;
			}

			// Check if the requested debug session is still on.
			if (DebuggerEventsData.instance.debugSessionToken != Debugger.DebugSessionToken)
			{
				SendEvent(new StopDebugSessionEvent("Debugger_CannotJoinSession"));
				return;
			}

			// Get the debug Espace UID from the HTTP request.
			DebuggerEventsData.instance.eSpaceUID = DebuggerEventsData.instance.context.Request.Params["eSpaceUID"];

			// Add the new client to the client list, so the debug server can push events through him.
			Debugger.AddClient(DebuggerEventsData.instance);

			if (loopForever)
			{
				DebuggerDebugger.WriteMsg("SS is now connected");
			}

			// Check if client is reconnecting, or just connecting.
			string eventIdBase = DebuggerEventsData.instance.context.Request.Params["lastEventReceived"];

			// A missing or malformed lastEventReceived is treated as 0, which means a fresh
			// connection.
			long eventIdCounter = 0;
			
			try
			{
				eventIdCounter = Convert.ToInt64(eventIdBase);
			}
			catch
			{

			}

			try
			{
				DebugEvent de;
				if (loopForever)
				{
					// Polls in 10-second slices so that a dropped client is noticed within one
					// slice.
					while (true)
					{
						if (!IsClientConnected())
						{
							break;
						}

						// Get a debug event, waiting up to 10 seconds.
						de = Debugger.GetDebugEvent(DebuggerEventsData.instance.debugSessionToken, eventIdCounter, Debugger.GET_DEBUG_EVENT_TIMEOUT);
						SendEvent(de);

						if (de != null)
						{
							eventIdCounter = de.Id;
						}
					}	
				}
				else 
				{
					// Get a debug event, waiting up to 40 seconds.
					de = Debugger.GetDebugEvent(DebuggerEventsData.instance.debugSessionToken, eventIdCounter, 40000);
					SendEvent(de);
					if (de != null)
					{
						eventIdCounter = de.Id;
					}

					// Drains events that are already queued without waiting, then asks the client
					// to reconnect.
					while (true)
					{
						de = Debugger.GetDebugEvent(DebuggerEventsData.instance.debugSessionToken, eventIdCounter, 0);
						SendEvent(de);
						if (de == null)
						{
							break;
						}
						eventIdCounter = de.Id;
					}
					
					SendData("<Reconnect/>");
					DebuggerEventsData.instance.context.Response.OutputStream.Close();
				}
			}
			catch (DebuggerException) 
			{
				// Debugger has terminated
			}
			catch (Exception e)
			{
				DebuggerDebugger.WriteMsg(e.ToString());
			}
			

			// Removes the client from the client list, because he is not connected anymore.
			Debugger.RemoveClient(DebuggerEventsData.instance);

			if (loopForever)
			{
				DebuggerDebugger.WriteMsg("SS is now disconnected");
			}
		}

		private void SendData(string data)
		{
			if (IsClientConnected())
			{
				DebuggerEventsData.instance.context.Response.Write(data + "\r\n<end/>\r\n");
				DebuggerEventsData.instance.context.Response.Flush();
			}
		}

		private bool IsClientConnected()
		{
			return DebuggerEventsData.instance.context.Response.IsClientConnected;
		}

		private void SendEvent(DebugEvent _event)
		{
			if (_event != null)
			{
				string eventXml = _event.ToXml().OuterXml;
				
				DebuggerDebugger.WriteMsg("Sending event: " + eventXml);
				
				SendData(eventXml);
			}
		}
		
		public bool IsReusable
		{
			get
			{
				return false;
			}
		}
	}
}
