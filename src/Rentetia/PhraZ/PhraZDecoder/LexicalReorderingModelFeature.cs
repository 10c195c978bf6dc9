/*
 * Shared lexical reordering feature template whose slice of the global feature and weight vectors
 * holds a backward block at Start and a forward block at Start + offset. When a hypothesis is
 * extended, UpdateFeature asks each scorer that is set for a score and a slot index, and adds the
 * score into that slot of the new hypothesis. The width comes from CreateAnInstanceWithNFeat and
 * the start from FeatureManager, as with the other templates. Weights default to 1 within [0, 3].
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class LexicalReorderingModelFeature : FeatureTemplateBase
    {
        /// <summary>
        /// A null scorer turns off its direction; both scorers are public fields that must be
        /// assigned on this instance for their direction to be scored.
        /// </summary>
        public LexicalReorderingScorer backWardLRMScore;
        public LexicalReorderingScorer forWardLRMScore;
        //正向特征相对反向特征的位移 用于将两个方向的特征分离开来
        public int offset;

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
                return (float)1.0;
            }
        }
        public override float weightLowerBound
        {
            get
            {
                return (float)0.0;
            }
        }
        public override float weightUpperBound
        {
            get
            {
                return (float)3.0;
            }
        }
        /// <summary>
        /// Forward scores land at Start + offset + index, so the width must cover offset plus the
        /// largest forward index for them to stay inside this slice.
        /// </summary>
        public static void CreateAnInstanceWithNFeat(int nFeat)
        {
            if (staticServer == null)
                staticServer = new LexicalReorderingModelFeature();
            staticServer.NFeat = nFeat;
        }
        public static FeatureTemplateBase CreateAnInstanceWithStartIndex(int startIndex)
        {
            if (staticServer == null)
                staticServer = new LexicalReorderingModelFeature();
            staticServer.Start = startIndex;
            // Inclusive end, Start + NFeat - 1.
            staticServer.End = startIndex + staticServer.NFeat - 1;
            return staticServer;
        }
       /// <summary>
       /// 更新调序模型两个方向的得分 根据是否为初始顶点决定是否计算对应特征
       /// </summary>
       /// <param name="oldH">假设</param>
       /// <param name="newH">新生成的假设</param>
       /// <param name="s">译文Span</param>
       /// <param name="tOpt">译文</param>
        public override void UpdateFeature(Hypothesis oldH, Hypothesis newH, Span s, TranslationOption tOpt)
        {
            // Each scorer call fills this to choose the slot within its block; the forward call
            // reuses the same variable.
            int index = -1;
            float score;

            //LRM Backward model
            if ((backWardLRMScore != null) && !oldH.isFinal)
            {
                // The backward direction keys on the new option's TID and is skipped when the old
                // hypothesis is marked final.
                score = backWardLRMScore.CombineTranslationScore(
                            tOpt.TID, oldH, s, tOpt, ref index);
                newH.feature[Start + index] += score;
            }
            //LRM Forward
            if ((forWardLRMScore != null) && !oldH.isFirst)
            {
                // The forward direction keys on the previous option's TID, so it is skipped when
                // the old hypothesis is the first one.
                score = forWardLRMScore.CombineTranslationScore(
                            oldH.lastTopt.TID, oldH, s, tOpt, ref index);
                // Example: Start 5, offset 3 and index 1 give slot 9.
                newH.feature[Start + offset + index] += score;
            }
        }
        /// <summary>
        /// Returns one slot's weighted value, or 0 while the template is unconfigured.
        /// </summary>
        public static float StaticallyGetScore(float[] feat, int id)
        {
            if (staticServer != null)
                return Model.weights[staticServer.Start + id] * feat[staticServer.Start + id];
            else return (float)0.0;
        }
        /// <summary>
        /// Adds rather than assigns, so repeated calls accumulate.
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
                for (int i = 0; i < staticServer.NFeat; ++i)
                    feat[staticServer.Start + i] += val;
            }
        }
        /// <summary>
        /// vals needs at least NFeat entries or indexing throws.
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
