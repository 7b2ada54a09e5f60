/*
 * Records the outcome of one mobile message, with its delivery status and error id, and queues it
 * through Logger.SendLog under the Sms label. The shorter Write takes tenant, user and screen
 * details from a MobileTerminatedMessage and stamps the local time. Every write builds a new
 * instance, so there is no clone step as in the other log types. The queue priority follows the
 * mobile message's own priority.
 */
using System;
using BridaNia.HubEdition.SMS;
using System.Messaging;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	/// <summary>
	/// A sms Log
	/// </summary>
	[Serializable]
	public class SmsLog
	{
		public DateTime				Instant;
		public int					EspaceId;
		public int					TenantId;
		public int					UserId;
		public String				Tenant_Path;
		public String				Screen_Name;
		public int					DLR_Status;
		public String				Error_Id;
		public MobileMessage 		Message;

		/// <summary>
		/// Creates a new SmsLog.
		/// </summary>
		public SmsLog()
		{
		}

		public SmsLog(DateTime instant, int espaceId, int tenantId, int userId,
			String tenant_Path, String screen_Name, int dLR_Status, String error_Id,
			MobileMessage message) 
		{
			Instant = instant;
			EspaceId = espaceId;
			TenantId = tenantId;
			UserId = userId;
			Tenant_Path = tenant_Path;
			Screen_Name = screen_Name;
			DLR_Status = dLR_Status;
			Error_Id = error_Id;
			Message = message;
		}

		/// <summary>
		/// Writes a Sms Log using the identification data of the msg passed to it.
		/// </summary>
		/// <param name="msg">msg used to identify log.</param>
		/// <param name="errorId">Error Id</param>
		/// <param name="DlrStatus">DLR Status</param>
		public static void Write(MobileTerminatedMessage msg, String errorId, int DlrStatus) 
		{
			// The same msg object supplies the ids and is also logged as the message.
			Write(DateTime.Now, msg.eSpaceId, msg.TenantId, msg.UserId,
			msg.TenantPath, msg.ScreenName, DlrStatus, errorId, msg);
		}

		/// <summary>
		/// Writes a sms log with the data provided.
		/// </summary>
		/// <param name="instant">instant of log</param>
		/// <param name="espaceId">Espace ID</param>
		/// <param name="tenantId">Tenant ID</param>
		/// <param name="userId">User ID</param>
		/// <param name="tenant_Path">Tenant Path</param>
		/// <param name="screen_Name">Screen Name</param>
		/// <param name="dLR_Status">DLR Status</param>
		/// <param name="error_Id">Error Id</param>
		/// <param name="message">The message being logged</param>
		public static void Write(DateTime instant, int espaceId, int tenantId, int userId, 
			String tenant_Path, String screen_Name, int dLR_Status, String error_Id,
			MobileMessage message)
		{
			new SmsLog().PrivateWrite(instant, espaceId, tenantId, userId, tenant_Path, screen_Name, 
				dLR_Status, error_Id, message);		
		}

		private void PrivateWrite(DateTime instant, int espaceId, int tenantId, int userId, 
			String tenant_Path, String screen_Name, int dLR_Status, String error_Id,
			MobileMessage message)
		{
			this.Instant = instant;
			this.EspaceId = espaceId;
			this.TenantId = tenantId;
			this.UserId = userId;
			this.Tenant_Path = tenant_Path;
			this.Screen_Name = screen_Name;
			this.DLR_Status = dLR_Status;
			this.Error_Id = error_Id;
			this.Message = message;

			MessagePriority priority;
			// No_Route and Emergency map to High, Retransmit maps to Lowest, and everything else
			// maps to Normal. A null message throws here before anything is sent.
			switch (message.Priority) {
				case MobileMessagePriority.No_Route:
				case MobileMessagePriority.Emergency:
					priority = MessagePriority.High;
					break;
				case MobileMessagePriority.Retransmit:
					priority = MessagePriority.Lowest;
					break;
				default:
					priority = MessagePriority.Normal;
					break;
			}

			Logger.SendLog(this, LogType.Sms.ToString(), priority);
		}
	}
}
