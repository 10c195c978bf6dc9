/*
 * Shared distortion feature template that measures how far each new source span jumps from where
 * the previous span ended, and owns one slice of the global feature and weight vectors. As with
 * the other templates, its width is set first through CreateAnInstanceWithNFeat, and
 * FeatureManager then assigns its offset. The static helpers index through staticServer.Start. Its
 * weight defaults to -1 and is bounded to [-5, 0], so while the weight stays in bounds larger
 * jumps can only lower a hypothesis score.
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class DistortionFeature : FeatureTemplateBase
    {
        /// <summary>
        /// Created lazily by either factory and reused; while null, the static helpers score 0 and
        /// leave arrays unchanged.
        /// </summary>
        public static FeatureTemplateBase staticServer;
        private int startIndex;
        public override int Start
        {
            get
            {
                return startIndex;
            }
            set
            {
                startIndex = value;
            }
        }
        private int endIndex;
        public override int End
        {
            get
            {
                return endIndex;
            }
            set
            {
                endIndex = value;
            }
        }
        private int nFeat;
        public override int NFeat
        {
            get
            {
                return nFeat;
            }
            set
            {
                nFeat = value;
            }
        }
        public override float weightDefVal
        {
            get
            {
                return (float)-1.0;
            }
        }
        public override float weightLowerBound
        {
            get
            {
                return (float)-5.0;
            }
        }
        public override float weightUpperBound
        {
            get
            {
                return (float)0.0;
            }
        }
        /// <summary>
        /// Width must be set before CreateAnInstanceWithStartIndex, which computes End from it.
        /// </summary>
        public static void CreateAnInstanceWithNFeat(int nFeat)
        {
            if (staticServer == null)
                staticServer = new DistortionFeature();
            staticServer.NFeat = nFeat;
        }
        public static FeatureTemplateBase CreateAnInstanceWithStartIndex(int startIndex)
        {
            if (staticServer == null)
                staticServer = new DistortionFeature();
            staticServer.Start = startIndex;
            // Inclusive end: Start 7 and NFeat 1 give End 7.
            staticServer.End = startIndex + staticServer.NFeat - 1;
            return staticServer;
        }
        //The feature is computed when we extend the hypthesis oldH with span s and translation tOpt
        public override void UpdateFeature(Hypothesis oldH, Hypothesis newH, Span s, TranslationOption tOpt)
        {
            // The jump is measured from the slot right after the previous span's end. With a
            // previous span of [2,3], a new span starting at 4 adds 0, one starting at 7 adds 3,
            // and one starting at 0 adds 4.
            newH.feature[Start] += Math.Abs(oldH.curSpan.end + 1 - s.start);
        }
        //The feature is computed as the distance between two spans.
        public static int ComputeDistortion(int lastEnd, int CurStart)
        {
            // Same formula without a hypothesis: lastEnd 5 and CurStart 2 give |6 - 2| = 4.
            return Math.Abs(lastEnd + 1 - CurStart);
        }
        //Compute the inner product of feature and weight.
        public static float StaticallyGetScore(float[] feat, int id)
        {
            // Scores one slot only; summing over every slot of every template gives the full inner
            // product.
            if (staticServer != null)
                return Model.weights[staticServer.Start + id] * feat[staticServer.Start + id];
            else return (float)0.0;
        }
        /// <summary>
        /// Accumulates into the slot instead of assigning.
        /// </summary>
        public static void StaticSetFeature(float[] feat, int id, float val)
        {
            if (staticServer != null)
                feat[staticServer.Start + id] += val;
        }
        /// <summary>
        /// Adds val to each of the NFeat slots.
        /// </summary>
        public static void StaticallySetAllFeaturesToOneVal(float[] feat, float val)
        {
            if (staticServer != null)
            {
                for (int i = 0; i < staticServer.NFeat; ++i)
                    feat[staticServer.Start + i] += val;
            }
        }
        //Assigns different value to each feature.
        public static void StaticallySetAllFeaturesToVals(float[] feat, params float[] vals)
        {
            // vals must hold at least NFeat entries or indexing throws.
            if (staticServer != null)
            {
                for (int i = 0; i < staticServer.NFeat; ++i)
                    feat[staticServer.Start + i] = vals[i];
            }
        }
    }
}
