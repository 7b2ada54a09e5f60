/*
 * Static entry point shared by every log type. Producers call SendLog, and the log-server side
 * calls PeekLog, WriteServerLog and RemoveLog to move queued messages into the database. SetUp
 * chooses between a queue-backed LoggerAsynchronous and a LoggerSynchronous that writes straight
 * to the database, based on the BridaNia.HubEdition.Log.Asynchronous setting. If SetUp was never
 * called, the first access builds a logger with the remembered flags and sends any setup error to
 * ServerLog. Performance counters are created once and incremented for each stored record type in
 * WriteServerLog.
 */
using System;
using System.Messaging;
using System.Data;
using System.Diagnostics;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	/// <summary>
	/// The Logger class is designed to allow for transparent asynchronous logging.
	/// When a log request is issued, a new log message is sent to a Microsoft Queue Message.
	/// Another process is waiting for this events - the Log Server.
	/// </summary>
	public class Logger {
		/// <summary>
		/// When true, no logger is created lazily. If none exists yet, the send and remove wrappers
		/// do nothing and PeekLog returns null.
		/// </summary>
		public static bool DisableLogs = false;
		/// <summary>
		/// Remembered by SetUp and reused by the lazy setup in LoggerInstance.
		/// </summary>
		private static bool forLogServer = false;
		private static String applicationName = "Undefined Application";

		private static LoggerImplementation loggerInstance = null;
		/// <summary>
		/// A failed lazy setup leaves loggerInstance null, so every later access tries SetUp again.
		/// </summary>
		private static LoggerImplementation LoggerInstance {
			get {
				// One thread sets the logger up; the others wait for it.
				if ((loggerInstance == null) && (!DisableLogs))
					lock (typeof(Logger))
						if ((loggerInstance == null) && (!DisableLogs))
							SetUp(forLogServer, applicationName, true);

				return loggerInstance;
			}
		}

		/// <summary>
		/// Each counter is created at most once. A counter whose creation failed stays null, and
		/// every use checks for that.
		/// </summary>
		private static PerformanceCounter _timers;
		private static PerformanceCounter _applicationErrors;
		private static PerformanceCounter _applicationErrorsPerSec;
		private static PerformanceCounter _wapScreens;
		private static PerformanceCounter _wapScreensPerSec;
		private static PerformanceCounter _webScreens;
		private static PerformanceCounter _webScreensPerSec;
		
		/// <summary>
		/// The lazy path passes true here, so a configuration error is logged instead of thrown and
		/// the logger stays null.
		/// </summary>
		public static void SetUp(bool forLogServer, String applicationName, bool ignoreExceptions)
		{
			if (ignoreExceptions)
			{
				try
				{
					SetUp(forLogServer, applicationName);	
				}
				catch (Exception ex)
				{
					ServerLog.WriteError("Error initializing logger for " + applicationName + ": " + ex.ToString());
				}
			}
			else
			{
				SetUp(forLogServer, applicationName);
			}
		}

		public static void SetUp(bool forLogServer, String applicationName) {
			Logger.forLogServer = forLogServer;
			Logger.applicationName = applicationName;
			// Cleared first, so a rebuild that fails leaves no logger rather than the previous
			// one.
			loggerInstance = null;

			// Each counter has its own try, so one failure stops neither the other counters nor
			// the logger setup.
			try
			{
				if (_timers == null)
					_timers = RuntimePlatformUtils.NewCounter("Timers");
			}
			catch (Exception ex)
			{
				ServerLog.WriteError(ex.ToString());
			}

			try
			{
				if (_applicationErrors == null)
					_applicationErrors = RuntimePlatformUtils.NewCounter("Application Errors");
			}
			catch (Exception ex)
			{
				ServerLog.WriteError(ex.ToString());
			}

			try
			{
				if (_applicationErrorsPerSec == null)
					_applicationErrorsPerSec = RuntimePlatformUtils.NewCounter("Application Errors/sec");
			}
			catch (Exception ex)
			{
				ServerLog.WriteError(ex.ToString());
			}

			try
			{
				if (_wapScreens == null)
					_wapScreens = RuntimePlatformUtils.NewCounter("Wap Screens");
			}
			catch (Exception ex)
			{
				ServerLog.WriteError(ex.ToString());
			}

			try
			{
				if (_wapScreensPerSec == null)
					_wapScreensPerSec = RuntimePlatformUtils.NewCounter("Wap Screens/sec");
			}
			catch (Exception ex)
			{
				ServerLog.WriteError(ex.ToString());
			}

			try
			{
				if (_webScreens == null)
					_webScreens = RuntimePlatformUtils.NewCounter("Web Screens");
			}
			catch (Exception ex)
			{
				ServerLog.WriteError(ex.ToString());
			}

			try
			{
				if (_webScreensPerSec == null)
					_webScreensPerSec = RuntimePlatformUtils.NewCounter("Web Screens/sec");
			}
			catch (Exception ex)
			{
				ServerLog.WriteError(ex.ToString());
			}

			// A true setting routes every send through the message queue. Otherwise each SendLog
			// writes to the database in the caller's thread.
			if (Settings.GetBool("BridaNia.HubEdition.Log.Asynchronous"))
			{
				LoggerImplementation logger = new LoggerAsynchronous();
				logger.SetUp(forLogServer);
				loggerInstance = logger;
			}
			else
			{
				LoggerImplementation logger = new LoggerSynchronous();
				logger.SetUp(forLogServer);
				loggerInstance = logger;
			}
		}

		/// <summary>
		/// Writes a log into the SQL Server DB (by the LogServer).
		/// </summary>
		/// <param name="trans">The DB 2 use.</param>
		/// <param name="message">The message received from MS Message Queues</param>
        public static void WriteServerLog(IDbTransaction trans, Message message, int dbCycleSize)
        {
            // The label must be a LogType name. An unknown name makes Enum.Parse throw
            // ArgumentException, which is not caught here, while a parsed value with no case goes
            // to default.
            LogType logType = (LogType)Enum.Parse(typeof(LogType), message.Label);
            switch (logType)
            {
                case LogType.Cyclic_Job:
                	if (_timers != null) _timers.Increment();
                    DBRuntimePlatform.CreateCyclicJobLog(trans, ((CyclicJobLog)message.Body), dbCycleSize);
                    break;
                case LogType.Error:
                	if (_applicationErrors != null) _applicationErrors.Increment();
                	if (_applicationErrorsPerSec != null) _applicationErrorsPerSec.Increment();
                    DBRuntimePlatform.CreateErrorLog(trans, ((ErrorLog)message.Body), dbCycleSize);
                    break;
                case LogType.General:
                // The ALARM echo has its own guard, so a failure there never blocks the database
                // write below.
                try
                {
                	GeneralLog log = ((GeneralLog)message.Body);
                	if (log.ModuleName == "ALARM") ServerLog.WriteWarning(log.Message);
                }
                catch {}
                    DBRuntimePlatform.CreateGeneralLog(trans, ((GeneralLog)message.Body), dbCycleSize);
                    break;
                case LogType.Screen:
                	// Only "WAP" and "WEB" increment counters; any other screen type is stored
                	// without counting.
                	switch (((ScreenLog)message.Body).ScreenType)
                	{
                		case "WAP":
                		    if (_wapScreens != null) _wapScreens.Increment();
                		    if (_wapScreensPerSec != null) _wapScreensPerSec.Increment();
                		    break;
                		case "WEB":
                		    if (_webScreens != null) _webScreens.Increment();
                		    if (_webScreensPerSec != null) _webScreensPerSec.Increment();
                		    break;
                	}
                    DBRuntimePlatform.CreateScreenLog(trans, ((ScreenLog)message.Body), dbCycleSize);
                    break;
                case LogType.Sms:
                    DBRuntimePlatform.CreateSmsLog(trans, ((SmsLog)message.Body), dbCycleSize);
                    break;
                case LogType.Web_Reference:
                    DBRuntimePlatform.CreateWebReferenceLog(trans, ((WebReferenceLog)message.Body), dbCycleSize);
                    break;
                case LogType.Web_Service:
                    DBRuntimePlatform.CreateWebServiceLog(trans, ((WebServiceLog)message.Body), dbCycleSize);
                    break;
                // The probe message that LoggerAsynchronous.SetUp sends to test the queue arrives
                // here and is dropped.
                case LogType.Dummy:
                    break;
                default:
                    ServerLog.WriteError("Error sending log: Message with label " + message.Label + " not supported.");
                    break;
            }
		}

        /// <summary>
        /// Any exception, including one thrown by the implementation, is logged and never reaches
        /// the caller.
        /// </summary>
        public static void SendLog(Object log, String label, MessagePriority priority) {
			try
			{
				if (LoggerInstance != null) LoggerInstance.SendLog(log, label, priority);
			} 
			catch(Exception ex)
			{
				ServerLog.WriteError("Error sending log: " + ex.ToString());
			}
    	}
		
		/// <summary>
		/// Returns null when there is no logger or the call fails. LoggerSynchronous throws
		/// NotSupportedException, so with it this always returns null.
		/// </summary>
		public static Message PeekLog() {
			try
			{
				if (LoggerInstance != null) return LoggerInstance.PeekLog();
				return null;
			} 
			catch(Exception ex)
			{
				ServerLog.WriteError("Error peeking log: " + ex.ToString());
				return null;
			}
		}
		
		public static void RemoveLog(String messageId) {
			try
			{
				if (LoggerInstance != null) LoggerInstance.RemoveLog(messageId);
			} 
			catch(Exception ex)
			{
				ServerLog.WriteError("Error removing log: " + ex.ToString());
			}
		}

		/// <summary>
		/// Delegates to LoggerImplementation, which holds the week-based cycle arithmetic.
		/// </summary>
		public static int CalculateIndex(DateTime current, int cycleSize) {
			return LoggerInstance.CalculateIndex(current, cycleSize);
		}
		public static int CalculateLastDirtyIndex(int cycleSize, int windowSize) {
			return LoggerInstance.CalculateLastDirtyIndex(cycleSize, windowSize);
		}
	}
}
