using System.ServiceProcess;
using System.ServiceModel;

namespace PhraZ
{
    /// <summary>
    /// this service use to open the translation hosting at the server, it don't use the web.config
    /// so we can just add a configuration file named LANRILIN-MT-Service.exe.config
    /// </summary>
    public class WCFMTWindowsService : ServiceBase
    {
        public ServiceHost serviceHost = null;

        /// <summary>
        /// the main to let the main thread running the service
        /// </summary>
        public static void Main()
        {
            // Run blocks until the service is stopped.
            Run(new WCFMTWindowsService());
        }

        /// <summary>
        /// start the service
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // Any host left over from an earlier start is closed before a new one is opened.
            if (serviceHost != null)
            {
                serviceHost.Close();
            }

            // Endpoints and bindings come from the executable's config file.
            serviceHost = new ServiceHost(typeof(WCFMTService));

            serviceHost.Open();
        }

        /// <summary>
        /// stop the service
        /// </summary>
        protected override void OnStop()
        {

            if (serviceHost != null)
            {
                serviceHost.Close();
                // Cleared so a later OnStop or OnStart does not close the same host twice.
                serviceHost = null;
            }

        }
    }
}
