/*
 * Carries a general log entry, made of a message with its type, module and an optional related
 * error id, and sends it through Logger.SendLog under the General label at lowest priority. Unlike
 * ErrorLog, Write is public and can be called again on the same instance. From the second call on,
 * a clone of the refreshed fields is sent. When Logger.WriteServerLog stores an entry whose
 * ModuleName is "ALARM", it also writes the message as a server warning.
 */
using System;
using System.Messaging;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	/// <summary>
	/// A general log.
	/// </summary>
	[Serializable]
	public class GeneralLog : ICloneable
	{
		public DateTime			Instant;
		public String			SessionId; 
		public int				EspaceId;
		public int				TenantId;
		public int 				UserId;
		public String			Message;
		public String			MessageType; 
		public String			ModuleName;
		public String			ErrorId;
		/// <summary>
		/// Becomes true after the first Write; every later write sends a clone instead of this
		/// instance.
		/// </summary>
		private bool			alreadyWritten;

		/// <summary>
		/// Creates a new GeneralLog.
		/// </summary>
		public GeneralLog() 
		{
			alreadyWritten = false;
		}

		public GeneralLog(DateTime instant, String sessionId, int espaceId, int tenantId, int userId,
			String message, String messageType, String moduleName, String errorId) 
		{
			Instant = instant;
			SessionId = sessionId;
			EspaceId = espaceId;
			TenantId = tenantId;
			UserId = userId;
			Message = message;
			MessageType = messageType;
			ModuleName = moduleName;
			ErrorId = errorId;
			alreadyWritten = false;
		}

		/// <summary>
		/// Duplicates a GeneralLog. Required by clone method.
		/// </summary>
		/// <param name="obj">The GeneralLog to clone.</param>
		public GeneralLog(GeneralLog obj)
		{
			Instant = obj.Instant;
			SessionId = obj.SessionId;
			EspaceId = obj.EspaceId;
			TenantId = obj.TenantId;
			UserId = obj.UserId;
			Message = obj.Message;
			MessageType = obj.MessageType;
			ModuleName = obj.ModuleName;
			ErrorId = obj.ErrorId;
			alreadyWritten = false;
		}

		public Object Clone()
		{
			return new GeneralLog(this);
		}

		//POST: Writing into log server shouldn't cause exception
		public void Write(DateTime instant, String sessionId, int espaceId, int tenantId, int userId, 
			String message, String messageType, String moduleName, String errorId)
		{
			this.Instant = instant;
			this.SessionId = sessionId;
			this.EspaceId = espaceId;
			this.TenantId = tenantId;
			this.UserId = userId;
			this.Message = message;
			this.MessageType = messageType;
			this.ErrorId = errorId;
			this.ModuleName = moduleName;

			// The clone is taken after the fields are refreshed, so it carries this call's values.
			Object toWrite = this; 
			if (alreadyWritten)
				toWrite = this.Clone();
			alreadyWritten = true;

			// Logger.SendLog catches and reports its own exceptions, so a failing logger is not
			// surfaced to the caller here.
			Logger.SendLog(toWrite, LogType.General.ToString(), MessagePriority.Lowest);
		}
	}
}
