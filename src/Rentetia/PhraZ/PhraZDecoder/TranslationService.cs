/*
 * Exposes the decoder as a WCF translation service hosted inside a Windows service. The static
 * constructor sets decode-mode parameters and builds the Model once, before the first Translate
 * call. The service host is opened on start and closed on stop, and the installer registers the
 * service to run as LocalSystem.
 */
using System;
using System.Text;
using System.ServiceModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class TranslationService : ITranslator
    {
        static Model model;
		static TranslationService()
        {
            ParameterReader.SetParameterReader("-mode decode");
            model = new Model();
        }
        public string Translate(String input)
        {
            return Decoder.OnLineDecodeSentences(input);
        }
    }

    public class TranslationWindowsService : ServiceBase
    {
        public ServiceHost serviceHost = null;
        public TranslationWindowsService()
        {
            ServiceName = "BRANENEXPhraZTranslationService";
        }

        public static void Main()
        {
            ServiceBase.Run(new TranslationWindowsService());
        }

        protected override void OnStart(string[] args)
        {
            // A host left over from an earlier start is closed before a new one is opened.
            if (serviceHost != null)
            {
                serviceHost.Close();
            }

            serviceHost = new ServiceHost(typeof(PhraZDecoder.TranslationService));
            serviceHost.Open();
        }

        protected override void OnStop()
        {
            if (serviceHost != null)
            {
                serviceHost.Close();
                serviceHost = null;
            }

        }
    }
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            // This must match ServiceName in TranslationWindowsService for the installed service
            // to be found.
            service.ServiceName = "BRANENEXPhraZTranslationService";
            Installers.Add(process);
            Installers.Add(service);
        }
    }


}
