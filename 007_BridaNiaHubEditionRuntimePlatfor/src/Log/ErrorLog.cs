/*
 * Builds an error record and hands it to Logger.SendLog under the Error label at highest priority.
 * Callers use StaticWrite, which fills a fresh instance through the private Write and returns the
 * new GUID string as the error id. Write shortens long stacks and stamps the local machine name,
 * so Server always names the sending host. A clone gets a new Id of its own instead of the
 * source's.
 */
using System;
using System.Messaging;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	/// <summary>
	/// An error log.
	/// </summary>
	[Serializable]
	public class ErrorLog : ICloneable
	{
		public String Id;
		public DateTime Instant;

		public String SessionId;
		public int EspaceId;
		public int TenantId;
		public int UserId;
		
		public String Message;
		public String Stack;
		public String ModuleName;
		
		public String Server;
		/// <summary>
		/// Set by the first Write. On any later Write a clone is sent instead of this instance, so
		/// the object already handed to SendLog is not passed again.
		/// </summary>
		private bool alreadyWritten;

		/// <summary>
		/// Creates a new ErrorLog.
		/// </summary>
		public ErrorLog() 
		{
			alreadyWritten = false;
		}

		public ErrorLog(String id, DateTime instant, String sessionId, int espaceId, int tenantId, int userId, String message, String stack, String moduleName, String server)
		{
			Id = id;
			Instant = instant;
			SessionId = sessionId;
			EspaceId = espaceId;
			TenantId = tenantId;
			UserId = userId;
			Message = message;
			Stack = stack;
			ModuleName = moduleName;
			Server = server;
			alreadyWritten = false;
		}

		/// <summary>
		/// Duplicates an ErrorLog. Required by clone method.
		/// </summary>
		/// <param name="obj">The ErrorLog to clone.</param>
		public ErrorLog(ErrorLog obj)
		{
			// The clone gets a fresh GUID, so it never shares an Id with its source; every other
			// field is copied one by one.
			Id = Guid.NewGuid().ToString();
			Instant = obj.Instant;
			SessionId = obj.SessionId;
			EspaceId = obj.EspaceId;
			TenantId = obj.TenantId;
			UserId = obj.UserId;
			Message = obj.Message;
			Stack = obj.Stack;
			ModuleName = obj.ModuleName;
			Server = obj.Server;
			alreadyWritten = false;
		}

		public Object Clone()
		{
			return new ErrorLog(this);
		}


		public static String StaticWrite(DateTime instant, String sessionId, int espaceId, int tenantId, int userId,
			String message, String stack, String moduleName)
		{
			ErrorLog errorLog = new ErrorLog();
			errorLog.Write(instant, sessionId, espaceId, tenantId, userId, message, stack, moduleName);
			// Write set Id before sending, so this returns the new GUID string.
			return errorLog.ErrorId;
		}

		private void Write(DateTime instant, String sessionId, int espaceId, int tenantId, int userId,
			String message, String stack, String moduleName)
		{
			Id = Guid.NewGuid().ToString();
			this.Instant = instant;
			this.SessionId = sessionId;
			this.EspaceId = espaceId;
			this.TenantId = tenantId;
			this.UserId = userId;
			this.Message = message;
			// A stack over 2000 characters keeps its first 998 and last 999 characters around
			// "...", exactly 2000 in all. For example, a 5000-character stack keeps characters
			// 0-997 and 4001-4999. A null stack becomes an empty string.
			this.Stack = 
				stack == null ? "" 
				: stack.Length > 2000 ? stack.Substring(0, 998) + "..." + stack.Substring(stack.Length - 999) : stack;
			this.ModuleName = moduleName;
			this.Server = System.Environment.MachineName;
			
			Object toWrite = this; 
			if (alreadyWritten)
				toWrite = this.Clone();
			alreadyWritten = true;

			Logger.SendLog(toWrite, LogType.Error.ToString(), MessagePriority.Highest);
		}

		public String ErrorId
		{
			get
			{
				// Both a null Id and an empty Id come back as the empty string.
				if (Id == null || Id == "")
					return "";
				else
					return Id;
			}
		}
	}
}
