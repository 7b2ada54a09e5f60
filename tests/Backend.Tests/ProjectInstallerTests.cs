using System;
using System.Collections;
using System.ServiceProcess;
using NUnit.Framework;
using xsp2;

namespace Backend.Tests {
  public class ProjectInstallerTests {

    [Test]
    public void Installs_the_XSP_service_as_LocalSystem_process_first() {
      ProjectInstaller installer = new ProjectInstaller();
      Assert.AreEqual(2, installer.Installers.Count);
      Assert.AreEqual(ServiceAccount.LocalSystem, ((ServiceProcessInstaller)installer.Installers[0]).Account);
      Assert.AreEqual("XSP", ((ServiceInstaller)installer.Installers[1]).ServiceName);
    }

    class Probe : ProjectInstaller {
      public void RunBeforeInstall() {
        OnBeforeInstall(new Hashtable());
      }
    }

    [Test]
    public void BeforeInstall_publishes_to_the_GAC() {
      // Mono's Publish (the GAC publisher) throws NotImplementedException when created, so
      // reaching it changes nothing on the machine; on .NET it would install for real.
      Assume.That(Type.GetType("Mono.Runtime"), Is.Not.Null);
      Exception e = Assert.Throws<NotImplementedException>(new Probe().RunBeforeInstall);
      StringAssert.Contains("BeforeInstallEventHandler", e.StackTrace);
    }
  }
}
