using System;
using Order = System.Int32;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// Word Count Feature is never to change during runtime, so a single shared instance serves all callers.
    /// Also, you'll have to set NFeat whenever this class is not needed, esp. set to 0.
    /// </summary>
    public class WordCountFeature : FeatureTemplateBase
    {
        /// <summary>
        /// Both factories reuse this one instance, so Start, End and NFeat persist across calls.
        /// </summary>
        public static FeatureTemplateBase staticServer; //maintains the single shared instance of this class

        private int start;
        public override int Start { get { return start; } set { start = value; } }
        private int end;
        public override int End { get { return end; } set { end = value; } }
        private int nfeat;
        public override int NFeat { get { return nfeat; } set { nfeat=value; } }

        /// <summary>
        /// default weight to be modified during tuning via MERT
        /// </summary>
        public override float weightDefVal
        {
            get { return 0.0f; }
        }

        public override float weightLowerBound
        {
            get { return -5.0f; }
        }

        public override float weightUpperBound
        {
            get { return 5.0f; }
        }

        /// <summary>
        /// Call this before CreateAnInstanceWithStartIndex, since End is derived from NFeat.
        /// </summary>
        public static void CreateAnInstanceWithNFeat(int nFeat)
        {
            if (staticServer == null) staticServer = new WordCountFeature();
            staticServer.NFeat = nFeat;
        }

        //only when WordCountFeature exists
        public static FeatureTemplateBase CreateAnInstanceWithStartIndex(int startIndex)
        {
            if (staticServer == null) staticServer = new WordCountFeature();
            staticServer.Start = startIndex;
            // Example: start 10 and NFeat 1 give End 10. NFeat 0 gives End 9, an empty range.
            staticServer.End = startIndex + staticServer.NFeat - 1;

            return staticServer;
        }

        /// <summary>
        /// Update a particular Feature
        /// </summary>
        public override void UpdateFeature(Hypothesis oldH, Hypothesis newH, Span s, TranslationOption tOpt)
        {
            // Only the slot at Start is accumulated, so the option's word count adds up along the
            // hypothesis.
            newH.feature[Start] += tOpt.Feature[Start];
        }

        public static float StaticallyGetScore(float[] feat, int id)
        {
            // With no instance the feature contributes a score of 0.
            if (staticServer != null) return  Model.weights[staticServer.Start + id] * feat[staticServer.Start + id];
            else return 0.0f;
        }

        public static void StaticallySetFeature(float[] feat, int id, float val)
        {
            // Adds to the existing value rather than overwriting it.
            if (staticServer != null) feat[staticServer.Start + id] += val;
        }

        public static void StaticallySetAllFeaturesToOneVal(float[] feat, float val)
        {
            if (staticServer != null)
                for (int i = 0; i < staticServer.NFeat; i++) feat[staticServer.Start + i] += val;
        }

        public static void StaticallySetAllFeaturesToVals(float[] feat, params float[] vals)
        {
            // Assigns rather than adds, and vals must hold at least NFeat entries.
            if (staticServer != null)
                for (int i = 0; i < staticServer.NFeat; i++) feat[staticServer.Start + i] = vals[i];
        }
    }
}
