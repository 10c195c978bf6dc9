using System;
using System.ServiceModel;
using System.Text;

namespace PhraZ
{
    public class WCFMTService : IWCFMTService
    {
        /// <summary>
        /// working directory of this MT service
        /// </summary>
        static string WORK_DIR;

        /// <summary>
        /// the object of the main class MT model
        /// </summary>
        static WebServiceSmtModel smtModel;

        /// <summary>
        /// language model of English
        /// </summary>
        static SLM enlm;

        /// <summary>
        /// language model of Chinese
        /// </summary>
        static SLM chlm;

        /// <summary>
        /// target language vocabulary of Chinese->English 
        /// </summary>
        static WordDictionary endict;

        /// <summary>
        /// target language vocabulary of English->Chinese
        /// </summary>
        static WordDictionary chdict;

        /// <summary>
        /// the constructor is the initialization function of MT model
        /// and the English language model and vocabulary. It should be run at the backstage
        /// </summary>
        static WCFMTService()
        {
            // Runs once, before first use. If loading throws here, every later use of the type
            // fails. BaseDirectory may lack a final separator (as under mono-service).
            WORK_DIR = AppDomain.CurrentDomain.BaseDirectory;
            smtModel = new WebServiceSmtModel();
            string fileEN = System.IO.Path.Combine(WORK_DIR, "en.lm.bin");
            string vocEN = System.IO.Path.Combine(WORK_DIR, "en.vocab");

            enlm = new SLM(fileEN);
            // The vocabulary file is decoded as GB2312.
            endict = new WordDictionary(vocEN, System.Text.Encoding.GetEncoding("gb2312"));
        }

        public string RunCtoETranslation(string input, string tTable, string rTable)
        {
            // Every call shares the same static model, language model and dictionary.
            return Program.WebTranslation(smtModel, input, tTable, rTable, enlm, endict);
        }

        public string RunEtoCTranslation(string input, string tTable, string rTable)
        {
            // The input is ignored and a fixed quoted string is returned.
            return "\"under construction!\"";
        }

    }
}
