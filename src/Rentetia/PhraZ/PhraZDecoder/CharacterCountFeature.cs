/*
 * Keeps one shared character-count feature template in staticServer and gives it a slice [Start,
 * End] of the global feature and weight vectors. CreateAnInstanceWithNFeat fixes the slice width
 * (OtherModelManager.SetFeatureNumber passes 1). CreateAnInstanceWithStartIndex then places the
 * slice at the running offset that FeatureManager passes in through reflection, so the width must
 * be set first. The static helpers read and write feature arrays through that slice. While no
 * instance exists they score 0 or leave arrays unchanged.
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class CharacterCountFeature : FeatureTemplateBase
    {
        /// <summary>
        /// Both factory methods create this lazily and reuse it, so repeated calls change the same
        /// object; null means the template has not been configured.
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
        /// <summary>
        /// Default weight 0 with bounds -5 to 5; SetDefaultWeight copies these into every slot of
        /// the slice.
        /// </summary>
        public override float weightDefVal
        {
            get
            {
                return (float)0.0;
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
                return (float)5.0;
            }
        }
        /// <summary>
        /// Must run before CreateAnInstanceWithStartIndex; a width left at 0 gives End = Start - 1
        /// and adds nothing to FeatureManager's running total.
        /// </summary>
        public static void CreateAnInstanceWithNFeat(int nFeat)
        {
            if (staticServer == null)
                staticServer = new CharacterCountFeature();
            staticServer.NFeat = nFeat;
        }
        public static FeatureTemplateBase CreateAnInstanceWithStartIndex(int startIndex)
        {
            if (staticServer == null)
                staticServer = new CharacterCountFeature();
            staticServer.Start = startIndex;
            // End is inclusive: Start 4 with NFeat 1 gives End 4.
            staticServer.End = startIndex + staticServer.NFeat - 1;
            return staticServer;
        }
        public override void UpdateFeature(Hypothesis oldH, Hypothesis newH, Span s, TranslationOption tOpt)
        {
            // Only the first slot is touched; the option's stored value at the same index is
            // added, so the total accumulates along the chain of extended hypotheses.
            newH.feature[Start] += tOpt.Feature[Start];
        }
        public static float StaticallyGetScore(float[] feat, int id)
        {
            if (staticServer != null)
                return Model.weights[staticServer.Start + id] * feat[staticServer.Start + id];
            else
                return (float)0.0;
        }
        /// <summary>
        /// Adds val rather than assigning it, so repeated calls accumulate.
        /// </summary>
        public static void StaticallySetFeature(float[] feat, int id, float val)
        {
            if (staticServer != null)
                feat[staticServer.Start + id] += val;
        }
        public static void StaticallySetAllFeaturesToOneVal(float[] feat, float val)
        {
            if (staticServer != null)
            {
                for (int i = 0; i < staticServer.NFeat; ++i)
                    feat[staticServer.Start + i] += val;
            }
        }
        /// <summary>
        /// Overwrites each slot; vals needs at least NFeat entries or indexing throws.
        /// </summary>
        public static void StaticallySetAllFeaturesToVals(float[] feat, params float[] vals)
        {
            if (staticServer != null)
            {
                for (int i = 0; i < staticServer.NFeat; ++i)
                    feat[staticServer.Start + i] = vals[i];
            }
        }
    }
}
