/*
 * Serializable result that carries arrays of queue status and thread status values.
 */
using System;

namespace BridaNia.HubEdition
{
	[Serializable]
	public class IPingServiceOutput
	{
		public QueueStatus[]	queues;
		public ThreadStatus[]	threads;

		public IPingServiceOutput()
		{
		}
	}
}
