// Stand-in for the platform's CompilerService (shared/DESIGN.md): serves BridaNia.HubEdition.ICompiler
// over .NET Remoting TCP on 127.0.0.1, port and URI from the CompilerService.Port and
// CompilerService.Uri parameters. It is also the licence server, and as such always refuses.
// Tenant calls do plain work on the platform database (App.config names it).
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using BridaNia.HubEdition;
using BridaNia.HubEdition.RuntimePlatform;

namespace CompilerService {
	public class CompilerService : MarshalByRefObject, ICompiler {
		public static void Main() {
			Hashtable properties = new Hashtable();
			properties["port"] = Settings.GetInt(Settings.Configs.CompilerService_Port);
			properties["bindTo"] = "127.0.0.1";
			BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
			formatter.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
			ChannelServices.RegisterChannel(new TcpChannel(properties, null, formatter), false);
			string uri = Settings.Get(Settings.Configs.CompilerService_Uri);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(CompilerService), uri, WellKnownObjectMode.Singleton);
			Console.WriteLine("CompilerService stand-in on tcp://127.0.0.1:" + properties["port"] + "/" + uri);
			Thread.Sleep(Timeout.Infinite);
		}

		public override object InitializeLifetimeService() {
			return null;
		}

		public ICompilerActivationResponse ActivationGetDevelopmentLimitation(string limitation) {
			return Refuse(limitation);
		}

		public ICompilerActivationResponse ActivationGetRuntimeLimitation(string limitation) {
			return Refuse(limitation);
		}

		private static ICompilerActivationResponse Refuse(string limitation) {
			ICompilerActivationResponse response = new ICompilerActivationResponse();
			response.Answer = "Error";
			response.Message = new HEMessage("LicenseError", "No valid license: limitation '" + limitation + "' is not granted", "This server has no license.", 0, "", HEMessageType.Error, false);
			return response;
		}

		public ICompilerIntOutput CreateTenant(string espaceName, string tenantName) {
			ICompilerIntOutput output = new ICompilerIntOutput();
			output.HEMessage = new HEMessageArrayList();
			IDbTransaction trans = DBTransactionManager.Current.GetPrivateTransaction();
			try {
				int espaceId = DBRuntimePlatform.GetEspaceId(trans, espaceName);
				if (espaceId == 0) {
					output.HEMessage.Add(new HEMessage("UnknownEspace", "Unknown eSpace", espaceName, 0, "", HEMessageType.Error, false));
				} else {
					IDbCommand cmd = DBHelper.CreateCommand(trans, "INSERT INTO ossys_Tenant (Espace_Id, Name, Is_Active) VALUES (@espaceId, @name, 1)");
					DBHelper.AddParameter(cmd, "@espaceId", DbType.Int32, espaceId);
					DBHelper.AddParameter(cmd, "@name", DbType.String, tenantName);
					DBHelper.ExecuteNonQuery(cmd);
					output.IntValue = Convert.ToInt32(DBRuntimePlatform.GetTenantIdByName(trans, espaceName, tenantName));
				}
				DBTransactionManager.Current.CommitTransaction(trans);
			} catch {
				DBTransactionManager.Current.RollbackTransaction(trans);
				throw;
			}
			return output;
		}

		public HEMessageArrayList DeployTenant(int tenantId, string userName) {
			return new HEMessageArrayList();
		}

		public HEMessageArrayList TenantInvalidateCache(int tenantId) {
			string path = Path.Combine(Settings.Get(Settings.Configs.Cache_ControlPath), "cacheFile_t" + tenantId + ".osc");
			File.WriteAllText(path, DateTime.Now.ToString("o"));
			return new HEMessageArrayList();
		}
	}
}
