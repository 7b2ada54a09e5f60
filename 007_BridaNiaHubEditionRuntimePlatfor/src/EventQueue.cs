using System;
using System.Threading;
using System.Collections;

namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// Per-session queue of debug events. Events stay in order with increasing ids; the reader asks
	/// for the event after the last id it received.
	/// </summary>
	internal class EventQueue
	{
		private const int MAX_EVENT_KEEP_TIME = 20 * 1000;	//in ms - 20 seconds
		private string debugSessionToken;
		ArrayList events = new ArrayList();
		private long lastId = 0;	//counter to assign an id to each event. First event will have id 1.
		private bool sessionHasBeenStopped = false;


		public EventQueue(string debugSessionToken) 
		{
			this.debugSessionToken = debugSessionToken;
		
			// Background sweeper; it exits only after a stop event was queued and the queue has
			// drained.
			Thread oldEvFinder = new Thread(new ThreadStart(RemoveOldEvents));
			oldEvFinder.Start();
		}

		private void RemoveOldEvents() 
		{
			while (true) 
			{
				// Taken before sleeping, so anything removed has lived at least
				// MAX_EVENT_KEEP_TIME.
				long minCreationTime = DateTime.Now.Ticks;
				Thread.Sleep(MAX_EVENT_KEEP_TIME);	//sleep for the maximum time that an event is supposed to live.
				lock(events) 
				{
					int numEventsToRemove=0;
					// count events to remove
					for (numEventsToRemove=0; numEventsToRemove < events.Count; numEventsToRemove++) 
					{
						DebugEvent ev = (DebugEvent) events[numEventsToRemove];
						// Events are appended in creation order, so the first newer event ends the
						// old prefix.
						if (ev.CreationTime > minCreationTime) 
						{
							break;
						}
					}
					//now remove old events from the queue
					if (numEventsToRemove != 0) 
					{
						DebuggerDebugger.WriteMsg("Removing "+numEventsToRemove+" old events for session "+debugSessionToken);
						for (int i=0; i<numEventsToRemove; i++)
						{
							events.RemoveAt(0);		//remove all events that are old
						}
						DebuggerDebugger.WriteMsg("Queue now has "+events.Count+ " events");
					}
					// remove event queue from debugger if the session has been stopped
					if (sessionHasBeenStopped && events.Count == 0) 
					{
						DebuggerDebugger.WriteMsg("Removing unused event queue for session "+debugSessionToken);
						// Called while holding the events lock.
						Debugger.RemoveEventQueue(debugSessionToken);
						// end thread
						break;
					}
				}
			}
		}


		public void Clear() 
		{
			lock (events) 
			{
				this.events.Clear();
			}
		}

		public void Enqueue(DebugEvent _event)
		{
			lock (events) 
			{
				DebuggerDebugger.WriteMsg("QueueEvent "+_event);
				_event.CreationTime = DateTime.Now.Ticks;
				// Ids start at 1 and have no gaps within the queue, which Dequeue relies on to
				// index by id.
				_event.Id = ++lastId;
				events.Add(_event);
				if (_event is StopDebugSessionEvent) 
				{
					this.sessionHasBeenStopped = true;
				}
				// Wakes every reader blocked in Dequeue.
				Monitor.PulseAll(events);
			}
		}
		
		
		private bool HasNewEvent(long lastEventReceived) 
		{
			if (events.Count == 0)
				return false;

			// Only the newest id is checked, so a reader whose last id is ahead of lastId still
			// counts as having a new event.
			if (lastEventReceived == lastId)
				return false;

			return true;
		}
		
		public DebugEvent Dequeue(long lastEventReceived, int timeout)
		{
			lock (events) 
			{
				if (!HasNewEvent(lastEventReceived)) 
				{
					// Monitor.Wait may return on timeout or a pulse; the check below is repeated
					// for that reason.
					if (timeout > 0)
						Monitor.Wait(events, timeout);
					else
						return null;
				}

				if (!HasNewEvent(lastEventReceived))
					return null;

				DebugEvent _event = (DebugEvent) events[0];
				// Offset of the wanted id from the oldest kept event. Example: first id 5, last
				// received 7, gives idx 3, the event with id 8. If the wanted event was already
				// removed (idx <= 0), the oldest kept event is returned instead.
				int idx = (int) (lastEventReceived+1-_event.Id);
				if (idx > 0 && idx < events.Count)
					_event = (DebugEvent) events[idx];
				if (DebuggerDebugger.DebugMode)
					DebuggerDebugger.WriteMsg("Got event "+_event.ToXml().OuterXml);
				return _event;
			}
		}
	}
}
