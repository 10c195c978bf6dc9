/*
 * Loads a table of reordering scores and serves them through the GetProb delegate, keyed by phrase
 * text and indexed by reordering type. The stage given to the constructor picks the file from
 * SmtModel, and Utility.ParseReorderingParams fills reoConfig and returns the number of scores per
 * entry. Load then opens the file as a StringDB or, if that throws, reads it as text into rTable.
 * Both lookup paths fall back to the all-zero "<unk>" row added by AddMetaData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace PhraZ
{
    public class LexicalReorderingModel
    {
        public int featCnt;
        public string fn;
        public string rOption;
        public Stage curStage;

        protected static string[] sep = { " ||| " };
        protected static Regex keyValueSep = new Regex(@"\|\|\|");
        protected static Regex valueSep = new Regex(@"\|\|");
        protected static Regex tgtScoreSep = new Regex(@"@@");

        public ReorderingConfig reoConfig;
        public Encoding encoding;      // default is SmtModel.encoding

        public delegate float GetProbDelegate(string key, int reoType);
        public GetProbDelegate GetProb;

        protected bool isReadFromDB;
        protected IDictionary<string, float[]> rTable;
        protected StringDB dbTable;

        public LexicalReorderingModel()
        {

        }

        public LexicalReorderingModel(Stage stage)
        {
            if (curStage == stage)
                return;
            curStage = stage;
            // Training reads the dev model, Testing the test model, and any other stage the decode
            // model.
            string filename = curStage == Stage.Training
                ? SmtModel.devReorderingModel
                : (curStage == Stage.Testing
                    ? SmtModel.testReorderingModel
                    : SmtModel.decodeReorderingModel);
            // fn is null on a new object, so this returns early only when the chosen filename is
            // null.
            if (filename == fn)
                return;
            fn = filename;

            rOption = SmtModel.reoOption;
            encoding = SmtModel.encoding;
            featCnt = Utility.ParseReorderingParams(rOption, ref reoConfig);

            // Nothing is loaded, and GetProb stays null, when no file is named or the options
            // yield zero scores.
            if (fn != null && featCnt != 0)
            {
                Load();
            }
        }

        public float GetProbFromMemory(string key, int reoType)
        {
            float[] value = null;
            // An unknown key falls back to the "<unk>" row, whose scores are all 0; reoType must
            // be below featCnt.
            rTable.TryGetValue(key, out value);
            if (value == null)
                rTable.TryGetValue("<unk>", out value);
            return value[reoType];
        }

        public float GetProbFromDB(string key, int reoType)
        {
            if (dbTable == null)
                throw new Exception("   Reordering Table DB has not initialized yet!");
            string ret = null;
            // The lock serializes database reads across threads that share this model.
            lock (this)
            {
                ret = dbTable.GetValue(key);
            }
            // Missing or empty DB values use rTable's <unk> row.
            if (ret == null || ret.Length == 0)
                return rTable["<unk>"][reoType];
            // The stored value is a list of floats separated by single spaces and parsed with the
            // invariant culture; "0.5 0.3 0.2" with reoType 1 returns 0.3.
            string[] arrProb = ret.Split(new char[] { ' ' });
            float[] prob = Array.ConvertAll<string, float>(arrProb, d => float.Parse(d, CultureInfo.InvariantCulture));
            return prob[reoType];
        }

        public void AddMetaData()
        {
            string key = "<unk>";
            Single[] zero = new Single[featCnt];
            for (int i = 0; i < featCnt; i++)
                zero[i] = 0.0f;
            // Dictionary.Add throws if the table already holds a "<unk>" key.
            rTable.Add(key, zero);
        }

        public void Load()
        {
            //	Db check
            try
            {
                // If StringDB cannot open fn, the exception sends loading to the text reader
                // below.
                dbTable = new StringDB(fn);
                dbTable.CacheSize = 1024;
                isReadFromDB = true;
                // Keys the database lacks fall back to the <unk> row.
                rTable = new Dictionary<string, float[]>();
                AddMetaData();
                Console.WriteLine("Loading DB translation file {0}", fn);
            }
            catch (Exception)
            {
                LoadMemoryTable();
            }

            // GetProb is null until this runs, so callers must not use it before Load.
            GetProb = isReadFromDB ? GetProbFromDB : GetProbFromMemory;
        }

        public void LoadMemoryTable()
        {
            DateTime dtStart, dtEnd;
            dtStart = DateTime.Now;
            Console.Write("Loading lexical reordering model {0}", this.fn);
            using (StreamReader sr = new StreamReader(new FileStream(fn, FileMode.Open), this.encoding))
                LoadMemoryTable(sr);
            dtEnd = DateTime.Now;
            Console.WriteLine(" [{0} ms]", (dtEnd - dtStart).TotalMilliseconds);
        }

        /// <summary>
        /// Reads the lines of a text reordering table, e.g. one handed to the web service.
        /// </summary>
        public void LoadMemoryTable(TextReader sr)
        {
            isReadFromDB = false;
            rTable = new Dictionary<string, Single[]>();

            string line = null;
            string key = null;
            // With FE keys, the line "a ||| b ||| 0.5 0.3 0.2" gives key "a ||| b" and takes its
            // scores from the third field. Otherwise the key is the first field and the scores
            // come from the second.
            int numSegInKey = reoConfig.sT == SideType.FE ? 2 : 1;

            string[] arrProb = null;
            string[] words = null;

            while ((line = sr.ReadLine()) != null)
            {
                words = line.Split(sep, System.StringSplitOptions.None);
                if (numSegInKey == 2)
                    key = words[0] + " ||| " + words[1];
                else
                    key = words[0];

                // Scores must be separated by exactly one space; doubled spaces produce empty
                // entries that fail the count check or float.Parse.
                arrProb = words[numSegInKey].Split(new char[] { ' ' });
                if (arrProb.Length != featCnt)
                    throw new Exception("Distortion Feature Count Mismatch!");
                Single[] prob = new Single[featCnt];
                for (int i = 0; i < featCnt; i++)
                    prob[i] = (float)Math.Log(float.Parse(arrProb[i], CultureInfo.InvariantCulture));
                if (!rTable.ContainsKey(key))
                    rTable.Add(key, prob);		//	only keep the first entry for a key
            }
            AddMetaData();
            // The reader is closed here even when the caller passed it in.
            sr.Close();
        }
    }
}
