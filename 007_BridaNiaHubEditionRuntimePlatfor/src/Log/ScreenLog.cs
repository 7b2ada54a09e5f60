/*
 * Records one screen request with its duration and its session and viewstate sizes, and sends it
 * through Logger.SendLog under the Screen label at low priority. StaticWrite always uses a fresh
 * instance, and the private Write fills its fields before sending. When the record is stored, a
 * ScreenType of "WAP" or "WEB" also increments the matching screen counters in
 * Logger.WriteServerLog.
 */
using System;
using System.Messaging;

namespace BridaNia.HubEdition.RuntimePlatform.Log {
	/// <summary>
	/// A screen log.
	/// </summary>
	[Serializable]
	public class ScreenLog : ICloneable
	{
		public DateTime		Instant;
		public int			Duration;
		public String		Screen;
		public String		SessionId;
		public int			EspaceId;
		public int			TenantId;
		public int		 	UserId;
		public String		Msisdn;
		public String		ScreenType;
		public String		ExecutedBy;
		public int			SessionBytes;
		public int			SessionRequests;
		public int			ViewstateBytes;
		/// <summary>
		/// Becomes true on the first Write; a second Write on the same instance sends a clone
		/// instead.
		/// </summary>
		private bool		alreadyWritten;

		/// <summary>
		/// Creates a new ScreenLog.
		/// </summary>
		public ScreenLog() 
		{
			alreadyWritten = false;
		}

		/// <summary>
		/// Duplicates a ScreenLog. Required by clone method.
		/// </summary>
		/// <param name="obj">The ScreenLog to clone.</param>
		public ScreenLog(ScreenLog obj)
		{
			Instant = obj.Instant;
			Duration = obj.Duration;
			Screen = obj.Screen;
			SessionId = obj.SessionId;
			EspaceId = obj.EspaceId;
			TenantId = obj.TenantId;
			UserId = obj.UserId;
			Msisdn = obj.Msisdn;
			ScreenType = obj.ScreenType;
			ExecutedBy = obj.ExecutedBy;
			SessionBytes = obj.SessionBytes;
			ViewstateBytes = obj.ViewstateBytes;
			SessionRequests = obj.SessionRequests;
			alreadyWritten = false;
		}

		public ScreenLog(DateTime instant, int duration, String screen, String sessionId, int espaceId, int tenantId, int userId, String msisdn, String screenType, String executedBy, int sessionBytes, int viewstateBytes, int sessionRequests)
		{
			Instant = instant;
			Duration = duration;
			Screen = screen;
			SessionId = sessionId;
			EspaceId = espaceId;
			TenantId = tenantId;
			UserId = userId;
			Msisdn = msisdn;
			ScreenType = screenType;
			ExecutedBy = executedBy;
			SessionBytes = sessionBytes;
			ViewstateBytes = viewstateBytes;
			SessionRequests = sessionRequests;
			alreadyWritten = false;
		}

		public Object Clone()
		{
			return new ScreenLog(this);
		}

		/// <summary>
		/// Takes viewstateBytes before sessionBytes, the reverse of the full constructor. Write
		/// assigns them by name, so the fields come out right only when callers follow this order.
		/// </summary>
		public static void StaticWrite(DateTime instant, int duration, String screen, String sessionId, 
			int espaceId, int tenantId, int userId, String msisdn, String screenType, String executedBy, int viewstateBytes, int sessionBytes, int sessionRequests)
		{
			// A new instance per call means alreadyWritten is false, so the instance itself is
			// sent and never a clone.
			new ScreenLog().Write(instant, duration, screen, sessionId, espaceId, tenantId, userId, msisdn, screenType, executedBy, viewstateBytes, sessionBytes, sessionRequests);
		}

		private void Write(DateTime instant, int duration, String screen, String sessionId, 
			int espaceId, int tenantId, int userId, String msisdn, String screenType, String executedBy, int viewstateBytes, int sessionBytes, int sessionRequests)
		{
			this.Instant = instant;
			this.Duration = duration;
			this.Screen = screen;
			this.SessionId = sessionId;
			this.EspaceId = espaceId;
			this.TenantId = tenantId;
			this.UserId = userId;
			this.Msisdn = msisdn;
			this.ScreenType = screenType;
			this.ExecutedBy = executedBy;
			this.ViewstateBytes = viewstateBytes;
			this.SessionBytes = sessionBytes;
			this.SessionRequests = sessionRequests;

			Object toWrite = this; 
			if (alreadyWritten)
				toWrite = this.Clone();
			alreadyWritten = true;

			Logger.SendLog(toWrite, LogType.Screen.ToString(), MessagePriority.Low);
		}
	}
}
