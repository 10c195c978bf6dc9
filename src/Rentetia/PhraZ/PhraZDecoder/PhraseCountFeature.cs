/*
 * Implements a feature template whose values and weights occupy the range Start to End of the
 * shared feature arrays, served through one lazily created static instance. Callers set NFeat
 * first and the start index second, which derives End. Until that instance exists, the static
 * helpers do nothing or score zero. The default weight is 0, with bounds of -5 and 5.
 */
using System;


namespace Rentetia.PhraZ.PhraZDecoder
{
    public class PhraseCountFeature : FeatureTemplateBase
    {
        /// <summary>
        /// Both factories share this object, so the second call configures the same instance the
        /// first one created.
        /// </summary>
        public static FeatureTemplateBase staticServer = null;

        public override int Start { get; set; }

        public override int End { get; set; }

        public override int NFeat { get; set; }

        public override float weightDefVal
        {
            get { return 0.0f; }
        }
        public override float weightLowerBound
        {
            get { return -5; }
        }
        public override float weightUpperBound
        {
            get { return 5; }
        }

        public static void CreateAnInstanceWithNFeat(int nFeat)
        {
            if (staticServer == null)
                staticServer = new PhraseCountFeature();
            staticServer.NFeat = nFeat;
        }

        public static FeatureTemplateBase CreateAnInstanceWithStartIndex(int startIndex)
        {
            if (staticServer == null)
                staticServer = new PhraseCountFeature();
            staticServer.Start = startIndex;
            // End is inclusive and depends on NFeat being set first: Start 12 with NFeat 1 gives
            // End 12, while calling this before CreateAnInstanceWithNFeat leaves NFeat 0 and End
            // 11.
            staticServer.End = startIndex + staticServer.NFeat - 1;
            return staticServer;
        }

        public override void UpdateFeature(Hypothesis oldH, Hypothesis newH, Span s, TranslationOption tOpt)
        {            
            // Accumulates only the first slot, adding the option's value at Start onto what newH
            // already holds.
            newH.feature[Start] += tOpt.Feature[Start];            
        }

        public static float StaticallyGetScore(float[] feat, int id)
        {
            // Weighted score of one feature: a weight of 0.5 and a feature value of 3 at Start +
            // id give 1.5.
            if (staticServer != null)
                return Model.weights[staticServer.Start + id] * feat[staticServer.Start + id];
            else
                return 0;
        }
        public static void StaticallySetFeature(float[] feat, int id, float val)
        {
            // Adds val to the current value rather than replacing it.
            if (staticServer != null)
                feat[staticServer.Start + id] += val;
        }
        public static void StaticallySetAllFeaturesToOneVal(float[] feat, float val)
        {
            if (staticServer != null)
            {
                for (int i = 0; i < staticServer.NFeat; i++)
                    feat[staticServer.Start + i] += val;
            }
        }
        public static void StaticallySetAllFeaturesToVals(float[] feat, params float[] vals)
        {
            if (staticServer != null)
            {
                // Assigns instead of adding; vals must hold at least NFeat values or the loop
                // throws.
                for (int i = 0; i < staticServer.NFeat; i++)
                    feat[staticServer.Start + i] = vals[i];
            }
        }
    }
}
