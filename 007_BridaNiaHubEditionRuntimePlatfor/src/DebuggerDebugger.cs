/*
 * When DebugMode is on, appends a timestamped line to a fixed log file under a type-wide lock,
 * tagged with the thread id and the running module names; any failure while writing turns
 * DebugMode off.
 */
using System;

using System.IO;


using System.Web;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public class DebuggerDebugger
	{
		public static bool DebugMode;

		public static void WriteMsg(string msg)
		{
			if (!DebugMode)
				return;
			
			lock(typeof(DebuggerDebugger))
			{
				try 
				{
					string threadId = Debugger.ThreadId;
			
					if (threadId == null)
						threadId = "";

					StreamWriter sw = new StreamWriter("c:\\debug.txt",true);

					sw.WriteLine(DateTime.Now + " " + threadId + " " + RunningInfo.EspaceName + "/" + RunningInfo.PAName + " - " + msg);

					sw.Close();

				}
				catch
				{
					DebugMode = false;
				}
			}
		}
	}
}
