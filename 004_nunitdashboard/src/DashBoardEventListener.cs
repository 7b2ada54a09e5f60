/*
 * Connects an NUnit run to a remote results service through three SOAP clients. On construction it
 * reads environment variables, builds the clients, gets the run and instance ids and the names of
 * disabled tests, and reads an optional list of tests to run. When the suite is created, each test
 * case's ShouldRun is set from those lists. Each test that runs is recorded when it starts and
 * when it ends, and the id from the start call lets the static Publish helpers attach extra output
 * while that test is open. All state is static, so every instance and any calling test code share
 * it.
 */
using System;
using NUnit.Core;
using NUnit.Framework;
using System.Collections;
using System.IO;
using nunit_dashboard.WebServices.Dashboard.TestExecution;


namespace nunit_dashboard
{
    /// <summary>
    /// Listener used to integrate the nunit-console with Team Dashboard
    /// </summary>
    public class DashBoardEventListener : LongLivingMarshalByRefObject, EventListener
    {
        public const string AggregatorSeparator = "+";

        /// <summary>
        /// The three clients are null when the service is off or unreachable, and every send checks
        /// for this first.
        /// </summary>
        private static nunit_dashboard.WebServices.Dashboard.TestResult.TestResult DashboardTestResult = null;
        private static nunit_dashboard.WebServices.Dashboard.Run.Run DashboardRun = null;
        private static nunit_dashboard.WebServices.Dashboard.TestExecution.TestExecution DashboardTestExecution = null;

        private static string TestKind;
        private static string InstanceName;
        private static int InstanceId;
        private static int RunId;
        /// <summary>
        /// Id of the record for the test now running, as returned by BeginProcessingTest. It is 0
        /// when no test is open, and the Publish helpers send nothing while it is 0.
        /// </summary>
        private static int TestResultId = 0;

        /// <summary>
        /// Starts empty, so ShouldSkipTest needs no null check when the service is never reached.
        /// </summary>
        private static Hashtable TestsDisabled = new Hashtable();
        /// <summary>
        /// Null means no TestsToRun file, so every test not disabled may run.
        /// </summary>
        private static Hashtable TestsToRun = null;

        /// <summary>
        /// Used only in the UnhandledException message, and cleared to empty after each test.
        /// </summary>
        protected string currentTestName;

        public DashBoardEventListener()
        {
            try
            {
                // Any exception from setup nulls the clients, so DashboardIsAvailable then reports
                // false.
                Initialize();
            }
            catch (Exception)
            {
                DashboardTestResult = null;
                DashboardRun = null;
                DashboardTestExecution = null;
            }
        }

        public static bool DashboardIsAvailable
        {
            get{ return DashboardTestResult != null;}
        }


        private void Initialize()
        {
            // A missing or blank NUNIT_TEST_KIND stops setup before any client is built.
            TestKind = System.Environment.GetEnvironmentVariable("NUNIT_TEST_KIND");

            if (TestKind != null)
                TestKind = TestKind.Trim();
            if (TestKind == null || TestKind == string.Empty)
            {
                System.Console.WriteLine("ERROR: Dashboard was not configured correctly - missing NUNIT_TEST_KIND environment variable");
                return;
            }

            // Default base URL, used when DASHBOARD_URL is unset or empty.
            string DashboardUrl = "http://testhost.example/reg_dashboard";

            if (System.Environment.GetEnvironmentVariable("DASHBOARD_URL") != null && System.Environment.GetEnvironmentVariable("DASHBOARD_URL") != string.Empty)
                DashboardUrl = System.Environment.GetEnvironmentVariable("DASHBOARD_URL");
            // The value "disabled" ends setup before the clients are made, so nothing is sent.
            if (DashboardUrl == "disabled")
                return;

            InstanceName = System.Environment.MachineName;
            if (System.Environment.GetEnvironmentVariable("DASHBOARD_INSTANCE_NAME") != null && System.Environment.GetEnvironmentVariable("DASHBOARD_INSTANCE_NAME") != string.Empty)
                InstanceName = System.Environment.GetEnvironmentVariable("DASHBOARD_INSTANCE_NAME");

            DashboardTestResult = new nunit_dashboard.WebServices.Dashboard.TestResult.TestResult();
            // Each client's Url is the base plus its own service's WSDL path.
            DashboardTestResult.Url = DashboardUrl + "/TestResult.asmx?WSDL";
            DashboardRun = new nunit_dashboard.WebServices.Dashboard.Run.Run();
            DashboardRun.Url = DashboardUrl + "/Run.asmx?WSDL";
            DashboardTestExecution = new nunit_dashboard.WebServices.Dashboard.TestExecution.TestExecution();
            DashboardTestExecution.Url = DashboardUrl + "/TestExecution.asmx?WSDL";

            
            try
            {
                // Any failure here, a network error or a fault from the service, is written out
                // and nulls the clients; the TestsToRun file is still read below.
                RunId = DashboardRun.GetCurrentRunId(InstanceName, out InstanceId);

                TestExecutionInfo []testsToBeIgnored = DashboardTestExecution.GetTestsDisabledBulk(InstanceName, TestKind);
                  
                // A name the service returns twice is kept once.
                TestsDisabled = new Hashtable();
                foreach (TestExecutionInfo t in testsToBeIgnored)
                    TestsDisabled[t.Name] = t.Name;
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine(e.StackTrace);
                DashboardTestResult = null;
                DashboardRun = null;
                DashboardTestExecution = null;
                InstanceId = 0;
                RunId = 0;
            }

            //check if a specific tests to run file exists
            const string nameOfTestFile = "TestsToRun.txt";
            // The file is looked for in the process's current directory.
            if (File.Exists(Path.Combine(System.Environment.CurrentDirectory, nameOfTestFile)))
            {
                try
                {
                    string TxtTestsToRun = File.ReadAllText(Path.Combine(System.Environment.CurrentDirectory, nameOfTestFile));

                    System.Console.Out.WriteLine("Using TestsToRun found in " + System.Environment.CurrentDirectory);

                    TestsToRun = new Hashtable();
                    // Lines are split on '\n' and trimmed, so "\r\n" endings and blank lines are
                    // handled. For example, "T1\r\nT1\n\n" gives the single entry T1.
                    foreach (string testToRun in TxtTestsToRun.Split('\n'))
                        if (testToRun.Trim() != "" && !TestsToRun.ContainsKey(testToRun.Trim()))
                            TestsToRun.Add(testToRun.Trim(), testToRun.Trim());
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns a boolean indicating if the test should be skipped. It considers a test disabled if the test is disabled in the Team Dashboard or if
        /// the TestsToRun file exists and the Test does not exist inside it
        /// </summary>
        public static bool ShouldSkipTest(string testFullName)
        {
            return (TestsDisabled != null && TestsDisabled.ContainsKey(testFullName))
                || (TestsToRun != null && !TestsToRun.Contains(testFullName));
        } 

        public virtual void TestStarted(TestCase testCase)
        {
            // Reset first, so a failed or skipped start leaves the Publish helpers sending
            // nothing.
            TestResultId = 0;
            currentTestName = testCase.FullName;
            // Tests marked not to run by MarkTestsShouldRun are not reported.
            if (DashboardTestResult != null && testCase.ShouldRun)
            {
                try
                {
                    // Only a WebException is caught and written to standard error, and
                    // TestResultId then stays 0.
                    TestResultId = DashboardTestResult.BeginProcessingTest(RunId, InstanceId, testCase.FullName, TestKind);
                }
                catch (System.Net.WebException e)
                {
                    System.Console.Error.WriteLine(e.StackTrace);
                }
            }
        }

        public virtual void TestFinished(TestCaseResult testResult)
        {
            // Only executed tests are reported.
            if (DashboardTestResult != null && testResult.Executed)
            {
                try
                {
                    // Time is converted to whole milliseconds by truncating, so 1.2345 becomes
                    // 1234. EndProcessingTest is sent before the result is published.
                    DashboardTestResult.EndProcessingTest(RunId, InstanceId, testResult.Test.FullName, TestKind, (int)(testResult.Time * 1000));  
                    DashboardTestResult.PublishNewTestResult(RunId, InstanceId, testResult.Test.FullName, TestKind, testResult.IsSuccess, testResult.Message, (int)(testResult.Time * 1000));        
                }
                catch (System.Net.WebException e)
                {
                    System.Console.Error.WriteLine(e.StackTrace);
                }
            }
            // Clears the open test, so Publish calls made after this point send nothing.
            TestResultId = 0;
            currentTestName = string.Empty;
        }


        /// <summary>
        /// The exception is written only to standard error and is not sent to the service.
        /// </summary>
        public virtual void UnhandledException(Exception exception)
        {
            var message = String.Format("##### Unhandled Exception while running {0}",
                currentTestName);
            System.Console.Error.WriteLine(message);
            System.Console.Error.WriteLine(exception.ToString());
        }


        public virtual void TestSuiteCreated(TestSuite testSuite)
        {
            MarkTestsShouldRun(testSuite);
        }

        /// <summary>
        /// Walks the test tree depth first and sets ShouldRun only on test cases. Suites themselves
        /// are left unchanged.
        /// </summary>
        private static void MarkTestsShouldRun(Test parent)
        {
            if (parent.IsTestCase)
                parent.ShouldRun = !ShouldSkipTest(parent.FullName);

            if (!parent.IsTestCase && parent.Tests != null)
            {
                foreach (Test test in parent.Tests)
                {
                    MarkTestsShouldRun(test);
                }
            }

        }

#pragma warning disable 1591,0168

        /// <summary>
        /// The remaining listener events do nothing.
        /// </summary>
        public virtual void RunFinished(NUnit.Core.TestResult[] results) { }

        public virtual void RunFinished(Exception exception) { }

        public virtual void RunStarted(Test[] tests) { }

        public virtual void SuiteFinished(TestSuiteResult result) { }

        public virtual void SuiteStarted(TestSuite suite) { }

        public virtual void TestOutput(TestOutput testOutput) { }

        /// <summary>
        /// Static helpers like this one are called by test code during a test. They send against
        /// the TestResultId set in TestStarted.
        /// </summary>
        public static void PublishObtainedMessages(string unitName, nunit_dashboard.WebServices.Dashboard.TestResult.ObtainedMessage[] obtainedMessages)
        {
            // NUnit's Assert throws when the client is null, so the calling test fails before any
            // send.
            Assert.IsNotNull(DashboardTestResult, "Cannot PublishObtainedMessages. DashboardTestResult is null");

            // Data is sent only while a test is open, that is, between a successful TestStarted
            // and TestFinished.
            if (DashboardTestResult != null && TestResultId != 0)
            {
                try
                {
                    DashboardTestResult.PublishObtainedMessages(InstanceId, TestResultId, unitName, obtainedMessages);
                }
                catch (System.Net.WebException e)
                {
                    System.Console.Error.WriteLine(e.StackTrace);
                }
            }
        }

        public static void PublishObtainedMessagesWithError(string unitName, string errorMessage)
        {
            // Fails the calling test when no client exists, the same as PublishObtainedMessages.
            Assert.IsNotNull(DashboardTestResult, "Cannot PublishObtainedMessages. DashboardTestResult is null");

            if (DashboardTestResult != null && TestResultId != 0)
            {
                try
                {
                    DashboardTestResult.PublishObtainedMessagesWithError(InstanceId, TestResultId, unitName, errorMessage);
                }
                catch (System.Net.WebException e)
                {
                    System.Console.Error.WriteLine(e.StackTrace);
                }
            }
        }

        public static void PublishObtainedOutput(string unitName, string output)
        {
            // Fails the calling test when no client exists.
            Assert.IsNotNull(DashboardTestResult, "Cannot PublishObtainedOutput. DashboardTestResult is null");
            if (DashboardTestResult != null && TestResultId != 0)
            {
                try
                {
                    // Sends an empty browser name and URL through the same service method that
                    // PublishObtainedBrowserOutput uses.
                    DashboardTestResult.PublishObtainedOutput(InstanceId, TestResultId, unitName, "", "", output);
                }
                catch (System.Net.WebException e)
                {
                    System.Console.Error.WriteLine(e.StackTrace);
                }
            }
        }

        public static void PublishObtainedOutputWithError(string unitName, string errorMessage)
        {
            // Fails the calling test when no client exists.
            Assert.IsNotNull(DashboardTestResult, "Cannot PublishObtainedOutputWithError. DashboardTestResult is null");
            if (DashboardTestResult != null && TestResultId != 0)
            {
                try
                {
                    // Sends an error message with an empty browser name and URL.
                    DashboardTestResult.PublishObtainedOutputWithError(InstanceId, TestResultId, unitName, "", "", errorMessage);
                }
                catch (System.Net.WebException e)
                {
                    System.Console.Error.WriteLine(e.StackTrace);
                }
            }
        }

         public static void PublishObtainedBrowserOutput(string unitName, string browserName, string url, string output)
        {
            // Fails the calling test when no client exists.
            Assert.IsNotNull(DashboardTestResult, "Cannot PublishObtainedBrowserOutput. DashboardTestResult is null");
            if (DashboardTestResult != null && TestResultId != 0)
            {
                try
                {
                    // Sends the browser name and URL with the output, for the test that is open.
                    DashboardTestResult.PublishObtainedOutput(InstanceId, TestResultId, unitName, browserName, url, output);
                }
                catch (System.Net.WebException e)
                {
                    System.Console.Error.WriteLine(e.StackTrace);
                }
            }
        }

        public static void PublishObtainedBrowserOutputWithError(string unitName, string browserName, string url, string errorMessage)
        {
            // Fails the calling test when no client exists.
            Assert.IsNotNull(DashboardTestResult, "Cannot PublishObtainedBrowserOutputWithError. DashboardTestResult is null");
            if (DashboardTestResult != null && TestResultId != 0)
            {
                try
                {
                    // Sends the browser name, URL and error message to the service method that
                    // PublishObtainedOutputWithError also uses.
                    DashboardTestResult.PublishObtainedOutputWithError(InstanceId, TestResultId, unitName, browserName, url, errorMessage);
                }
                catch (System.Net.WebException e)
                {
                    System.Console.Error.WriteLine(e.StackTrace);
                }
            }
        }

#pragma warning restore 1591,0168
    }
}
