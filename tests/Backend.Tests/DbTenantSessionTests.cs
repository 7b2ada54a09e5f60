/*
 * Tests on the eSpace and tenant that DbFixture gives each test: how references between eSpaces
 * are followed, SMS entry phone numbers, end-user counting, the session bag written to
 * ASPStateTempSessionsExtVars, and RunningInfo's registration of assemblies into debugger areas.
 * Extra eSpaces are named from tag, so Drop deletes them with the rest. Session tests play
 * successive requests by passing the BinaryFormatter bytes of SessionInfo from one Request call to
 * the next. Each call builds a new HttpContext and session container.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Web.SessionState;
using NUnit.Framework;
using Dbr = BridaNia.HubEdition.RuntimePlatform.DBRuntimePlatform;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	[TestFixture]
	public class DbTenantSessionTests : DbFixture
	{
		void Reference(string consumer, string producer, string kind)
		{
			Sql("INSERT INTO ossys_Espace_Reference (Consumer_Version_Id, Producer_SS_Key, Published_Prod_Version_Id, Kind) SELECT c.Version_Id, p.SS_Key, p.Version_Id, @p2 FROM ossys_Espace c, ossys_Espace p WHERE c.Name=@p0 AND p.Name=@p1", tag + consumer, tag + producer, kind);
		}

		/// <summary>Action and block references, followed on through producers; a cycle ends.</summary>
		[Test]
		public void ReferencedEspaces()
		{
			// Both out tenants land in t and are not used.
			int t, b = NewEspace(tag + "b", out t), c = NewEspace(tag + "c", out t);
			NewEspace(tag + "d", out t);
			// Own to b (Action), b to c (WebWidget) and c back to own (WapWidget) form a cycle,
			// and own to d is a Structure reference; only b and c are expected, so d is not
			// followed and the own eSpace is not listed when the cycle returns to it.
			Reference("", "b", "Action");
			Reference("b", "c", "WebWidget");
			Reference("c", "", "WapWidget");
			Reference("", "d", "Structure");
			CollectionAssert.AreEquivalent(new int[] { b, c }, RuntimePlatformUtils.GetActionAndBlockReferencesEspaceIds(espace));
		}

		string Entry(string name, int active)
		{
			// The virtual number ties the entry to the fixture's tenant and to a physical number
			// whose Is_Active comes from active; the tenant then resolves the entry's number by
			// its key.
			int entry = (int) Sql("INSERT INTO ossys_SMS_Entry (Espace_Id, SS_Key, Name) VALUES (@p0, @p1, @p2)", espace, tag + name, name);
			int phone = (int) Sql("INSERT INTO ossys_Physical_Number (Phone_Number, Is_Active) VALUES ('+351910000001', @p0)", active);
			Sql("INSERT INTO ossys_Virtual_Number (Smsentry_Id, Tenant_Id, Physical_Number_Id) VALUES (@p0, @p1, @p2)", entry, tenant, phone);
			return app.Tenant.GetPhoneNumber(tag + name);
		}

		[Test]
		public void PhoneNumber()
		{
			Assert.AreEqual("+351910000001", Entry("in", 1));
			Assert.IsNull(app.Tenant.PhoneConfigException);
		}

		/// <summary>An entry whose number is not active has none; PhoneConfigException names it.</summary>
		[Test]
		public void PhoneNumberMissing()
		{
			// With the only number inactive, the lookup gives null.
			Assert.IsNull(Entry("out", 0));
			StringAssert.Contains("entry out (eSpace " + tag, app.Tenant.PhoneConfigException.Message);
		}

		/// <summary>Users of active tenants count if active or unset; with no limit nothing is refused.</summary>
		[Test]
		public void EndUsers()
		{
			string user = "INSERT INTO ossys_User (Tenant_Id, Username, Is_Active) VALUES (@p0, @p1, @p2)";
			// User a is active, b inactive, and c has a null Is_Active.
			int on = (int) Sql(user, tenant, "a", 1), off = (int) Sql(user, tenant, "b", 0), unset = (int) Sql(user, tenant, "c", null);
			// User d belongs to an inactive tenant of the same eSpace and is not counted, so the
			// expected 2 are a and c.
			Sql(user, Sql("INSERT INTO ossys_Tenant (Espace_Id, Is_Active) VALUES (@p0, 0)", espace), "d", 1);
			IDbTransaction t = Tm.GetTransaction();
			try {
				Assert.AreEqual(2, Dbr.CountEspaceEndUsers(t, espace));
				// Only a reads as active; the null flag and a missing id (-1) both give false.
				Assert.AreEqual(new bool[] { true, false, false, false }, new bool[] { Dbr.IsUserActive(t, on),
					Dbr.IsUserActive(t, off), Dbr.IsUserActive(t, unset), Dbr.IsUserActive(t, -1) });
				// Every EndUserAction passes for the inactive user b without throwing, since the
				// fixture's AppInfo has no limits.
				foreach (EndUserAction action in Enum.GetValues(typeof(EndUserAction)))
					app.ValidateEndUserAction(t, action, off, true);
			} finally {
				Tm.ReleaseTransaction(t);
			}
		}

		/// <summary>A request of session "tag" on the last one's state, serialized at its end.</summary>
		byte[] Request(byte[] state, Action<SessionInfo> work)
		{
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
			// state == null marks a new session; the session id is tag, so Drop's delete by tag
			// prefix finds its rows.
			SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer(tag, new SessionStateItemCollection(),
				new HttpStaticObjectsCollection(), 20, state == null, HttpCookieMode.UseCookies, SessionStateMode.SQLServer, false));
			BinaryFormatter f = new BinaryFormatter();
			// The first request takes the SessionInfo of a new HeContext; later ones deserialize
			// the previous bytes, as a new request on stored state would.
			SessionInfo session = state == null ? new HeContext().Session : (SessionInfo) f.Deserialize(new MemoryStream(state));
			work(session);
			MemoryStream saved = new MemoryStream();
			// Serializing is the request's end; the tests read the bag row right after this
			// returns.
			f.Serialize(saved, session);
			return saved.ToArray();
		}

		object Bag(string column)
		{
			// The variable is the part of the key before the dot: "Mod.name" lives in the 'Mod'
			// row.
			return Sql("SELECT " + column + " FROM ASPStateTempSessionsExtVars WHERE SessionId=@p0 AND Variable='Mod'", tag);
		}

		[Test]
		public void SessionBag()
		{
			byte[] state = Request(null, s => s["Mod.name"] = "x");
			// COUNT(*) comes back as a long, hence 1L; a small bag is stored as bytes in
			// DataShort.
			Assert.AreEqual(new object[] { 1L, true }, new object[] { Bag("COUNT(*)"), Bag("DataShort") is byte[] });
			Request(state, s => Assert.AreEqual("x", s["Mod.name"]));
		}

		/// <summary>A big bag goes to DataLong; a bag written again updates its row; a module read
		/// in the request stays in the state, not loaded over from its row later.</summary>
		[Test]
		public void SessionBagRules()
		{
			// An 8000-byte value sends the bag to DataLong, leaving DataShort null.
			byte[] state = Request(null, s => s["Mod.big"] = new byte[8000]);
			Assert.AreEqual(new object[] { DBNull.Value, true }, new object[] { Bag("DataShort"), Bag("DataLong") is byte[] });
			state = Request(state, s => s["Mod.name"] = "y");
			// Writing the bag again keeps a single row.
			Assert.AreEqual(1L, Bag("COUNT(*)"));
			// Both values survive into the next request; name is then changed to z, which the last
			// request reads.
			state = Request(state, s => { Assert.AreEqual(new object[] { "y", 8000 }, new object[] { s["Mod.name"], ((byte[]) s["Mod.big"]).Length }); s["Mod.name"] = "z"; });
			Request(state, s => Assert.AreEqual("z", s["Mod.name"]));
		}

		/// <summary>
		/// Static because Registration's static members read them; Producer sets them before each
		/// test.
		/// </summary>
		static string consumer, producer;

		/// <summary>Plays the generated code's registration.</summary>
		public class Registration : RunningInfo
		{
			public static void RegisterInfo(IDbTransaction t)
			{
				// Reset comes first, then the consumer and producer assemblies, a dependency of
				// consumer on producer with signature s2, and Main as the default entry point.
				Reset(t);
				RegisterAssembly(t, consumer, "h1", true, "1.0", "s1");
				RegisterAssembly(t, producer, "h2", false, "1.0", "s2");
				RegisterAssemblyDependency(t, consumer, producer, "s2");
				RegisterEntryPoint(t, "Main", true);
			}

			/// <summary>The code of the area (public, or a PTA's) registers itself; gives the area. Its
			/// static constructor, run again here, would keep a PTA's user.</summary>
			public static object Register(string pta, string type)
			{
				HttpContext.Current.Items["osCurrentPTAName"] = pta;
				userId = 0;
				typeof(RunningInfo).TypeInitializer.Invoke(null, null);
				// A private transaction committed here lets the area query that follows see the
				// new rows.
				IDbTransaction t = Tm.GetPrivateTransaction();
				// null runs this class's RegisterInfo; any other name is used as given.
				InvokeRegister(t, type ?? typeof(Registration).AssemblyQualifiedName);
				Tm.CommitTransaction(t);
				// The public area has a null User_Id; a personal area belongs to user 1.
				return Sql("SELECT a.Id FROM ossys_Area a JOIN ossys_Espace e ON e.Id=a.Espace_Id WHERE e.Name=@p0 AND User_Id" + (pta == "" ? " IS NULL" : "=1"), consumer);
			}
		}

		[SetUp]
		public void Producer()
		{
			// NUnit runs DbFixture.Request before this, so tag is already set.
			int t;
			consumer = tag;
			NewEspace(producer = tag + "p", out t);
		}

		[Test]
		public void DebuggerRegistration()
		{
			// Expected: two assemblies in the area, the consumer's dependency signature s2, and
			// Main as the default entry point.
			object area = Registration.Register("", null);
			Assert.AreEqual(new object[] { 2L, "s2", "Main" }, new object[] { Sql("SELECT COUNT(*) FROM ossys_Assembly WHERE Area_Id=@p0", area),
				Sql("SELECT Signature_In_Use FROM ossys_Assembly_Dependency d JOIN ossys_Assembly a ON a.Id=d.Assembly_Id WHERE a.Area_Id=@p0 AND a.Espace_Id=@p1", area, espace),
				Sql("SELECT Name FROM ossys_Area_Entry_Point WHERE Area_Id=@p0 AND Is_Default=1", area) });
		}

		/// <summary>Public and personal areas are apart; a missing type is only logged.</summary>
		[Test]
		public void DebuggerAreas()
		{
			object pub = Registration.Register("", null), own = Registration.Register("admin", null);
			// Registering the same personal area again returns that area, and an unknown type
			// still returns the public area.
			Assert.AreEqual(own, Registration.Register("admin", null));
			Assert.AreEqual(pub, Registration.Register("", "No.Such.Type"));
			Assert.AreNotEqual(pub, own);
			// Four assemblies in all, two per area, so registering again adds no rows.
			Assert.AreEqual(4L, Sql("SELECT COUNT(*) FROM ossys_Assembly WHERE Area_Id IN (@p0, @p1)", pub, own));
		}
	}
}
