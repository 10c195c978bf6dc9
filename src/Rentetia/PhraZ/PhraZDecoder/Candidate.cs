/*
 * Loads tuning or test input into per-sentence DevSent records and turns each decoder n-best heap
 * into DevCandidate entries that carry length statistics, clipped 1- to 4-gram match counts and
 * feature vectors. RefSent precomputes, for each n-gram, the highest count it reaches in any
 * single reference, and GetNGramMatchedCnt clips a hypothesis's counts against that table.
 * TransData reads one source per line, while DevData overrides Read to parse blocks made of a
 * source, a parse line, references and a "====" separator. The base constructor calls the virtual
 * Read, so DevData's override runs during construction. Both keep only inputs whose zero-based
 * index lies between Model.START and Model.END, and the Output methods write results per sentence.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Rentetia.PhraZ.RUBIN;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// Reference set for one source sentence, reduced to per-n-gram maximum counts so hypotheses
    /// can be matched without rescanning the references.
    /// </summary>
    public class RefSent
    {
        /// <summary>
        /// Kept word for word for ClosestRefLen, which needs each reference's word count.
        /// </summary>
        public IList<string> refList;
        /// <summary>
        /// Taken from the caller as given; DevData passes the fewest words among the sentence's
        /// references, and DevSent caps each candidate's sbpwcnt with it.
        /// </summary>
        public int shortestLen;

        /// <summary>
        /// Scratch counts reused by the constructor for each reference and by GetNGramMatchedCnt
        /// for each n-gram order, so two GetNGramMatchedCnt calls on one RefSent must not run at
        /// the same time.
        /// </summary>
        IDictionary<string, int> gramCountOneSent;
        /// <summary>
        /// For each n-gram, the maximum count in any one reference. Example: references "a a b" and
        /// "a b b" give a=2, b=2, "a b"=1, "a a"=1 and "b b"=1.
        /// </summary>
        IDictionary<string, int> gramCountTotal;

        public RefSent(string[] refs, int shortestLen)
        {
            refList = refs;
            this.shortestLen = shortestLen;

            gramCountOneSent = new Dictionary<string, int>();
            gramCountTotal = new Dictionary<string, int>();

            foreach (string refSent in refs)
            {
                // Clearing per reference keeps the counts per sentence, so the merge below takes a
                // maximum rather than a sum.
                gramCountOneSent.Clear();
                string[] words = refSent.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Each position registers the 1- to 4-grams that start there and fit; a 3-word
                // reference yields 3 unigrams, 2 bigrams, one trigram and no 4-gram.
                for (int i = 0; i < words.Length; i++)
                {
                    RegisterNGram(gramCountOneSent, words[i]);
                    if (i + 1 < words.Length)
                        RegisterNGram(gramCountOneSent, words[i] + ' ' + words[i + 1]);
                    if (i + 2 < words.Length)
                        RegisterNGram(gramCountOneSent, words[i] + ' ' + words[i + 1] + ' ' + words[i + 2]);
                    if (i + 3 < words.Length)
                        RegisterNGram(gramCountOneSent, words[i] + ' ' + words[i + 1] + ' ' + words[i + 2] + ' ' + words[i + 3]);
                }
                UpdateGramCountTotal();
            }
        }

        /// <summary>
        /// Folds the current scratch counts into gramCountTotal by keeping the larger count per
        /// n-gram; it must run after one reference's n-grams are registered and before the scratch
        /// is cleared.
        /// </summary>
        public void UpdateGramCountTotal()
        {
            IEnumerator<string> enumerator = gramCountOneSent.Keys.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string key = enumerator.Current;
                int count1 = gramCountOneSent[key];
                int count2 = gramCountTotal.ContainsKey(key) ? gramCountTotal[key] : 0;
                if (gramCountTotal.ContainsKey(key))
                    gramCountTotal[key] = count1 > count2 ? count1 : count2;
                else
                    gramCountTotal.Add(key, count1 > count2 ? count1 : count2);
            }
        }
        public void RegisterNGram(IDictionary<string, int> dict, string gram)
        {
            if (dict.ContainsKey(gram))
                dict[gram]++;
            else
                dict.Add(gram, 1);
        }

        /// <summary>
        /// Returns clipped match counts for orders 1 to 4 at indexes 0 to 3: each distinct
        /// hypothesis n-gram adds the smaller of its own count and its reference maximum. Example:
        /// hypothesis "a a a" against a maximum of a=2 gives match[0]=2; with no references every
        /// entry stays 0.
        /// </summary>
        public int[] GetNGramMatchedCnt(string hyp)
        {
            string[] words = hyp.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            int[] match = new int[4];

            for (int gId = 0; gId < 4; gId++)
            {
                // Clearing the scratch here does not change results because the constructor has
                // already merged its contents into gramCountTotal.
                gramCountOneSent.Clear();
                for (int i = 0; i < words.Length; i++)
                {
                    if (gId == 0)
                        RegisterNGram(gramCountOneSent, words[i]);
                    if (gId == 1 && i + 1 < words.Length)
                        RegisterNGram(gramCountOneSent, words[i] + ' ' + words[i + 1]);
                    if (gId == 2 && i + 2 < words.Length)
                        RegisterNGram(gramCountOneSent, words[i] + ' ' + words[i + 1] + ' ' + words[i + 2]);
                    if (gId == 3 && i + 3 < words.Length)
                        RegisterNGram(gramCountOneSent, words[i] + ' ' + words[i + 1] + ' ' + words[i + 2] + ' ' + words[i + 3]);
                }
                IEnumerator<string> enumerator = gramCountOneSent.Keys.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string key = enumerator.Current;
                    if (gramCountTotal.ContainsKey(key))
                    {
                        int count1 = gramCountOneSent[key];
                        int count2 = gramCountTotal[key];
                        match[gId] += count1 < count2 ? count1 : count2;
                    }
                }
            }
            return match;
        }
    }
    /// <summary>
    /// One distinct translation of a sentence, together with its length statistics, n-gram matches
    /// and feature vector.
    /// </summary>
    public class DevCandidate
    {
        /// <summary>
        /// Counted by Split(' ') without removing empty pieces, unlike the word counts in RefSent
        /// and ClosestRefLen.
        /// </summary>
        public int wCnt;//长度
        public int[] nGramMatch;
        /// <summary>
        /// Set from ClosestRefLen: the reference length nearest the hypothesis length, or 0 when
        /// there are no references.
        /// </summary>
        public int ibmwcnt;
        /// <summary>
        /// Set to the smaller of the references' shortestLen and wCnt, so it is 0 when the sentence
        /// has no references.
        /// </summary>
        public int sbpwcnt;

        /*特征值*/
        public float[] featValue;//这个函数返回由模型生成该句子的特征向量，向量里面分量的个数由模型的总体特征向量决定
        public float slope;
        public float b;
        public string translation;//这个函数返回预测句子，是解码器结果

        /// <summary>
        /// Written by WriteTemp as the dot product of featValue and Model.weights.
        /// </summary>
        float score;
        public float Score { get { return score; } set { score = value; } }

        public override string ToString()
        {
            return translation;
        }
    }
    /// <summary>
    /// Per-sentence state: the parsed source, its references, the best decoded candidate and,
    /// during tuning, every distinct candidate collected across decoding runs.
    /// </summary>
    public class DevSent
    {
        public int candCnt;
        public int nUNK;
        /// <summary>
        /// True after SetNBestListForTraining adds at least one new translation; SetNBestList
        /// always leaves it false.
        /// </summary>
        public bool update;
        public Source source;
        public string parse;
        public RefSent refs;
        public string strBestDerivation;

        public DevCandidate bestDecodingCandidate;
        public List<string> nBestDerivations;
        /// <summary>
        /// Accumulated candidates in first-seen order, kept until CleanForMERT; candDict maps each
        /// normalized translation to the same object, so repeats are merged.
        /// </summary>
        public List<DevCandidate> accCandList;
        public IDictionary<string, DevCandidate> candDict;

        /// <summary>
        /// With an empty reference set, ClosestRefLen returns 0 and sbpwcnt becomes 0 for every
        /// candidate.
        /// </summary>
        public DevSent(string source)
        {
            this.source = CreateSourceInstance(source);
            refs = new RefSent(new string[0], 0);
            accCandList = new List<DevCandidate>();
            candDict = new Dictionary<string, DevCandidate>();
        }
        public DevSent(string source, string parse, RefSent refs)
        {
            this.source = CreateSourceInstance(source);
            this.parse = parse;
            this.refs = refs;
            accCandList = new List<DevCandidate>();
            candDict = new Dictionary<string, DevCandidate>();
        }

        /// <summary>
        /// Input beginning with "((('" is parsed as a word lattice, and anything else as a plain
        /// sentence.
        /// </summary>
        public static Source CreateSourceInstance(string source)
        {
            if (source.StartsWith("((('"))
                return new WordLattice(source);
            else
                return new Sentence(source);
        }

        public delegate string DelegateNormalize(string s);
        static object obj = new object();
        
        /// <summary>
        /// Only the first path becomes bestDecodingCandidate, and the loop breaks right after it.
        /// Plain input has no references, so its match counts stay zero.
        /// </summary>
        public void SetNBestList(HypothesisPathHeap hpHeap)
        {

            nBestDerivations = new List<string>();
            hpHeap.GetNBestPath();
            bestDecodingCandidate = null;
            update = false;
            foreach (HypothesisPath p in hpHeap)
            {
                // Only the first hypothesis of the path supplies the feature vector stored below.
                Hypothesis H = p[0];
                if (bestDecodingCandidate == null)
                {
                    strBestDerivation = p.GetBestDerivation(p);
                    nUNK = p.nUNK;
                    // References pass through the same BLEU.Normalize in DevData.Read, so both
                    // sides are compared in one form.
                    string strHyp = BLEU.Normalize(p.ToString());
                    bestDecodingCandidate = new DevCandidate();
                    bestDecodingCandidate.wCnt = strHyp.Split(' ').Length;
                    bestDecodingCandidate.ibmwcnt = ClosestRefLen(strHyp);
                    bestDecodingCandidate.sbpwcnt = Math.Min(refs.shortestLen, bestDecodingCandidate.wCnt);
                    bestDecodingCandidate.nGramMatch = refs.GetNGramMatchedCnt(strHyp);
                    bestDecodingCandidate.translation = strHyp;
                    bestDecodingCandidate.featValue = H.feature;
                    break;
                }
                else
                    nBestDerivations.Add(p.ToString());
            }
        }

        /// <summary>
        /// Merges every path of the heap into the accumulated candidate pool: new translations get
        /// full statistics and set update, while repeats only take the newer feature vector. The
        /// first enumerated path becomes bestDecodingCandidate, and strBestDerivation is left null.
        /// </summary>
        public void SetNBestListForTraining(HypothesisPathHeap hpHeap,int i = 0)
        {
            hpHeap.GetNBestPath();
            strBestDerivation = null;
            bestDecodingCandidate = null;
            update = false;
            DevCandidate candidate;
            foreach (HypothesisPath p in hpHeap)
            {
                string strHyp = BLEU.Normalize(p.ToString());
                // Length and match statistics depend only on the string and the references, so a
                // repeat keeps them and replaces just the features.
                if (candDict.ContainsKey(strHyp))
                {
                    candidate = candDict[strHyp];
                    candidate.featValue = p.feature;
                }
                else
                {
                    update = true;
                    candidate = new DevCandidate();
                    candidate.wCnt = strHyp.Split(' ').Length;
                    candidate.ibmwcnt = ClosestRefLen(strHyp);
                    candidate.sbpwcnt = Math.Min(refs.shortestLen, candidate.wCnt);
                    candidate.nGramMatch = refs.GetNGramMatchedCnt(strHyp);
                    candidate.translation = strHyp;
                    candidate.featValue = p.feature;
                    candDict.Add(strHyp, candidate);
                    accCandList.Add(candidate);
                }
                if (bestDecodingCandidate == null)
                    bestDecodingCandidate = candidate;   
            }
        }

        /// <summary>
        /// Linear model score: the sum of feature[i] * Model.weights[i] over the feature's length,
        /// so the weights must be at least that long. Example: features {1, 2} with weights {0.5,
        /// 0.25} give 1.0.
        /// </summary>
        public float GetScore(float[] feature)
        {
            float ret = 0;
            for (int i = 0; i < feature.Length; i++)
                ret += feature[i] * Model.weights[i];
            return ret;
        }
        /// <summary>
        /// Rescores every accumulated candidate with the current weights, stores the result in
        /// Score and writes one "score translation" line per candidate.
        /// </summary>
        public void WriteTemp(string fn)
        {
            StreamWriter sw = new StreamWriter(fn);
            foreach (DevCandidate candidate in accCandList)
            {
                candidate.Score = 0;
                for (int i = 0; i < candidate.featValue.Length; i++)
                    candidate.Score += candidate.featValue[i] * Model.weights[i];

                sw.WriteLine("{0} {1}", candidate.Score, candidate);
            }
            // Disposing flushes the buffered lines to the file.
            sw.Dispose();
        }
		
        /// <summary>
        /// Returns the word count of the reference nearest the hypothesis length, preferring the
        /// shorter one on a tie, or 0 with no references. Example: a 5-word hypothesis with
        /// references of 4 and 6 words has a gap of 1 to both and returns 4.
        /// </summary>
        public int ClosestRefLen(string translation)
        {
            string[] words = translation.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int lengthTranslation = words.Length;
            int closest = 0;
            // Starting at the maximum makes sure the first reference is always taken.
            int gap = Int32.MaxValue;//2147483647
            foreach (string refSent in refs.refList)
            {
                string[] refWords = refSent.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
                int lengthRef = refWords.Length;
                if (Math.Abs(lengthRef - lengthTranslation) < gap)
                {
                    gap = Math.Abs(lengthRef - lengthTranslation);
                    closest = lengthRef;
                }
                else if (Math.Abs(lengthRef - lengthTranslation) == gap)
                {
                    if (lengthRef < closest)
                        closest = lengthRef;
                }
            }
            return closest;
        }

        /// <summary>
        /// Drops the pool so the next SetNBestListForTraining starts fresh; update is left as it
        /// is.
        /// </summary>
        public void CleanForMERT()
        {
            accCandList.Clear();
            candDict.Clear();
            bestDecodingCandidate = null;
        }

    }

    public class TransData
    {
        public IList<DevSent> sentList;
        
        public int SentCount { get { return sentList.Count; } }

        public DevSent this[int n] { get { return sentList[n]; } set { sentList[n] = value; } }

        /// <summary>
        /// Read is virtual and runs here, so DevData's override fills sentList before DevData's own
        /// constructor body runs.
        /// </summary>
        public TransData(string transFile)
        {
            sentList = new List<DevSent>();
            Read(transFile);
        }

        public void CleanForMERT()
        {
            foreach (DevSent sent in sentList)
                sent.CleanForMERT();
        }

        public virtual void Read(string file)
        {
            StreamReader sr = new StreamReader(new FileStream(file, FileMode.Open), Model.ENCODING);
            int count = 0;
            string line = null;
            while ((line = sr.ReadLine()) != null)
            {
                if (count < Model.START)
                    count++;
                else if (count > Model.END)
                    break;
                else
                {
                    sentList.Add(new DevSent(line));
                    count++;
                }
            }
            sr.Dispose();
        }

        /// <summary>
        /// Plain input has no references, so callers get null here.
        /// </summary>
        public virtual double[] EvalResult()
        {
            Console.Error.WriteLine("Nothing can be done for non-dev data!");
            return null;
        }

        /// <summary>
        /// Every sentence must have a bestDecodingCandidate, or the loop throws at the first one
        /// that lacks it.
        /// </summary>
        public void OutputTranslation(string fn)
        {
            StreamWriter sw = new StreamWriter(new FileStream(fn, FileMode.Create), Model.ENCODING);
            foreach (DevSent sent in sentList)
                sw.WriteLine(sent.bestDecodingCandidate.translation);
            sw.Dispose();
        }

        /// <summary>
        /// strBestDerivation is filled only by SetNBestList; after SetNBestListForTraining it is
        /// null, and each block holds just the header and the separator.
        /// </summary>
        public void OutputDerivation(string fn)
        {
            int ID = 1;
            StreamWriter sw = new StreamWriter(new FileStream(fn, FileMode.Create), Model.ENCODING);
            foreach (DevSent sent in sentList)
            {
                sw.WriteLine("Sent ID: {0}", ID++);
                sw.Write(sent.strBestDerivation);
                sw.WriteLine("========");
            }
            sw.Dispose();
        }

        public void OutputStats()
        {
            int count = 0;
            foreach (DevSent sent in sentList)
                count += sent.nUNK;
            Console.WriteLine("UNK words : {0}", count);
        }
    }
    
    public class DevData : TransData
    {
        /// <summary>
        /// Sum of the per-sentence shortest reference lengths over the kept sentences.
        /// </summary>
        public int shortestRefLen;
        public int closestRefLen;
        public int sbpLen;

        public DevData(string devFile) : base(devFile) { }

        /// <summary>
        /// Each block is a source line, a parse line, reference lines and a line starting with
        /// "===="; if the last block has no separator, ReadLine returns null and the StartsWith
        /// call throws.
        /// </summary>
        public override void Read(string file)
        {
            StreamReader sr = new StreamReader(new FileStream(file, FileMode.Open), Model.ENCODING);
            int count = 0;
            string line = null;
            List<string> references = new List<string>();
            shortestRefLen = 0;
            while ((line = sr.ReadLine()) != null)
            {
                string s = line;
                string pt = sr.ReadLine();
                // A block without reference lines leaves this at Int32.MaxValue, which is then
                // passed on as the shortest length.
                int shortestRefLenOneSent = Int32.MaxValue;
                references.Clear();
                while (!(line = sr.ReadLine()).StartsWith("===="))
                {
                    string refsent = BLEU.Normalize(line);
                    references.Add(refsent);
                    int lenRef = refsent.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
                    shortestRefLenOneSent = lenRef < shortestRefLenOneSent ? lenRef : shortestRefLenOneSent;
                }
                // The whole block is consumed before the range check, so skipped blocks still move
                // the reader to the next source line.
                if (count < Model.START)
                    count++;
                else if (count > Model.END)
                    break;
                else
                {
                    shortestRefLen += shortestRefLenOneSent;
                    RefSent r = new RefSent(references.ToArray(), shortestRefLenOneSent);
                    sentList.Add(new DevSent(s, pt, r));
                    count++;
                    // The progress line is printed only when Model.USE_BIN_RULE is set; "\r"
                    // rewrites the same console line, and the WriteLine after the loop ends it.
                    if (Model.USE_BIN_RULE)
                        Console.Write("\r{0} sentences have been loaded", count - Model.START);
                }
            }
            Console.WriteLine();
            sr.Dispose();
        }

        public override double[] EvalResult()
        {
            // Results come in the order IBM, NIST, SBP from BLEU.Compute.
            return new double[] { BLEU.Compute(this, Metric.BLEU_IBM), BLEU.Compute(this, Metric.BLEU_NIST), BLEU.Compute(this, Metric.BLEU_SBP) };
        }
    }
}
