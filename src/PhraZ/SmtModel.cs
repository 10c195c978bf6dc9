/*
 * Holds every decoder option and loaded model in static fields that the rest of the program reads
 * directly. The constructor fills the options from the command-line arguments through AppConfig
 * and applies the settings string last. CreateModel must follow it: it fixes the stage, loads the
 * default weight group, the language models, then the translation and reordering models, and
 * checks the weight count. Types that copy options at their own initialization, such as Decoder's
 * thread count and the LM scores' nGram, see whatever values these fields hold at that moment.
 */
using System;
using System.Text;

namespace PhraZ
{
    public class SmtModel
    {   // Static variables
        public static string mode, devFile, testFile, outputFile;
        public static string reoOption, devReorderingModel, testReorderingModel, decodeReorderingModel;
        public static string devTranslationModel, testTranslationModel, decodeTranslationModel;
        public static string eVocFile, eVocCharFile, lmFile, lmFileChar;
        public static string language; // Language pair
        public static Encoding encoding;
        public static string settings; // Model dependent or independent
        public static string[] weightGroup; // Different weight groups
        /// <summary>
        /// Filled by the constructor; nThread defaults to 60 and sizes Decoder's wait handles.
        /// </summary>
        public static int nGram, nMERT, nBest, nRound, nThread, stackSize, maxPhraseLen, maxDistortion;
        public static float beamWidth;
        public static bool isCaseSensitive = false, isUsePathCost = false, isUseUNKCharLen = false, isNormalizeCharacter = false;
        public static bool isNER = false, isPrintDerivation = false, isLanguageDependentPP = false;
        public static EvalMetric evalMetric;
        public static InputType inputType;
        /// <summary>
        /// Null until the constructor runs; SetWeightByName reads weight groups through it, so it
        /// needs the constructor first.
        /// </summary>
        public static AppConfig appConfig = null;
        public static Stage stage;

        // Important data members
        public static SLM lm, lmChar;
        public static TranslationModel tm;
        /// <summary>
        /// Also read by LexicalReorderingScore; its featCnt decides how many reordering weights are
        /// expected.
        /// </summary>
        public static LexicalReorderingModel rm;
        public static WordDictionary dict, dictChar;

        // Model scaling factor
        public static float[] weight;
        /// <summary>
        /// FEATURE.COUNT plus the reordering model's feature count, set in CreateModel.
        /// </summary>
        public static int featCount;

        // UseLM 
        public static bool isUseLM, isUseCharLM = false;

        public SmtModel()
        {
        }

        public SmtModel(string[] strOption)
        {
            Console.WriteLine("Loading Parameters ...");
            appConfig = new AppConfig(strOption);
            mode = appConfig.GetOptionString("mode", "all");
            devFile = appConfig.GetOptionString("df", null);
            testFile = appConfig.GetOptionString("tf", null);
            outputFile = appConfig.GetOptionString("o", "output.txt");
            language = appConfig.GetOptionString("lang", "CE");
            encoding = Utility.ParseEncoding(appConfig.GetOptionString("encoding", "utf-8"));
            settings = appConfig.GetOptionString("settings", null);

            weightGroup = appConfig.GetOptionStringArray("weights"); // weighthts config file

            // Reordering Model
            reoOption = appConfig.GetOpt("reorderingOpt");
            devReorderingModel = appConfig.GetOptionString("DevReorderingModel", null);
            testReorderingModel = appConfig.GetOptionString("TestReorderingModel", null);
            decodeReorderingModel = appConfig.GetOptionString("DecodeReorderingModel", null);
            devTranslationModel = appConfig.GetOptionString("DevTranslationModel", null);
            testTranslationModel = appConfig.GetOptionString("TestTranslationModel", null);
            decodeTranslationModel = appConfig.GetOptionString("DecodeTranslationModel", null);
            eVocFile = appConfig.GetOptionString("eVocFile", null);
            eVocCharFile = appConfig.GetOptionString("eVocCharFile", null);

            // Decode parameter
            nGram = appConfig.GetOptionInt("nGram", 5);
            nMERT = appConfig.GetOptionInt("nMERT", 1);
            nBest = appConfig.GetOptionInt("nBest", 100);
            nRound = appConfig.GetOptionInt("nRound", 10);
            nThread = appConfig.GetOptionInt("nThread", 60);
            stackSize = appConfig.GetOptionInt("stackSize", 50);
            maxPhraseLen = appConfig.GetOptionInt("maxPhraseLen", 7);
            maxDistortion = appConfig.GetOptionInt("maxDistortion", 7);
            eVocFile = appConfig.GetOptionString("eVocFile", null);
            eVocCharFile = appConfig.GetOptionString("eVocCharFile", null);
            lmFile = appConfig.GetOptionString("LanguageModel", null);
            lmFileChar = appConfig.GetOptionString("LanguageModelChar", null);

            evalMetric = (EvalMetric)appConfig.GetOptionEnum("metric", "EvalMetric", 0);
            inputType = (InputType)appConfig.GetOptionEnum("it", "InputType", 0);

            beamWidth = appConfig.GetOptionFloat("beamWidth", 0.00001f);
            isCaseSensitive = appConfig.GetOptionBool("cs", false);
            isUsePathCost = appConfig.GetOptionBool("pc", false);
            isUseUNKCharLen = appConfig.GetOptionBool("ucl", false);
            isNormalizeCharacter = appConfig.GetOptionBool("nc", false);
            isNER = appConfig.GetOptionBool("ner", false);
            isPrintDerivation = appConfig.GetOptionBool("pd", false);
            isLanguageDependentPP = appConfig.GetOptionBool("pp", false);
            Utility.UpdateParameterFromString(settings); // Read parameters for decoding
        }

        // Display decoder setting
        public static void DisplayDecoderSetting()
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Error.WriteLine("Decoder Settings: stack={0} ngram={1} max-phrase-word={2} distortion-limit={3} beam-size={4} nBest={5} nThread={6}",
                stackSize, nGram, maxPhraseLen, maxDistortion, beamWidth, nBest, nThread);
            Console.ForegroundColor = ConsoleColor.White;
        }

        // Create model for decoding
        public void CreateModel(Stage stage)
        {
            // Stored before CreateTMandRM, which passes SmtModel.stage to both model constructors.
            SmtModel.stage = stage;
            InitDefaultWeight();
            CreateLM();
            CreateTMandRM();
            // Needs rm, so it must come after CreateTMandRM; e.g. FEATURE.COUNT 10 with 6
            // reordering features requires 16 weights, and 15 configured weights throw.
            featCount = FEATURE.COUNT + rm.featCnt;
            if (weight.Length != featCount)
                throw new Exception("Feature counts is " + featCount + ", BUT the length of weight vector in configuration file is " + weight.Length);
        }

        /// <summary>
        /// Reloads only the translation and reordering models for the new stage; language models,
        /// weights and featCount stay as they were.
        /// </summary>
        public void EnterIntoStage(Stage stage)
        {
            SmtModel.stage = stage;
            CreateTMandRM();
        }

        public void CreateLM()
        {
            if (isUseLM)
            {
                // The literal string NULL counts as no file, the same as a missing option.
                if (lmFile != "NULL" && lmFile != null)
                    lm = new SLM(lmFile);
                else
                    throw new Exception("Can't find language model file, pls specify it by \"LanguageModel\"");
            }

            if (isUseCharLM)
            {
                if (lmFileChar != "NULL" && lmFileChar != null)
                    lmChar = new SLM(lmFileChar);
                else
                    throw new Exception("Can't find character-based language model file, pls specify it by \"LanguageModelChar\"");
            }

            // At least one of the word and character language models must be enabled.
            if (isUseLM == false && isUseCharLM == false)
                throw new Exception("Error! no language model used!");
        }

        public void CreateTMandRM()
        {
            tm = new TranslationModel(SmtModel.stage);
            rm = new LexicalReorderingModel(SmtModel.stage);

            // Target dictionaries come from the freshly built translation model, so they are
            // replaced whenever the models are recreated.
            if (isUseCharLM)
                dictChar = SmtModel.tm.dictTgtChar;

            if (isUseLM)
                dict = SmtModel.tm.dictTgt;
        }

        // Loading default weights
        public static void InitDefaultWeight()
        {
            // The group name joins the prefix with the settings option, so settings chooses which
            // default weight line is read.
            SetWeightByName("default-" + settings);
        }

        public static void SetWeightByName(string groupName)
        {
            // A group absent from the configuration gives null here, and the Split below throws.
            string weightStr = appConfig.GetOptionString(groupName, null);
            string[] w = weightStr.Split(' ');
            // Weights are single-space separated; a doubled space yields an empty item, and
            // float.Parse throws on it.
            weight = Array.ConvertAll<string, float>(w, delegate(string d) { return float.Parse(d); });
        }

        public static void SetFeatWeight(string strWeight)
        {
            string[] w = strWeight.Split(' ');
            // Replaces the whole array, so its length follows the string and isn't checked against
            // featCount here.
            weight = Array.ConvertAll<string, float>(w, delegate(string d) { return float.Parse(d); });
        }

        public static void SetFeatWeight(float[] weight)
        {
            // Copies in place the first featCount entries; the argument must hold at least that
            // many, and extra ones are ignored.
            for (int i = 0; i < featCount; i++)
                SmtModel.weight[i] = weight[i];
        }

        #region interface OF SLM
        public static float GetLMProb(int beg, int end, int[] wid)
        {
            // Needs lm loaded by CreateLM, which happens only when isUseLM is set.
            return lm.GetProb(beg, end, wid);
        }

        public static float GetCLMProb(int beg, int end, int[] wid)
        {
            // Counterpart for the character LM, available only when isUseCharLM is set.
            return lmChar.GetProb(beg, end, wid);
        }
        #endregion
    }
}
