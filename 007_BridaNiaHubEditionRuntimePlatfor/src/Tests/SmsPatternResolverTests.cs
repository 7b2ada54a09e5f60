/*
 * Tests SmsPatternResolver in two setups. With no handler, every token becomes "()". With a
 * handler that returns the lowercased name plus a per-pattern call counter, tokens become
 * "(name_n)", numbered left to right. A null pattern returns null in both setups.
 */
using System;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	[TestFixture]
	public class SmsPatternResolverTests
	{
		/// <summary>
		/// Inputs cover no tokens, one token and two tokens, placed at the start, middle and end,
		/// either adjacent or separated by text. Both result arrays line up with these by index.
		/// </summary>
		private string[] _patterns = new string[] {
			"",
			"help",
			"go go",
			"<TenantName>",
			"azul <TenantName>",
			"azul <TenantName> amarelo",
			"<TenantName>amarelo",
			"azul<TenantName>",
			"azul<TenantName>amarelo",
			"<TenantName>amarelo",
			
			"<TenantName> <Misc>",
			"azul <TenantName> <Misc>",
			"azul <TenantName> <Misc> amarelo",
			"<TenantName> <Misc> amarelo",
			"<TenantName><Misc>",
			"azul<TenantName><Misc>",
			"azul<TenantName><Misc>amarelo",
			"<TenantName><Misc>amarelo",
			"<TenantName>fuchsia<Misc>",
			"azul<TenantName>fuchsia<Misc>",
			"azul<TenantName>fuchsia<Misc>amarelo",
			"<TenantName>fuchsia<Misc>amarelo",
		};
		/// <summary>
		/// Expected output with no handler: each token becomes empty parentheses and the
		/// surrounding text is kept.
		/// </summary>
		private string[] _results_null = new string[] {
			"",
			"help",
			"go go",
			"()",
			"azul ()",
			"azul () amarelo",
			"()amarelo",
			"azul()",
			"azul()amarelo",
			"()amarelo",
			
			"() ()",
			"azul () ()",
			"azul () () amarelo",
			"() () amarelo",
			"()()",
			"azul()()",
			"azul()()amarelo",
			"()()amarelo",
			"()fuchsia()",
			"azul()fuchsia()",
			"azul()fuchsia()amarelo",
			"()fuchsia()amarelo",
		};
		/// <summary>
		/// Expected output with the counting handler. Names arrive lowercased, and the counter
		/// shows tokens resolve left to right: "&lt;TenantName&gt;&lt;Misc&gt;" gives
		/// "(tenantname_1)(misc_2)".
		/// </summary>
		private string[] _results_good = new string[] {
			"",
			"help",
			"go go",
			"(tenantname_1)",
			"azul (tenantname_1)",
			"azul (tenantname_1) amarelo",
			"(tenantname_1)amarelo",
			"azul(tenantname_1)",
			"azul(tenantname_1)amarelo",
			"(tenantname_1)amarelo",
			
			"(tenantname_1) (misc_2)",
			"azul (tenantname_1) (misc_2)",
			"azul (tenantname_1) (misc_2) amarelo",
			"(tenantname_1) (misc_2) amarelo",
			"(tenantname_1)(misc_2)",
			"azul(tenantname_1)(misc_2)",
			"azul(tenantname_1)(misc_2)amarelo",
			"(tenantname_1)(misc_2)amarelo",
			"(tenantname_1)fuchsia(misc_2)",
			"azul(tenantname_1)fuchsia(misc_2)",
			"azul(tenantname_1)fuchsia(misc_2)amarelo",
			"(tenantname_1)fuchsia(misc_2)amarelo",
		};
		/// <summary>
		/// Call counter for resolver_SitePropertyLookup. Each test resets it before every pattern,
		/// so numbering restarts at 1.
		/// </summary>
		private int _count;

		[Test]
		public void TestEmptySitePropertyLookupWithNull()
		{
			SmsPatternResolver resolver = new SmsPatternResolver();
			string result;

			_count = 0;
			result = resolver.Resolve(null);
			Assert.IsNull(result);
		}

		[Test]
		public void TestEmptySitePropertyLookup()
		{
			SmsPatternResolver resolver = new SmsPatternResolver();
			
			for (int i = 0; i < _patterns.Length; i++)
			{
				_count = 0;
				Assert.AreEqual(_results_null[i], resolver.Resolve(_patterns[i]));
			}
		}

		[Test]
		public void TestValidSitePropertyLookupWithNull()
		{
			SmsPatternResolver resolver = new SmsPatternResolver();
			string result;
			resolver.SitePropertyLookup += new SitePropertyLookupEventHandler(this.resolver_SitePropertyLookup);

			_count = 0;
			result = resolver.Resolve(null);
			Assert.IsNull(result);
		}

		[Test]
		public void TestValidSitePropertyLookup()
		{
			SmsPatternResolver resolver = new SmsPatternResolver();
			resolver.SitePropertyLookup += new SitePropertyLookupEventHandler(this.resolver_SitePropertyLookup);
			
			for (int i = 0; i < _patterns.Length; i++)
			{
				_count = 0;
				Assert.AreEqual(_results_good[i], resolver.Resolve(_patterns[i]));
			}
		}

		/// <summary>
		/// Returns the name with the call number appended, so each result shows the order in which
		/// tokens were resolved.
		/// </summary>
		private string resolver_SitePropertyLookup(Object sender, SitePropertyLookupEventArgs e)
		{
			_count++;
			return e.Name + "_" + _count;
		}
	}
}
