/*
 * Holds one complete translation path as a list of hypotheses. The list is built by following
 * prevHypo links, so index 0 is the final hypothesis and the last index is the start. The split
 * constructor builds an alternative path by swapping in a recombined arc at a chosen position. It
 * adjusts score and features by difference instead of rescoring. Set must run before any instance
 * is built, because featCnt sizes the feature array.
 */
using System;
using System.Text;
using System.Collections.Generic;


namespace PhraZ
{
    /// <summary>
    /// HypothesisPath for split in forest rescore and forest extraction
    /// </summary>
    public class HypothesisPath
    {
        /// <summary>
        /// Index 0 holds the final hypothesis, and the chain runs backward from there to the
        /// initial hypothesis.
        /// </summary>
        public List<Hypothesis> path;

        public int lastSplit;

        public float score;
        public float[] feature;

        public int size;

        /// <summary>
        /// the size of feature
        /// </summary>
        private static int featCnt;

        /// <summary>
        /// read the feature count from SmtModel
        /// </summary>
        public static void Set()
        {
            featCnt = SmtModel.featCount;
        }

        public HypothesisPath()
        {
            path = new List<Hypothesis>();
            feature = new float[featCnt];
        }

        public HypothesisPath(Hypothesis h)
        {
            path = new List<Hypothesis>();
            feature = new float[featCnt];
            score = h.finalScore;
            for (int i = 0; i < featCnt; ++i) feature[i] = h.feature[i];
            while (h != null)
            {
                path.Add(h);
                h = h.prevHypo;
            }
            lastSplit = -1;
            size = path.Count;
        }

        public HypothesisPath(HypothesisPath hp, int splitIndex, Hypothesis arc, Hypothesis winner)
        {
            path = new List<Hypothesis>();
            feature = new float[featCnt];
            // Swaps the winner's contribution for the arc's: with hp.score -10, winner -4 and arc
            // -5, the new score is -11. The features are adjusted the same way.
            score = hp.score - winner.finalScore + arc.finalScore;
            for (int i = 0; i < featCnt; ++i)
            {
                feature[i] = hp.feature[i] - winner.feature[i] + arc.feature[i];
            }
            int num = 0;
            while (num < splitIndex) path.Add(hp[num++]);
            path.Add(arc);
            while (arc.prevHypo != null)
            {
                arc = arc.prevHypo;
                path.Add(arc);
            }
            lastSplit = splitIndex;
            size = path.Count;
        }

        public Hypothesis this[int n]
        {
            get { return path[n]; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Walks from size-2 down to 1 to emit translations in forward order. It leaves out
            // both the start hypothesis at the last index and the final hypothesis at index 0.
            for (int i = size - 2; i > 0; --i) sb.Append(path[i].translation + " ");
            return sb.ToString().Trim();
        }

    }
}
