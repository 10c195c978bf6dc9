using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// Path-cost (distortion) feature; it reads word-lattice distances, so the source must be a
    /// WordLattice.
    /// </summary>
    public class PathCostFeature : FeatureTemplateBase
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
            get { return 0f; }
        }

        public override float weightLowerBound
        {
            get { return -5f; }
        }

        public override float weightUpperBound
        {
            get { return 5f; }
        }

        /// <summary>
        /// Setup a static instance of PathCostFeature
        /// </summary>
        /// <param name="nFeat"></param>
        public new static void CreateAnInstanceWithNFeat(int nFeat)
        {
            if (staticServer == null)
                staticServer = new PathCostFeature();
            staticServer.NFeat = nFeat;
        }

        /// <summary>
        /// Set up a static instance of PathCostFeature with a start feature index
        /// </summary>
        /// <param name="startIndex">the start index of feature</param>
        /// <returns></returns>
        public new static FeatureTemplateBase CreateAnInstanceWithStartIndex(int startIndex)
        {
            if (staticServer == null)
                staticServer = new PathCostFeature();
            staticServer.Start = startIndex;
            staticServer.End = startIndex + staticServer.NFeat - 1;
            return staticServer;
        }

        /// <summary>
        /// Update distortion feature
        /// </summary>
        /// <param name="oldH">old hypothesis</param>
        /// <param name="newH">new</param>
        /// <param name="s">input span</param>
        /// <param name="tOpt">translation option</param>
        public override void UpdateFeature(Hypothesis oldH, Hypothesis newH, Span s, TranslationOption tOpt)
        {
            // The source must be a WordLattice, or the cast yields null and the lookup throws.
            newH.feature[Start] += ComputeDistortion(oldH.source as WordLattice, oldH.curSpan.end, s.start);

        }

        /// <summary>
        /// distortion model for word lattices
        /// </summary>
        public int ComputeDistortion(WordLattice wl, int lastEnd, int CurStart)
        {
            // The indices are ordered so the matrix is always read with the smaller position
            // first, e.g. last 2 and next 5 read Dist[2,4].
            return lastEnd < CurStart ? wl.Dist[lastEnd, CurStart-1] : wl.Dist[CurStart-1, lastEnd]; 
        }

        /// <summary>
        /// Get weighted score for all path cost features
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
        /// Set path cost feature
        /// </summary>
        /// <param name="feat">feature array</param>
        /// <param name="id">feature index</param>
        /// <param name="val">feature value</param>
        public static void StaticSetFeature(float[] feat, int id, float val)
        {
            if (staticServer != null)
                feat[staticServer.Start + id] += val;
        }

        /// <summary>
        /// Set path cost feature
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
            if (staticServer != null)
                for (int i = 0; i < staticServer.NFeat; i++)
                    feat[staticServer.Start + i] = vals[i];
        }

        /// <summary>
        /// Stores only the first value, as the option's path cost, not in the feature array.
        /// </summary>
        public new static void SetNonLocalFeatures(TranslationOption tOpt, params float[] vals)
        {
            tOpt.PathCost = vals[0];
        }
    }
}
