/*
 * Holds a table of reordering scores keyed by source phrase, or by source and target joined with "
 * ||| " when the configured side type is FE, with each entry holding FeatCnt values. From
 * Model.USE_BIN_RULE, the constructor chooses both the loader and the lookup that the public
 * GetProb delegate points to. Both lookups fall back to the "<unk>" entry for missing keys, and
 * AddMetaData creates that entry with zeros.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using Rentetia.PhraZ.RUBIN;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class LexicalReorderingModel
    {
        protected static string[] sep = { " ||| " };
        protected IDictionary<string, float[]> rTable;//  R  T    

        protected Rentetia.PhraZ.RUBIN.RUBINReader rbReader;

        protected int featCnt;
        protected int sideCnt;

        protected int ID;

        public LexicalReorderingModel(string fn, int ID = 0)
        {
            this.ID = ID;

            featCnt = LexicalReorderingModelManager.FeatCnt;
            
            // The side count sets both how many leading fields form the key and which field holds
            // the scores.
            sideCnt = LexicalReorderingModelManager.ReoConfig.sT == SideType.FE ? 2 : 1;

            if (Model.USE_BIN_RULE)
            {
                GetProb = GetProbFromDB;
                LoadFromDB();
            }
            else
            {
                GetProb = GetProbFromASCIIFile;
                LoadFromASCIIFile(fn);
            }
        }

        public void SetProb(string key, float[] score)
        {
            if (rTable == null)
                rTable = new Dictionary<string, float[]>();
            if (rTable.ContainsKey(key))
                return;
            rTable.Add(key, score);
        }

        public void LoadFromDB()
        {
            rbReader = Model.BIN_RULE_READER[ID];
        }

        public void LoadFromASCIIFile(string fn)
        {
            DateTime d1 = DateTime.Now;
            rTable = new Dictionary<string, float[]>();
            string line = null;
            string key = null;
            string[] t = null;
            string[] fields = null;

            using (StreamReader sr = new StreamReader(new FileStream(fn, FileMode.Open), Model.ENCODING))
            while ((line = sr.ReadLine()) != null)
            {
                // Example with FE: "a b ||| x y ||| 0.2 0.3" gives the key "a b ||| x y" and takes
                // scores from field 2, which must split on single spaces into exactly FeatCnt
                // numbers.
                fields = line.Split(sep, StringSplitOptions.None);
                if (sideCnt == 2)
                    key = fields[0] + " ||| " + fields[1];
                else
                    key = fields[0];
                t = fields[sideCnt].Split(new char[] { ' ' });
                if (t.Length != featCnt)
                    throw new Exception("Distortion Feature Count Mismatch!");
                float[] vals = new float[featCnt];
                for (int i = 0; i < featCnt; i++)
                    vals[i] = (float)Math.Log(float.Parse(t[i], System.Globalization.CultureInfo.InvariantCulture));
                // The first line for a key wins and later duplicates are ignored, as in SetProb.
                if (!rTable.ContainsKey(key))
                    rTable.Add(key, vals);
            }
        }

        public delegate float GetProbDelegate(string key, int reoType);
        public GetProbDelegate GetProb;

        public float GetProbFromASCIIFile(string key, int reoType)
        {
            float[] val = null;
            rTable.TryGetValue(key, out val);
            // If neither the key nor "<unk>" is present, val stays null and the indexing throws.
            if (val == null)
                rTable.TryGetValue("<unk>", out val);
            return val[reoType];
        }


        public float GetProbFromDB(string key, int reoType)
        {
            float[] val = null;
            rTable.TryGetValue(key, out val);
            // Found entries are read at reoType plus 4, while the "<unk>" row is read at reoType
            // itself.
            if (val == null || key == "<unk>")
                return rTable["<unk>"][reoType];
            else
                return val[4 + reoType];
        }

        //make a default processed score
        public void AddMetaData()
        {
            if (rTable == null)
                rTable = new Dictionary<string, float[]>();

            string defKey = "<unk>";
            float[] defVal = new float[LexicalReorderingModelManager.FeatCnt];
            for (int i = 0; i < LexicalReorderingModelManager.FeatCnt; i++)
                defVal[i] = 0.0f;
            // Add throws if "<unk>" already exists, so this must be called at most once per table.
            rTable.Add(defKey, defVal);
        }
    }
}
