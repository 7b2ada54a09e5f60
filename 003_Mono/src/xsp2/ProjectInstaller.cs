using System.ComponentModel;
using System.Configuration.Install;
using System.EnterpriseServices.Internal;
using System.Reflection;
using System.ServiceProcess;
 
namespace xsp2 {
	// This class is used to install XSP as a windows service
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer {

		private System.ComponentModel.IContainer components;
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;
		
		public ProjectInstaller() {
			//Hack created to install xsp dll into the .net framework gac directory 
			//so that it will be always loaded in the CLR initialization and then
			//the ASPX load will be able to reference xsp dll
			//Alternatively the ASPX pages would have to have a refence "mono:System, " as the default is "system: system," 
			
			this.BeforeInstall += new InstallEventHandler(this.BeforeInstallEventHandler);
			InitializeComponent();
		}
		
		/// <summary>
		/// Runs before the base install so the assembly is already in the GAC when the service is
		/// registered; a failure here aborts the whole install.
		/// </summary>
		private void BeforeInstallEventHandler(object sender, InstallEventArgs e) {
			Publish publish = new Publish();
			publish.GacInstall(Assembly.GetExecutingAssembly().Location);
		}

		// Overriden Dispose method to clean up the component list.
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// The process installer must come before the service installer in the list, because the
		/// service installer depends on the account it sets.
		/// </summary>
		private void InitializeComponent() {
			this.serviceProcessInstaller1 = new ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			// 
			// serviceProcessInstaller1
			// 
			this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;
			//
			// serviceInstaller1
			// 
			this.serviceInstaller1.Description = "Novell XSP Web Server (Modified by BridaNia)";
			this.serviceInstaller1.DisplayName = "XSP Web Server";
			this.serviceInstaller1.ServiceName = "XSP";
			// 
			// ProjectInstaller
			// 
			Installers.AddRange(new System.Configuration.Install.Installer[] { 
				this.serviceProcessInstaller1, 
				this.serviceInstaller1
			});
		}
	}
}
