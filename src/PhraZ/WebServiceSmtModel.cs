using System.IO;

namespace PhraZ
{
    /// <summary>
    /// The model behind the web service: settings from the exe's .config, and for each call the
    /// phrase and reordering tables handed in as text.
    /// </summary>
    public class WebServiceSmtModel : SmtModel
    {
        public WebServiceSmtModel() : base(new string[0])
        {
        }

        public void CreateModel(SLM slm, string tTable, string rTable, WordDictionary dictionary)
        {
            stage = Stage.Decoding;
            InitDefaultWeight();
            lm = slm;
            dict = dictionary ?? new WordDictionary(eVocFile, encoding);
            tm = new WebServiceTranslationModel(tTable, dict);
            rm = new LexicalReorderingModel { rOption = reoOption, encoding = encoding };
            rm.featCnt = Utility.ParseReorderingParams(reoOption, ref rm.reoConfig);
            if (rm.featCnt != 0)
            {
                rm.LoadMemoryTable(new StringReader(rTable));
                rm.GetProb = rm.GetProbFromMemory;
            }
            featCount = FEATURE.COUNT + rm.featCnt;
        }
    }
}
