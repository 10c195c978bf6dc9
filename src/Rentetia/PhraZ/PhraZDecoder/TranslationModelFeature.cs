using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// Translation-model feature block; only the single static server instance is used, and it owns
    /// the slots Start..End.
    /// </summary>
    public class TranslationModelFeature : FeatureTemplateBase
    {
        /// <summary>
        /// A static FeatureTemplateBase server
        /// </summary>
        public new static FeatureTemplateBase staticServer;

        /// <summary>
        /// The start index of feature
        /// </summary>
        public override int Start { get; set; }

        /// <summary>
        /// The end index of feature
        /// </summary>
        public override int End { get; set; }

        /// <summary>
        /// #features
        /// </summary>
        public override int NFeat { get; set; }

        public override float weightDefVal
        {
            get { return 1.0f; }
        }

        public override float weightLowerBound
        {
            get { return 0.0f; }
        }

        public override float weightUpperBound
        {
            get { return 3.0f; }
        }

        /// <summary>
        /// Set up a static instance of TranslationModelFeature
        /// </summary>
        /// <param name="nFeat"></param>
        public new static void CreateAnInstanceWithNFeat(int nFeat)
        {
            if (staticServer == null)
                staticServer = new TranslationModelFeature();
            // NFeat must be set before CreateAnInstanceWithStartIndex, because End is derived from
            // it.
            staticServer.NFeat = nFeat;
        }

        /// <summary>
        /// Set up a static instance of TranslationModelFeature with a start feature index
        /// </summary>
        /// <param name="startIndex">the start index of feature</param>
        /// <returns></returns>
        public new static FeatureTemplateBase CreateAnInstanceWithStartIndex(int startIndex)
        {
            if (staticServer == null)
                staticServer = new TranslationModelFeature();
            staticServer.Start = startIndex;
            // End is inclusive, e.g. Start 5 with NFeat 4 gives End 8.
            staticServer.End = startIndex + staticServer.NFeat - 1;
            return staticServer;
        }

        /// <summary>
        /// Update translation model feature
        /// </summary>
        /// <param name="oldH">old hypothesis</param>
        /// <param name="newH">new hypothesis</param>
        /// <param name="s">input span</param>
        /// <param name="tOpt">translation option</param>
        public override void UpdateFeature(Hypothesis oldH, Hypothesis newH, Span s, TranslationOption tOpt)
        {
            // Exactly four scores are added here no matter what NFeat is, so NFeat must be at
            // least 4.
            newH.feature[Start] += tOpt.Feature[Start];
            newH.feature[Start + 1] += tOpt.Feature[Start + 1];
            newH.feature[Start + 2] += tOpt.Feature[Start + 2];
            newH.feature[Start + 3] += tOpt.Feature[Start + 3];
        }

        /// <summary>
        /// Get weighted score for all translation model features
        /// </summary>
        /// <param name="feat">all features</param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static float StaticallyGetScore(float[] feat, int id)
        {
            if (staticServer != null)
                return Model.weights[staticServer.Start + id] * feat[staticServer.Start + id];

            return 0;
        }
        /// <summary>
        /// Set translation model feature
        /// </summary>
        /// <param name="feat">feature array</param>
        /// <param name="id">feature index</param>
        /// <param name="val">feature value</param>
        public static void StaticSetFeature(float[] feat, int id, float val)
        {
            // Despite the name this adds to the slot; a feature that has not been created is left
            // alone.
            if (staticServer != null)
                feat[staticServer.Start + id] += val;
        }

        /// <summary>
        /// Set translation model feature
        /// </summary>
        /// <param name="feat">feature array</param>
        /// <param name="val">feature value</param>
        public static void StaticallySetAllFeaturesToOneVal(float[] feat, float val)
        {
            if (staticServer != null)
                for (int i = 0; i < staticServer.NFeat; i++)
                    feat[staticServer.Start + i] += val;
        }

        public static void StaticallySetAllFeaturesToVals(float[] feat, params float[] vals)
        {
            // Overwrites where the other setters add; vals must hold at least NFeat entries.
            if (staticServer != null)
                for (int i = 0; i < staticServer.NFeat; i++)
                    feat[staticServer.Start + i] = vals[i];
        }
    }
}
