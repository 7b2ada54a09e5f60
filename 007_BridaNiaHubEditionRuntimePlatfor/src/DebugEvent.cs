/*
 * Defines the events a debugged thread reports to the debugger client, each of which serializes
 * itself to XML by reflection. ToXml names the root element after the concrete class and writes
 * each non-null, non-public instance field as an attribute, except creationTime. Events that carry
 * a stack then nest the StackManager's call stack under that root. The event queue stamps
 * CreationTime and Id when an event is enqueued.
 */
using System;
using System.Xml;
using System.Reflection;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public abstract class DebugEvent
	{
		protected long creationTime;	//time when event was created (to remove old events)
		protected long eventId;
		protected string threadId;

		public long CreationTime
		{
			get 
			{
				return creationTime;
			}
			set 
			{
				this.creationTime = value;
			}
		}

		public long Id
		{
			get 
			{
				return eventId;
			}
			set 
			{
				this.eventId = value;
			}
		}

		protected DebugEvent() {
 
		}

		protected DebugEvent(string threadId) 
		{
			this.threadId = threadId;
		}

		/// <summary>
		/// Keeps only the text after the last dot, if there is one, so the root element is the bare
		/// class name, such as AtBreakpointEvent.
		/// </summary>
		private string GetTypeName() 
		{
			string name = this.GetType().Name;
			int nameStart = name.LastIndexOf(".");
			if (nameStart != -1) 
				name = name.Substring(nameStart+1);
			return name;
		}
		
		public virtual XmlDocument ToXml() 
		{
			XmlDocument ret = new XmlDocument();
			XmlElement root = ret.CreateElement(GetTypeName());
			ret.AppendChild(root);
			// Reflection on the runtime type sees its own private fields plus inherited protected
			// ones, so ErrorEvent's private msgId is written, and eventId and threadId appear for
			// every subclass.
			foreach (FieldInfo info in this.GetType().GetFields(BindingFlags.NonPublic|BindingFlags.Instance)) 
			{
				if (info.Name == "creationTime")
					continue;
				object value = info.GetValue(this);
				if (value == null)
					continue;
				string valueStr = value.ToString();	//must call toString() only after testing if not null
				// StackManager.ToString returns null, so this skips the stack field;
				// EventWithStack writes the stack as child elements instead.
				if (valueStr == null)
					continue;
				AddAttribute(ret, info.Name, valueStr);
			}
			return ret;
		}
		
		/// <summary>
		/// Appends to the document's root element, so it only works after ToXml has added that
		/// element.
		/// </summary>
		protected void AddAttribute(XmlDocument doc, string name, string val) 
		{
			XmlAttribute attr = doc.CreateAttribute(name);
			attr.Value = val;
			doc.DocumentElement.Attributes.Append(attr);
		}
	}

	public abstract class EventWithStack : DebugEvent
	{
		protected StackManager stack;
		public StackManager Stack
		{
			get 
			{
				return stack;
			}
		}
			
		public EventWithStack(string threadId, StackManager stackManager) : base(threadId) 
		{
			this.stack = stackManager;
		}
			
		/// <summary>
		/// The stack goes in after the attribute pass, nested under the root element.
		/// </summary>
		public override XmlDocument ToXml() 
		{
			XmlDocument ret = base.ToXml();
			stack.AppendXml(ret);
			return ret;
		}
	}
	
	public class AtBreakpointEvent : EventWithStack
	{
		protected string breakpointType;
		protected string extraInfo;
		protected string threadName;

		public AtBreakpointEvent(ThreadData data) : base(data.ThreadId, data.Stack) 
		{
			// Leaving breakpointType null when there is no breakpoint keeps that attribute out of
			// the XML.
			if (data.Stack.Top.CurrentBreakpointType != BreakpointType.None)
				breakpointType = data.Stack.Top.CurrentBreakpointType.ToString();
			extraInfo = data.Stack.Top.CurrentBreakpointExtraInfo;
			threadName = data.ThreadName;
		}
	}
	
	public class ExceptionThrownEvent : EventWithStack
	{
		protected string message;
		protected bool isUnhandled;
		protected string threadName;
	
		public ExceptionThrownEvent(ExceptionData data, bool isUnhandled) : base(data.ThreadId, data.Stack) 
		{
			message = data.Exception.Message;
			this.isUnhandled = isUnhandled;
			threadName = data.ThreadName;
		}
	}
	
	public class ErrorEvent : DebugEvent 
	{
		private string msgId;
			
		public ErrorEvent(string msgId) 
		{
			this.msgId = msgId;
		}
	}

	public class ContinueEvent : DebugEvent
	{
		protected string threadName;

		public ContinueEvent(ThreadData data) : base(data.ThreadId) {
			this.threadName = data.ThreadName;
		}
	}

	public class BeforeSuspendEvent : DebugEvent
	{
		protected string threadName;

		public BeforeSuspendEvent(ThreadData data) : base(data.ThreadId) {
			this.threadName = data.ThreadName;
		}
	}
	
	public class ThreadEndEvent : DebugEvent 
	{
		protected string threadName;
		
		public ThreadEndEvent(ThreadData data) : base(data.ThreadId)
		{
			this.threadName = data.ThreadName;
		}
	}
	
	public class StopDebugSessionEvent : DebugEvent
	{
		string msgId;
		/// <summary>
		/// With this constructor msgId stays null, so no msgId attribute is written.
		/// </summary>
		public StopDebugSessionEvent() 
		{
		}
		
		public StopDebugSessionEvent(string msgId) 
		{
			this.msgId = msgId;
		}
	}
}
