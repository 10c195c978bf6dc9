/*
 * Sets slice widths for the count, path and distortion templates before FeatureManager assigns
 * their offsets, and holds small records used while tuning weights. SetFeatureNumber gives each of
 * the five templates it knows width 1, but only when that template's short name appears in
 * Model.FEATTEMPLS. FEATPARAM holds one weight with its bounds. SearchResult snapshots the weights
 * from a FEATPARAM array together with a score, and MertResult keeps copies of the weights and
 * scores from before and after a tuning step.
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class OtherModelManager
    {
        /// <summary>
        /// Needs to run before the FeatureManager constructor; a template skipped here keeps NFeat
        /// 0.
        /// </summary>
        public static void SetFeatureNumber()
        {
            if (System.Array.IndexOf(Model.FEATTEMPLS,"WNUM") >= 0)
                WordCountFeature.CreateAnInstanceWithNFeat(1);
            if (System.Array.IndexOf(Model.FEATTEMPLS,"CNUM") >= 0)
                CharacterCountFeature.CreateAnInstanceWithNFeat(1);
            if (System.Array.IndexOf(Model.FEATTEMPLS,"PNUM") >= 0)
                PhraseCountFeature.CreateAnInstanceWithNFeat(1);
            if (System.Array.IndexOf(Model.FEATTEMPLS,"PATH") >= 0)
                PathCostFeature.CreateAnInstanceWithNFeat(1);
            if (System.Array.IndexOf(Model.FEATTEMPLS,"DISTORTION") >= 0)
                DistortionFeature.CreateAnInstanceWithNFeat(1);
        }
        public static void Load()
        {
        }
    }
    public struct FEATPARAM
    {
        public double minBound;
        public double maxBound;
        public double weight;
        public override string ToString()
        {
            // Example: weight 0.5, min -5 and max 5 print as " 0.5000  min = -5.0  max =  5.0".
            return string.Format("{0,7:F4}  min = {1,4:F1}  max = {2,4:F1}", weight, minBound, maxBound);
        }
    }

    class SearchResult
    {
        public float score;
        public float[] weight;
        /// <summary>
        /// Copies only the weight of each parameter, narrowing double to float.
        /// </summary>
        public SearchResult(float score, FEATPARAM[] param)
        {
            this.score = score;
            weight = new float[param.Length];
            for (int i = 0; i < param.Length; i++)
                weight[i] = (float)param[i].weight;
        }
    }
    public class MertResult
    {
        public float[] oldWeight;
        public float[] newWeight;
        public float oldScore;
        public float newScore;
        /// <summary>
        /// Copies element by element, so later changes to the caller's array do not show here.
        /// </summary>
        public MertResult(float[] oldWeight)
        {
            this.oldWeight = new float[oldWeight.Length];
            for (int i = 0; i < oldWeight.Length; ++i)
                this.oldWeight[i] = oldWeight[i];
        }
        /// <summary>
        /// bleu0 becomes the old score and bleu1 the new one; the weights are copied element by
        /// element.
        /// </summary>
        public void UpdateMertResult(float[] weight, double bleu0, double bleu1)
        {
            oldScore = (float)bleu0;
            newScore = (float)bleu1;
            newWeight = new float[weight.Length];
            for (int i = 0; i < weight.Length; ++i)
                newWeight[i] = weight[i];
        }
    }
}
