using System.Collections;

namespace BridaNia.HubEdition.RuntimePlatform
{
	#region DebugCommand

	/// <summary>
	/// A command sent to the debugger, together with the stack it applies to.
	/// </summary>
	public class DebugCommand
	{
		public DebugCommandType Command;
		public StackManager Stack;
		
		public DebugCommand(DebugCommandType command) 
		{
			Command = command;
		}

		public override string ToString() 
		{
			return Command.ToString();
		}
	}
	#endregion
}
