using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using BridaNia.HubEdition.SMS;
using BridaNia.HubEdition.RuntimePlatform.Log;
using NUnit.Framework;
using static BridaNia.HubEdition.RuntimePlatform.Tests.DbLogTests;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>SMS in a request to Example (FakeRequest): the gateway's inbound message, the SMS
	/// log, the tenant's keyword patterns (its phone numbers: DbTenantSessionTests).</summary>
	[TestFixture]
	public class SmsTests
	{
		const string Gateway = "msisdn=351911000001&la=4455&message=Hello+world&binarymessage=48656C6C6F&udh=050003&messageid=gw-1&priority=1&encoding=UCS2&connection=conn1&operatorcode=26801&sent=2024-04-20+12:00:00&custom1=c1&custom2=c2&custom3=c3";

		HeContext ctx;

		[SetUp] public void Begin() { ctx = FakeRequest.Begin(); }
		[TearDown] public void End() { FakeRequest.End(); }

		static HttpContext Request(string query)
		{
			return new HttpContext(new HttpRequest("", "http://localhost/Example/Inbound.aspx", query), new HttpResponse(new StringWriter()));
		}

		static string Details(HeContext sms)
		{
			string msisdn, la, text, binary, udh, id, encoding, connection, op, c1, c2, c3; int priority; DateTime sent;
			GenericExtendedActions.InboundSmsGetDetails(sms, out msisdn, out la, out text, out binary, out udh, out id, out priority, out encoding, out connection, out op, out sent, out c1, out c2, out c3);
			return string.Join("|", msisdn, la, text, binary, udh, id, priority, encoding, connection, op, sent.ToString("yyyy-MM-dd HH:mm:ss"), c1, c2, c3);
		}

		[Test]
		public void GatewayRequestGivesTheApplicationItsMessage()
		{
			Assert.AreEqual("351911000001|4455|Hello world|48656C6C6F|050003|gw-1|1|UCS2|conn1|26801|2024-04-20 12:00:00|c1|c2|c3", Details(new HeContext(Request(Gateway))));
			// FakeRequest's own request is an ordinary one.
			Assert.IsNull(ctx.MOMsg);
			Assert.AreEqual("Runtime is not processing an inbound SMS", Assert.Throws<Exception>(() => Details(ctx)).Message);
		}

		/// <summary>msisdn or la makes it a gateway request; names in any case; a missing text is "",
		/// an unreadable priority Normal, an encoding a name or number of SmsEncoding or GSM0338.</summary>
		[TestCase("message=hi", null)]
		[TestCase("LA=4455", "|4455|||||0|GSM0338||||||")]
		[TestCase("MsIsDn=1&priority=high&encoding=binary", "1||||||0|Binary||||||")]
		[TestCase("msisdn=1&priority=3&encoding=2", "1||||||3|UCS2||||||")]
		[TestCase("msisdn=1&encoding=7", "1||||||0|GSM0338||||||")]
		public void RequestParametersMakeTheMessage(string query, string details)
		{
			HeContext sms = new HeContext(Request(query));
			if (details == null) { Assert.IsNull(sms.MOMsg); return; }
			string got = Details(sms);
			string[] fields = got.Split('|');
			Assert.That(DateTime.ParseExact(fields[10], "yyyy-MM-dd HH:mm:ss", null), Is.EqualTo(DateTime.Now).Within(TimeSpan.FromMinutes(1)), "sent");
			fields[10] = "";
			Assert.AreEqual(details, string.Join("|", fields));
		}

		/// <summary>What the running server does with a gateway request: the licence server refuses,
		/// and logging that error builds the request's HeContext, message included. Needs the
		/// CompilerService stand-in of scripts/start.sh; runs on a thread without NUnit's call
		/// context, which would travel with the remoting call.</summary>
		[Test]
		public void UnlicensedServerBuildsTheMessageBeforeItsError()
		{
			HttpContext gateway = Request(Gateway);
			gateway.Items["osCurrentTenantName"] = "Example";
			Exception error = null;
			Thread request = new Thread(() => {
				HttpContext.Current = gateway;
				try { new AppInfo("Example", true); } catch (Exception e) { error = e; }
				DBTransactionManager.EndRequest(false);
			});
			using (ExecutionContext.SuppressFlow()) request.Start();
			request.Join();
			AppInfo.SetAppInfo(ctx.Context, ctx.AppInfo);
			Assert.IsInstanceOf<HEMessageException>(error);
			StringAssert.StartsWith("No valid license", error.Message);
			Assert.AreEqual("351911000001", ((HeContext) gateway.Items["osContext"]).MOMsg.MSISDN);
		}

		/// <summary>An MT to two numbers: a row each with the sender's ids from the message; the
		/// gateway's MO with its own fields.</summary>
		[Test]
		public void MessagesAreLoggedWithTheirFields()
		{
			string k = Key();
			MobileTerminatedMessage mt = new MobileTerminatedMessage { eSpaceId = 2, TenantId = 2, UserId = 1, TenantPath = "Example", ScreenName = "Reply",
				CustomId = 7, OriginalMessageId = "gw-1", BillingDescription = "Premium reply", BillingCode = "B" + new string('1', 24), OperatorCode = "26801",
				MSISDN = "351911000001 351911000002", LargeAccount = "4455", Message = k, MessageId = "mt-1", Connection = "conn1", Custom1 = "c1" };
			SmsLog.Write(mt, "err-1", 3);
			Assert.AreEqual("351911000001 351911000002", Scalar("select group_concat(Msisdn order by Msisdn separator ' ') from oslog_Sms where Message=@p0", k));
			Assert.AreEqual(2, Count("select count(*) from oslog_Sms where Message=@p0 and \"TYPE\"='MT' and Espace_Id=2 and Tenant_Id=2 and User_Id=1 and Tenant_Path='Example' and Screen_Name='Reply' and DLR_Status=3 and Error_Id='err-1'"
				+ " and Custom_Id=7 and Original_Message_Id='gw-1' and Billing_Description='Premium reply' and Billing_Code=@p1 and Operator_Code='26801' and Large_Account='4455' and Message_Id='mt-1' and Connection='conn1' and Custom_1='c1'", k, "B" + new string('1', 19)));

			MobileOriginatedMessage mo = new HeContext(Request(Gateway.Replace("Hello+world", k))).MOMsg;
			SmsLog.Write(DateTime.Now, 2, 2, 0, "Example", "Inbound", 0, "", mo);
			Assert.AreEqual("MO|351911000001|4455|gw-1|conn1|26801|c1c2c3|0", Scalar("select \"TYPE\"||'|'||Msisdn||'|'||Large_Account||'|'||Message_Id||'|'||Connection||'|'||Operator_Code||'|'||Custom_1||Custom_2||Custom_3||'|'||Custom_Id from oslog_Sms where Message=@p0 and \"TYPE\"='MO'", k));
		}

		static void SiteProperty(string name, string type, string value)
		{
			Scalar("insert into ossys_Site_Property_Definition (Espace_Id, SS_Key, Name, Data_Type, Default_Value) values (2, @p0, @p0, @p1, ' ')", name, type);
			Scalar("insert into ossys_Site_Property (Site_Property_Definition_Id, Tenant_Id, Property_Value) select Id, 2, @p1 from ossys_Site_Property_Definition where SS_Key=@p0", name, value);
		}

		/// <summary>Placeholders name the tenant's site properties in any case; each value becomes
		/// a group, and a fixup counts the groups inside it.</summary>
		[Test]
		public void KeywordPatternTakesTheTenantsSiteProperties()
		{
			string keyword = "Kw" + Key(), code = "Code" + Key();
			SiteProperty(keyword, "rtText", "hel+o|h(i|ey)");
			SiteProperty(code, "rtInteger", "42");
			SmsPatternInfo info = new SmsPatternInfo();
			info.RawPattern = "<" + keyword.ToUpper() + "> (\\d+) <" + code + "> <TenantName>";
			info.Pattern = TenantSmsPatternUtils.Resolver.Resolve(info.RawPattern, info);
			Assert.AreEqual("(hel+o|h(i|ey)) (\\d+) (42) (Example)", info.Pattern);
			CollectionAssert.AreEqual(new[] { 1, 0, 0 }, info.Fixups);
			Assert.AreEqual("12", Regex.Match("hello 12 42 Example", info.Pattern).Groups[3].Value);

			// Reserved words stay when asked; otherwise they are looked up like any other.
			info.ResetFixupTable();
			Assert.AreEqual("(hel+o|h(i|ey)) <word> <Number> <sentence>", TenantSmsPatternUtils.Resolver.Resolve("<" + keyword + "> <word> <Number> <sentence>", info, true));
			CollectionAssert.AreEqual(new[] { 1 }, info.Fixups);
			Assert.AreEqual("() ()", TenantSmsPatternUtils.Resolver.Resolve("<word> <sentence>", info, false));
		}
	}
}
