using System;
using System.Collections;
using System.Threading;

namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// Holds data for each active thread that is being debugged.
	/// </summary>
	public class ThreadData
	{
		private const int MAX_SUSPEND_TIMEOUT = 30 * 60 * 1000;		//in ms - 30 minutes
		private const int CHECK_DEBUG_SESSION_TIMEOUT = 5000;		//in ms - 5 seconds

		private string threadId;
		private string threadName;
		private DebugCommand lastDebugCommand;
		private Queue commandsQueue = new Queue();			//commands sent from debugger client, async
		private StackManager stackManager = new StackManager();		//thread stack
		/// <summary>
		/// Non-null while the thread is parked at a breakpoint; IsSuspended depends on it.
		/// </summary>
		private EventWithStack breakpointEvent;				//event that is waiting to be sent to debugger client
		private bool wasSuspended;							//True if thread was suspended at a breakpoint.
		private string runToBreakpoint;						//Set this if user is waiting for a RunTo command. Gets reset when thread calls back into C#.

		private ExceptionData lastExceptionThrown = null;	//When an exception is produced and caught later (without going through the C# code again), we store it
															// so that a StepOver after an exception can evaluate the variables in the stack when the exception was
															// produced.
		private bool generateContinueEventOnNextBreakpoint = false;

		public ThreadData(string threadId) 
		{
			this.threadId = threadId;
		}

		public string ThreadId
		{
			get 
			{
				return this.threadId;
			}
		}

		public string ThreadName
		{
			get
			{
				return this.threadName;
			}
			set
			{
				this.threadName = value;
			}
		}

		public EventWithStack BreakpointEvent 
		{
			get 
			{
				return breakpointEvent;
			}
		}

		public StackManager Stack
		{
			get
			{
				return this.stackManager;
			}
		}

		public DebugCommand LastDebugCommand 
		{
			get
			{
				return this.lastDebugCommand;
			}
		}

		public bool IsSuspended 
		{
			get 
			{
				return breakpointEvent != null;
			}
		}

		public string RunToBreakpoint
		{
			get
			{
				return this.runToBreakpoint;
			}
			set
			{
				this.runToBreakpoint = value;
			}
		}

		public bool WasSuspended
		{
			get
			{
				return this.wasSuspended;
			}
		}

		public ExceptionData LastExceptionThrown
		{
			get
			{
				return this.lastExceptionThrown;
			}
			set
			{
				this.lastExceptionThrown = value;
			}
		}

		/// <summary>
		/// <see cref="StackManager.Evaluate(System.Xml.XmlElement)"/>. Evaluates the current stack. If an exception was caught previously and this method is called 
		/// instead of <see cref="ThreadData.SendBreakpointEventAndWaitForCommand(EventWithStack,object[])"/>, the values are evaluated
		/// using the stack where the exception was produced.
		/// </summary>
		public void Evaluate(System.Xml.XmlElement var) 
		{
			try 
			{
				if (lastExceptionThrown != null) 
				{
					lastExceptionThrown.Stack.Evaluate(var);
				} 
				else 
				{					
					stackManager.Evaluate(var);
				}
			} 
			catch(Exception ex) 
			{
				DebuggerDebugger.WriteMsg("Error calling evaluate: "+ex.Message+"\r\n"+ex.StackTrace);
				var.InnerText = ex.Message;
			}
		}


		public void Stop() 
		{
			if (this.IsSuspended)
				SendCommand(new DebugCommand(DebugCommandType.Stop));
		}

		public void StepInto() 
		{
			if (this.IsSuspended)
				SendCommand(new DebugCommand(DebugCommandType.StepInto));
		}
		
		public void StepOver() 
		{
			if (this.IsSuspended)
				SendCommand(new DebugCommand(DebugCommandType.StepOver));
		}

		public void StepOut() 
		{
			if (this.IsSuspended)
				SendCommand(new DebugCommand(DebugCommandType.StepOut));
		}

		public void ContinueThread() 
		{
			if (this.IsSuspended)
				SendCommand(new DebugCommand(DebugCommandType.ContinueThread));
		}
		
		public void Suspend() 
		{
			lastDebugCommand = new DebugCommand(DebugCommandType.Suspend);
			// A Suspend is recorded as the last command directly rather than queued, so it does
			// not wake a waiting thread.
			lastDebugCommand.Stack = stackManager.CloneStack();
		}

		/// <summary>
		/// Called by the debugger to send the command and proceed execution.
		/// </summary>
		private void SendCommand(DebugCommand command) 
		{
			lock(commandsQueue) 
			{
				commandsQueue.Enqueue(command);
				// One thread waits per queue, so a single Pulse is enough.
				Monitor.Pulse(commandsQueue);
			}
		}

		/// <summary>
		/// Thread calls this method to send event and wait for command from debugger
		/// </summary>
		/// <param name="breakpointEvent"></param>
		public void SendBreakpointEventAndWaitForCommand(EventWithStack breakpointEvent, object[] varValues) 
		{
			SendBreakpointEventAndWaitForCommand(breakpointEvent, varValues, null, null);
		}

		public void SendBreakpointEventAndWaitForCommand(EventWithStack breakpointEvent, string functionLeft, object returnValue) 
		{
			SendBreakpointEventAndWaitForCommand(breakpointEvent, null, functionLeft, returnValue);
		}

		public void SendBreakpointEventAndWaitForCommand(EventWithStack breakpointEvent, object[] varValues, string functionLeft, object returnValue) 
		{
			LocalState state = stackManager.Top;
			if (state != null) 
			{
				state.Store(varValues, functionLeft, returnValue);
				// Reset before parking so breakpoint counting restarts after this stop.
				state.VisitedBreakpoints = 0;
			}

			lock (commandsQueue) 
			{
				// Set before queuing the event so that a command arriving straight away finds the
				// thread marked.
				this.wasSuspended = true;
				
				// send event to client
				Debugger.QueueEvent(breakpointEvent);
				this.breakpointEvent = breakpointEvent;

				// wait for command to be received
				long waitedTime = 0;
				// Wakes every CHECK_DEBUG_SESSION_TIMEOUT to see whether the client is still
				// connected. 360 wakeups (30 minutes) without a command abort the thread.
				while (commandsQueue.Count == 0) 
				{
					Monitor.Wait(commandsQueue, CHECK_DEBUG_SESSION_TIMEOUT);
					if (commandsQueue.Count == 0) 	// check client still running every CHECK_DEBUG_SESSION_TIMEOUT
					{	// verify if client has debug session running
						if (!Debugger.HasConnectedClients) 
						{	// if not, the session was closed ungracefully (e.g. ctrl+c) - stop debugging
							Debugger.Stop();
							// Returns with breakpointEvent still set and lastDebugCommand
							// unchanged.
							return;
						}
						waitedTime += CHECK_DEBUG_SESSION_TIMEOUT; // continue
						if (waitedTime >= MAX_SUSPEND_TIMEOUT) 
						{	// waited too long
							Debugger.SendThreadEndEvent(this.threadId);
							throw new DebuggerException("Waited too long for debug command");	
						}
					}
				}

				// Clears the field (the parameter has the same name), so IsSuspended reads false
				// once the thread resumes.
				this.breakpointEvent = null;
				lastDebugCommand = (DebugCommand)commandsQueue.Dequeue();
				// Clone taken after resuming, so the command records the stack at the point where
				// it was received.
				lastDebugCommand.Stack = stackManager.CloneStack();	//Note: this still has all the values. So, it's at the debugger to filter the fields that are
																	// only meant to be sent through the response event. 
				DebuggerDebugger.WriteMsg("Received command "+lastDebugCommand);
				if (lastDebugCommand.Command == DebugCommandType.Stop) 
				{
					Debugger.SendThreadEndEvent(this.threadId);
					throw new DebuggerException("Thread has been stopped");
				}
				// The ContinueEvent is deferred until SendContinueEvent is called, not sent here.
				generateContinueEventOnNextBreakpoint = true;
			}
		}

		public void SendContinueEvent() 
		{
			// Sends at most one ContinueEvent for each command received.
			if (generateContinueEventOnNextBreakpoint)
			{
				generateContinueEventOnNextBreakpoint = false;
				Debugger.QueueEvent(new ContinueEvent(this));
			}
		}

	}
}
