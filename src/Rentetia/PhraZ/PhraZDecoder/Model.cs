/*
 * Holds the decoder's whole configuration as static state. The constructor reads options from the
 * shared ParameterReader, builds model file paths under the working directory, sizes the feature
 * set, loads every model manager and then sets up weights. The steps run in a fixed order because
 * each reads fields an earlier one wrote; for example, the binary rule readers need the prefixed
 * TR_MODEL_DIRS and NUM_TR_MODEL. In TRAIN mode the shared weights array gets defaults, while
 * other modes read weight vectors from the MERT XML file into weightForBatchDecoding. MODE is
 * fixed when the type is first touched, before any instance exists.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;

using Rentetia.Basics;
using Rentetia.PhraZ.RUBIN;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class Model
    {
        // global parameters
        public static float[] weights;
        public static string[] FEATTEMPLS;
        /// <summary>
        /// Holds one weight vector per selected MERT run, appended by the XML loaders;
        /// SetWeightsByXMLFile replaces it with a new list on each call.
        /// </summary>
        public static List<float[]> weightForBatchDecoding;
        public static TranslationModelManager tmManager;
        public static LexicalReorderingModelManager lrmManager;
        public static LanguageModelManager lmManager;
        public static FeatureManager ftManager = null;
        public static int FEAT_COUNT_SIZE;        
        /// <summary>
        /// Every option below comes from this one shared reader, so all Model instances see the
        /// same settings.
        /// </summary>
        public static ParameterReader para = ParameterReader.para;

        // static parameter
        public static Mode MODE = (Mode)Enum.Parse(typeof(Mode), para.GetOptionString("mode", "TRAIN").ToUpper());
        public static Language SRC_LANG;
        public static Language TGT_LANG;
        public static string DEV_TRANSLATION_MODEL_FILE_NAME;
        public static string DEV_REORDERING_MODEL_FILE_NAME;
        public static string TEST_TRANSLATION_MODEL_FILE_NAME;
        public static string TEST_REORDERING_MODEL_FILE_NAME;
        public static string DECODE_TRANSLATION_MODEL_FILE_NAME;
        public static string DECODE_REORDERING_MODEL_FILE_NAME;
        public static string LANGUAGE_MODEL_FILE_NAME;
        public static string SRC_VOCABULARY_FILE_NAME;
        public static string TGT_VOCABULARY_FILE_NAME;
        public static string INPUT_FILE;
        public static string MERT_XML_FILE;
        public static string DECODE_XML_FILE;
        public static string DATA_DIR;
        public static string OUTPUT_FILE;
        public static string INPUT_FILE_NAME;
        public static string WORKING_DIR;
        public static string[] TR_MODEL_DIRS;
        public static string[] L_MODEL_DIRS;
        public static string[] LANGUAGE_MODEL_FILE;
        public static string[] SRC_VOCABULARY_FILE;
        public static string[] TGT_VOCABULARY_FILE;
        public static string[] LANGUAGE_MODEL_SEGMENTER;
        public static string[] REORDERING_MODEL_FILE;
        public static string[] TRANSLATION_MODEL_FILE;
        public static RUBINReader[] BIN_RULE_READER;
        public static bool USE_BIN_RULE = false;
        public static bool NEED_CHAR_COUNT = false;
        public static int WHICH_LM_IS_CHARSEG = -1;
        public static string[] SETTINGS;
        public static Encoding ENCODING;
        public static LMMode LMMODE;
        public static int NFEAT;
        public static int NGRAM;
        public static int NMERT;
        public static int NBEST;
        public static int NITER;
        public static int NROUND;
        public static int NTHREAD;
        public static int STACK_SIZE;
        public static int MAX_PHRASELEN;
        public static int MAX_DISTORTION;
        public static float BEAM_WIDTH;
        public static string REOOPTION;
        /// <summary>
        /// Interval bounds begin as 0 and Int32.MaxValue and keep those values unless
        /// Utils.ParseInterval writes them; SetDynamicParameters then narrows them according to
        /// MODE.
        /// </summary>
        public static int START = 0;
        public static int END = Int32.MaxValue;
        public static int MID = Int32.MaxValue;            
        public static bool ISNERT;
        public static bool ISPRINTDERIVATION;
        public static bool ISDROPUNK;
        public static int NUM_TR_MODEL;
        public static int NUM_LANGUAGE_MODEL;
        public static int NUM_LANGUAGE_MODEL_SEGMENTER;
        public static Metric METRIC;

        /// <summary>
        /// These are raised without a null check, so they rely on the handlers the static
        /// constructor subscribes.
        /// </summary>
        public static event ShowMessageHandler ShowRegularMessage;
        public static event ShowMessageHandler ShowFatalErrorMessage;

        /// <summary>
        /// RecombinationManager loads after LexicalReorderingModelManager because it reads that
        /// manager's FeatCnt and ReoConfig to choose a predicate.
        /// </summary>
        public static void LoadModels()
        {
            VocabularyManager.Load();
            LanguageModelManager.Load();
            TranslationModelManager.Load();
            LexicalReorderingModelManager.Load();
            OtherModelManager.Load();
            RecombinationManager.Load();            
        }

        /// <summary>
        /// TRAIN overwrites weights with the per-feature defaults; any other mode leaves weights
        /// itself untouched and stores the MERT vectors in weightForBatchDecoding.
        /// </summary>
        public void LoadWeights()
        {
            if (MODE == Mode.TRAIN) //在训练状态下，默认初始化权值
                SetDefaultWeights();
            else //其他情况下，从配置文件中导入权值
                this.SetWeightsByXMLFile();
        }
        
        /// <summary>
        /// Each manager registers its features before FeatureManager is built; FEAT_COUNT_SIZE is
        /// then four slots per feature, so NFEAT 12 gives 48.
        /// </summary>
        public static void SetFeatureNumber()
        {
            TranslationModelManager.SetFeatureNumber();
            LexicalReorderingModelManager.SetFeatureNumber();
            LanguageModelManager.SetFeatureNumber();
            OtherModelManager.SetFeatureNumber();
            ftManager = new FeatureManager();
            FEAT_COUNT_SIZE = NFEAT * 4;
        }

        /// <summary>
        /// 将全局变量weights中的权值都设置为默认数值
        /// </summary>
        public static void SetDefaultWeights()
        {            
            // Copies index by index, so FeatureManager.arrDefaultWeight must be at least as long
            // as weights.
            for (int i = 0; i < weights.Length; i++)
                weights[i] = FeatureManager.arrDefaultWeight[i];
        }

        /// <summary>
        /// 将全局变量weights中的权值都设置为weight指定数值
        /// </summary>
        public static void SetFeatWeight(float[] weight)
        {
            // Only the first weight.Length entries are overwritten: a shorter vector leaves the
            // rest unchanged and a longer one throws IndexOutOfRangeException.
            for (int i = 0; i < weight.Length; i++)            
                weights[i] = weight[i];            
        }
        public static void SetFeatWeight(string strWeight)
        {            
            // Splits on spaces and drops empty pieces, so "0.5  -1 2" yields three values written
            // to weights[0] through weights[2]; float.Parse uses the current culture and throws on
            // a malformed token.
            string[] arrStrWeight = strWeight.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float[] arrFloatWeight = Array.ConvertAll<string, float>(arrStrWeight, new Converter<string, float>(x => float.Parse(x)));
            for (int i = 0; i < arrFloatWeight.Length; i++)            
                weights[i] = arrFloatWeight[i];            
        }


        /// <summary>
        /// Walks every child of the document element's first child and appends the optWeight
        /// attribute of each one's last child, in document order; any non-element node at these
        /// positions makes the XmlElement cast throw.
        /// </summary>
        public void LoadLastExpWeights(XmlDocument doc)
        {
            XmlElement xeExp = null;
            XmlElement xeRun = null;
            
            xeExp = (XmlElement)doc.DocumentElement.FirstChild;
            xeRun = (XmlElement)xeExp.FirstChild;
            for (; xeRun != null; xeRun = (XmlElement)xeRun.NextSibling)
            {
                XmlElement xeOpt = (XmlElement)xeRun.LastChild;
                String optScore = xeOpt.Attributes["optScore"].Value;
                String optWeight = xeOpt.Attributes["optWeight"].Value;
                string[] arrStrWeight = optWeight.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                float[] arrFloatWeight = Array.ConvertAll<string, float>(arrStrWeight, d => float.Parse(d));
                weightForBatchDecoding.Add(arrFloatWeight);
            }
        }

        /// <summary>
        /// Each SETTINGS entry has the form experiment-run, so "2-3" selects Experiment ID 2 and
        /// its Run ID 3; one vector is appended per entry in SETTINGS order, so a run listed twice
        /// is appended twice.
        /// </summary>
        public void LoadSpecifiedWeights(XmlDocument doc)
        {
            int expIndex, runIndex;
            XmlElement xeExp = null;
            XmlElement xeRun = null;

            xeExp = (XmlElement)doc.DocumentElement.FirstChild;
            xeRun = (XmlElement)xeExp.FirstChild;

            foreach (String setting in SETTINGS)
            {
                string[] expRun = setting.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                expIndex = int.Parse(expRun[0]);
                runIndex = int.Parse(expRun[1]);

                // An unknown experiment or run stops loading with an exception rather than
                // skipping the entry.
                if ((xeExp = (XmlElement)doc.SelectSingleNode("/Experiments/Experiment[@ID='" + expIndex + "']")) == null)
                    throw new Exception("Experiment ID" + expIndex + "does not exist in MERT.xml");
                if ((xeRun = (XmlElement)xeExp.SelectSingleNode("./Run[@ID='" + runIndex + "']")) == null)
                    throw new Exception("Run ID" + runIndex + "does not exist in MERT.xml");

                // As in LoadLastExpWeights, the run's last child carries the weights as
                // space-separated floats in optWeight.
                XmlElement xeOpt = (XmlElement)xeRun.LastChild;
                String devScore = xeOpt.Attributes["devScore"].Value;
                String optWeight = xeOpt.Attributes["optWeight"].Value;
                float[] arrFloatWeight = Array.ConvertAll<string, float>(optWeight.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), d => float.Parse(d));
                weightForBatchDecoding.Add(arrFloatWeight);
            }
        }

        /// <summary>
        /// MERT_XML_FILE was already prefixed with WORKING_DIR by SetDynamicParameters; with
        /// SETTINGS null every run of the first experiment is used, otherwise only the listed runs.
        /// </summary>
        public List<float[]> SetWeightsByXMLFile()
        {            
            XmlDocument xdMert = new XmlDocument();
            xdMert.Load(MERT_XML_FILE);
            weightForBatchDecoding = new List<float[]>();

            if (SETTINGS == null)
                this.LoadLastExpWeights(xdMert);
            else
                this.LoadSpecifiedWeights(xdMert);

            return weightForBatchDecoding;
        }

        /// <summary>
        /// Subscribes the message handlers once per process, before any constructor can reach
        /// ValidateParameters, which raises both events.
        /// </summary>
        static Model()
        {           
            ShowRegularMessage += new ShowMessageHandler(MessageManager.ShowRegularMessage);            
            ShowFatalErrorMessage += new ShowMessageHandler(MessageManager.ShowFatalErrorMessage); 
        }

        /// <summary>
        /// Each step reads what the previous one wrote: static options feed validation and path
        /// building, the prefixed directories feed the binary rule readers, feature numbering
        /// precedes model loading, and weights are set last.
        /// </summary>
        public Model()
        {            
            SetStaticParameters();
            SetDynamicParameters();
            SetBinaryRuleReader();
            SetFeatureNumber();
            LoadModels();
            LoadWeights();            
        }

        public void SetStaticParameters()
        {            
            // FEATTEMPLS must be set here, because ValidateParameters, called later from
            // SetDynamicParameters, searches it for CNUM.
            FEATTEMPLS = para.GetOptionStringArray("featureTemplate");
            NGRAM = para.GetOptionInt("nGram", 5);            
            NMERT = para.GetOptionInt("nMERT", 1);              
            NBEST = para.GetOptionInt("nBest", 100); 
            NROUND = para.GetOptionInt("nRound", 10);
            NTHREAD = para.GetOptionInt("nThread", 60);
            NITER = para.GetOptionInt("nIter", 100);
            STACK_SIZE = para.GetOptionInt("stackSize", 50);
            MAX_PHRASELEN = para.GetOptionInt("maxPhraseLen", 7);
            MAX_DISTORTION = para.GetOptionInt("maxDistortion", 7);            
            BEAM_WIDTH = para.GetOptionFloat("beamWidth", 0.00001f);
            REOOPTION = para.GetOptionString("reorderingOpt", "word-msd-bidirectional-fe");
            // Enum names are matched after upper-casing, so these option values are
            // case-insensitive, but an unknown name throws.
            METRIC = (Metric)Enum.Parse(typeof(Metric), para.GetOptionString("metric", "BLEU_NIST").ToUpper());
            SRC_LANG = (Language)Enum.Parse(typeof(Language), para.GetOptionString("srcLang", "Chinese").ToUpper());
            TGT_LANG = (Language)Enum.Parse(typeof(Language), para.GetOptionString("tgtLang", "English").ToUpper());
            LMMODE = (LMMode)Enum.Parse(typeof(LMMode), para.GetOptionString("LMFormat", "MSRA").ToUpper());
            INPUT_FILE_NAME = para.GetOptionString("i", "06.txt");
            MERT_XML_FILE = para.GetOptionString("mertXml", "MERT.xml");
            DECODE_XML_FILE = para.GetOptionString("decodeXml", "Decode.xml");            
            ISNERT = para.GetOptionBool("isNert", false);
            ISPRINTDERIVATION = para.GetOptionBool("pd", false);
            ISDROPUNK = para.GetOptionBool("dropUnk", false);
            USE_BIN_RULE = para.GetOptionBool("binRule", false);
            string encoding = para.GetOptionString("encoding", "utf-8");            
            ENCODING = encoding == "utf-8" ? new UTF8Encoding() : encoding == "utf-8" ? Encoding.GetEncoding("gb2312") : Encoding.GetEncoding(encoding);
            Utils.ParseWeightSettings(para.GetOptionString("setting", null), ref SETTINGS);
            Utils.ParseInterval(para.GetOptionString("interval", null), ref START, ref MID, ref END);
            WORKING_DIR = para.GetOptionString("workingDir", null);
        }

        /// <summary>
        /// Needs NUM_TR_MODEL and the already prefixed TR_MODEL_DIRS, so it runs after
        /// SetDynamicParameters; each translation model directory gets its own reader over three
        /// files inside it.
        /// </summary>
        public void SetBinaryRuleReader()
        {
            if (USE_BIN_RULE)
            {
                BIN_RULE_READER = new RUBINReader[NUM_TR_MODEL];
                for (int i = 0; i < NUM_TR_MODEL; i++)
                    BIN_RULE_READER[i] = new RUBINReader(TR_MODEL_DIRS[i] + "\\voc.sort.txt",
                                                            TR_MODEL_DIRS[i] + "\\key.bin",
                                                            TR_MODEL_DIRS[i] + "\\val.bin");
            }
        }

        /// <summary>
        /// Reads file-name options, validates model counts, prefixes every directory with
        /// WORKING_DIR in place, then builds per-model file paths whose names depend on MODE.
        /// </summary>
        public void SetDynamicParameters()
        {                       
            DEV_TRANSLATION_MODEL_FILE_NAME = para.GetOptionString("DevTM", "devTranslation.model");
            DEV_REORDERING_MODEL_FILE_NAME = para.GetOptionString("DevRM", "devReordering.model");
            TEST_TRANSLATION_MODEL_FILE_NAME = para.GetOptionString("TestTM", "testTranslation.model");
            TEST_REORDERING_MODEL_FILE_NAME = para.GetOptionString("TestRM", "testReordering.model");            
            DECODE_TRANSLATION_MODEL_FILE_NAME = para.GetOptionString("DecodeTM", "decodeTranslation.model");
            DECODE_REORDERING_MODEL_FILE_NAME = para.GetOptionString("DecodeRM", "decodeReordering.model");
            LANGUAGE_MODEL_FILE_NAME = para.GetOptionString("LM", "en.lm.bin");
            SRC_VOCABULARY_FILE_NAME = para.GetOptionString("srcVoc", "voc.sort.txt");
            TGT_VOCABULARY_FILE_NAME = para.GetOptionString("tgtVoc", "en.vocab");            
            TR_MODEL_DIRS = para.GetOptionStringArray("TRModelDirs");
            L_MODEL_DIRS = para.GetOptionStringArray("LModelDirs");
            DATA_DIR = para.GetOptionString("DataDir", null);
            LANGUAGE_MODEL_SEGMENTER = para.GetOptionStringArray("LMSegmenter");
            // The counts come straight from the directory arrays, so TRModelDirs, LModelDirs and
            // LMSegmenter must all be present; validation sees these counts before any path array
            // is allocated.
            NUM_TR_MODEL = TR_MODEL_DIRS.Length;
            NUM_LANGUAGE_MODEL = L_MODEL_DIRS.Length;
            NUM_LANGUAGE_MODEL_SEGMENTER = LANGUAGE_MODEL_SEGMENTER.Length;
            ValidateParameters();

            TRANSLATION_MODEL_FILE = new string[NUM_TR_MODEL];
            REORDERING_MODEL_FILE = new string[NUM_TR_MODEL];
            LANGUAGE_MODEL_FILE = new string[NUM_LANGUAGE_MODEL];
            TGT_VOCABULARY_FILE = new string[NUM_LANGUAGE_MODEL];
            SRC_VOCABULARY_FILE = new string[NUM_TR_MODEL];

            // Prefixing changes the arrays in place, so working directory W and directory tm1 give
            // W\tm1; the per-mode paths below and SetBinaryRuleReader both use these prefixed
            // values.
            for (int i = 0; i < NUM_TR_MODEL; i++)
                TR_MODEL_DIRS[i] = WORKING_DIR + "\\" + TR_MODEL_DIRS[i];
            for (int i = 0; i < L_MODEL_DIRS.Length; i++)
                L_MODEL_DIRS[i] = WORKING_DIR + "\\" + L_MODEL_DIRS[i];            
            DATA_DIR = WORKING_DIR + "\\" + DATA_DIR;


            if (MODE == Mode.TRAIN)
            {
                for (int i = 0; i < NUM_TR_MODEL; i++)
                {
                    // With TR_MODEL_DIRS holding W\tm1, TRAIN mode yields
                    // W\tm1\devTranslation.model and W\tm1\devReordering.model.
                    TRANSLATION_MODEL_FILE[i] = TR_MODEL_DIRS[i] + "\\" + DEV_TRANSLATION_MODEL_FILE_NAME;
                    REORDERING_MODEL_FILE[i] = TR_MODEL_DIRS[i] + "\\" + DEV_REORDERING_MODEL_FILE_NAME;
                }                 
                // TRAIN keeps the interval up to MID and TEST starts right after it: START 0, MID
                // 499 and END 999 give indices 0 to 499 for training and 500 to 999 for testing,
                // while MID -1 keeps the full interval in both modes.
                END = (MID == -1) ? END : MID;
            }
            else if (MODE == Mode.TEST)
            {
                for (int i = 0; i < TR_MODEL_DIRS.Length; i++)
                {
                    TRANSLATION_MODEL_FILE[i] = TR_MODEL_DIRS[i] + "\\" + TEST_TRANSLATION_MODEL_FILE_NAME;
                    REORDERING_MODEL_FILE[i] = TR_MODEL_DIRS[i] + "\\" + TEST_REORDERING_MODEL_FILE_NAME;
                }               
                START = (MID == -1) ? START : MID + 1;
            }
            else if (MODE == Mode.DECODE)
            {
                for (int i = 0; i < TR_MODEL_DIRS.Length; i++)
                {
                    TRANSLATION_MODEL_FILE[i] = TR_MODEL_DIRS[i] + "\\" + DECODE_TRANSLATION_MODEL_FILE_NAME;
                    REORDERING_MODEL_FILE[i] = TR_MODEL_DIRS[i] + "\\" + DECODE_REORDERING_MODEL_FILE_NAME; 
                }
            }

            // Language model and target vocabulary paths are the same in every mode, one per
            // language model directory.
            for (int i = 0; i < L_MODEL_DIRS.Length; i++)
            {
                LANGUAGE_MODEL_FILE[i] = L_MODEL_DIRS[i] + "\\" + LANGUAGE_MODEL_FILE_NAME;
                TGT_VOCABULARY_FILE[i] = L_MODEL_DIRS[i] + "\\" + TGT_VOCABULARY_FILE_NAME;
            }           

            // Done last so the XML and input paths build on the already prefixed WORKING_DIR and
            // DATA_DIR.
            MERT_XML_FILE = WORKING_DIR + "\\" + MERT_XML_FILE;
            DECODE_XML_FILE = WORKING_DIR + "\\" + DECODE_XML_FILE;
            INPUT_FILE = DATA_DIR + "\\" + INPUT_FILE_NAME;
        }

        /// <summary>
        /// Reports the combination of language and translation model counts as a regular message
        /// and treats more than one of each with differing counts as fatal, so 2 language models
        /// with 3 translation models raise PARAMETER_CS-6.
        /// </summary>
        public void ValidateParameters()
        {
            if (NUM_LANGUAGE_MODEL == 1 && NUM_TR_MODEL == 1)            
                ShowRegularMessage(this, MessageManager.GetMessage("PARAMETER_CS-1"), true);            
            else if (NUM_LANGUAGE_MODEL == 1 && NUM_TR_MODEL > 1)            
                ShowRegularMessage(this, MessageManager.GetMessage("PARAMETER_CS-2"), true);            
            else if (NUM_LANGUAGE_MODEL > 1 && NUM_TR_MODEL == 1)            
                ShowRegularMessage(this, MessageManager.GetMessage("PARAMETER_CS-3"), true);            
            else if (NUM_LANGUAGE_MODEL > 1 && NUM_TR_MODEL > 1 && NUM_LANGUAGE_MODEL == NUM_TR_MODEL)            
                ShowRegularMessage(this, MessageManager.GetMessage("PARAMETER_CS-4"), true);            

            // Array.IndexOf throws when FEATTEMPLS is null, so the featureTemplate option has to
            // be present.
            NEED_CHAR_COUNT = Array.IndexOf(FEATTEMPLS, "CNUM") >= 0;

            // CNUM with an English target only produces a regular message, and processing goes on.
            if (NEED_CHAR_COUNT && TGT_LANG == Language.ENGLISH)            
                ShowRegularMessage(this, MessageManager.GetMessage("PARAMETER_CS-5"), true);           

            if (NUM_LANGUAGE_MODEL > 1 && NUM_TR_MODEL > 1 && NUM_LANGUAGE_MODEL != NUM_TR_MODEL)            
                ShowFatalErrorMessage(this, MessageManager.GetMessage("PARAMETER_CS-6"), true);            
        }        
    }
}
