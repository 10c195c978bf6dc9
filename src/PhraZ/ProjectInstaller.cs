/*
 * Installs the program as an automatically started Windows service that runs under the LocalSystem
 * account. It registers a process installer and a service installer with the base Installer.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace PhraZ {
    [RunInstaller( true )]
    public class ProjectInstaller : Installer {
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller() {
            process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            // This name identifies the service to the service control manager.
            service.ServiceName = "WCF MT Service";
            service.Description = "NLPNJU机器翻译服务";
            service.StartType = ServiceStartMode.Automatic;
            Installers.Add(process);
            Installers.Add( service );
        }
    }
}
