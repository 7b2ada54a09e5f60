/*
 * Loads the running application's identity once, in a static constructor, and uses it to register
 * assemblies, dependencies and entry points. The constructor reads the app info, finds the espace
 * id, finds a user id when a PA name is set, and then gets or creates the area id. The register
 * and reset methods then scope their records to that static area id. Errors during loading are
 * logged and swallowed, so the fields can be left null or 0.
 */
using System;
using System.Data;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;

namespace BridaNia.HubEdition.RuntimePlatform {
	public class RunningInfo {

        // this two fields need to be accessed internally.
        public static string EspaceUID = null;
		public static string EspaceName = null;
        public static string PAName;

		protected static int espaceId;
		protected static int espaceRunningId;
		protected static int userId;
		protected static int areaId;

		/// <summary>
		/// Runs once, before the type is first used. Any exception is caught and logged, not
		/// rethrown, so later calls may run with areaId still 0.
		/// </summary>
		static RunningInfo() {
            try {
                IDbTransaction tran = DBTransactionManager.Current.GetPrivateTransaction();
                try {
                    AppInfo appInfo = AppInfo.GetAppInfo();
                    if (appInfo == null) {
                        DebuggerDebugger.WriteMsg("ERROR: GetAppInfo() returned null");
                        return;
                    }

                    EspaceName = appInfo.eSpaceName;
                    EspaceUID = appInfo.eSpaceUID;
                    DebuggerDebugger.WriteMsg("RunningInfo.EspaceName = " + EspaceName);

                    PAName = appInfo.PtaName;
                    // An empty PA name becomes null, so the user lookup below is skipped for both
                    // cases.
                    if (PAName == "") PAName = null;
                    DebuggerDebugger.WriteMsg("RunningInfo.PAName = " + PAName);

                    espaceId = DBRuntimePlatform.GetEspaceId(tran, EspaceName);
                    DebuggerDebugger.WriteMsg("RunningInfo.espaceId = " + espaceId);

  
                    // Without a PA name, userId keeps its default of 0 when it is passed to
                    // GetOrCreateArea.
                    if (PAName != null) {
                        int scTenantId = Convert.ToInt32(DBRuntimePlatform.GetTenantIdByName(tran, "ServiceCenter", "ServiceCenter"));
                        DebuggerDebugger.WriteMsg("scTenantId = " + scTenantId);
                        userId = DBRuntimePlatform.GetUserId(tran, scTenantId, PAName);
                        DebuggerDebugger.WriteMsg("RunningInfo.userId = " + userId);
                    }
                    areaId = DBRuntimePlatform.GetOrCreateArea(tran, espaceId, userId);
                } finally {
                    // This sits in finally, so the commit also runs on the early return for null
                    // app info and before the outer catch logs an exception.
                    DBTransactionManager.Current.CommitTransaction(tran);
                }
            } catch (Exception exc) {
                DebuggerDebugger.WriteMsg("An exception ocurred during RunningInfo initialization: " + exc.Message);
                DebuggerDebugger.WriteMsg(exc.StackTrace);
            }
		}

        public static void InvokeRegister(IDbTransaction tran, string type) {
            try {
                DebuggerDebugger.WriteMsg("InvokeRegister"+type);
				// Passing true makes an unknown type name throw, and the catch logs it, instead of
				// going on with a null type.
				Type t = Type.GetType(type, true);
                MethodInfo mi = t.GetMethod("RegisterInfo");
                if (mi == null) {
                    DebuggerDebugger.WriteMsg("Unable to locate method Register in type "+t);
                    return;
                }
                // The null target with the transaction as the only argument suits a public static
                // RegisterInfo(IDbTransaction). A mismatch throws, and the catch logs it.
                mi.Invoke(null, new object[]{tran});
            } catch(Exception exc) {
                DebuggerDebugger.WriteMsg("Error calling RegisterInfo: "+exc.Message);
                DebuggerDebugger.WriteMsg(exc.ToString());
            }
        }

        public static void Reset(IDbTransaction tran) {
            // Uses the areaId resolved by the static constructor.
            DBRuntimePlatform.ResetArea(tran, areaId);
        }

		public static void RegisterAssembly(IDbTransaction tran, string espaceName, string hash, bool inDebugMode, string debuggerVersion, string signature) {        
            // The espace id is looked up again by name on each call, not taken from the cached
            // espaceId.
            DBRuntimePlatform.CreateAssembly(tran, areaId, DBRuntimePlatform.GetEspaceId(tran, espaceName), hash, signature, inDebugMode, debuggerVersion);
        }

        public static void RegisterAssemblyDependency(IDbTransaction tran, string consumerName, string producerName, string signatureInUse) {
            // Finds the consumer's assembly within the current area. The producer is referenced by
            // espace id only.
            int assemblyId = DBRuntimePlatform.GetAssemblyId(tran, areaId, DBRuntimePlatform.GetEspaceId(tran, consumerName));
            DBRuntimePlatform.CreateAssemblyDependency(tran, assemblyId, DBRuntimePlatform.GetEspaceId(tran, producerName), signatureInUse);
        }

        public static void RegisterEntryPoint(IDbTransaction tran, string name, bool isDefault) {
            DBRuntimePlatform.CreateEntryPoint(tran, areaId, name, isDefault);
        }

		public static void RegisterExtensionAssembly()
		{
		}
	}
}
