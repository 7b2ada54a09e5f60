/*
 * Base for the asynchronous and synchronous loggers. It declares the send, peek and remove
 * operations and supplies the shared message construction and the week-based cycle arithmetic that
 * Logger exposes.
 */
using System;
using System.Messaging;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	public abstract class LoggerImplementation
	{
		/// <summary>
		/// Week zero of the cycle; indexes count whole weeks from this date.
		/// </summary>
		private static DateTime referenceDate = new DateTime(2000, 1, 1, 0, 0, 0);

		public abstract void SetUp(bool forLogServer);
		public abstract void SendLog(Object log, String label, MessagePriority priority);
		public abstract Message PeekLog();
		public abstract void RemoveLog(String messageId);
		
		protected Message CreateMessage(Object log, String label, MessagePriority priority)
		{
			IMessageFormatter formatter = new BinaryMessageFormatter();
			Message msg = new Message(log, formatter);
			// A recoverable message is stored durably by MSMQ instead of only in memory.
			msg.Recoverable = true;
			msg.Label = label;
			msg.Priority = priority;
			return msg;
		}

		public virtual int CalculateIndex(DateTime current, int cycleSize) {
			// Whole weeks since the reference date, modulo cycleSize. For example, 2000-01-15 is
			// 14 days, or 2 weeks, so with cycleSize 4 the index is 2.
			return ((current.Subtract(referenceDate).Days / 7) % cycleSize);
		}

		public virtual int CalculateLastDirtyIndex(int cycleSize, int windowSize) {
			int current = CalculateIndex(DateTime.Now, cycleSize);
			// Steps back windowSize slots and wraps around. With cycleSize 10 and windowSize 3,
			// current 5 gives 2, current 1 gives 8 and current 0 gives 7.
			if (current == 0) return cycleSize - windowSize;
			if (current >= windowSize) return current - windowSize;
			return cycleSize + current - windowSize;
		}
	}
}
