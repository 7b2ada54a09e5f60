using System;
using System.Web;

namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// Stores all relevant data about an exception (e.g. the stack trace), so that it may be saved
	/// if there are local variables assignments. When the exception is not handled, this data is sent to the debugger client.
	/// </summary>
	public class ExceptionData
	{
		public System.Exception Exception;
		public StackManager Stack;
		public string BreakpointId;
		public string PreviousBreakpointId;
		public string ThreadId;
		public string ThreadName;

		/// <summary>
		/// Call with the thread's stack non-empty; Stack.Top is read without a null check.
		/// </summary>
		public ExceptionData(System.Exception e, ThreadData thread, object[] varValues) 
		{
			this.ThreadId = thread.ThreadId;
			this.ThreadName = thread.ThreadName;
			this.Exception = e;
			// store reference to all local/output variables with the state of the stack at the time of the exception
			this.Stack = thread.Stack.CloneStack();
			if (thread.Stack.Top != null) 	// this is actually a pointless test, exceptions are always thrown inside local states
				thread.Stack.Top.Store(varValues);
			BreakpointId = this.Stack.Top.CurrentBreakpointId;
			PreviousBreakpointId = this.Stack.Top.PreviousBreakpointId;
		}
	}
}
