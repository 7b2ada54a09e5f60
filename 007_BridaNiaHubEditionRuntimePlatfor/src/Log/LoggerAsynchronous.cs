/*
 * Sends log objects into an MSMQ queue. On the log-server side it lets the server peek at the head
 * message and remove that message by id once it is stored. SetUp takes the queue path from a
 * setting chosen by forLogServer, creates the queue with permissions if it is missing, and tests
 * the connection by sending a dummy message. Every send builds a new binary-formatted Message and
 * disposes of it right after.
 */
using System;
using System.Messaging;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	public class LoggerAsynchronous : LoggerImplementation
	{
		private MessageQueue messageQueue;
		private String queuePath;

		public override void SetUp(bool forLogServer)
		{
			// Create a new Message when sending something to the LogServer
			// Because Messages are disposable, Garbage Collection is not doing a perfect job.
			// Disposing to a specific moment in time is used every time a message is created.
			if (forLogServer)
			{
				// The log server and the producers read different settings; a missing setting
				// stops setup with an exception.
				queuePath = Settings.Get("LogServer.MQ.Path");
				if (queuePath == null) throw new Exception("Missing LogServer.MQ.Path configuration parameter.");
			}
			else
			{
				queuePath = Settings.Get("BridaNia.HubEdition.Log.QueuePath");
				if (queuePath == null) throw new Exception("Missing BridaNia.HubEdition.Log.QueuePath configuration parameter.");
			}

			// Turns connection caching on for every queue in the process. The creation path and
			// the retry below both clear that cache before opening again.
			MessageQueue.EnableConnectionCache = true;
			
			if (!MessageQueue.Exists(queuePath)) 
			{
				ServerLog.WriteInfo("Creating queue '" + queuePath + "'");
				MessageQueue.ClearConnectionCache();
				messageQueue = MessageQueue.Create(queuePath);
				try
				{
					// A permission failure is only reported; the newly created queue is still
					// used.
					messageQueue.SetPermissions("Administrators", MessageQueueAccessRights.FullControl);
					messageQueue.SetPermissions("ASPNET", MessageQueueAccessRights.GenericRead);
				}
				catch (Exception ex)
				{
					try
					{
						ServerLog.WriteError("Queue '" + queuePath + "' created, but was unable to grant permissions to Administrators. " + ex.ToString());
					}
					catch {}
				}
			}

			// The queue is reopened here whether or not it was just created, with a binary
			// formatter that matches CreateMessage.
			messageQueue = new MessageQueue(queuePath);
			messageQueue.Formatter = new BinaryMessageFormatter();
			try
			{
				// The probe is labeled Dummy, so WriteServerLog skips it. If it fails, the cache
				// is cleared and one more attempt is made, and a failure of that attempt goes to
				// the caller of SetUp.
				messageQueue.Send("dummy", LogType.Dummy.ToString());
			}
			catch 
			{
				MessageQueue.ClearConnectionCache();
				messageQueue = new MessageQueue(queuePath);
				messageQueue.Formatter = new BinaryMessageFormatter();
				messageQueue.Send("dummy", LogType.Dummy.ToString());
			}
		}

		public override void SendLog(Object log, String label, MessagePriority priority)
		{
            Message msg = CreateMessage(log, label, priority);
            messageQueue.Send(msg);
            msg.Dispose();
		}
		
		public override Message PeekLog() {
			return messageQueue.Peek();
		}
		
		public override void RemoveLog(String messageId) {
			// ReceiveById takes the message with this id off the queue, so a peeked message stays
			// queued until this runs.
			Message msg = messageQueue.ReceiveById(messageId);
			msg.Dispose();
		}
	}
}
