/*
 * Puts language-model scores into a contiguous slice of the global feature vector, one slot per
 * language model, through a single shared instance created on first use. CreateAnInstanceWithNFeat
 * must run before CreateAnInstanceWithStartIndex, because End is computed from the NFeat value
 * present at that moment. The static helpers read or write that slice, and they do nothing or
 * return 0 while no instance exists. UpdateFeature adds the score of joining a hypothesis's
 * boundary words to a translation option's words.
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class LanguageModelFeature : FeatureTemplateBase
    {
        public static FeatureTemplateBase staticServer = null;
        public override int Start { get; set; }
        public override int End { get; set; }
        public override int NFeat { get; set; }
        public override float weightDefVal { get { return 1; } }
        public override float weightLowerBound { get { return 0; } }
        public override float weightUpperBound { get { return 5; } }
        public static void CreateAnInstanceWithNFeat(int nFeat)
        {
            if (staticServer == null)
                staticServer = new LanguageModelFeature();
            staticServer.NFeat = nFeat;
        }
        public static FeatureTemplateBase CreateAnInstanceWithStartIndex(int startIndex)
        {
            if (staticServer == null)
                staticServer = new LanguageModelFeature();
            staticServer.Start = startIndex;
            // Example: start 10 with NFeat 2 gives End 11.
            staticServer.End = startIndex + staticServer.NFeat - 1;
            return staticServer;
        }
        public override void UpdateFeature(Hypothesis oldH, Hypothesis newH, Span s, TranslationOption tOpt)
        {
            int gPrev, gTOpt;
            for (int idLM = 0; idLM < Model.NUM_LANGUAGE_MODEL; ++idLM)
            {
                float score = 0;
                // Both sides are cut to at most NGRAM-1 words; the option's words past that point
                // take their precomputed scores further down.
                gPrev = oldH.boundaryWID[idLM].Length < Model.NGRAM - 1 ? oldH.boundaryWID[idLM].Length : Model.NGRAM - 1;
                gTOpt = tOpt.wid[idLM].Length < Model.NGRAM - 1 ? tOpt.wid[idLM].Length : Model.NGRAM - 1;
                int[] widPrev = oldH.boundaryWID[idLM];
                int[] widTOpt = tOpt.wid[idLM];
                int[] wid = new int[gPrev + gTOpt];

                // Only option words are scored, each with begin = max(end - NGRAM, 0) and end =
                // cur + 1. Example: NGRAM 3, two boundary words and a 5-word option give a wid of
                // length 4; cur 2 scores begin 0, end 3, cur 3 scores begin 1, end 4, and option
                // words 2 to 4 come from ScoreLM.
                for (int cur = 0; cur < wid.Length; cur++)
                {
                    if (cur < gPrev)
                        wid[cur] = widPrev[cur];
                    else
                    {
                        wid[cur] = widTOpt[cur - gPrev];
                        int end = cur+1;
                        int begin = end-Model.NGRAM>0?end-Model.NGRAM:0;
                        score+=LanguageModelManager.GetProb(idLM,begin,end,wid);
                    }
                }
                for (int cur = gTOpt; cur < widTOpt.Length; cur++)
                    score += tOpt.ScoreLM[idLM][cur];

                newH.feature[Start + idLM] += score;
            }
        }
        public static float StaticallyGetScore(float[] feat, int id)
        {
            if (staticServer != null)
                return Model.weights[staticServer.Start + id] * (feat[staticServer.Start + id]);
            else
                return 0;
        }

        /// <summary>
        /// Adds val to the slot rather than replacing it; StaticallySetAllFeaturesToVals is the
        /// only helper here that assigns.
        /// </summary>
        public static void StaticSetFeature(float[] feat, int id, float val)
        {
            if (staticServer != null)
                feat[staticServer.Start + id] += val;
        }
        public static void StaticallySetAllFeaturesToOneVal(float[] feat, float val)
        {
            if (staticServer != null)
            {
                for (int fid = 0; fid < staticServer.NFeat; fid++)
                    feat[staticServer.Start + fid] += val;
            }
        }
        /// <summary>
        /// vals must hold at least NFeat values.
        /// </summary>
        public static void StaticallySetAllFeaturesToVals(float[] feat, params float[] vals)
        {
            if (staticServer != null)
            {
                for (int fid = 0; fid < staticServer.NFeat; fid++)
                    feat[staticServer.Start + fid] = vals[fid];
            }
        }
    }
}
