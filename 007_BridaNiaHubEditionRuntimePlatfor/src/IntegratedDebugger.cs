using System;
using System.Data;

namespace BridaNia.HubEdition.RuntimePlatform {
	// IntegratedDebugger.cs
	// Description: Who may debug an eSpace: the platform's users (ServiceCenter tenant)
	public class IntegratedDebugger {
		/// <summary>
		/// True when the eSpace with that UID exists and userName is an active platform user whose
		/// password (stored as BuiltInFunction.Encrypt of it) matches.
		/// </summary>
		public bool CheckPermission(string userName, string password, string eSpaceUID) {
			if (userName == null || password == null || eSpaceUID == null) {
				return false;
			}
			IDbTransaction trans = DBTransactionManager.Current.GetTransaction();
			try {
				if (DBRuntimePlatform.GetEspaceIdByUID(trans, eSpaceUID) == 0) {
					return false;
				}
				int tenantId = Convert.ToInt32(DBRuntimePlatform.GetTenantIdByName(trans, "ServiceCenter", "ServiceCenter"));
				int userId = DBRuntimePlatform.GetUserId(trans, tenantId, userName);
				if (userId == 0 || !DBRuntimePlatform.IsUserActive(trans, userId)) {
					return false;
				}
				IDbCommand cmd = DBHelper.CreateCommand(trans, "SELECT Password FROM ossys_User WHERE Id=@userId");
				DBHelper.AddParameter(cmd, "@userId", DbType.Int32, userId);
				return BuiltInFunction.Encrypt(password) == Convert.ToString(DBHelper.ExecuteScalar(cmd));
			} finally {
				DBTransactionManager.Current.ReleaseTransaction(trans);
			}
		}
	}
}
