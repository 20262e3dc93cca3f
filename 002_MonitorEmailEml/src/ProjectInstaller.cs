/*
 * Registers the service for installer tools through RunInstaller(true) as "MonitorEmail", with
 * automatic start under LocalSystem. Its ServiceName equals the name Service.InitializeComponent
 * sets.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
namespace MonitorEmailEml
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller MonitorEmailEml;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.MonitorEmailEml = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // MonitorEmailEml
            // 
            this.MonitorEmailEml.Description = "Monitor de Emails do EML";
            this.MonitorEmailEml.DisplayName = "MonitorEmail";
            this.MonitorEmailEml.ServiceName = "MonitorEmail";
            this.MonitorEmailEml.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.MonitorEmailEml});

        }
    }
}
