/*
 * Abstract base for feature templates, each owning a range of the global feature indices bounded
 * by Start and End, with its own default weight and weight bounds. UpdateFeature fills a new
 * hypothesis's features from an old hypothesis, a span and a translation option.
 */
using System;


namespace Rentetia.PhraZ.PhraZDecoder
{
    public abstract class FeatureTemplateBase
    {
        /// <summary>
        /// 特征值（子类可继承）
        /// </summary>               
        public abstract int Start { get; set; }
        public abstract int End { get; set; }
        public abstract int NFeat { get; set; }

        public abstract float weightDefVal { get; }
        public abstract float weightLowerBound { get; }
        public abstract float weightUpperBound { get; }


        /// <summary>
        /// 根据当前翻译选择和新的假设来更新当前假设的特征值
        /// </summary>
        public abstract void UpdateFeature(Hypothesis oldH, Hypothesis newH, Span s, TranslationOption tOpt);

        /// <summary>
        /// 给定特征下标，返回相应的权重
        /// </summary>
        public float GetWeight(int id)
        {
            // Offsets into the shared Model.weights, so Start 5 and id 2 read weights[7].
            return Model.weights[Start + id];
        }       
    }
}
