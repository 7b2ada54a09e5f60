/*
 * Runs a debugger inside the application as a web service. Generated code calls the static
 * Push/Pop, HasBreakpoint/HandleBreakpoint and HandleException hooks on every request thread,
 * while a remote client drives one shared session through the WebMethods. Each thread's state is a
 * [ThreadStatic] ThreadData that is also registered in the shared threads table, so a command
 * naming a thread id can find that thread and resume it from another request. Breakpoint stops,
 * suspensions and thread endings become DebugEvents in the current EventQueue, which the client
 * drains by long-polling GetDebugEvent. StartDebugSession must succeed first, because it creates
 * the token and the queue that every other call checks. In clustered mode, commands for threads on
 * other hosts are forwarded to that host's _debugger.asmx.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Xml;

namespace BridaNia.HubEdition.RuntimePlatform
{
    /// <summary>
    /// All session state is static, so every instance of this web service and every request thread
    /// of the application share one debug session. Instances only provide the WebMethod entry
    /// points, and each of them checks its token argument against the static token before acting.
    /// </summary>
    public class Debugger : WebService
    {
        public const string DebuggerVersion = "1";
        public const int MAX_STRING_LENGTH = 150;
        public const int MAX_ROW_COUNT = 100;
        /// <summary>
        /// HasBreakpointAux counts visits per stack frame. When a frame reaches this many visits it
        /// resets the frame's counter and sleeps for INFINITE_LOOP_SLEEP milliseconds, so a tight
        /// loop of instrumented code yields the CPU now and then.
        /// </summary>
        public const int INFINITE_LOOP_THRESHOLD = 100000;
        private const int INFINITE_LOOP_SLEEP = 1;

        // When removing the last user, allow the Service Studio to reconnect within 20 sec.
        private const long REMOVE_CLIENT_TOLERANCE = 200000000L;
        /// <summary>
        /// Passed as the timeout to EventQueue.Dequeue by the GetDebugEvent WebMethod. When Dequeue
        /// yields no event, that WebMethod returns null and the client has to poll again.
        /// </summary>
        public const int GET_DEBUG_EVENT_TIMEOUT = 10000;
        /// <summary>
        /// Passed to RuntimePlatformUtils.SetScriptTimeout on every Push while a session is
        /// running, so the limit is set again each time a frame is entered.
        /// </summary>
        public const int REQUEST_TIMEOUT = 3600; //1 hour

        /// <summary>
        /// Prefix that marks a call forwarded from a peer node. Evaluate forwards with this prefix
        /// followed by the local session token, and GetCallerType maps that form to
        /// CallerType.Debugger rather than to the direct client.
        /// </summary>
        private const string DebuggerToken = "Debugger";

        /// <summary>
        /// When true, thread creation, Push, Pop, PopAll and ActiveThreadsCount write tracing
        /// messages through DebuggerDebugger.WriteMsg.
        /// </summary>
        private static bool DEBUG_STACK_METHODS = false;

        /// <summary>
        /// Set by SetHandleExceptionMode. HandleException reads it only for handled exceptions
        /// (isUnhandled false) and breaks on them only under BreakOnAll. Unhandled exceptions break
        /// whatever the mode is, once they reach the outermost frame.
        /// </summary>
        private static HandleExceptionMode ExceptionMode = HandleExceptionMode.BreakOnUnhandled;

        /// <summary>
        /// Zero means at least one client is registered, because AddClient resets it. Otherwise it
        /// holds the DateTime.Now.Ticks value taken when the last client left or when a session was
        /// started, and that value opens the reconnect window that HasConnectedClients checks.
        /// </summary>
        private static long removedLastClientAt = 0L;

        /// <summary>
        /// Set once by the static constructor to the last non-loopback address of this host. In
        /// clustered mode it is appended to thread ids, and IsLocalThread compares the host part of
        /// a thread id with it. It stays null if the host has no such address or if the lookup
        /// throws.
        /// </summary>
        private static string machineId;

        /// <summary>
        /// Null while no session is active, which is exactly what IsRunning tests. Every WebMethod
        /// compares its token argument with this value, so clearing it (in StopDebugSession or the
        /// static Stop) turns away every client at once.
        /// </summary>
        private static string debugSessionToken = null;
        /// <summary>
        /// User who created the current session. While it is set and no PAName is configured,
        /// StartDebugSession refuses any other user with Debugger_PublicAreaBusy.
        /// </summary>
        private static string loggedUserName = null;

        /// <summary>
        /// Set of active breakpoint ids, where each id is both key and value. It is null rather
        /// than empty when no breakpoints have been set, and DebuggingCurrentThread and
        /// HasBreakpointAux both test for that null.
        /// </summary>
        private static Hashtable breakpoints = null;
        /// <summary>
        /// Maps a thread id to the ThreadData of every thread currently inside instrumented code.
        /// The table is also the lock object that guards thread id allocation and every add, remove
        /// or walk of the table.
        /// </summary>
        private static Hashtable threads = new Hashtable();
        /// <summary>
        /// Maps a session token to its EventQueue. The static GetDebugEvent looks the queue up here
        /// and throws DebuggerException when the token has none.
        /// </summary>
        private static Hashtable eventQueues = new Hashtable();
        /// <summary>
        /// Queue that QueueEvent writes to. Every StartDebugSession replaces it with a fresh queue,
        /// even when the existing token is reused.
        /// </summary>
        private static EventQueue currentEventQueue;
        /// <summary>
        /// DebuggerEventsData clients registered through AddClient; this list is also its own lock.
        /// IsESpaceOpen treats an empty list as meaning that every eSpace is open.
        /// </summary>
        private static ArrayList openESpaces = new ArrayList();
        //must be static. otherwise .net would generate a new copy for 
        //each session, and we could not share across sessions

        [ThreadStatic()]
        private static ThreadData _threadData;
        /// <summary>
        /// Kept per thread and, unlike _threadData, never cleared by Pop or PopAll. A thread that
        /// enters instrumented code again therefore gets a new ThreadData under its old id.
        /// </summary>
        [ThreadStatic()]
        private static string _threadId;
        /// <summary>
        /// Counter used to allocate thread ids. It is incremented only under lock(threads) in the
        /// ThreadData getter, so the first thread gets "T1", the next "T2", and so on.
        /// </summary>
        private static int nextThreadId;
        /// <summary>
        /// Backing field for RequestCount; it is only changed through Interlocked.Increment.
        /// </summary>
        private static int requestCount;

        /// <summary>
        /// When true, thread ids carry "@" plus machineId, commands for threads on other hosts are
        /// forwarded, and breakpoint and mode changes from the direct client are sent on to peers.
        /// </summary>
        private static bool clustered = false;
        private static Hashtable breakpointsData = new Hashtable();

        /// <summary>
        /// Maps a timer name to the Type that RegisterTimerClass resolved for it; it is exposed
        /// through the Timers property.
        /// </summary>
        private static Hashtable timers = new Hashtable();

        private IContainer components = null;

        public static bool IsRunning
        {
            get { return debugSessionToken != null; }
        }

        /// <summary>
        /// Tells instrumented code whether the current thread needs debugger work. It is false
        /// without a session, true whenever a breakpoint table exists (even an empty one), and
        /// otherwise true only if this thread has been suspended before.
        /// </summary>
        public static bool DebuggingCurrentThread
        {
            get
            {
                if (!IsRunning)
                {
                    return false;
                }

                // in order to check for runto breakpoint
                if (breakpoints != null)
                {
                    return true;
                }

                // Reading ThreadData here creates and registers a ThreadData for this thread if it
                // does not have one yet.
                return ThreadData.WasSuspended;
            }
        }

        public static string DebugSessionToken
        {
            get { return debugSessionToken; }
        }

        /// <summary>
        /// Creates the calling thread's ThreadData on first read and registers it in threads. The
        /// setter only replaces the thread-static field and does not touch the table, so Pop and
        /// PopAll remove the table entry themselves before they set this to null.
        /// </summary>
        public static ThreadData ThreadData
        {
            get
            {
                if (_threadData == null)
                {
                    // _threadData is per thread and needs no lock. The lock guards nextThreadId
                    // and the shared threads table, which other threads walk at the same time.
                    lock (threads)
                    {
                        if (_threadId == null)
                        {
                            // For example, the third thread to ask gets "T3". In clustered mode it
                            // becomes "T3@" followed by machineId, and that trailing part is what
                            // GetHostFromThreadId later returns.
                            _threadId = "T" + (++nextThreadId);

                            if (clustered)
                            {
                                _threadId += "@" + machineId;
                            }
                        }

                        _threadData = new ThreadData(_threadId);
                        // Registered under its id so that WebMethods running on other threads can
                        // find it by the id the client sends.
                        threads[ThreadData.ThreadId] = _threadData;

                        if (DEBUG_STACK_METHODS)
                        {
                            DebuggerDebugger.WriteMsg("Created ThreadData for thread " + _threadId);
                        }
                    }
                }

                return _threadData;
            }
            set
            {
                _threadData = value;
            }
        }

        public static string ThreadId
        {
            get { return _threadId; }
        }

        public static int ActiveThreadsCount
        {
            get
            {
                lock (threads)
                {
                    if (DEBUG_STACK_METHODS)
                    {
                        DebuggerDebugger.WriteMsg("ActiveThreadsCount = " + threads.Count);
                    }

                    // Counts every registered ThreadData, whether the thread is suspended or not.
                    return threads.Count;
                }
            }
        }

        /// <summary>
        /// Each read increments the counter and returns the new value, so two reads give two
        /// different numbers; the first read returns 1.
        /// </summary>
        public static int RequestCount => Interlocked.Increment(ref requestCount);

        public static Hashtable Timers
        {
            get { return timers; }
        }

        /// <summary>
        /// Runs once, before the class is first used, and chooses machineId from this host's DNS
        /// entry. Any failure, including a DNS error, is only logged and leaves machineId null.
        /// </summary>
        static Debugger()
        {
            try
            {
                DebuggerDebugger.WriteMsg("eSpaceName  = " + RunningInfo.EspaceName);
                DebuggerDebugger.WriteMsg("ptaName     = " + RunningInfo.PAName);

                IPHostEntry myHost = Dns.GetHostEntry(Dns.GetHostName());
                // Each non-loopback address overwrites the one before it, so the last address in
                // AddressList wins.
                foreach (IPAddress myAddr in myHost.AddressList)
                    if (!RuntimePlatformUtils.isLoopbackAddress(myAddr.ToString()))
                        machineId = myAddr.ToString();

                DebuggerDebugger.WriteMsg("machineId = " + machineId);
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }
        }

        public Debugger()
        {
        }

        /// <summary>
        /// Resolves the named type, which fails by throwing because throwOnError is true, and then
        /// invokes its public static RegisterHashes method with no arguments through reflection. A
        /// missing method is logged and skipped. A type that cannot be resolved, or an exception
        /// thrown by the invoked method, is caught and only logged.
        /// </summary>
        public static void RegisterESpaceHashes(string debuggerType)
        {
            try
            {
                DebuggerDebugger.WriteMsg("RegisterESpaceHashes " + debuggerType);

                Type t = Type.GetType(debuggerType, true);

                MethodInfo method = t.GetMethod("RegisterHashes");

                if (method == null)
                {
                    DebuggerDebugger.WriteMsg("Unable to locate method RegisterHashes in type " + t);
                    return;
                }

                method.Invoke(null, null);
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg("Error calling RegisterESpaceHashes: " + e.Message);
            }
        }

        /// <summary>
        /// A later registration under the same name overwrites the earlier one. A type that cannot
        /// be resolved is logged and leaves the table unchanged.
        /// </summary>
        public static void RegisterTimerClass(string name, string timerType)
        {
            try
            {
                timers[name] = Type.GetType(timerType, true);
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg("Error calling RegisterTimerClass: " + e.Message);
            }
        }

        private void InitializeComponent()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Checks the caller, then joins or creates the single session and returns its token;
        /// failures come back as "ERROR: key|detail" strings. The whole body runs under the
        /// class-wide lock, so two clients cannot create two tokens at once. A second caller who
        /// passes the checks receives the existing token rather than a new one, together with a
        /// fresh event queue.
        /// </summary>
        [WebMethod()]
        public string StartDebugSession(string eSpaceUID, string userName, string password)
        {
            try
            {
                lock (typeof(Debugger))
                {
                    // An empty user name is treated as missing, so "" and null fail the user
                    // checks below in the same way.
                    if (userName == "")
                        userName = null;

                    DebuggerDebugger.WriteMsg("StartDebugSession eSpaceUID = " + eSpaceUID + ", userName=" + userName);

                    // Records the time as if the last client had just left. HasConnectedClients
                    // then allows the tolerance window until a client registers through AddClient.
                    removedLastClientAt = DateTime.Now.Ticks;

                    // When PAName is configured, only that user may debug, compared
                    // case-insensitively. For example, a PAName of "dev1" accepts "DEV1" but
                    // rejects null and every other name.
                    if (RunningInfo.PAName != null && (userName == null || userName.ToLower() != RunningInfo.PAName.ToLower()))
                        return "ERROR: " + "Debugger_WrongUserForPTA" + "|" + RunningInfo.PAName;

                    // Without a PAName, once a user owns the session any other user is refused,
                    // while the same user, in any casing, may join again.
                    if (RunningInfo.PAName == null && loggedUserName != null && (userName == null || userName.ToLower() != loggedUserName.ToLower()))
                        return "ERROR: " + "Debugger_PublicAreaBusy" + "|" + loggedUserName;

                    IntegratedDebugger integratedDebugger = new IntegratedDebugger();

                    // Permission is checked first for the requested eSpace and then, if the
                    // running eSpace is a different one, for the running eSpace as well; each
                    // failure has its own error key.
                    if (!integratedDebugger.CheckPermission(userName, password, eSpaceUID))
                        return "ERROR: " + "Debugger_ProducerNoDebugPermission";

                    if (eSpaceUID != RunningInfo.EspaceUID && !integratedDebugger.CheckPermission(userName, password, RunningInfo.EspaceUID))
                        return "ERROR: " + "Debugger_ConsumerNoDebugPermission";

                    // The token is created only when none exists, so later callers share the same
                    // session and loggedUserName stays with the first user.
                    if (debugSessionToken == null)
                    {
                        debugSessionToken = Guid.NewGuid().ToString();
                        loggedUserName = userName;
                    }

                    // The new queue is stored under the same token, so a joining client starts
                    // from an empty queue apart from the breakpoint events replayed below.
                    currentEventQueue = new EventQueue(debugSessionToken);
                    lock (eventQueues)
                    {
                        eventQueues[debugSessionToken] = currentEventQueue;
                    }

                    // Threads already paused at a breakpoint with a non-empty stack get their
                    // pending breakpoint event queued again, so a client that joins late still
                    // sees them.
                    lock (threads)
                    {
                        foreach (ThreadData thread in threads.Values)
                            if (thread.IsSuspended && thread.BreakpointEvent.Stack.Depth != 0)
                                currentEventQueue.Enqueue(thread.BreakpointEvent);
                    }

                    DebuggerDebugger.WriteMsg("StartDebugSession token = " + debugSessionToken);

                    return debugSessionToken;
                }
            }
            catch (Exception ex)
            {
                DebuggerDebugger.WriteMsg(ex.ToString());
                return "ERROR: Debugger_Exception|" + ex.Message;
            }
        }

        /// <summary>
        /// Ends the session for any caller that holds the current token, either plainly or with the
        /// peer prefix. The token is cleared before the threads are resumed, so resumed threads
        /// find no session at their next breakpoint check. The method then drops breakpoints and
        /// client registrations, empties the queue and leaves a single StopDebugSessionEvent in it
        /// for the polling client.
        /// </summary>
        [WebMethod()]
        public void StopDebugSession(string debugSessionToken)
        {
            try
            {
                DebuggerDebugger.WriteMsg("StopDebugSession token = " + debugSessionToken);

                // Any other token only logs which token is current, and leaves the session
                // running.
                if (GetCallerType(debugSessionToken) != CallerType.Unknown)
                {
                    StopDebugSessionEvent ev = new StopDebugSessionEvent();

                    Debugger.debugSessionToken = null;
                    loggedUserName = null;

                    lock (threads)
                    {
                        foreach (ThreadData thread in threads.Values)
                        {
                            // Threads are resumed while the threads lock is held, so no thread can
                            // register or unregister during the walk.
                            thread.ContinueThread();
                        }
                    }

                    //clear breakpoints
                    breakpoints = null;

                    lock (openESpaces)
                    {
                        openESpaces.Clear();
                    }

                    //clear events
                    currentEventQueue.Clear();

                    //send the last event
                    currentEventQueue.Enqueue(ev);
                }
                else
                {
                    DebuggerDebugger.WriteMsg("Session not stopped. Current token is " + Debugger.debugSessionToken);
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }
        }

        /// <summary>
        /// mode must be one of the HandleExceptionMode names; Enum.Parse is called without
        /// ignoreCase, so the casing must match exactly. An unknown name throws, is logged, and
        /// leaves the mode unchanged, and the method still returns an empty string.
        /// </summary>
        [WebMethod()]
        public string SetHandleExceptionMode(string debugSessionToken, string mode)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                DebuggerDebugger.WriteMsg("SetHandleExceptionMode " + mode);

                // Forwarding to peers happens only after the local change, and only for
                // CallerType.ServiceStudio callers in clustered mode.
                ExceptionMode = (HandleExceptionMode)Enum.Parse(typeof(HandleExceptionMode), mode);

                //Forward considering Distributed Debugging
                if (callerType == CallerType.ServiceStudio && clustered)
                {
                    foreach (_Debugger ds in GetDebuggerWebServices())
                    {
                        ds.SetHandleExceptionMode(debugSessionToken, mode);
                    }
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// breakpointsIds is a comma-separated list, and the ids are stored exactly as given,
        /// without trimming. For example, "a:1,a:2" adds "a:1" and "a:2", while "a:1, a:2" stores "
        /// a:2" with a leading space. A duplicate id only overwrites itself, and a null list
        /// returns before any table is created.
        /// </summary>
        [WebMethod()]
        public string AddBreakpoints(string debugSessionToken, string breakpointsIds)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                DebuggerDebugger.WriteMsg("AddBreakpoints " + breakpointsIds);

                if (breakpointsIds == null)
                {
                    return "";
                }

                // The table is created only when the first breakpoint is added, so breakpoints
                // stays null until then.
                if (breakpoints == null)
                    breakpoints = new Hashtable();

                foreach (string id in breakpointsIds.Split(','))
                    breakpoints[id] = id;

                if (callerType == CallerType.ServiceStudio && clustered)
                {
                    foreach (_Debugger ds in GetDebuggerWebServices())
                    {
                        ds.AddBreakpoints(debugSessionToken, breakpointsIds);
                    }
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
                return "ERROR: Debugger_Exception|" + e.Message;
            }

            return "";
        }

        /// <summary>
        /// Removing an id that is absent, or removing when no table exists, does nothing. Removing
        /// the last id leaves an empty table rather than null, so DebuggingCurrentThread still
        /// reports true afterwards.
        /// </summary>
        [WebMethod()]
        public string RemoveBreakpoint(string debugSessionToken, string breakpointId)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                DebuggerDebugger.WriteMsg("RemoveBreakpoint " + breakpointId);

                if (breakpoints != null)
                    breakpoints.Remove(breakpointId);

                //Forward considering Distributed Debugging
                if (callerType == CallerType.ServiceStudio && clustered)
                {
                    foreach (_Debugger ds in GetDebuggerWebServices())
                    {
                        ds.RemoveBreakpoint(debugSessionToken, breakpointId);
                    }
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Sets the table to null rather than emptying it. After that, DebuggingCurrentThread
        /// depends again only on whether the thread was suspended before.
        /// </summary>
        [WebMethod()]
        public string ClearBreakpoints(string debugSessionToken)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                DebuggerDebugger.WriteMsg("ClearBreakpoints");

                breakpoints = null;

                //Forward considering Distributed Debugging
                if (callerType == CallerType.ServiceStudio && clustered)
                {
                    foreach (_Debugger ds in GetDebuggerWebServices())
                    {
                        ds.ClearBreakpoints(debugSessionToken);
                    }
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// For every registered thread, queues a BeforeSuspendEvent and then calls Suspend. All of
        /// this happens under the threads lock, so no thread can be added or removed during the
        /// walk.
        /// </summary>
        [WebMethod()]
        public string SuspendAllThreads(string debugSessionToken)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                DebuggerDebugger.WriteMsg("SuspendAllThreads");

                lock (threads)
                {
                    foreach (ThreadData d in threads.Values)
                    {
                        QueueEvent(new BeforeSuspendEvent(d));
                        d.Suspend();
                    }
                }

                //Forward considering Distributed Debugging
                if (callerType == CallerType.ServiceStudio && clustered)
                {
                    foreach (_Debugger ds in GetDebuggerWebServices())
                    {
                        ds.SuspendAllThreads(debugSessionToken);
                    }
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Acts on the thread here when the id is local; otherwise it forwards the call to the host
        /// named after the '@' in threadId. If a local id is no longer registered, the thread has
        /// already ended, so a ThreadEndEvent built from a new ThreadData with that id is queued to
        /// tell the client. Stop, StepInto, StepOver and StepOut route their calls the same way.
        /// </summary>
        [WebMethod()]
        public string ContinueThread(string debugSessionToken, string threadId)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                if (IsLocalThread(threadId))
                {
                    DebuggerDebugger.WriteMsg("Continue " + threadId);
                    ThreadData threadData = GetThreadData(threadId);

                    if (threadData != null)
                    {
                        threadData.ContinueThread();
                    }
                    else
                    {
                        QueueEvent(new ThreadEndEvent(new ThreadData(threadId)));
                    }
                }
                else
                {
                    DebuggerDebugger.WriteMsg("Forwarding Continue " + threadId);
                    _Debugger d = GetDebuggerWebService(GetHostFromThreadId(threadId));
                    d.ContinueThread(debugSessionToken, threadId);
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Routed like ContinueThread, but calls ThreadData.Stop on the local thread.
        /// </summary>
        [WebMethod()]
        public string Stop(string debugSessionToken, string threadId)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                if (IsLocalThread(threadId))
                {
                    DebuggerDebugger.WriteMsg("Stop " + threadId);
                    ThreadData threadData = GetThreadData(threadId);

                    if (threadData != null)
                    {
                        threadData.Stop();
                    }
                    else
                    {
                        QueueEvent(new ThreadEndEvent(new ThreadData(threadId)));
                    }
                }
                else
                {
                    DebuggerDebugger.WriteMsg("Forwarding Stop " + threadId);
                    _Debugger d = GetDebuggerWebService(GetHostFromThreadId(threadId));
                    d.Stop(debugSessionToken, threadId);
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Stores breakpointId as the thread's RunToBreakpoint and resumes the thread.
        /// HasBreakpointAux then ignores every other rule for stopping until it reaches that exact
        /// full id. Unlike the step commands, an unknown local thread is reported as
        /// Debugger_UnknownThread, and a forwarded call passes the peer's reply back to the caller.
        /// </summary>
        [WebMethod()]
        public string RunTo(string debugSessionToken, string threadId, string breakpointId)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                if (IsLocalThread(threadId))
                {
                    DebuggerDebugger.WriteMsg("RunTo " + threadId + ", " + breakpointId + " called");
                    ThreadData threadData = GetThreadData(threadId);

                    if (threadData != null)
                    {
                        // Must be set before ContinueThread, so the target is already in place
                        // when the resumed thread reaches its next breakpoint check.
                        threadData.RunToBreakpoint = breakpointId;
                        threadData.ContinueThread();
                        return "";
                    }
                    else
                    {
                        QueueEvent(new ThreadEndEvent(new ThreadData(threadId)));
                        return "ERROR: Debugger_UnknownThread";
                    }
                }
                else
                {
                    DebuggerDebugger.WriteMsg("Forwarding RunTo " + threadId + ", " + breakpointId);
                    _Debugger d = GetDebuggerWebService(GetHostFromThreadId(threadId));
                    return d.RunTo(debugSessionToken, threadId, breakpointId);
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
                return "ERROR: Debugger_Exception|" + e.Message;
            }
        }

        /// <summary>
        /// Routed like ContinueThread, calling ThreadData.StepInto on the local thread.
        /// </summary>
        [WebMethod()]
        public string StepInto(string debugSessionToken, string threadId)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                if (IsLocalThread(threadId))
                {
                    DebuggerDebugger.WriteMsg("StepInto " + threadId + " called");
                    ThreadData threadData = GetThreadData(threadId);

                    if (threadData != null)
                    {
                        threadData.StepInto();
                    }
                    else
                    {
                        QueueEvent(new ThreadEndEvent(new ThreadData(threadId)));
                    }
                }
                else
                {
                    DebuggerDebugger.WriteMsg("Forwarding StepInto " + threadId);
                    _Debugger d = GetDebuggerWebService(GetHostFromThreadId(threadId));
                    d.StepInto(debugSessionToken, threadId);
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Routed like ContinueThread, calling ThreadData.StepOver on the local thread.
        /// </summary>
        [WebMethod()]
        public string StepOver(string debugSessionToken, string threadId)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                if (IsLocalThread(threadId))
                {
                    DebuggerDebugger.WriteMsg("StepOver " + threadId + " called");
                    ThreadData threadData = GetThreadData(threadId);

                    if (threadData != null)
                    {
                        threadData.StepOver();
                    }
                    else
                    {
                        QueueEvent(new ThreadEndEvent(new ThreadData(threadId)));
                    }
                }
                else
                {
                    DebuggerDebugger.WriteMsg("Forwarding StepOver " + threadId);
                    _Debugger d = GetDebuggerWebService(GetHostFromThreadId(threadId));
                    d.StepOver(debugSessionToken, threadId);
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Routed like ContinueThread, calling ThreadData.StepOut on the local thread.
        /// </summary>
        [WebMethod()]
        public string StepOut(string debugSessionToken, string threadId)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                if (IsLocalThread(threadId))
                {
                    DebuggerDebugger.WriteMsg("StepOut " + threadId + " called");
                    ThreadData threadData = GetThreadData(threadId);

                    if (threadData != null)
                    {
                        threadData.StepOut();
                    }
                    else
                    {
                        QueueEvent(new ThreadEndEvent(new ThreadData(threadId)));
                    }
                }
                else
                {
                    DebuggerDebugger.WriteMsg("Forwarding StepOut " + threadId);
                    _Debugger d = GetDebuggerWebService(GetHostFromThreadId(threadId));
                    d.StepOut(debugSessionToken, threadId);
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Accepts only the plain session token, so a peer-prefixed token gets the caller error. It
        /// returns the event serialized as XML, or null when Dequeue yields nothing within
        /// GET_DEBUG_EVENT_TIMEOUT. A token without a queue comes back as "ERROR:
        /// Debugger_Exception|Session is no longer available".
        /// </summary>
        [WebMethod()]
        public string GetDebugEvent(string debugSessionToken, long lastEventReceived)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType != CallerType.ServiceStudio)
                {
                    return GetCallerTypeError();
                }

                DebugEvent ev = GetDebugEvent(debugSessionToken, lastEventReceived, GET_DEBUG_EVENT_TIMEOUT);

                if (ev == null)
                {
                    return null;
                }

                return ev.ToXml().OuterXml;
            }
            catch (Exception ex)
            {
                DebuggerDebugger.WriteMsg(ex.ToString());
                return "ERROR: Debugger_Exception|" + ex.Message;
            }
        }

        /// <summary>
        /// vars is an XML document, and each child element of its root is passed to
        /// ThreadData.Evaluate, working from the last child to the first. The same document is then
        /// returned as OuterXml, so any evaluated values must be written into those elements. A
        /// child that is not an element, such as a text node, makes the cast throw; that is logged
        /// and an empty string is returned.
        /// </summary>
        [WebMethod()]
        public string Evaluate(string debugSessionToken, string threadId, string vars)
        {
            try
            {
                CallerType callerType = GetCallerType(debugSessionToken);

                if (callerType == CallerType.Unknown)
                {
                    return GetCallerTypeError();
                }

                if (IsLocalThread(threadId))
                {
                    ThreadData threadData = GetThreadData(threadId);

                    if (threadData != null)
                    {
                        DebuggerDebugger.WriteMsg("Evaluate " + threadId + ", " + vars);

                        XmlDocument result = new XmlDocument();
                        // External references in vars are not resolved while the document loads.
                        result.XmlResolver = null;
                        result.LoadXml(vars);

                        for (int i = result.DocumentElement.ChildNodes.Count - 1; i >= 0; i--)
                        {
                            XmlElement elem = (XmlElement)result.DocumentElement.ChildNodes[i];

                            threadData.Evaluate(elem);
                        }

                        DebuggerDebugger.WriteMsg("  " + result.OuterXml);

                        return result.OuterXml;
                    }
                    else
                    {
                        QueueEvent(new ThreadEndEvent(new ThreadData(threadId)));
                        return "";
                    }
                }
                else
                {
                    DebuggerDebugger.WriteMsg("Forwarding Evaluate " + threadId + ", " + vars);
                    _Debugger d = GetDebuggerWebService(GetHostFromThreadId(threadId));
                    // A forwarded Evaluate sends the peer prefix followed by the local session
                    // token, so the receiving node classifies the call as CallerType.Debugger.
                    return d.Evaluate(DebuggerToken + Debugger.debugSessionToken, threadId, vars);
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Returns Debugger_SessionEnded when no session exists at all, and
        /// Debugger_CannotJoinSession when a session exists but the token does not match it.
        /// </summary>
        private static string GetCallerTypeError()
        {
            return "ERROR: " + ((debugSessionToken == null) ? "Debugger_SessionEnded" : "Debugger_CannotJoinSession");
        }

        /// <summary>
        /// Ends the session from inside the application without checking a token. It clears the
        /// token, the owner, the breakpoints and the clients and empties the queue, but unlike
        /// StopDebugSession it neither resumes suspended threads nor queues a
        /// StopDebugSessionEvent.
        /// </summary>
        public static void Stop()
        {
            try
            {
                DebuggerDebugger.WriteMsg("Stop debugSessionToken=" + debugSessionToken);

                debugSessionToken = null;
                loggedUserName = null;

                breakpoints = null;

                lock (openESpaces)
                {
                    openESpaces.Clear();
                }

                currentEventQueue.Clear();
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }
        }

        public static void SendThreadEndEvent(string threadId)
        {
            lock (threads)
            {
                QueueEvent(new ThreadEndEvent(ThreadData));
                threads.Remove(threadId);
            }
        }

        /// <summary>
        /// After the queue is removed, the static GetDebugEvent throws DebuggerException for that
        /// token.
        /// </summary>
        public static void RemoveEventQueue(string debugSessionToken)
        {
            lock (eventQueues)
            {
                eventQueues.Remove(debugSessionToken);
            }
        }

        /// <summary>
        /// Resetting removedLastClientAt to zero keeps HasConnectedClients true until the list
        /// becomes empty again.
        /// </summary>
        public static void AddClient(DebuggerEventsData client)
        {
            lock (openESpaces)
            {
                openESpaces.Add(client);
                removedLastClientAt = 0;
            }
        }

        /// <summary>
        /// The timestamp is taken only when the list becomes empty, which starts the reconnect
        /// window.
        /// </summary>
        public static void RemoveClient(DebuggerEventsData client)
        {
            lock (openESpaces)
            {
                openESpaces.Remove(client);

                if (openESpaces.Count == 0)
                    removedLastClientAt = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// For example, if the last client was removed at tick T, a read at T + 100000000 (10 s)
        /// returns true and a read at T + 200000001 returns false.
        /// </summary>
        public static bool HasConnectedClients
        {
            // Service Studio may reopen the last browser, so allow a tolerance before stopping the debug session
            get { return removedLastClientAt == 0 ? true : (DateTime.Now.Ticks - removedLastClientAt) <= REMOVE_CLIENT_TOLERANCE; }
        }

        /// <summary>
        /// Takes the eSpace part of a breakpoint id. A null part, which BreakpointESpace returns
        /// for an id without ':', counts as closed, while an empty client list counts every eSpace
        /// as open.
        /// </summary>
        private static bool IsESpaceOpen(string eSpaceUID)
        {
            if (eSpaceUID == null)
            {
                return false;
            }

            lock (openESpaces)
            {
                if (openESpaces.Count == 0)
                {
                    return true;
                }

                foreach (DebuggerEventsData client in openESpaces)
                {
                    if (client.eSpaceUID == eSpaceUID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private CallerType GetCallerType(string debugSessionToken)
        {
            // A peer node forwards with the session's own token behind this prefix.
            if (Debugger.debugSessionToken != null && debugSessionToken == DebuggerToken + Debugger.debugSessionToken)
            {
                return CallerType.Debugger;
            }

            if (debugSessionToken == Debugger.debugSessionToken)
            {
                return CallerType.ServiceStudio;
            }

            // Any other token, including one left over from an earlier session, is Unknown, and
            // the WebMethods answer it with GetCallerTypeError.
            return CallerType.Unknown;
        }

        /// <summary>
        /// Returns null for an id that was never registered or has since been removed by Pop,
        /// PopAll or SendThreadEndEvent, and the WebMethods treat null as a thread that has ended.
        /// </summary>
        private static ThreadData GetThreadData(string threadId)
        {
            lock (threads)
            {
                return (ThreadData)threads[threadId];
            }
        }

        /// <summary>
        /// The overloads only supply defaults (isExpressionlessWidget false, BreakpointType.Normal,
        /// no extraInfo), and every one of them ends in the five-argument form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasBreakpoint(string breakpointId)
        {
            return HasBreakpoint(breakpointId, false, BreakpointType.Normal, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasBreakpoint(string breakpointId, bool isExpressionlessWidget)
        {
            return HasBreakpoint(breakpointId, isExpressionlessWidget, BreakpointType.Normal, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasBreakpoint(string breakpointId, BreakpointType breakpointType)
        {
            return HasBreakpoint(breakpointId, false, breakpointType, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasBreakpoint(string breakpointId, BreakpointType breakpointType, string extraInfo)
        {
            return HasBreakpoint(breakpointId, false, breakpointType, extraInfo);
        }

        /// <summary>
        /// Wraps HasBreakpointAux and calls ThreadData.SendContinueEvent when the decision is not
        /// to stop. Reading ThreadData here registers the current thread if it was not registered
        /// yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasBreakpoint(
            string breakpointId,
            bool isExpressionlessWidget,
            BreakpointType breakpointType,
            string extraInfo)
        {
            // Check if it needs to activate Breakpoint
            var result = HasBreakpointAux(breakpointId, isExpressionlessWidget, breakpointType, extraInfo);

            // We don't want to debug current ThreadData
            if (!result)
            {
                ThreadData.SendContinueEvent();
            }

            return result;
        }

        /// <summary>
        /// Checks the rules in priority order: a pending RunTo target overrides everything, then
        /// come user breakpoints (Normal type only), then a Suspend command, and finally the step
        /// rules, which also require the eSpace to be open. Any exception gives false, so
        /// instrumented code keeps running.
        /// </summary>
        private static bool HasBreakpointAux(
            string breakpointId,
            bool isExpressionlessWidget,
            BreakpointType breakpointType,
            string extraInfo)
        {
            try
            {
                // A thread with no frame pushed can never stop, and it returns before any visit is
                // counted.
                LocalState top = ThreadData.Stack.Top;

                if (top == null)
                {
                    return false;
                }

                // For example, the 100000th visit within one frame sleeps for 1 ms and sets the
                // count back to 0. This throttling runs whether or not a session exists.
                top.VisitedBreakpoints++;
                if (top.VisitedBreakpoints >= INFINITE_LOOP_THRESHOLD)
                {
                    top.VisitedBreakpoints = 0;
                    Thread.Sleep(INFINITE_LOOP_SLEEP);
                }

                // Without a session no rule below applies, so the method returns false after the
                // throttle.
                if (debugSessionToken != null && top != null)
                {
                    // Relative ids are made absolute before they are stored and compared, so the
                    // breakpoint table, the RunTo target and BreakpointESpace all see the full
                    // form. The current position is recorded on the frame even when the thread
                    // does not stop.
                    breakpointId = FullBreakpointId(breakpointId);
                    top.CurrentBreakpointId = breakpointId;
                    top.CurrentBreakpointExtraInfo = extraInfo;
                    top.CurrentBreakpointType = breakpointType;

                    //Run To Breakpoint
                    if (ThreadData.RunToBreakpoint != null)
                    {
                        // The target is cleared when it is reached, so later checks fall back to
                        // the normal rules. While a target is pending, user breakpoints and step
                        // commands are ignored.
                        if (breakpointId == ThreadData.RunToBreakpoint)
                        {
                            DebuggerDebugger.WriteMsg("Reached RunTo breakpoint " + ThreadData.RunToBreakpoint);
                            ThreadData.RunToBreakpoint = null;
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    //Breakpoints defined by the user
                    if (breakpoints != null && breakpointType == BreakpointType.Normal && breakpoints[breakpointId] != null)
                    {
                        // User breakpoints match only checks of Normal type, so a breakpoint id
                        // set by the client never stops a check of any other type.
                        return true;
                    }

                    DebugCommand lastDebugCommand = ThreadData.LastDebugCommand;
                    if (lastDebugCommand != null)
                    {
                        //Step commands:
                        int depth = lastDebugCommand.Stack.Depth;
                        // The current frame counts as part of the last command's logical thread
                        // when it is a top-level frame, when the command's stack contains the
                        // current top frame, or when the current stack contains the command's top
                        // frame.
                        bool isSameThreadOfLastDebugCommand =
                            ThreadData.Stack.Depth == 1 ||
                            lastDebugCommand.Stack.Contains(ThreadData.Stack.Top) ||
                            ThreadData.Stack.Contains(lastDebugCommand.Stack.Top)
                        ;

                        // A pending Suspend stops at the very next check, even for expressionless
                        // widgets and closed eSpaces, because it is tested before those
                        // exclusions.
                        if (lastDebugCommand.Command == DebugCommandType.Suspend)
                        {
                            return true;
                        }

                        // Breakpoints like ":expression" of widgets don't support stepping into
                        if (isExpressionlessWidget)
                        {
                            return false;
                        }

                        //User can't step into a closed espace.
                        string eSpace = BreakpointESpace(breakpointId);

                        if (!IsESpaceOpen(eSpace))
                        {
                            return false;
                        }

                        if (lastDebugCommand.Command == DebugCommandType.StepInto)
                        {
                            //Only steps into in the same logical thread for performance reasons.
                            if (isSameThreadOfLastDebugCommand)
                            {
                                return true;
                            }

                            //If we are doing a StepInto in a new thread, 
                            //we must make sure we aren't going to step into a closed esapce.
                            foreach (LocalState state in ThreadData.Stack.Elements)
                            {
                                if (!IsESpaceOpen(BreakpointESpace(state.FunctionId)))
                                {
                                    return false;
                                }
                            }

                            //If we didn't find any trace of closed espaces we can step into.
                            //This shouldn't give perfomance problems since spaces inside the stack are normally already open.
                            return true;
                        }

                        if (lastDebugCommand.Command == DebugCommandType.StepOver)
                        {
                            // For example, with a command issued at depth 3, a Normal check can
                            // stop at depth 3 or lower, while any other type stops only at depth 2
                            // or lower. A deeper frame such as depth 4 never stops, which is what
                            // steps over the called function.
                            if ((ThreadData.Stack.Depth <= depth && breakpointType == BreakpointType.Normal) ||
                                (ThreadData.Stack.Depth < depth))
                            {
                                //We must make sure that we could go inside the inner calls, 
                                //in order not to step into calls that belong to another logical thread.
                                return isSameThreadOfLastDebugCommand;
                            }
                        }

                        if (lastDebugCommand.Command == DebugCommandType.StepOut)
                        {
                            // Stops only once the stack is shallower than it was when the command
                            // was issued. For example, a command at depth 3 first stops at depth
                            // 2, whatever the breakpoint type.
                            if (ThreadData.Stack.Depth < depth)
                            {
                                return isSameThreadOfLastDebugCommand;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
                return false;
            }

        }

        private static bool EvaluateBreakpointCondition()
        {
            return true;
        }

        /// <summary>
        /// These overloads always return true, whether or not the thread stopped; they call the
        /// parameterless HandleBreakpoint only when HasBreakpoint returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandleBreakpoint(string breakpointId)
        {
            if (HasBreakpoint(breakpointId))
            {
                HandleBreakpoint();
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandleBreakpoint(string breakpointId, bool isExpressionlessWidget)
        {
            if (HasBreakpoint(breakpointId, isExpressionlessWidget))
            {
                HandleBreakpoint();
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandleBreakpoint(string breakpointId, BreakpointType breakpointType)
        {
            if (HasBreakpoint(breakpointId, breakpointType))
            {
                HandleBreakpoint();
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandleBreakpoint(string breakpointId, BreakpointType breakpointType, string extraInfo)
        {
            if (HasBreakpoint(breakpointId, breakpointType, extraInfo))
            {
                HandleBreakpoint();
            }

            return true;
        }

        /// <summary>
        /// These variants differ only in what they pass to the private form: nothing, captured
        /// variable values, or the name and return value of the function being left.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandleBreakpoint()
        {
            return HandleBreakpoint(null, null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandleBreakpoint(object[] varsValues)
        {
            return HandleBreakpoint(varsValues, null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandleFunctionExitBreakpoint(string name, object returnValue)
        {
            return HandleBreakpoint(null, name, returnValue);
        }

        /// <summary>
        /// Builds an AtBreakpointEvent for the current thread and hands it to
        /// ThreadData.SendBreakpointEventAndWaitForCommand together with the values passed in. A
        /// DebuggerException is rethrown to the instrumented caller; any other failure is logged,
        /// and the method still returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HandleBreakpoint(object[] varsValues, string functionLeft, object returnValue)
        {
            try
            {
                if (EvaluateBreakpointCondition())
                {
                    AtBreakpointEvent ev = new AtBreakpointEvent(ThreadData);
                    ThreadData.SendBreakpointEventAndWaitForCommand(ev, varsValues, functionLeft, returnValue);
                }
            }
            catch (DebuggerException de)
            {
                throw de;
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void HandleException(Exception e, bool isUnhandled)
        {
            HandleException(e, isUnhandled, null);
        }

        /// <summary>
        /// Does nothing when no session exists, for a DebuggerException itself, and for a
        /// ThreadAbortException. Any other failure inside the method is logged rather than thrown,
        /// so the exception being reported is never replaced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void HandleException(Exception e, bool isUnhandled, object[] varValues)
        {
            try
            {
                //only sends a debug event if it is a new exception
                //exceptions may be shared in managed providers.

                if (debugSessionToken == null || e.GetType() == typeof(DebuggerException) ||
                    IsThreadAbortException(e))
                {
                    return;
                }

                // The comparison is by reference. A new exception object, even of the same type,
                // gets new ExceptionData, while the same object reported again keeps the data
                // captured first, including its varValues.
                if (ThreadData.LastExceptionThrown == null || ThreadData.LastExceptionThrown.Exception != e)
                {
                    ThreadData.LastExceptionThrown = new ExceptionData(e, ThreadData, varValues);
                }

                bool sendBreakpointEvent;
                bool isLastFrame;
                // For unhandled exceptions, a call at depth 2 or more only records the exception
                // and keeps it, while a call at depth 1 or 0 breaks and then clears it. For
                // example, calls at depths 3, 2 and 1 with the same exception produce one break,
                // at depth 1. A handled exception breaks only in BreakOnAll mode and is always
                // cleared.
                if (isUnhandled)
                {
                    sendBreakpointEvent = ThreadData.Stack.Depth <= 1;
                    isLastFrame = sendBreakpointEvent;
                }
                else
                {
                    sendBreakpointEvent = ExceptionMode == HandleExceptionMode.BreakOnAll;
                    isLastFrame = true;
                }

                if (sendBreakpointEvent)
                {
                    ThreadData.SendBreakpointEventAndWaitForCommand(new ExceptionThrownEvent(ThreadData.LastExceptionThrown, isUnhandled), null, null);
                }

                //To allow multiple events cascade we cleared the exception when it is the last try. 
                if (isLastFrame)
                {
                    ThreadData.LastExceptionThrown = null;
                }
            }
            catch (Exception ex)
            {
                DebuggerDebugger.WriteMsg(ex.ToString());
            }
        }

        protected static bool IsThreadAbortException(Exception e)
        {
            return e.GetType() == typeof(ThreadAbortException);
        }

        /// <summary>
        /// For example, "_5" in a frame whose FunctionId is "m:f" becomes "m:f_5". An id that does
        /// not start with '_', or a thread with no frame, is returned unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FullBreakpointId(string breakpointId)
        {
            //a relative breakpoint - completed with the functionId
            if (breakpointId.StartsWith("_") && ThreadData.Stack.Top != null)
            {
                breakpointId = ThreadData.Stack.Top.FunctionId + breakpointId;
            }

            return breakpointId;
        }

        /// <summary>
        /// Returns the text before the first ':'; for example, "m:f_5" yields "m". An id without
        /// ':' is logged and yields null, which IsESpaceOpen treats as closed.
        /// </summary>
        private static string BreakpointESpace(string breakpointId)
        {
            if (breakpointId == null)
            {
                return null;
            }

            int p = breakpointId.IndexOf(":");

            if (p == -1)
            {
                DebuggerDebugger.WriteMsg("BreakpointESpace - breakpoint has unrecognized format: " + breakpointId);
                return null;
            }

            return breakpointId.Substring(0, p);
        }

        /// <summary>
        /// Writes to whichever queue the most recent StartDebugSession installed, whatever session
        /// the event concerns.
        /// </summary>
        public static void QueueEvent(DebugEvent _event)
        {
            currentEventQueue.Enqueue(_event);
        }

        /// <summary>
        /// Only the table lookup is locked. The Dequeue wait runs outside the lock, so lookups for
        /// other tokens and RemoveEventQueue are not blocked for the length of the timeout.
        /// </summary>
        public static DebugEvent GetDebugEvent(string debugSessionToken, long lastEventReceived, int timeout)
        {
            EventQueue eventq;

            lock (eventQueues)
            {
                eventq = (EventQueue)eventQueues[debugSessionToken];
            }

            if (eventq != null)
                return eventq.Dequeue(lastEventReceived, timeout);
            else
                throw new DebuggerException("Session is no longer available"); //so that the client knows the session has been killed (e.g. web app has restarted.
        }

        /// <summary>
        /// These overloads only fill the missing arguments with null, and every one of them ends in
        /// the eight-argument form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LocalState Push(string eSpaceName, string functionId, string functionName)
        {
            return Push(eSpaceName, functionId, functionName, null, null, null, null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LocalState Push(string eSpaceName, string functionId, string functionName, string functionType)
        {
            return Push(eSpaceName, functionId, functionName, functionType, null, null, null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LocalState Push(string eSpaceName, string functionId, string functionName, string[] varNames)
        {
            return Push(eSpaceName, functionId, functionName, null, varNames, null, null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LocalState Push(string eSpaceName, string functionId, string functionName, string functionType, string[] varNames)
        {
            return Push(eSpaceName, functionId, functionName, functionType, varNames, null, null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LocalState Push(string eSpaceName, string functionId, string functionName, object page, VarsBag localVars, VarsBag outputVars)
        {
            return Push(eSpaceName, functionId, functionName, null, null, page, localVars, outputVars);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LocalState Push(string eSpaceName, string functionId, string functionName, string functionType, object page, VarsBag localVars, VarsBag outputVars)
        {
            return Push(eSpaceName, functionId, functionName, functionType, null, page, localVars, outputVars);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LocalState Push(string eSpaceName, string functionId, string functionName, string[] varNames, object page, VarsBag localVars, VarsBag outputVars)
        {
            return Push(eSpaceName, functionId, functionName, null, varNames, page, localVars, outputVars);
        }


        /// <summary>
        /// While a session is running, every push sets the request timeout again. The frame is
        /// built from the page and variable bags when any of those three arguments is given, and
        /// from varNames otherwise. Either path creates and registers the thread's ThreadData on
        /// first use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LocalState Push(string eSpaceName, string functionId, string functionName, string functionType, string[] varNames, object page, VarsBag localVars, VarsBag outputVars)
        {
            try
            {
                if (IsRunning)
                {
                    RuntimePlatformUtils.SetScriptTimeout(REQUEST_TIMEOUT);
                }

                if (page != null || localVars != null || outputVars != null)
                {
                    return ThreadData.Stack.Push(eSpaceName, functionId, functionName, functionType, page, localVars, outputVars);
                }
                else
                {
                    return ThreadData.Stack.Push(eSpaceName, functionId, functionName, functionType, varNames);
                }
            }
            finally
            {
                if (DEBUG_STACK_METHODS)
                {
                    DebuggerDebugger.WriteMsg("Push(" + functionName + "); StackDepth=" + ThreadData.Stack.Depth);
                }
            }
        }

        /// <summary>
        /// Pushes an existing frame back onto the current thread's stack and creates the ThreadData
        /// if needed. Unlike the other Push forms, it does not refresh the timeout and does not
        /// log.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Push(LocalState state)
        {
            ThreadData.Stack.Push(state);
        }

        /// <summary>
        /// When the stack becomes empty and keepThread is false, the thread is unregistered and its
        /// ThreadData cleared. _threadId survives this, so the next Push on the same thread reuses
        /// the id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Pop(LocalState stateToPop, bool keepThread)
        {
            try
            {
                // The thread-static field is tested directly, because reading the ThreadData
                // property would create and register a new ThreadData only to pop it.
                if (_threadData == null) return;
                ThreadData.Stack.Pop(stateToPop);

                if (ThreadData.Stack.Depth == 0)
                {
                    if (DEBUG_STACK_METHODS)
                    {
                        DebuggerDebugger.WriteMsg("Pop(" + stateToPop.FunctionName + ", " + keepThread + "); StackDepth=" + ThreadData.Stack.Depth);
                    }

                    lock (threads)
                    {
                        // A ThreadEndEvent is sent only for threads that have been suspended
                        // during a session; a thread that ran through without stopping ends
                        // without an event.
                        if (debugSessionToken != null && ThreadData.WasSuspended && !keepThread)
                        {
                            QueueEvent(new ThreadEndEvent(ThreadData));
                        }

                        if (!keepThread)
                        {
                            threads.Remove(ThreadData.ThreadId);
                            // Remove must come first, while ThreadData.ThreadId can still be read.
                            // Setting the property to null afterwards only clears the
                            // thread-static field.
                            ThreadData = null;
                        }

                        if (DEBUG_STACK_METHODS)
                        {
                            DebuggerDebugger.WriteMsg("Number of active threads = " + threads.Count);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }
        }

        /// <summary>
        /// Empties the whole stack and then does what Pop does on reaching depth 0 without
        /// keepThread: it sends a ThreadEndEvent if the thread was suspended during a session and
        /// always unregisters the thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PopAll()
        {
            try
            {
                if (_threadData == null) return;
                ThreadData.Stack.PopAll();

                if (DEBUG_STACK_METHODS)
                {
                    DebuggerDebugger.WriteMsg("PopAll(); StackDepth=" + ThreadData.Stack.Depth);
                }

                lock (threads)
                {
                    if (debugSessionToken != null && ThreadData.WasSuspended)
                    {
                        QueueEvent(new ThreadEndEvent(ThreadData));
                    }

                    threads.Remove(ThreadData.ThreadId);
                    ThreadData = null;

                    if (DEBUG_STACK_METHODS)
                    {
                        DebuggerDebugger.WriteMsg("Number of active threads = " + threads.Count);
                    }
                }
            }
            catch (Exception e)
            {
                DebuggerDebugger.WriteMsg(e.ToString());
            }
        }

        public static LocalState Top
        {
            // Reading this creates and registers a ThreadData for the calling thread if it has
            // none. The value is null when no frame has been pushed.
            get { return ThreadData.Stack.Top; }
        }

        /// <summary>
        /// Outside clustered mode every thread is local. In clustered mode an id ending in "@" plus
        /// machineId is local, while an id without '@' yields the whole id as its host and so is
        /// treated as remote.
        /// </summary>
        private bool IsLocalThread(string threadId)
        {
            return !clustered || GetHostFromThreadId(threadId) == machineId;
        }

        /// <summary>
        /// Returns the text after the first '@'. When there is no '@', IndexOf returns -1, so
        /// Substring(0) returns the whole id.
        /// </summary>
        private string GetHostFromThreadId(string threadId)
        {
            return threadId.Substring(threadId.IndexOf("@") + 1);
        }

        private _Debugger[] GetDebuggerWebServices()
        {
            ArrayList result = new ArrayList();

            result.Sort();

            return (_Debugger[])result.ToArray(typeof(_Debugger));
        }

        /// <summary>
        /// Builds a proxy aimed at this application's _debugger.asmx on the given host. The path is
        /// made of the eSpace name, then PAName when one is configured, then the service file.
        /// </summary>
        private _Debugger GetDebuggerWebService(string host)
        {
            string url;
            if (RunningInfo.PAName != null)
                url = "http://" + host + "/" + RunningInfo.EspaceName + "/" + RunningInfo.PAName + "/_debugger.asmx";
            else
                url = "http://" + host + "/" + RunningInfo.EspaceName + "/_debugger.asmx";

            _Debugger ds = new _Debugger();
            ds.Url = url;

            return ds;
        }
    }
}
