using System.Diagnostics;

namespace BridaNia.HubEdition.RuntimePlatform.Log
{
	/// <summary>
	/// Enables a singleton to be instantiated with a Event Log.
	/// </summary>
	public class ServerLog
	{
		public const string DefaultSource = "BridaNia Hub Server";

		private static EventLog log;
		/// <summary>
		/// Created when the type initialises, so first use of any member binds the log to
		/// DefaultSource. A later SetUp replaces it. Where the source can't be created (no rights),
		/// the log stays unset and writes are dropped.
		/// </summary>
		private static ServerLog serverLog = new ServerLog();
		private static string logDisclamer = null;

		public ServerLog()
		{
			try{
				SetUp(DefaultSource);
			}catch{}
		}

		public static void SetUp(string source)
		{
			// This overload leaves any disclaimer set earlier in place.
			CreateSource(source);
			log = new EventLog("Application", ".", source);
		}

		public static void SetUp(string source, string disclamer)
		{
			CreateSource(source);
			log = new EventLog("Application", ".", source);
			logDisclamer = disclamer;
		}

		public static void CreateSource(string source)
		{
			// Creating an event source usually needs administrative rights. It is only attempted
			// when the source is missing.
			if (!EventLog.SourceExists(source))
			{
				EventLog.CreateEventSource(source, "Application");
			}
		}

		public static void Write(string message, EventLogEntryType type)
		{
			// Every failure is swallowed, so writing a log entry never throws to the caller.
			try{
				if (logDisclamer != null)
				{
					// The disclaimer follows the message after one blank line.
					message = message + System.Environment.NewLine + System.Environment.NewLine + logDisclamer;
				}
				log.WriteEntry(message, type);
			}catch{}
		}

		public static void WriteInfo(string message)
		{
			Write(message, EventLogEntryType.Information);
		}
	
		public static void WriteError(string message)
		{
			Write(message, EventLogEntryType.Error);
		}
	
		public static void WriteWarning(string message)
		{
			Write(message, EventLogEntryType.Warning);
		}
	}
}
