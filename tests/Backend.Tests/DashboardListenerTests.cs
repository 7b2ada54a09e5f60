/*
 * Tests a dashboard listener plugged into the NUnit console. Each test runs the console as a mono
 * child process over a sample suite, then reads the dashboard's page for its instance over HTTP.
 * SetUp makes a fresh instance name, so results and disabled tests never carry over between tests.
 * Disable marks a test disabled for an instance and kind through a query string. RunSuite passes
 * kind, dashboard URL and instance in environment variables and can write TestsToRun.txt into the
 * temp folder that is the console's working directory. Result and Results pick the per-test lines
 * out of the decoded page text.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NUnit.Framework;

namespace Backend.Tests {
  // 004's listener in the NUnit console stand-in, running examples/DashboardSuite against the
  // dashboard stand-in that scripts/start.sh serves (on BACKEND_HTTP_PORT, 8080 by default). Each
  // test is a new dashboard instance, and runs the console in its own temp folder.
  public class DashboardListenerTests : TempFolder {
    static readonly string Dashboard = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("BACKEND_HTTP_PORT") ?? "8080") + "/dashboard";
    const string Adds = "DashboardSuite.Arithmetic.Adds", Multiplies = "DashboardSuite.Arithmetic.Multiplies";
    string instance;

    [SetUp]
    public void NewInstance() {
      // The "N" format gives 32 hex digits and no dashes, so the name fits in a query string as it
      // is.
      instance = "tests-" + Guid.NewGuid().ToString("N");
    }

    // Runs the suite through the console with the listener; returns what it printed.
    string RunSuite(string kind, string url, string testsToRun = null) {
      if (testsToRun != null) Write("TestsToRun.txt", testsToRun);
      string bin = TestContext.CurrentContext.TestDirectory;
      // Console, suite and listener all come from the test's own output directory, each path
      // quoted.
      ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}/nunit-console.exe\" \"{0}/DashboardSuite.dll\" \"/listener={0}/nunit_dashboard.dll\"", bin));
      start.WorkingDirectory = Dir;
      start.UseShellExecute = false;
      start.RedirectStandardOutput = start.RedirectStandardError = true;
      // Removed first so a value inherited from the runner's environment never reaches a run meant
      // to have no kind; " " is set as given, a blank kind.
      start.EnvironmentVariables.Remove("NUNIT_TEST_KIND");
      if (kind != null) start.EnvironmentVariables["NUNIT_TEST_KIND"] = kind;
      // A null url means the served dashboard; other values, including "disabled", are passed
      // through unchanged.
      start.EnvironmentVariables["DASHBOARD_URL"] = url ?? Dashboard;
      start.EnvironmentVariables["DASHBOARD_INSTANCE_NAME"] = instance;
      using (Process console = Process.Start(start)) {
        // Standard error is drained in the background while standard output is read, so neither
        // pipe can fill and stall the child.
        Task<string> errors = console.StandardError.ReadToEndAsync();
        string output = console.StandardOutput.ReadToEnd();
        console.WaitForExit();
        return output + errors.Result;
      }
    }

    // The dashboard's page for this test's instance, as text.
    string Page(string query = "") {
      // HTML-decoded, so assertions compare plain text, not entities.
      return WebUtility.HtmlDecode(new WebClient().DownloadString(Dashboard + "/Default.aspx?instance=" + instance + query));
    }

    void Disable(string test, string kind = "Unit", string inInstance = null) {
      new WebClient().DownloadString(Dashboard + "/Default.aspx?instance=" + (inInstance ?? instance) + "&kind=" + kind + "&disable=" + test);
    }

    // The test's result line on the page and the lines published to it; null when there is none.
    static string Result(string page, string test) {
      // A result line starts with two spaces and '#' and holds ", <test>: "; published lines
      // follow it, indented six spaces. Multiline makes ^ match at each line start.
      Match m = Regex.Match(page, "^  #.*, " + Regex.Escape(test) + ": .*\n(      .*\n)*", RegexOptions.Multiline);
      return m.Success ? m.Value : null;
    }

    static int Results(string page) {
      return Regex.Matches(page, "^  #", RegexOptions.Multiline).Count;
    }

    [Test]
    public void A_run_publishes_every_test_it_runs_and_skips_the_disabled_ones() {
      Disable(Multiplies);
      string output = RunSuite("Unit", null);
      StringAssert.Contains("not run  " + Multiplies, output);
      // The suite has seven tests, and Multiplies is the one not run; the single failure is
      // Divides.
      StringAssert.Contains("Tests run: 6, Failures: 1, Not run: 1", output);
      string page = Page();
      // The instance id and current run number captured here fill in the expected start of Adds'
      // line.
      Match run = Regex.Match(page, "instance " + instance + @" \(id (\d+)\): current run (\d+)");
      Assert.IsTrue(run.Success, page);
      Assert.AreEqual(6, Results(page));
      Assert.IsNull(Result(page, Multiplies));
      StringAssert.Contains(string.Format(" run {0}, instance {1}, Unit, {2}: ended in ", run.Groups[2], run.Groups[1], Adds), Result(page, Adds));
      StringAssert.EndsWith(" ms, passed\n", Result(page, Adds));
      StringAssert.EndsWith(" ms, failed: Attempted to divide by zero.\n", Result(page, "DashboardSuite.Arithmetic.Divides"));
      // Milliseconds: the test sleeps 150.
      int ms = int.Parse(Regex.Match(Result(page, "DashboardSuite.Arithmetic.Waits"), @"ended in (\d+) ms").Groups[1].Value);
      // The upper bound leaves room for a slow machine but catches a duration counted in other
      // units.
      Assert.That(ms, Is.InRange(150, 1000));
    }

    [Test]
    public void Only_the_disabled_tests_of_the_instance_and_test_kind_are_skipped() {
      Disable(Multiplies, "Other");
      Disable(Multiplies, "Unit", instance + "-other");
      Disable(Adds);
      // Disabling for another kind or another instance has no effect, so Multiplies runs and fails
      // alongside Divides, and only Adds is skipped.
      StringAssert.Contains("Tests run: 6, Failures: 2, Not run: 1", RunSuite("Unit", null));
      string page = Page();
      StringAssert.Contains(", failed:   two times two\n", Result(page, Multiplies));
      Assert.IsNull(Result(page, Adds));
    }

    [Test]
    public void TestsToRun_txt_runs_only_the_tests_named_in_it() {
      // The file repeats Adds with surrounding spaces, has a blank line and mixes line endings,
      // yet only two distinct tests run.
      string output = RunSuite("Unit", null, Adds + "\r\n\r\n  " + Adds + " \nDashboardSuite.Publishing.Output\n");
      StringAssert.Contains("Using TestsToRun found in", output);
      StringAssert.Contains("Tests run: 2, Failures: 0, Not run: 5", output);
      string page = Page();
      Assert.AreEqual(2, Results(page));
      Assert.IsNotNull(Result(page, Adds));
      Assert.IsNotNull(Result(page, "DashboardSuite.Publishing.Output"));
    }

    [Test]
    public void TestsToRun_txt_and_the_dashboard_each_skip_tests() {
      Disable(Multiplies);
      // With both a file and a disabled test, only Adds runs; an empty file runs nothing at all,
      // not everything.
      StringAssert.Contains("Tests run: 1, Failures: 0, Not run: 6", RunSuite("Unit", null, Adds + "\n" + Multiplies));
      StringAssert.Contains("Tests run: 0, Failures: 0, Not run: 7", RunSuite("Unit", null, ""));
      // The first run published one result and the second none.
      Assert.AreEqual(1, Results(Page()));
    }

    [TestCase(null, null)]
    [TestCase(" ", null)]
    [TestCase("Unit", "disabled")]
    public void Without_a_test_kind_or_with_the_dashboard_disabled_nothing_is_published(string kind, string url) {
      string output = RunSuite(kind, url);
      if (kind != "Unit") StringAssert.Contains("missing NUNIT_TEST_KIND", output);
      // The publishing tests fail on DashboardIsAvailable.
      StringAssert.Contains("passed   " + Adds, output);
      StringAssert.Contains("Cannot PublishObtainedOutput. DashboardTestResult is null", output);
      // Divides fails, and so do the three publishing tests.
      StringAssert.Contains("Tests run: 7, Failures: 5, Not run: 0", output);
      string page = Page();
      StringAssert.DoesNotContain(instance, page);
      Assert.AreEqual(0, Results(page));
    }

    [Test]
    public void An_unreachable_dashboard_publishes_nothing_and_TestsToRun_txt_still_applies() {
      // Nothing listens on port 1. Adds passes, and the Output test fails because its publish
      // finds no result.
      string output = RunSuite("Unit", "http://127.0.0.1:1/dashboard", Adds + "\nDashboardSuite.Publishing.Output");
      StringAssert.Contains("Tests run: 2, Failures: 1, Not run: 5", output);
      StringAssert.Contains("Cannot PublishObtainedOutput. DashboardTestResult is null", output);
    }

    [Test]
    public void Publish_calls_reach_the_dashboard_for_the_current_test_only() {
      // With the dashboard reached, the publishing tests pass, and only Divides and Multiplies
      // fail.
      StringAssert.Contains("Tests run: 7, Failures: 2, Not run: 0", RunSuite("Unit", null));
      string page = Page();
      // Published lines follow the test's result line in the order the test made the calls, errors
      // marked as such.
      StringAssert.EndsWith(", passed\n"
        + "      message Messages unit: Warning unused variable (x, Core)\n"
        + "      messages error Messages unit: could not compile\n", Result(page, "DashboardSuite.Publishing.Messages"));
      StringAssert.EndsWith(", passed\n"
        + "      output Output unit [ ]: 42\n"
        + "      output error Output unit [ ]: no output\n", Result(page, "DashboardSuite.Publishing.Output"));
      StringAssert.EndsWith(", passed\n"
        + "      output Browser unit [Firefox http://127.0.0.1/page]: <p>42</p>\n"
        + "      output error Browser unit [Firefox http://127.0.0.1/page]: timeout\n", Result(page, "DashboardSuite.Publishing.BrowserOutput"));
      // What a test writes to the console is not published.
      StringAssert.EndsWith("Attempted to divide by zero.\n", Result(page, "DashboardSuite.Arithmetic.Divides"));
    }
  }
}
