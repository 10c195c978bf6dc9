/*
 * Abstract base for a decoder input, either a sentence or a lattice, that fills a span chart and
 * estimates future scores. Subclasses build the chart, while this base adds translation-model
 * options or fixed partial translations to PhraseChart cells. UpdateFutureScore then fills
 * FutureCostChart, first with the best single-option score per span and then with the sum of two
 * adjacent sub-spans wherever that sum is higher. Scores here are maximised, so larger is better.
 * GetToptList and GetFutureCost read the finished chart, so UpdateFutureScore must run after the
 * last option is added.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Rentetia.PhraZ.RUBIN;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public abstract class Source
    {
        protected static Regex ptsSep = new Regex(@"\{|\}");
        protected static char[] wordSep = new char[] { ' ' };//space
        protected static string[] wordAndPtSep = new string[] { " |||| " };//split the different field
        protected static string[] ptFieldsSep = new string[] { " ||| " };//split the different phrase

        public string strFC = null;

        public abstract int Length { get; }
        public abstract string Type { get; }

        bool[] isCovered;
        int unkCount;
        TranslationChart chart;
        List<PartialTranslation>[] partialTranslationList;

        protected bool[] IsCovered { get { return isCovered; } set { isCovered = value; } }
        protected int UNKCount { get { return unkCount; } set { unkCount = value; } }
        protected TranslationChart Chart { get { return chart; } set { chart = value; } }
        protected List<PartialTranslation>[] PartialTranslationList { get { return partialTranslationList; } set { partialTranslationList = value; } }

        public abstract void InitTable();
        public abstract void BuildChart();
        public abstract void EnumerateAllPhrases();
        //look up the TM and add the candidate sentence translation 
        public virtual bool AddCommonTranslationOptions(int beg, int end, string phrase, float pathScore = 0)
        {
            if (phrase == "<NULL>")
                return true;    //对插入空则返回TRUE
            IList<TranslationOption>[] toptList = null;
            // On a lookup miss the cell is left untouched and false is returned.
            if (!TranslationModelManager.FindTranslationOptions(phrase, ref toptList))//copy the candidate replace into toptList
                return false;//if not find then return a bool False;
            // float.MinValue is written as a placeholder that UpdateFutureScore later replaces.
            float futureCost = float.MinValue;
            foreach (IList<TranslationOption> list in toptList)//The first coverage tractation candidate of sentence
            {
                if (list == null) continue;   //this table has no match
                foreach (TranslationOption opt in list)//foreach the tractation
                {
                    // Each option is passed through SetDynamicFeatures with the path score, and
                    // the returned option is what the cell stores.
                    Chart.PhraseChart[beg, end].Add(opt.SetDynamicFeatures(opt, new float[] { pathScore }));//add the new translation of candidate;//beg & end are mark record

                }
            }//正常逻辑为 match phrase->[tO-1],[tO-2],[tO-3]...   add 1 & 2 ...in the Trnasion model
            Chart.FutureCostChart[beg, end] = futureCost;

            return true;//unless NULL then return a bool True
        }

        //插入片段翻译和法译源语词段的对应关系
        public virtual void AddPartialTranslationOptions(int beg, int end, string source, string translation, float pathCost = 0)
        {
            TranslationOption tOpt = new PartialTranslationOption(source, translation);
            Chart.PhraseChart[beg, end].Add(tOpt);
            tOpt.PathCost = pathCost;//set partial translation path cost
            // Marking the span covered records that these positions already have a fixed
            // translation.
            for (int i = beg; i <= end; i++)//set the source sentence coverage of partial translation
                IsCovered[i] = true;
        }

        protected float ComputeFutureLMScore(TranslationOption tOpt, ref float score)//change reference of parameter score
        {
            for (int idLM = 0; idLM < Model.NUM_LANGUAGE_MODEL; idLM++)
            {
                score += LanguageModelFeature.StaticallyGetScore(tOpt.Feature, idLM);
            }
            return score;
        }

        protected float ComputeFutureTMScore(TranslationOption tOpt, ref float score)
        {
            // The first four feature slots are weighted directly with Model.weights as the
            // translation-model part.
            for (int fC = 0; fC < 4; fC++)
                score += tOpt.Feature[fC] * Model.weights[fC];
            return score;
        }

        protected void ComputeOtherScore(TranslationOption tOpt, ref float score)
        {
            // Adds the weighted slot 0 of the phrase, word and character count features.
            score += PhraseCountFeature.StaticallyGetScore(tOpt.Feature, 0);
            score += WordCountFeature.StaticallyGetScore(tOpt.Feature, 0);
            score += CharacterCountFeature.StaticallyGetScore(tOpt.Feature, 0);
        }
        //set TO faq
        protected void ComputeToptFutureScore(TranslationOption tOpt, ref float score)
        {
            ComputeFutureLMScore(tOpt, ref score);//pass the score
            ComputeFutureTMScore(tOpt, ref score);
            ComputeOtherScore(tOpt, ref score);
        }
        //count the total faq
        public void UpdateFutureScore()
        {
            float globalScore = 0;
            float score = 0;
            int i, j, k;
            for (i = 0; i < Length; i++)
            {
                if (!IsCovered[i])
                    Chart.FutureCostChart[i, i] = 0;
                for (j = i; j < Length; j++)
                {
                    globalScore = float.MinValue;
                    // An empty cell leaves the span at float.MinValue.
                    foreach (TranslationOption tOpt in Chart.PhraseChart[i, j])
                    {
                        score = 0;
                        ComputeToptFutureScore(tOpt, ref score);
                        if (score > globalScore)
                            globalScore = score;
                    }
                    Chart.FutureCostChart[i, j] = globalScore;
                }
            }
            for (i = 0; i < Length; i++)
                for (j = i; j < Length; j++)
                    for (k = i; k < j; k++)
                    {
                        // A span takes the sum of two adjacent parts when that sum is higher.
                        // Example: [0,0] = -2, [1,1] = -3 and [0,1] = -6 give [0,1] = -5.
                        if ((score = Chart.FutureCostChart[i, k] + Chart.FutureCostChart[k + 1, j]) > Chart.FutureCostChart[i, j])
                            Chart.FutureCostChart[i, j] = score;
                    }
        }

        public IList<TranslationOption> GetToptList(int start, int end)
        {
            return Chart.PhraseChart[start, end];//最佳翻译list
        }

        /// <summary>
        /// Returns the score estimate for an inclusive span, which is valid after
        /// UpdateFutureScore.
        /// </summary>
        public float GetFutureCost(int start, int end)
        {
            return Chart.FutureCostChart[start, end];//翻译可能性的评估list
        }


    }
}
