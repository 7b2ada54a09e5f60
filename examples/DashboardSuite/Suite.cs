// A test suite for 004's listener: plain tests that pass, fail and take time, and tests that
// publish messages and output to the dashboard while they run.
using System;
using System.Threading;
using NUnit.Framework;
using nunit_dashboard;
using nunit_dashboard.WebServices.Dashboard.TestResult;

namespace DashboardSuite {
  [TestFixture]
  public class Arithmetic {
    [Test]
    public void Adds() {
      Assert.AreEqual(4, 2 + 2);
    }

    [Test]
    public void Divides() {
      int zero = 0;
      Console.WriteLine("dividing by zero");
      Assert.AreEqual(0, 1 / zero);
    }

    [Test]
    public void Multiplies() {
      Assert.AreEqual(5, 2 * 2, "two times two");
    }

    [Test]
    public void Waits() {
      Thread.Sleep(150);
    }
  }

  [TestFixture]
  public class Publishing {
    [Test]
    public void Messages() {
      ObtainedMessage m = new ObtainedMessage();
      m.Type = "Warning";
      m.Message = "unused variable";
      m.Detail = "x";
      m.Module = "Core";
      DashBoardEventListener.PublishObtainedMessages("Messages unit", new ObtainedMessage[] { m });
      DashBoardEventListener.PublishObtainedMessagesWithError("Messages unit", "could not compile");
    }

    [Test]
    public void Output() {
      DashBoardEventListener.PublishObtainedOutput("Output unit", "42");
      DashBoardEventListener.PublishObtainedOutputWithError("Output unit", "no output");
    }

    [Test]
    public void BrowserOutput() {
      DashBoardEventListener.PublishObtainedBrowserOutput("Browser unit", "Firefox", "http://127.0.0.1/page", "<p>42</p>");
      DashBoardEventListener.PublishObtainedBrowserOutputWithError("Browser unit", "Firefox", "http://127.0.0.1/page", "timeout");
    }
  }
}
