/*
 * Exception that ThreadData throws to end a thread on a Stop command or a suspend timeout.
 */
using System;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public class DebuggerException : Exception
	{
		public DebuggerException(string msg) : base(msg)
		{
		}
	}
}
