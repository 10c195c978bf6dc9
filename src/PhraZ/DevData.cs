using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace PhraZ
{
    /// <summary>
    /// Store one translation option
    /// </summary>
    public class Candidate
    {
        /// <summary>
        /// Set only by GetCandidate; AddCandidate alone leaves it at zero.
        /// </summary>
        public int wCnt; // length of this hyp.
        public int[] nGramMatch; //match times for 1..4 gram
        /// <summary>
        /// Closest reference length, used by the IBM brevity penalty.
        /// </summary>
        public int ibmwcnt; // ibm bp length
        /// <summary>
        /// The shortest reference length capped by the hypothesis length, used by the SBP penalty.
        /// </summary>
        public int sbpwcnt; // sbp bp length

        public float[] featValue;
        public string translation;
        public float slope;
        public float b;

        public override string ToString(){
            return translation;
        }
    }

    /// <summary>
    /// Translation stored (hierarchical phrase) for a sentence
    /// </summary>
    public class DevSent {
        public int candCnt; //no use
        public int ThreadID; //no use
        /// <summary>
        /// When starting running an iteration, it indicates whether devsent has changed, if changed, then rebuild PB.
        /// </summary>
        public bool update;


        public string source; // source sent
        public string parse; // path trace of CYK decoding or couverage of Staggard Decoding
        /// <summary>
        /// reference sentences of this dev sentence
        /// </summary>
        public RefSent refs;
        public string strBestDerivation;

        public Candidate bestDecodingCandidate;
        // used to delete duplicate Candidate
        public List<Candidate> candList;
        public IDictionary<String, Candidate> candDict;
        /// <summary>
        /// Add a translation as candidate, or return the existing candidate with the same translation
        /// </summary>
        /// <param name="normt">normlized, post processing</param>
        public Candidate AddCandidate(String normt) {
            // Duplicates are found by the exact normalized string; a trailing space makes it a
            // different key.
            if (candDict.ContainsKey(normt)) return candDict[normt];

            Candidate newCandidate = new Candidate();
            // Set only when a new translation is added; a repeated one leaves the flag as it was.
            update = true;
            newCandidate.nGramMatch = refs.GetNGramMatchedCnt(normt);
            newCandidate.translation = normt;
            newCandidate.ibmwcnt = ClosestRefLen(normt);
            // Capped at the hypothesis length. Example: shortest reference 12, hypothesis 9 gives
            // 9.
            newCandidate.sbpwcnt = Math.Min(refs.shortestLen, normt.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length);
            candList.Add(newCandidate);
            candDict.Add(normt, newCandidate);

            return newCandidate;
        }

        public DevSent(string source) {
            this.source = source;
            candList = new List<Candidate>();
            candDict = new Dictionary<String, Candidate>();
        }
        public DevSent(string source, string parse, RefSent refs)
        {
            this.source = source;
            this.parse = parse;
            this.refs = refs;
            candList = new List<Candidate>();
            candDict = new Dictionary<String, Candidate>();
        }

        /// <summary>
        /// When two references are equally close, the shorter one wins. Example: hypothesis 10,
        /// references 8 and 12 give 8. With no references the result is 0.
        /// </summary>
        public int ClosestRefLen(String translation) {
            String[] words = translation.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int tlen = words.Length;
            int bestLen = 0;
            int bestDiff = int.MaxValue;
            
            foreach (string reference in refs.refList)
            {
                String[] words2 = reference.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int rlen = words2.Length;
                if (Math.Abs(rlen - tlen) < bestDiff)
                {
                    bestDiff = Math.Abs(rlen - tlen);
                    bestLen = rlen;
                }
                else if (Math.Abs(rlen - tlen) == bestDiff && rlen < bestLen)
                    bestLen = rlen;
            }
            return bestLen;
        }
        /// <summary>
        /// Select the best candidates (1-best currently) and return it
        /// </summary>
        public Candidate GetCandidate(Decoder d, int nround) { 
            // Decoding runs before the derivation and candidates are read from the decoder.
            d.Decode(source);

            strBestDerivation = d.strBestDerivation;

            bestDecodingCandidate = null;
            // Set again only when this decoding brings a new translation.
            update = false;
            if (d.DecodingCandidate.Count == 0)
            {
                // An empty result is stored as an empty-string candidate with zero features, so
                // scoring always has a best candidate.
                Candidate cand = AddCandidate("");
                cand.featValue = new float[SmtModel.featCount];
                bestDecodingCandidate = cand;
            }

            String normt;
            foreach (Candidate cand in d.DecodingCandidate) {
                normt = Normalize(cand.translation);//later don't be bothered to normalize anymore
                Candidate newCandidate = AddCandidate(normt);
                // Counts and features are reassigned even for an existing candidate, so the latest
                // decoder features replace earlier ones.
                newCandidate.wCnt = normt.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
                newCandidate.ibmwcnt = ClosestRefLen(normt);
                newCandidate.sbpwcnt = Math.Min(refs.shortestLen, newCandidate.wCnt);
                newCandidate.featValue = cand.featValue;
                // The first decoder candidate is taken as the 1-best.
                if (bestDecodingCandidate == null)
                    bestDecodingCandidate = newCandidate;
            }

            return bestDecodingCandidate; 
        }

        //return string may add empty spac at the end. so it may have duplicate strings with different trailing spaces!
        public delegate string DelegateNormalize(string s);
        public static DelegateNormalize Normalize;

        /// <summary>
        /// The normalizer is chosen once, when the type is first used, so
        /// SmtModel.isNormalizeCharacter must be set before any DevSent or DevData use.
        /// </summary>
        static DevSent() { 
            Normalize = SmtModel.isNormalizeCharacter ? new DelegateNormalize(Normalization.NormalizeChinese) :
                                                        new DelegateNormalize(Normalization.NormalizeEnglish);
        }
    }

    /// <summary>
    /// Store all DevSents (Unique) and references
    /// </summary>
    public class DevData
    {
        public int shortestRefLen; //for smt DevData, sum of smallest refslen of each sawyer
        public int closestRefLen; //for ibm DevData, sum of closest reflen for each sawyer
        public int sbpLen; //min { the length of highest-BLEU candidate from C(e_i),r_i^-}
        public int sentCnt;//no use

        public IList<DevSent> sentList;

        public DevSent this[int n]
        {
            get
            {
                return sentList[n];
            }
            set
            {
                sentList[n] = value;
            }
        }

        /// <summary>
        /// initialize devdata by reading devfile
        /// </summary>
        /// <param name="devFile"></param>
        /// <param name="isCaseSensitive"></param>
        public DevData(string devFile, bool isCaseSensitive = false)
        {
            sentList = new List<DevSent>();

            ReadDevFile(devFile, isCaseSensitive);
        }

        /// <summary>
        /// Each record is a source line, a tokenized line, and reference lines up to a line
        /// starting with "====". A file that ends before that marker throws a
        /// NullReferenceException.
        /// </summary>
        public void ReadDevFile(string file, bool isCaseSensitive = false) {
            string str = null;
            List<string> strRefsList = new List<string>();

            // Running sum over all sentences; the local of the same name below holds one
            // sentence's minimum.
            shortestRefLen = 0;// each reference has been incrased shortestRefLen during reading sents
            using (StreamReader streamDevFile = new StreamReader(new FileStream(file, FileMode.Open), SmtModel.encoding))
            while ((str = streamDevFile.ReadLine()) != null)
            {
                String srcSentOldStr = str;
                String srcSentParsedStr = streamDevFile.ReadLine(); // tokenized source side sentence

                // With no references this stays int.MaxValue and the sum overflows.
                int shortestRefLen = int.MaxValue;
                strRefsList.Clear(); // for each src sent, push to 4 references.
                while ((str = streamDevFile.ReadLine()).StartsWith("====") == false) {
                    String processedRef = DevSent.Normalize(str);
                    strRefsList.Add(processedRef);
                    int wordsSum = processedRef.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries).Length;
                    shortestRefLen = wordsSum < shortestRefLen ? wordsSum : shortestRefLen;
                }
                ++sentCnt;
                this.shortestRefLen += shortestRefLen;
                RefSent currentSentRef = new RefSent(strRefsList.ToArray(), shortestRefLen);
                sentList.Add(new DevSent(srcSentOldStr, srcSentParsedStr, currentSentRef));
            }
        }

        /// <summary>
        /// compute the BLEU score  based on the count of match and ngram
        /// </summary>
        /// <param name="devData"></param>
        /// <param name="statMatch">multi-said count match</param>
        /// <param name="statNgram">multi-said ngram count</param>
        /// <returns></returns>
        public static double ComputeBLEU(DevData devData, int[] statMatch, int[] statNgram, EvalMetric metric)
        {
            // The brevity penalty is the log of the usual BP: 1 - r/c, clamped to at most 0.
            // Example: r = 90, c = 100 gives 0.1, clamped to 0; r = 110 gives -0.1.
            double brevityPenalty = metric == EvalMetric.NIST ? 1 - 1.0 * devData.shortestRefLen / statNgram[0] :
                                    metric == EvalMetric.IBM ? 1 - 1.0 * devData.closestRefLen / statNgram[0] :
                                                                1 - 1.0 * devData.shortestRefLen / devData.sbpLen;
            brevityPenalty = brevityPenalty > 0 ? 0 : brevityPenalty;

            double smoothBLEU = 0;
            for (int n = 0; n < 4; ++n) { 
                // Orders with zero matches are skipped, so they add nothing instead of log 0. This
                // still divides by 4, so the result is a smoothed score.
                if (statMatch[n] != 0)
                    smoothBLEU += Math.Log((double)statMatch[n] / statNgram[n]);
            }
            return Math.Exp(smoothBLEU / 4 + brevityPenalty);
        }

        /// <summary>
        /// The IBM and SBP length sums are rebuilt from the current best candidates, so this must
        /// run before the four-argument overload reads them. shortestRefLen comes from reading the
        /// file.
        /// </summary>
        public static double ComputeBLEU(DevData devData, EvalMetric metric, StreamWriter w = null)
        {
            int[] nGramMatch = new int[4];
            int[] nGramCnt = new int[4];
            devData.closestRefLen = 0;
            devData.sbpLen = 0;
            for (int i = 0; i < devData.sentCnt; ++i)
            {
                Candidate bestDecodingCandidate = devData[i].bestDecodingCandidate;
                if (bestDecodingCandidate == null) 
                    Console.Error.WriteLine("{0}: {1}", i, devData[i].source);

                if (w != null)
                {
                    w.WriteLine(bestDecodingCandidate.ToString());
                    if (SmtModel.isPrintDerivation) w.WriteLine(devData[i].strBestDerivation);
                }

                for (int n = 0; n < 4; ++n)
                {
                    nGramMatch[n] += bestDecodingCandidate.nGramMatch[n];
                    // A sentence of w words has w - n n-grams of order n + 1, never fewer than
                    // zero. Example: w = 2 gives 2, 1, 0, 0.
                    nGramCnt[n] += Math.Max(0, bestDecodingCandidate.wCnt - n);
                }
                int transLen = bestDecodingCandidate.translation.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;//actually = wCnt, ((len(T)))
                devData.closestRefLen += devData[i].ClosestRefLen(bestDecodingCandidate.translation);
                devData.sbpLen += Math.Min(transLen, devData[i].refs.shortestLen);
            }

            return metric == EvalMetric.NIST ? ComputeBLEU(devData, nGramMatch, nGramCnt, EvalMetric.NIST) :
                   metric == EvalMetric.IBM ? ComputeBLEU(devData, nGramMatch, nGramCnt, EvalMetric.IBM) :
                   metric == EvalMetric.SBP ? ComputeBLEU(devData, nGramMatch, nGramCnt, EvalMetric.SBP) : 0;
        }
    }
}
