using System;
using System.Collections.Generic;

namespace PhraZ
{
    /// <summary>
    /// The translation options of every source span of one sentence or word lattice (0-based,
    /// inclusive spans), with their language model scores and the future score of each span.
    /// </summary>
    public class TranslationTable
    {
        public static bool isUsePathCost = SmtModel.isUsePathCost;
        public static bool isUseUNKCharLen = SmtModel.isUseUNKCharLen;

        /// <summary>
        /// Words of a sentence, or columns of a lattice.
        /// </summary>
        public int size;
        public string[] words;
        /// <summary>
        /// Best weighted score of covering each span, from its own options or from two sub-spans.
        /// </summary>
        public float[,] fcTable;
        private List<TranslationOption>[,] chart;
        private HashSet<string> phrasesFound = new HashSet<string>();

        public TranslationTable(string src)
        {
            if (Utility.IsWordLattice(src))
            {
                WordLattice wl = new WordLattice(src);
                size = wl.size - 1;
                chart = new List<TranslationOption>[size, size];
                for (int i = 0; i < size; i++)
                    AddLatticePhrases(wl, i, i, "", 0, 0);
            }
            else
            {
                words = src.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                size = words.Length;
                chart = new List<TranslationOption>[size, size];
                for (int i = 0; i < size; i++)
                    for (int j = i; j < size && j - i < SmtModel.maxPhraseLen; j++)
                        AddOptions(i, j, string.Join(" ", words, i, j - i + 1), 0);
                for (int i = 0; i < size; i++)
                    if (chart[i, i] == null)
                        AddUNKOption(i, i, words[i], 0);
            }
            ComputeFutureScores();
        }

        /// <summary>
        /// Adds the options of every phrase read along the arcs from node to later nodes, for
        /// spans starting at start; an empty arc adds no word, and an arc whose word has no
        /// translation gets an unknown-word option.
        /// </summary>
        private void AddLatticePhrases(WordLattice wl, int start, int node, string phrase, int nWords, float cost)
        {
            for (int end = node + 1; end <= size; end++)
            {
                List<LatticeArc> arcs = wl.GetArcListBetween(node, end);
                if (arcs == null) continue;
                foreach (LatticeArc arc in arcs)
                {
                    bool isNull = arc.IsNullArc();
                    int n = nWords + (isNull ? 0 : 1);
                    if (n > SmtModel.maxPhraseLen) continue;
                    string p = isNull ? phrase : (phrase == "" ? arc.label : phrase + " " + arc.label);
                    float c = cost + (float)arc.cost;
                    if (n > 0 && !AddOptions(start, end - 1, p, c) && n == 1 && nWords == 0)
                        AddUNKOption(start, end - 1, p, c);
                    AddLatticePhrases(wl, start, end, p, n, c);
                }
            }
        }

        /// <summary>
        /// Adds the table's options for phrase on span [start, end] once; false when it has none.
        /// </summary>
        private bool AddOptions(int start, int end, string phrase, float pathCost)
        {
            string key = start + " " + end + " " + phrase;
            if (phrasesFound.Contains(key)) return true;
            IList<TranslationOption> list = SmtModel.tm.FindTranslationOption(phrase);
            if (list == null) return false;
            phrasesFound.Add(key);
            foreach (TranslationOption tOpt in list)
                Add(start, end, isUsePathCost ? WithPathCost(tOpt, pathCost) : tOpt);
            return true;
        }

        private void AddUNKOption(int start, int end, string word, float pathCost)
        {
            TranslationOption tOpt = SmtModel.tm.AddUNKTranslationOption(word);
            if (isUseUNKCharLen)
                tOpt.feature[FEATURE.UNK_CHAR_LEN] = word.Length;
            Add(start, end, isUsePathCost ? WithPathCost(tOpt, pathCost) : tOpt);
        }

        /// <summary>
        /// A copy of a shared table option that carries the path cost of this lattice path.
        /// </summary>
        private static TranslationOption WithPathCost(TranslationOption tOpt, float pathCost)
        {
            TranslationOption copy = new TranslationOption
            {
                twid = tOpt.twid, twidChar = tOpt.twidChar, source = tOpt.source, translation = tOpt.translation,
                translationChar = tOpt.translationChar, feature = (float[])tOpt.feature.Clone(), pathCost = pathCost
            };
            copy.feature[FEATURE.LATTICE_PATH_COST] = pathCost;
            return copy;
        }

        private void Add(int start, int end, TranslationOption tOpt)
        {
            SetLMScores(tOpt);
            if (chart[start, end] == null)
                chart[start, end] = new List<TranslationOption>();
            chart[start, end].Add(tOpt);
        }

        /// <summary>
        /// Scores each target word given the option's words before it, up to nGram-1 of them.
        /// </summary>
        private static void SetLMScores(TranslationOption tOpt)
        {
            if (SmtModel.isUseLM && tOpt.scoreLM == null)
                tOpt.scoreLM = Score(tOpt.twid, SmtModel.GetLMProb);
            if (SmtModel.isUseCharLM && tOpt.scoreLMChar == null)
                tOpt.scoreLMChar = Score(tOpt.twidChar, SmtModel.GetCLMProb);
        }

        private static float[] Score(int[] wid, GetLMProbDelegate getProb)
        {
            float[] score = new float[wid.Length];
            for (int i = 0; i < wid.Length; i++)
                score[i] = getProb(Math.Max(0, i - SmtModel.nGram + 1), i + 1, wid);
            return score;
        }

        /// <summary>
        /// The weighted score of an option without the features that depend on its context.
        /// </summary>
        private static float FutureScore(TranslationOption tOpt)
        {
            float[] w = SmtModel.weight;
            float score = 0;
            for (int k = 0; k < FEATURE.COUNT; k++)
                if (k != FEATURE.LM && k != FEATURE.LM_CHAR && k != FEATURE.DISTORTION)
                    score += w[k] * tOpt.feature[k];
            if (SmtModel.isUseLM)
                foreach (float s in tOpt.scoreLM) score += w[FEATURE.LM] * s;
            if (SmtModel.isUseCharLM)
                foreach (float s in tOpt.scoreLMChar) score += w[FEATURE.LM_CHAR] * s;
            return score;
        }

        private void ComputeFutureScores()
        {
            fcTable = new float[size, size];
            for (int len = 1; len <= size; len++)
                for (int i = 0; i + len - 1 < size; i++)
                {
                    int j = i + len - 1;
                    fcTable[i, j] = float.MinValue;
                    if (chart[i, j] != null)
                        foreach (TranslationOption tOpt in chart[i, j])
                            fcTable[i, j] = Math.Max(fcTable[i, j], FutureScore(tOpt));
                    for (int k = i; k < j; k++)
                        fcTable[i, j] = Math.Max(fcTable[i, j], fcTable[i, k] + fcTable[k + 1, j]);
                }
        }

        /// <summary>
        /// The options of span [start, end], or null when it has none.
        /// </summary>
        public IList<TranslationOption> GetToptList(int start, int end)
        {
            return chart[start, end];
        }

        /// <summary>
        /// The table's options for a phrase, e.g. the sentence end "&lt;/s&gt;".
        /// </summary>
        public IList<TranslationOption> GetToptList(string phrase)
        {
            IList<TranslationOption> list = SmtModel.tm.FindTranslationOption(phrase);
            foreach (TranslationOption tOpt in list)
                SetLMScores(tOpt);
            return list;
        }

        public bool HasTranslationOption(int start, int end)
        {
            return chart[start, end] != null;
        }
    }
}
