// Stand-in for NUnit 2.2's core and console, which load 004's listener (shared/DESIGN.md): the
// NUnit.Core classes the listener uses, and a console that builds the suite tree of a test assembly
// from NUnit.Framework's [TestFixture]/[Test], lets the listeners see it (TestSuiteCreated), runs
// the tests whose ShouldRun is true and reports every test to them.
//   nunit-console <tests.dll> [/listener=<assembly>]   (each public EventListener class in it)
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using NUnit.Framework;
using NUnit.Framework.Internal;

namespace NUnit.Core {
	public interface EventListener {
		void RunStarted(Test[] tests);
		void RunFinished(TestResult[] results);
		void RunFinished(Exception exception);
		void SuiteStarted(TestSuite suite);
		void SuiteFinished(TestSuiteResult result);
		void TestStarted(TestCase testCase);
		void TestFinished(TestCaseResult result);
		void TestOutput(TestOutput testOutput);
		void UnhandledException(Exception exception);
		void TestSuiteCreated(TestSuite testSuite);
	}

	// Lives as long as the run: no remoting lease.
	public class LongLivingMarshalByRefObject : MarshalByRefObject {
		public override object InitializeLifetimeService() {
			return null;
		}
	}

	public abstract class Test {
		public string FullName;
		public bool ShouldRun = true;
		public IList Tests;
		public abstract bool IsTestCase { get; }
	}

	public class TestCase : Test {
		public MethodInfo Method;
		public override bool IsTestCase { get { return true; } }
	}

	public class TestSuite : Test {
		public Type Fixture;
		public TestSuite(string name) { FullName = name; Tests = new ArrayList(); }
		public override bool IsTestCase { get { return false; } }
	}

	public abstract class TestResult {
		public Test Test;
		public bool Executed, IsSuccess;
		public string Message;
		public double Time;   // seconds
	}

	public class TestCaseResult : TestResult { }

	public class TestSuiteResult : TestResult { }

	public class TestOutput {
		public string Text;
		public TestOutput(string text) { Text = text; }
	}

	public class ConsoleRunner {
		static ArrayList listeners = new ArrayList();
		static int run, failed, notRun;

		public static int Main(string[] args) {
			string tests = null;
			foreach (string arg in args) {
				if (!arg.StartsWith("/listener="))
					tests = arg;
				else
					foreach (Type t in Assembly.LoadFrom(arg.Substring(10)).GetExportedTypes())
						if (typeof(EventListener).IsAssignableFrom(t) && !t.IsAbstract)
							listeners.Add(Activator.CreateInstance(t));
			}
			if (tests == null) {
				Console.Error.WriteLine("usage: nunit-console <tests.dll> [/listener=<assembly>]");
				return -1;
			}
			AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e) {
				foreach (EventListener l in listeners) l.UnhandledException((Exception)e.ExceptionObject);
			};
			TestSuite root = Build(Assembly.LoadFrom(tests));
			foreach (EventListener l in listeners) l.TestSuiteCreated(root);
			foreach (EventListener l in listeners) l.RunStarted(new Test[] { root });
			TestResult result = RunSuite(root);
			foreach (EventListener l in listeners) l.RunFinished(new TestResult[] { result });
			Console.WriteLine("Tests run: {0}, Failures: {1}, Not run: {2}", run, failed, notRun);
			return failed;
		}

		// The assembly's suite holds a suite per [TestFixture] class, which holds a case per [Test]
		// method; both in name order.
		static TestSuite Build(Assembly assembly) {
			TestSuite root = new TestSuite(assembly.GetName().Name);
			SortedList fixtures = new SortedList();
			foreach (Type type in assembly.GetExportedTypes())
				if (type.IsDefined(typeof(TestFixtureAttribute), true)) {
					TestSuite fixture = new TestSuite(type.FullName);
					fixture.Fixture = type;
					SortedList cases = new SortedList();
					foreach (MethodInfo method in type.GetMethods())
						if (method.IsDefined(typeof(NUnit.Framework.TestAttribute), true)) {
							TestCase test = new TestCase();
							test.FullName = type.FullName + "." + method.Name;
							test.Method = method;
							cases[method.Name] = test;
						}
					fixture.Tests = new ArrayList(cases.Values);
					fixtures[type.FullName] = fixture;
				}
			root.Tests = new ArrayList(fixtures.Values);
			return root;
		}

		static TestSuiteResult RunSuite(TestSuite suite) {
			foreach (EventListener l in listeners) l.SuiteStarted(suite);
			TestSuiteResult result = new TestSuiteResult();
			result.Test = suite;
			result.Executed = result.IsSuccess = true;
			object fixture = null;
			foreach (Test test in suite.Tests) {
				TestResult r = test.IsTestCase ? (TestResult)RunCase((TestCase)test, suite, ref fixture) : RunSuite((TestSuite)test);
				result.IsSuccess &= r.IsSuccess || !r.Executed;
				result.Time += r.Time;
			}
			foreach (EventListener l in listeners) l.SuiteFinished(result);
			return result;
		}

		// One fixture object serves all its cases. Console output of a case goes to the listeners.
		static TestCaseResult RunCase(TestCase test, TestSuite suite, ref object fixture) {
			foreach (EventListener l in listeners) l.TestStarted(test);
			TestCaseResult result = new TestCaseResult();
			result.Test = test;
			if (test.ShouldRun) {
				TextWriter console = Console.Out;
				StringWriter output = new StringWriter();
				Console.SetOut(output);
				Stopwatch watch = Stopwatch.StartNew();
				try {
					// Each case gets its own NUnit.Framework context, so a failure message is its own.
					using (new TestExecutionContext.IsolatedContext()) {
						if (fixture == null) fixture = Activator.CreateInstance(suite.Fixture);
						test.Method.Invoke(fixture, null);
					}
					result.IsSuccess = true;
				} catch (TargetInvocationException e) {
					result.Message = e.InnerException.Message;
				} finally {
					result.Time = watch.Elapsed.TotalSeconds;
					Console.SetOut(console);
				}
				result.Executed = true;
				run++;
				if (!result.IsSuccess) failed++;
				if (output.ToString() != "") {
					Console.Write(output);
					foreach (EventListener l in listeners) l.TestOutput(new TestOutput(output.ToString()));
				}
			} else
				notRun++;
			foreach (EventListener l in listeners) l.TestFinished(result);
			Console.WriteLine("{0,-8} {1}{2}", !result.Executed ? "not run" : result.IsSuccess ? "passed" : "failed",
				test.FullName, result.Executed ? string.Format(" ({0} ms){1}", (int)(result.Time * 1000), result.IsSuccess ? "" : ": " + result.Message.TrimEnd()) : "");
			return result;
		}
	}
}
