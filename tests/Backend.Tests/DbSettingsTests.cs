using System;
using System.Data;
using System.Data.OracleClient;
using System.Web;
using System.Xml;
using NUnit.Framework;

/// <summary>
/// Once for the whole run, before any test: the test host is no ASP.NET host, so it gets an
/// application path (Mono's Page and HttpRuntime.Cache need one). System.Web, once started, answers
/// ConfigurationManager.AppSettings from its web configuration, which holds none of App.config's
/// keys (and throws under a made-up HttpContext.Current): App.config's configuration goes back,
/// and every global setting is read now, outside any request; Settings keeps the values it read.
/// </summary>
[NUnit.Framework.SetUpFixture]
public class GlobalSettingsReadFirst
{
	[NUnit.Framework.OneTimeSetUp]
	public void ReadGlobalSettings()
	{
		AppDomain domain = AppDomain.CurrentDomain;
		domain.SetData(".appPath", domain.BaseDirectory);
		domain.SetData(".appVPath", "/");
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
		Type cm = Type.GetType("System.Configuration.ConfigurationManager, System.Configuration, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
		cm.GetMethod("ChangeConfigurationSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null,
			new[] { Activator.CreateInstance(cm.Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true) });
		foreach (string key in BridaNia.HubEdition.RuntimePlatform.Settings.GlobalSettings)
			BridaNia.HubEdition.RuntimePlatform.Settings.Get(key);
	}
}

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>
	/// Settings read from and written to the platform database (ossys_Parameter) of App.config's
	/// instance, and the global settings that come from appSettings instead.
	/// </summary>
	[TestFixture]
	public class DbSettingsTests
	{
		/// <summary>
		/// Every parameter these tests make starts with this (the runtime matches names in any
		/// case), and TearDown deletes them.
		/// </summary>
		private const string Prefix = "DbSettingsTests.";

		/// <summary>
		/// SQL on a connection of its own, outside the runtime's transaction manager: what the
		/// runtime wrote, as another session sees it.
		/// </summary>
		public static class Direct
		{
			/// <summary>A value of the test configuration's appSettings, read from the file itself.</summary>
			public static string AppSetting(string key)
			{
				XmlDocument config = new XmlDocument();
				config.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
				foreach (XmlElement add in config.SelectNodes("/configuration/appSettings/add")) {
					if (add.GetAttribute("key") == key)
						return add.GetAttribute("value");
				}
				return null;
			}

			public static string ConnectionString {
				get { return Direct.AppSetting(Settings.Configs.GetFullGlobalKey("Tests", Settings.Configs.SQLDBConnectionString)); }
			}

			/// <summary>Runs the SQL with parameters given as name, value, name, value...</summary>
			public static object Scalar(string sql, params object[] nameValues)
			{
				using (OracleConnection connection = new OracleConnection(ConnectionString)) {
					connection.Open();
					using (IDbCommand command = Command(connection, sql, nameValues)) {
						object value = command.ExecuteScalar();
						return value == DBNull.Value ? null : value;
					}
				}
			}

			public static int NonQuery(string sql, params object[] nameValues)
			{
				using (OracleConnection connection = new OracleConnection(ConnectionString)) {
					connection.Open();
					using (IDbCommand command = Command(connection, sql, nameValues)) {
						return command.ExecuteNonQuery();
					}
				}
			}

			public static int Count(string sql, params object[] nameValues)
			{
				return Convert.ToInt32(Scalar(sql, nameValues));
			}

			private static IDbCommand Command(IDbConnection connection, string sql, object[] nameValues)
			{
				IDbCommand command = connection.CreateCommand();
				command.CommandText = sql;
				for (int i = 0; i < nameValues.Length; i += 2) {
					IDbDataParameter param = command.CreateParameter();
					param.ParameterName = (string) nameValues[i];
					param.Value = nameValues[i + 1] ?? DBNull.Value;
					command.Parameters.Add(param);
				}
				return command;
			}
		}

		private static void InsertParameter(string name, string value)
		{
			Direct.NonQuery("INSERT INTO ossys_Parameter (Name, Val) VALUES (:n, :v)", ":n", name, ":v", value);
		}

		private static object StoredValue(string name)
		{
			return Direct.Scalar("SELECT Val FROM ossys_Parameter WHERE upper(Name) = upper(:n)", ":n", name);
		}

		private static int Rows(string name)
		{
			return Direct.Count("SELECT count(*) FROM ossys_Parameter WHERE upper(Name) = upper(:n)", ":n", name);
		}

		[SetUp]
		public void OutsideARequest()
		{
			HttpContext.Current = null;
		}

		[TearDown]
		public void DeleteTestParameters()
		{
			Direct.NonQuery("DELETE FROM ossys_Parameter WHERE upper(Name) LIKE :p", ":p", Prefix.ToUpper() + "%");
			// Settings keeps every value it read: forget the ones these tests made, and the global
			// ones they changed.
			foreach (string key in new string[] { "Int", "Bool", "Text", "Padded", "Unset", "NotANumber", "Persistent", "Case", "Cached" })
				Settings.Set(Prefix + key, null);
			Settings.Set("SMSGatewayAdapter.Password", null);
			Settings.Set(Settings.Configs.QueryTimeout, null);
			Direct.NonQuery("DELETE FROM ossys_Parameter WHERE Name IN (:a, :b)", ":a", "SMSGatewayAdapter.Password", ":b", Settings.Configs.QueryTimeout);
		}

		/// <summary>The parameters that SystemData.sql loads, read the way the runtime reads them.</summary>
		[Test]
		public void ShippedParametersComeFromTheDatabase()
		{
			Assert.AreEqual("9", Settings.Get(Settings.Configs.LogServer_Db_CycleSize));
			Assert.AreEqual(9, Settings.GetInt(Settings.Configs.LogServer_Db_CycleSize));
			Assert.IsFalse(Settings.GetBool(Settings.Configs.Log_Asynchronous));
			Assert.IsFalse(Settings.GetBool(Settings.Configs.Service_WaitForDebugger, true));
			Assert.AreEqual("127.0.0.1", Settings.Get(Settings.Configs.CompilerService_HostName));
			Assert.AreEqual(8050, Settings.GetInt(Settings.Configs.CompilerService_Port, 0));
		}

		[Test]
		public void GetGetIntGetBool()
		{
			InsertParameter(Prefix + "Int", "42");
			InsertParameter(Prefix + "Bool", "True");
			InsertParameter(Prefix + "Text", "some text");
			InsertParameter(Prefix + "Padded", "  7  ");

			Assert.AreEqual(42, Settings.GetInt(Prefix + "Int"));
			Assert.AreEqual(42, Settings.GetInt(Prefix + "Int", -1));
			Assert.IsTrue(Settings.GetBool(Prefix + "Bool"));
			Assert.IsTrue(Settings.GetBool(Prefix + "Bool", false));
			Assert.AreEqual("some text", Settings.Get(Prefix + "Text"));
			Assert.AreEqual("some text", Settings.Get(Prefix + "Text", "default"));
			// The name matches in any case; the value comes back trimmed.
			Assert.AreEqual("42", Settings.Get((Prefix + "Int").ToUpper()));
			Assert.AreEqual("7", Settings.Get(Prefix + "Padded"));
			Assert.AreEqual(7, Settings.GetInt(Prefix + "Padded"));
			// Not a boolean: GetBool with a default falls back to it.
			Assert.IsTrue(Settings.GetBool(Prefix + "Text", true));
			Assert.Throws<FormatException>(delegate { Settings.GetBool(Prefix + "Text"); });
		}

		[Test]
		public void UnsetParameters()
		{
			Assert.IsNull(Settings.Get(Prefix + "Unset"));
			Assert.AreEqual("default", Settings.Get(Prefix + "Unset", "default"));
			Assert.AreEqual(5, Settings.GetInt(Prefix + "Unset", 5));
			Assert.IsTrue(Settings.GetBool(Prefix + "Unset", true));
			Assert.Throws<ArgumentNullException>(delegate { Settings.GetInt(Prefix + "Unset"); });
			Assert.Throws<ArgumentNullException>(delegate { Settings.GetBool(Prefix + "Unset"); });

			// Unset values are not cached: a row added later is read.
			InsertParameter(Prefix + "Unset", "3");
			Assert.AreEqual(3, Settings.GetInt(Prefix + "Unset", 5));

			// A value that is not a number still throws with a default.
			InsertParameter(Prefix + "NotANumber", "x");
			Assert.Throws<FormatException>(delegate { Settings.GetInt(Prefix + "NotANumber", 5); });
		}

		/// <summary>A value once read is kept: later changes in the database are not seen.</summary>
		[Test]
		public void ReadValuesAreCached()
		{
			InsertParameter(Prefix + "Cached", "one");
			Assert.AreEqual("one", Settings.Get(Prefix + "Cached"));
			Direct.NonQuery("UPDATE ossys_Parameter SET Val = 'two' WHERE Name = :n", ":n", Prefix + "Cached");
			Assert.AreEqual("one", Settings.Get(Prefix + "Cached"));
			Settings.SetPersistent(Prefix + "Cached", "three");
			Assert.AreEqual("three", StoredValue(Prefix + "Cached"));
			Assert.AreEqual("one", Settings.Get(Prefix + "Cached"));
			// Set changes only the cache.
			Settings.Set(Prefix + "Cached", " four ");
			Assert.AreEqual("four", Settings.Get(Prefix + "Cached"));
			Assert.AreEqual("three", StoredValue(Prefix + "Cached"));
		}

		[Test]
		public void SetPersistentCreatesThenUpdates()
		{
			Settings.SetPersistent(Prefix + "Persistent", "first");
			Assert.AreEqual(1, Rows(Prefix + "Persistent"));
			Assert.AreEqual("first", StoredValue(Prefix + "Persistent"));

			// An existing row is updated, whatever the case of the name.
			Settings.SetPersistent((Prefix + "Persistent").ToUpper(), "second");
			Assert.AreEqual(1, Rows(Prefix + "Persistent"));
			Assert.AreEqual("second", StoredValue(Prefix + "Persistent"));
			Assert.AreEqual("second", Settings.Get(Prefix + "Persistent"));
		}

		/// <summary>Encrypted settings are stored encrypted and read back in plain text.</summary>
		[Test]
		public void SetPersistentEncryptsEncryptedSettings()
		{
			Settings.SetPersistent("SMSGatewayAdapter.Password", "s3cret");
			string stored = (string) StoredValue("SMSGatewayAdapter.Password");
			Assert.AreNotEqual("s3cret", stored);
			Assert.AreEqual(Settings.EncryptString("s3cret"), stored);
			Assert.AreEqual("s3cret", Settings.Get("SMSGatewayAdapter.Password"));
			Assert.AreEqual(stored, Settings.GetPlain("SMSGatewayAdapter.Password"));
			Assert.IsNull(Settings.GetPlain("BridaNia.HubEdition.Kannel.StatusPassword"), "not set");
		}

		/// <summary>Every global setting is refused before anything is written.</summary>
		[Test]
		public void SetPersistentRefusesGlobalSettings()
		{
			int before = Direct.Count("SELECT count(*) FROM ossys_Parameter");
			foreach (string key in Settings.GlobalSettings) {
				Exception e = Assert.Throws<Exception>(delegate { Settings.SetPersistent(key, "x"); }, key);
				StringAssert.StartsWith("Cannot persistently set a global setting.", e.Message);
			}
			Assert.AreEqual(before, Direct.Count("SELECT count(*) FROM ossys_Parameter"));
			Assert.AreEqual("Oracle", Settings.Get(Settings.Configs.DBKind));
		}

		/// <summary>
		/// Global settings come from appSettings as "&lt;key&gt; (&lt;instance&gt;)", never from the
		/// database: a parameter row of the same name is not read.
		/// </summary>
		[Test]
		public void GlobalSettingsComeFromAppSettings()
		{
			Assert.AreEqual("Tests", Direct.AppSetting(Settings.Configs.InstanceName));
			Assert.AreEqual("BridaNia.HubEdition.DBKind (Tests)", Settings.Configs.GetFullGlobalKey("Tests", Settings.Configs.DBKind));
			Assert.AreEqual(Direct.AppSetting("BridaNia.HubEdition.DBKind (Tests)"), Settings.Get(Settings.Configs.DBKind));
			Assert.AreEqual(DBKind.Oracle, DBTransactionManager.DatabaseKind);
			Assert.AreEqual(Direct.ConnectionString, Settings.Get(Settings.Configs.SQLDBConnectionString));
			Assert.AreEqual(Direct.AppSetting("BridaNia.HubEdition.SQLDBLogConnectionString (Tests)"),
				Settings.Get(Settings.Configs.SQLDBLogConnectionString));
			Assert.IsNull(Direct.AppSetting(Settings.Configs.DBKind));

			// QueryTimeout is global and not in App.config: a row in ossys_Parameter is not read.
			InsertParameter(Settings.Configs.QueryTimeout, "77");
			Settings.Set(Settings.Configs.QueryTimeout, null);
			Assert.IsNull(Settings.Get(Settings.Configs.QueryTimeout));
			Assert.AreEqual(30, DBTransactionManager.QueryTimeout);
		}

		[Test]
		public void AppInfoGetAndSetParameter()
		{
			string name = Prefix + "Case";
			Assert.IsNull(AppInfo.GetParameter(name));

			// Missing: created, and committed (another connection sees it).
			AppInfo.SetParameter(name, "one");
			Assert.AreEqual(1, Rows(name));
			Assert.AreEqual("one", StoredValue(name));
			Assert.AreEqual("one", AppInfo.GetParameter(name));
			Assert.AreEqual("one", AppInfo.GetParameter(name.ToLower()));

			// Present: updated, never cached.
			AppInfo.SetParameter(name.ToUpper(), "two");
			Assert.AreEqual(1, Rows(name));
			Assert.AreEqual("two", AppInfo.GetParameter(name));

			// A NULL value reads as null, so the next SetParameter creates a second row.
			AppInfo.SetParameter(name, null);
			Assert.IsNull(AppInfo.GetParameter(name));
			AppInfo.SetParameter(name, "three");
			Assert.AreEqual(2, Rows(name));
		}
	}
}
