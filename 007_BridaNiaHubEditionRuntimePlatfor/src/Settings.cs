/*
 * Gives named access to configuration settings. Get reads a value from one of two sources, caches
 * non-null results in a shared Hashtable and returns them trimmed: keys listed as global come from
 * the process configuration file, qualified by the installation's instance name, and all other
 * keys come from AppInfo.GetParameter. Values whose keys are listed as encrypted are decrypted
 * before they are cached. GetBool, GetInt and the defaulting Get overload all build on Get. Set
 * only overrides the in-memory cache, while SetPersistent writes the encrypted form through
 * DBRuntimePlatform. The nested Configs class holds the key names.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Xml;

namespace BridaNia.HubEdition.RuntimePlatform {
	public class Settings {

		/// <summary>
		/// When this is neither null nor empty, GetGlobalSetting takes the instance name from this
		/// XML file instead of the process configuration. The setting itself is still looked up in
		/// the process's own appSettings.
		/// </summary>
		public static string AlternateConfigFile = null;

		/// <summary>
		/// Constant key strings to pass to Get, Set and SetPersistent. Only keys that also appear
		/// in the lists below get global or encrypted handling.
		/// </summary>
		public class Configs{
			public const string InstanceName = "Installation.InstanceName";
			public const string ServerKind = "ServerKind";
			public const string ApplicationServerPort = "ApplicationServerPort";
			public const string ApplicationServerSecurePort = "ApplicationServerSecurePort";

			//MISC
			public const string ExcelTemplateFilePath = "BridaNia.HubEdition.ExcelTemplateFilePath";
			public const string WapMsisdnHeader = "BridaNia.HubEdition.WapMsisdnHeader";
			public const string BulkSmsMaxDestinations = "BridaNia.HubEdition.BulkSmsMaxDestinations";

			//Cache
			public const string Cache_ControlPath = "Cache.ControlPath";

			//SECURITY
			public const string InternalNetwork_IPAdresses = "BridaNia.HubEdition.InternalNetwork.IPAdresses";

			//DB
			public const string DBKind = "BridaNia.HubEdition.DBKind";
			public const string DBSchema = "BridaNia.HubEdition.DBSchema";
			public const string QueryTimeout="BridaNia.HubEdition.QueryTimeout";
			public const string Db_RuntimeLogin = "Db.RuntimeLogin";
			public const string Db_TablespaceIndex = "Db.TablespaceIndex";
			public const string SQLDBAdminConnectionString = "BridaNia.HubEdition.SQLDBAdminConnectionString";
			public const string SQLDBConnectionString="BridaNia.HubEdition.SQLDBConnectionString";
			public const string SQLDBLogConnectionString = "BridaNia.HubEdition.SQLDBLogConnectionString";
			public const string SQLSessionDBConnectionString="BridaNia.HubEdition.SQLSessionDBConnectionString";
			
			public const string DefaultErrorPage = "BridaNia.HubEdition.DefaultErrorPage";

			//Version control
			public const string OSVersion = "OSVersion";
			public const string InstallerId = "InstallerId";

			public const string Service_WaitForDebugger = "Service.WaitForDebugger";
			public const string UnifiedEspaceKey="BridaNia.HubEdition.UnifiedEspaceKey";
			//Dot Net specific
			public const string DotNet_SkipLateLoadBin = "SkipLateLoadBin";
			public const string DotNet_QueuesAvailable = "BridaNia.HubEdition.QueuesAvailable";

			// Internet Information Server
			public const string IIS_ApplicationPool = "IIS.ApplicationPool";

			// Java specific
			public const string Java_PropertiesDir="BridaNia.HubEdition.PropertiesDir";

			// JBoss specific
			public const string JBoss_InstallDir="JBoss.InstallDir";
			
			//
			// OSHEComp.exe compiler
			//
			public const string Compiler_ConfigFile = "OSHEComp.exe.config";

			// Unicode database support
			public const string Compiler_DatabaseUnicodeSupport = "Compiler.DatabaseUnicodeSupport";

			// Image Processing: ImageMagick
			public const string Compiler_ImageMagick = "Compiler.ImageMagick";

			// Target Code Generation
			public const string Compiler_targetOutput = "Compiler.targetOutput";

			// Advanced O7 Compiler options
			public const string Compiler_Optimize = "Compiler.Optimize";
			public const string Compiler_AlternateExcelToRecordListConnString="Compiler.AlternateExcelToRecordListConnString";
			public const string Compiler_dontCatchExceptions="Compiler.dontCatchExceptions";
			public const string Compiler_compressViewState = "Compiler.compressViewState";
			public const string Compiler_genCompLogFile="Compiler.genCompLogFile";
			public const string Compiler_genQueriesCoverageCode="Compiler.genQueriesCoverageCode";
			public const string Compiler_SigDbgFilesPath = "Compiler.SigDbgFilesPath";
			public const string Compiler_WSDLCheckTimeout="Compiler.WSDLCheckTimeout";
			public const string Compiler_TestGraphAlgorithm = "Compiler.TestGraphAlgorithm";
			public const string Compiler_SharpTranslatorExe="Compiler.SharpTranslatorExe";
			public const string Compiler_GraphLinearizationSrcPath = "Compiler.GraphLinearizationSrcPath";
			public const string Compiler_DefaultPhysicalTableName="Compiler.DefaultPhysicalTableName";
			public const string Compiler_RelativeFullCompilationPath="Compiler.RelativeFullCompilationPath";
			public const string Compiler_DontAnalyseComplexity="Compiler.dontAnalyseComplexity";

			public const string Compiler_UnitTestPath = "Compiler.UnitTestPath";
	
			
			//
			// CompilerService.exe compiler
			//
			public const string CompilerService_ConfigFile = "CompilerService.exe.config";
			public const string CompilerService_Compiler = "CompilerService.omlCompiler";
			public const string CompilerService_CompilerTimeOut = "CompilerService.CompilerTimeOut";
			public const string CompilerService_RuntimePlatform = "CompilerService.RunTimePlatform";
			public const string CompilerService_HostName = "CompilerService.HostName";
			public const string CompilerService_Port = "CompilerService.Port";
			public const string CompilerService_PublicationPath = "CompilerService.PublicationPath";
			public const string CompilerService_Uri = "CompilerService.Uri";
			public const string CompilerService_WebWidgets = "CompilerService.WebWidgets";
			
			//CompilerService.DotNetCompilerService
			public const string DotNetCompilerService_Compressor = "CompilerService.Compressor";
			public const string DotNetCompilerService_GotDotNetApplicationBlocksData = "CompilerService.GotDotNetApplicationBlocksData";
			public const string DotNetCompilerService_SMS = "CompilerService.SMS";
			public const string DotNetCompilerService_MobileAdapters = "CompilerService.MobileAdapters";
			public const string DotNetCompilerService_MobileWidgets = "CompilerService.MobileWidgets";
			public const string DotNetCompilerService_MobileWidgetsAdapters = "CompilerService.MobileWidgetsAdapters";

			//CompilerService.JavaCompilerService
			public const string JavaCompilerService_AntLocation = "CompilerService.AntLocation";
			public const string JavaCompilerService_maxMemory = "CompilerService.maxMemory";
			public const string JavaCompilerService_Stubs = "CompilerService.CompilerServiceStubs";
			public const string JavaCompilerService_UseJikes = "CompilerService.UseJikes";

			//
			// DeployService.exe compiler
			//
			public const string DeployService_ConfigFile = "DeployService.exe.config";
			public const string DeployService_DumpInitErrors = "DeployService.DumpInitErrors";
			public const string DeployService_Hostname = "DeployService.Hostname";
			public const string DeployService_PingSleep = "DeployService.PingSleep";
			public const string DeployService_Port = "DeployService.Port";
			public const string DeployService_Uri = "DeployService.Uri";
			//DeployService.DotNetDeployService
			public const string DotNetDeployService_RunningDir = "IIS.RootDir";
			public const string DotNetDeployService_TestDir = "IIS.TestDir";


			//
			// Log properties
			//
			public const string Log_Asynchronous = "BridaNia.HubEdition.Log.Asynchronous";
			public const string Log_QueuePath = "BridaNia.HubEdition.Log.QueuePath";
	
			//
			// LogServer service
			//
			public const string LogServer_ConfigFile = "LogServer.exe.config";
			#region LogServer.Service
			public const string LogServer_Service_Port = "LogServer.Service.Port";
			public const string LogServer_Service_Uri = "LogServer.Service.Uri";
			#endregion
			#region LogServer.Db
			public const string LogServer_Db_CycleSize = "LogServer.Db.CycleSize";
			public const string LogServer_Db_RecoveryPeriod = "LogServer.Db.RecoveryPeriod";
			public const string LogServer_Db_WindowSize = "LogServer.Db.WindowSize";
			#endregion
			#region LogServer.MQ
			public const string LogServer_MQ_Path = "LogServer.MQ.Path";
			#endregion

			

			//
			// Scheduler Service
			//
			public const string Scheduler_ConfigFile = "Scheduler.exe.config";
			public const string Scheduler_Port = "Scheduler.Port";
			public const string Scheduler_Uri = "Scheduler.Uri";
			public const string Scheduler_SemaphoreCount = "Scheduler.SemaphoreCount";

			
			//
			// SMS Connector Service
			//
			public const string SMSConnector_ConfigFile = "SMSConnector.exe.config";
			#region SMSConnector.Inbound
			public const string SMSConnector_InboundFailedQueue = "SMSConnector.InboundFailedQueue";
			public const string SMSConnector_InboundQueue = "BridaNia.HubEdition.SMSConnector.InboundQueue";
			public const string SMSConnector_InboundThreads = "SMSConnector.InboundThreads";
			#endregion
			#region SMSConnector.Outbound
			public const string SMSConnector_OutboundFailedQueue = "SMSConnector.OutboundFailedQueue";
			public const string SMSConnector_OutboundQueue = "BridaNia.HubEdition.SMSConnector.OutboundQueue";
			public const string SMSConnector_OutboundThreads = "SMSConnector.OutboundThreads";
			#endregion
			#region BridaNia.HubEdition.SMSConnector
			public const string SMSConnector_Port = "BridaNia.HubEdition.SMSConnector.Port";
			public const string SMSConnector_TriesBeforeQuiting = "SMSConnector.TriesBeforeQuiting";
			public const string SMSConnector_Uri = "BridaNia.HubEdition.SMSConnector.Uri";
			#endregion

			//
			// SMS Gateway Adaptor
			//
			public const string SMSGatewayAdapter_Frontend_IPAddress = "SMSGatewayAdapter.Frontend.IPAddress";
			public const string SMSGatewayAdapter_Host = "SMSGatewayAdapter.Host";
			public const string SMSGatewayAdapter_Password = "SMSGatewayAdapter.Password";
			public const string SMSGatewayAdapter_Port = "SMSGatewayAdapter.Port";
			public const string SMSGatewayAdapter_UnifiedPrefix = "SMSGatewayAdapter.UnifiedPrefix";
			public const string SMSGatewayAdapter_Username = "SMSGatewayAdapter.Username";

			//
			// Kannel properties
			//
			public const string Kannel_Port = "BridaNia.HubEdition.Kannel.Port";
			public const string Kannel_Password = "BridaNia.HubEdition.Kannel.Password";
			public const string Kannel_Username = "BridaNia.HubEdition.Kannel.Username";
			public const string Kannel_UnifiedPrefix = "BridaNia.HubEdition.Kannel.UnifiedPrefix";
			public const string Kannel_Host = "BridaNia.HubEdition.Kannel.Host";
			public const string Kannel_StatusPassword = "BridaNia.HubEdition.Kannel.StatusPassword";
			public const string Kannel_StatusPort = "BridaNia.HubEdition.Kannel.StatusPort";


			//
			// NssOMLProcessor unit tests
			//
			public const string NssOMLProcessor_UnitTestPath = "BridaNia.NssOMLProcessor.UnitTestPath";


			//
			// UpdateDeviceDb unit tests
			//
			public const string UpdateDeviceDb_UnitTestPath = "updatedevicedb.UnitTestPath";

			/// <summary>
			/// Example: instance "Prod" and setting "BridaNia.HubEdition.DBKind" give
			/// "BridaNia.HubEdition.DBKind (Prod)".
			/// </summary>
			public static string GetFullGlobalKey(string instanceName, string settingName) {
				return settingName + " (" + instanceName + ")";
			}
		}

		/// <summary>
		/// Keys read from appSettings as "key (instance)" instead of through AppInfo.GetParameter.
		/// SetPersistent refuses to write these keys.
		/// </summary>
		private static readonly string[] globalSettings = {
			"BridaNia.HubEdition.SQLDBConnectionString",
			"BridaNia.HubEdition.SQLSessionDBConnectionString",
			"BridaNia.HubEdition.DBSchema",
			"BridaNia.HubEdition.DBKind",
			"BridaNia.HubEdition.QueryTimeout",
			"BridaNia.HubEdition.SQLDBAdminConnectionString",
			"BridaNia.HubEdition.SQLDBLogConnectionString",
			"BridaNia.HubEdition.Kannel.UnifiedPrefix",
			"BridaNia.HubEdition.SMSConnector.InboundQueue",
			"BridaNia.HubEdition.SMSConnector.OutboundQueue"};

		/// <summary>
		/// Listed only for callers through SharedSettings and isSharedSetting; Get treats these
		/// keys like any other.
		/// </summary>
		private static readonly string[] sharedSettings =
			{
				"Installation.InstanceName"
			};

		/// <summary>
		/// Values for these keys are stored as Base64 ciphertext. Get decrypts them and
		/// SetPersistent encrypts them. The connection strings here are also global, so they are
		/// decrypted after being read from appSettings.
		/// </summary>
		private static readonly string[] encryptedSettings =
			{
				"SMSGatewayAdapter.Password",
				"BridaNia.HubEdition.Kannel.Password",
				"BridaNia.HubEdition.Kannel.StatusPassword",
				"BridaNia.HubEdition.SQLDBConnectionString",
				"BridaNia.HubEdition.SQLDBAdminConnectionString",
				"BridaNia.HubEdition.SQLDBLogConnectionString",
				"BridaNia.HubEdition.SQLSessionDBConnectionString"
			};

		/// <summary>
		/// Returns the array itself, not a copy, so a caller that changes an element also changes
		/// what isGlobalSetting matches.
		/// </summary>
		public static string[] GlobalSettings{
			get{
				return globalSettings;
			}
		}

		public static string[] SharedSettings{
			get{
				return sharedSettings;
			}
		}
		
		/// <summary>
		/// Linear scan using culture-aware, case-sensitive CompareTo. A null key never matches,
		/// because CompareTo(null) returns 1.
		/// </summary>
		public static bool isEncryptedSetting(string key){
			foreach(string s in encryptedSettings)
				if(s.CompareTo(key) == 0)
					return true;
			return false;
		}
		public static bool isGlobalSetting(string key){
			foreach(string s in globalSettings)
				if(s.CompareTo(key) == 0)
					return true;
			return false;
		}

		public static bool isSharedSetting(string key){
			foreach(string s in sharedSettings)
				if(s.CompareTo(key) == 0)
					return true;
			return false;
		}

		/// <summary>
		/// Maps a setting name to its value, already decrypted but not yet trimmed. A null value
		/// stored here reads back the same as a missing entry, so unset settings are looked up
		/// again on every Get.
		/// </summary>
		private static Hashtable settingsCache = new Hashtable();

		#region MyRegion
		
		private static string key = string.Empty;
		/// <summary>
		/// Permutation of 0..255 built by the Key setter from the key bytes. Encryption only ever
		/// works on a clone of it.
		/// </summary>
		private static int[] box=new int[256];
		private const string privateKey="<ENCRYPTION_KEY>";
		#endregion


		/// <summary>
		/// Returns the repository connection string hash
		/// </summary>
		/// <returns></returns>
		public static byte[] GetHashConString() 
		{
			// A missing setting makes Length throw a NullReferenceException, so the connection
			// string must be configured before this is called.
			string hashingString = Get("BridaNia.HubEdition.SQLDBConnectionString");
			System.Text.Encoder encoder = System.Text.Encoding.Unicode.GetEncoder();
			// UTF-16 little-endian uses two bytes per char, so "ab" becomes 4 bytes. The result is
			// always the 16-byte MD5 digest of those bytes.
			byte[] theBytes = new byte[hashingString.Length * 2];
			encoder.GetBytes(hashingString.ToCharArray(), 0, hashingString.Length, theBytes, 0, true);

			System.Security.Cryptography.MD5 md5provider = new System.Security.Cryptography.MD5CryptoServiceProvider();
			byte[] bTemp = md5provider.ComputeHash(theBytes);

			return bTemp;
		}

		/// <summary>
		/// Overrides the cached value for this process only. Nothing is written to the database and
		/// nothing is encrypted, and Get returns the value trimmed.
		/// </summary>
		public static void Set(string key, string value){
			lock (settingsCache) settingsCache[key] = value;
		}
		/// <summary>
		/// Does not update settingsCache, so a value that Get has already cached in this process is
		/// what Get keeps returning afterwards.
		/// </summary>
		public static void SetPersistent(string key, string value){
			if(isGlobalSetting(key))
				throw new System.Exception("Cannot persistently set a global setting. Please use the Hub Server Configuration Tool to accomplish such task.");
			// The stored form of an encrypted key is Base64 ciphertext, so a later Get in a fresh
			// cache decrypts it back.
			if(isEncryptedSetting(key))
				value = EncryptString(value);
			IDbTransaction privTran = null;
			try{
				privTran = DBTransactionManager.Current.GetPrivateTransaction();
				// Tries an update first and creates the parameter row only when UpdateParameter
				// reports that nothing was updated.
				if(!DBRuntimePlatform.UpdateParameter(privTran, key, value))
					DBRuntimePlatform.CreateParameter(privTran, key, value);
			}finally{
				// The commit sits in finally, so it also runs when UpdateParameter or
				// CreateParameter throws. The exception still propagates after the commit.
				if(privTran!=null)
					DBTransactionManager.Current.CommitTransaction(privTran);
			}
		}

		public static bool GetBool(string key){
			return bool.Parse(Get(key));
		}

		/// <summary>
		/// A missing value and a value that is not "true" or "false" (ignoring case) both yield
		/// nullValue. This differs from GetBool(key), which throws in both cases.
		/// </summary>
		public static bool GetBool(string key,bool nullValue){
			string s = Get(key);
			if(s==null)
				return nullValue;
	
			try{
				return bool.Parse(s);
			}catch(System.FormatException){return nullValue;}
		}
		
		public static int GetInt(string key){
			return int.Parse(Get(key));
		}

		public static int GetInt(string key, int nullValue){
			string theVal = Get(key);
			if(theVal==null)
				return nullValue;

			// Unlike GetBool, only a missing value falls back to nullValue. A present but
			// non-numeric value such as "abc" throws FormatException.
			return int.Parse(theVal);
		}

		/// <summary>
		/// Only null is replaced. A setting that is empty or all whitespace comes back as "",
		/// because Get trims it.
		/// </summary>
		public static string Get(string key, string nullValue){
			string s = Get(key);
			if (s == null) {
				return nullValue;
			}
			return s;
		}

		#region EncryptionRegion
        /// <summary>
		/// Key/password
		/// </summary>
		private static string Key
		{
			get
			{
				return key;
			}
			// One thread at a time: a call that meets a rebuild in progress waits for it.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				// Skipping the rebuild when the key is unchanged lets repeated calls with the same
				// key reuse the existing box.
				if (key==value) return;
				key = value;

				// calc box
				int n1,n2;
				// The caller guarantees a non-empty key. With zero bytes, n1 % keylen would divide
				// by zero.
				byte[] bytekey=System.Text.Encoding.UTF8.GetBytes(key);
				int keylen=bytekey.Length;
				// Key schedule: start from the identity permutation, then swap entries driven by
				// the cycling key bytes. With a 3-byte key, byte indexes 0,1,2,0,1,2,… feed the
				// 256 steps.
				for(n1=0;n1<=255;n1++) box[n1]=n1;
				n2=0;
				for(n1=0;n1<=255;n1++){
					n2=(n2+box[n1]+bytekey[n1%keylen])%256;
					int a=box[n1];
					box[n1]=box[n2];
					box[n2]=a;
				}
			}
		}

		public static string EncryptString(string text){
			return EncryptString(text,privateKey);
		}
		public static string DecryptString(string text){
			return DecryptString(text,privateKey);
		}
		/// <summary>
		/// Output is Base64 of the XORed UTF-8 bytes. The ciphertext has the same byte count as the
		/// input, so 5 UTF-8 bytes become an 8-character string.
		/// </summary>
		private static string EncryptString(string text,string key){
			// An unset value stays unset.
			if (text == null) return null;
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
			EncryptByte(bytes,key);
			return Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// A null text, text that is not Base64, or bytes that are not valid UTF-8 all land in the
		/// catch.
		/// </summary>
		private static string DecryptString(string text,string key){
			try{
				byte[] bytes = Convert.FromBase64String(text);
				DecryptByte(bytes,key);
				return System.Text.Encoding.UTF8.GetString(bytes);
			}catch{
				return text;
			}
		}


		/// <summary>
		/// Encrypts the array in place. An empty or null key leaves the last computed box in use.
		/// </summary>
		private static void EncryptByte(byte[] bytes, string key){
			// calc key (as never used static constructors on ASP.net ...)
			if (key!=null && key.Length>0) Key=key;

			int x1;
			int x2;
			int y1;
			// Each call works on a copy, so every string starts from the same permutation. This is
			// what lets the same routine decrypt, and it keeps concurrent calls from disturbing
			// box.
			int[] tempbox = (int[])box.Clone();
			x1 = 0;
			x2 = 0;
			for (y1=0;y1<bytes.Length;y1++){
				x1=(x1+1)%256;
				x2=(x2+tempbox[x1])%256;
				int a=tempbox[x1];tempbox[x1]=tempbox[x2];tempbox[x2] = a;
				// XORs each byte with the next keystream value. Applying the same keystream a
				// second time restores the original byte.
				bytes[y1] = (byte) (bytes[y1] ^ (tempbox[(tempbox[x1] + tempbox[x2])%256]));
			}
		}

		/// <summary>
		/// Because the cipher is a plain XOR with a keystream that depends only on the key,
		/// decryption is the same operation as encryption.
		/// </summary>
		private static void DecryptByte(byte[] bytes, string key){
			EncryptByte(bytes,key);
		}
		#endregion

		/// <summary>
		/// For encrypted keys this returns the Base64 ciphertext form, obtained by re-encrypting
		/// the decrypted value that Get returns. Other keys are returned as Get returns them.
		/// </summary>
		public static string GetPlain(string key){
			if(isEncryptedSetting(key))
				return EncryptString(Get(key));
			else
				return Get(key);
		}

		///Get a setting, reading it once and caching it; null if the setting is not set
		public static string Get(string key){
			// A cache hit returns without consulting any source, so values placed by Set take
			// priority over the configuration and the database.
			string retVal = (string)settingsCache[key];
			if(retVal != null)//value already read
				return retVal.Trim();
			else{//value needs to be read
				// Global keys come from the configuration file, and all other keys come from the
				// application's parameters through AppInfo.
				if(isGlobalSetting(key))
					retVal = GetGlobalSetting(key);
				else
					retVal = AppInfo.GetParameter(key);

				// A value that fails to decode as Base64 is cached as it was read, because
				// DecryptString returns its input on failure.
				if(isEncryptedSetting(key))
					retVal = DecryptString(retVal);


				// The cache keeps the untrimmed value, and trimming happens on every return. The
				// lock serialises writers, while reads above go unlocked.
				lock (settingsCache) settingsCache[key] = retVal;
				if (retVal != null) {
					return retVal.Trim();
				}
				return retVal;
			}
		}

		/// <summary>
		/// With instance name "Prod" and key "BridaNia.HubEdition.DBKind", this looks up
		/// "BridaNia.HubEdition.DBKind (Prod)". If the instance name is missing, the key becomes
		/// "BridaNia.HubEdition.DBKind ()".
		/// </summary>
		private static string GetGlobalSetting(string key) {
			string value = null;
			if ((null != AlternateConfigFile) && (string.Empty != AlternateConfigFile))
			{
                try
				{
					XmlDocument doc = new XmlDocument();
					// With no resolver, loading the alternate file does not fetch external DTDs or
					// entities that the file references.
					doc.XmlResolver = null;
					doc.Load(AlternateConfigFile);
					// Any failure is swallowed here, including a missing file, a missing
					// InstanceName node (which makes .Value throw) or malformed XML. Control then
					// falls through to the default lookup below.
					value = ConfigurationManager.AppSettings[Configs.GetFullGlobalKey(doc.SelectSingleNode("//configuration/appSettings/add[@key='Installation.InstanceName']/@value").Value, key)];
				}catch{};				
			}

			// Runs both when there is no alternate file and when the alternate lookup failed or
			// found nothing under its instance name.
			if (value == null)
				value = ConfigurationManager.AppSettings[Configs.GetFullGlobalKey( ConfigurationManager.AppSettings["Installation.InstanceName"] , key)];
			return value;

		}
	}
}
