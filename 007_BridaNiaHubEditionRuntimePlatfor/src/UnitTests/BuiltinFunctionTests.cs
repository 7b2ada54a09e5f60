/*
 * Tests two BuiltInFunction helpers. The first check is that two GeneratePassword calls with the
 * same arguments give different strings. The second covers how AddPersonalAreaToURLPath inserts
 * the personal area name held in HttpContext.Current.Items["osCurrentPTAName"]. A fake HttpContext
 * is set up first because that function reads the current request. The same URLs are run once with
 * the name "admin" and once with an empty name, and the empty name must leave every URL unchanged.
 */
using NUnit.Framework;
using System.Security.Principal;
using System.Web.Security;
using System.Web;
using System.IO;

namespace BridaNia.HubEdition.RuntimePlatform.UnitTests {
    [TestFixture()]
    public class BuiltinFunctionTests {

        [Test()]
        public void TestGeneratePasswordUniqueness() {
            // Both calls use identical arguments, so equal results would mean the output does not
            // vary between calls.
            string password1 = BuiltInFunction.GeneratePassword(5, true);
            string password2 = BuiltInFunction.GeneratePassword(5, true);
            Assert.AreNotEqual(password1, password2);
        }

        [Test]
        public void TestAddPersonalAreaToURLPath() {

            // HttpContext.Current to simulate a request
            HttpContext.Current = new HttpContext(
                new HttpRequest("", "http://localhost", ""),
                new HttpResponse(new StringWriter()));

            // To simulate a request from a PTA
            HttpContext.Current.Items["osCurrentPTAName"] = "admin";

            // For an absolute URL, the name goes right after the first path segment past the host:
            // ".../espace/screen.aspx" becomes ".../espace/admin/screen.aspx".
            Assert.AreEqual("http://hostname/espace/admin/screen.aspx", BuiltInFunction.AddPersonalAreaToURLPath("http://hostname/espace/screen.aspx"));
            // The scheme's letter case is kept as given, for HTTP and HTTPS alike.
            Assert.AreEqual("HTTP://hostname/espace/admin/", BuiltInFunction.AddPersonalAreaToURLPath("HTTP://hostname/espace/"));
            Assert.AreEqual("HTTPS://hostname/espace/admin/", BuiltInFunction.AddPersonalAreaToURLPath("HTTPS://hostname/espace/"));
            // A URL that ends at its first segment, with or without a trailing slash, still gets
            // the name added at that point, and the slash is kept.
            Assert.AreEqual("http://hostname/espace/admin/", BuiltInFunction.AddPersonalAreaToURLPath("http://hostname/espace/"));
            Assert.AreEqual("http://hostname/espace/admin", BuiltInFunction.AddPersonalAreaToURLPath("http://hostname/espace"));
            // A URL whose first segment is already followed by the name comes back unchanged, so
            // repeated calls add nothing more.
            Assert.AreEqual("http://hostname/espace/admin", BuiltInFunction.AddPersonalAreaToURLPath("http://hostname/espace/admin"));
            Assert.AreEqual("http://hostname/espace/admin/screen.aspx", BuiltInFunction.AddPersonalAreaToURLPath("http://hostname/espace/admin/screen.aspx"));
            // With no path segment before the query, nothing is inserted. The URL inside the query
            // string is never treated as a path.
            Assert.AreEqual("http://xpto?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto?URL=http://www.google.com"));
            Assert.AreEqual("http://xpto/?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto/?URL=http://www.google.com"));
            // A segment ends at "?" as well as at "/", so the name goes before the query:
            // "/xpti?URL=" becomes "/xpti/admin?URL=".
            Assert.AreEqual("http://xpto/xpti/admin?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto/xpti?URL=http://www.google.com"));
            Assert.AreEqual("http://xpto/xpti/admin/?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto/xpti/?URL=http://www.google.com"));
            Assert.AreEqual("http://xpto/temp/admin/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto/temp/xpti.aspx?URL=http://www.google.com"));
            Assert.AreEqual("https://xpto/temp/admin/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("https://xpto/temp/xpti.aspx?URL=http://www.google.com"));
            // Relative paths without a leading slash are never changed, whatever their depth.
            Assert.AreEqual("xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("xpti.aspx?URL=http://www.google.com"));
            // A root-relative path gets the name after its first segment, the same as an absolute
            // URL.
            Assert.AreEqual("/temp/admin/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("/temp/xpti.aspx?URL=http://www.google.com"));
            Assert.AreEqual("temp/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("temp/xpti.aspx?URL=http://www.google.com"));
            Assert.AreEqual("temp/xpto/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("temp/xpto/xpti.aspx?URL=http://www.google.com"));
            //Test virtual directory apps
            Assert.AreEqual("/temp/admin/xpto/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("/temp/xpto/xpti.aspx?URL=http://www.google.com"));


            // To simulate a request from a normal web screen.
            HttpContext.Current.Items["osCurrentPTAName"] = "";

            // With an empty name, every URL comes back as given, including ones that already
            // contain "admin".
            Assert.AreEqual("http://hostname/espace/admin/screen.aspx", BuiltInFunction.AddPersonalAreaToURLPath("http://hostname/espace/admin/screen.aspx"));
            Assert.AreEqual("http://hostname/espace", BuiltInFunction.AddPersonalAreaToURLPath("http://hostname/espace"));
            Assert.AreEqual("http://xpto?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto?URL=http://www.google.com"));
            Assert.AreEqual("http://xpto/?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto/?URL=http://www.google.com"));
            Assert.AreEqual("http://xpto/xpti?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto/xpti?URL=http://www.google.com"));
            Assert.AreEqual("http://xpto/xpti/?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto/xpti/?URL=http://www.google.com"));
            // Paths with two or more segments are also left alone when the name is empty.
            Assert.AreEqual("http://xpto/temp/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("http://xpto/temp/xpti.aspx?URL=http://www.google.com"));
            Assert.AreEqual("https://xpto/temp/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("https://xpto/temp/xpti.aspx?URL=http://www.google.com"));
            Assert.AreEqual("xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("xpti.aspx?URL=http://www.google.com"));
            Assert.AreEqual("/temp/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("/temp/xpti.aspx?URL=http://www.google.com"));
            Assert.AreEqual("temp/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("temp/xpti.aspx?URL=http://www.google.com"));
            Assert.AreEqual("temp/xpto/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("temp/xpto/xpti.aspx?URL=http://www.google.com"));
            //Test virtual directory apps
            Assert.AreEqual("/temp/xpto/xpti.aspx?URL=http://www.google.com", BuiltInFunction.AddPersonalAreaToURLPath("/temp/xpto/xpti.aspx?URL=http://www.google.com"));
        }
    }
}
