/*
 * Represents one full derivation as the list of hypotheses from a final hypothesis back through
 * prevHypo to the root, together with its total score, features and unknown-word count. The second
 * constructor derives a neighbouring derivation by swapping one node for an alternative arc.
 * HypothesisPathHeap uses these derivations to enumerate n-best translations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Rentetia.PhraZ.PhraZDecoder
{
    public class HypothesisPath : IHeapItem
    {
        public List<Hypothesis> path;
        public int lastSplit; //keeps track of index in the path to last spur (can simplify this and determine lastSplit using path
        public float Score
        {
            get;
            set;
        }

        public float[] feature;
        public int size;
        public int nUNK;
        public string Translation
        {
            get
            {
                return this.ToString();
            }
        }
        public string strBestDerivation;

        public HypothesisPath()
        {
            this.path = new List<Hypothesis>();
            this.feature = new float[Model.NFEAT];
        }
        /// <summary>
        /// path[0] is h itself and the last entry is the root, because the chain is followed
        /// through prevHypo.
        /// </summary>
        public HypothesisPath(Hypothesis h)
        {
            this.path = new List<Hypothesis>();
            this.feature = new float[Model.NFEAT];
            this.Score = h.Score;
            this.nUNK = h.nUNK;
            for (int i = 0; i < Model.NFEAT; i++)
                this.feature[i] = h.feature[i];
            while (h != null)
            {
                this.path.Add(h);
                h = h.prevHypo;
            }
            this.lastSplit = -1; // no spurs from original hypothesis      
            this.size = this.path.Count; //get count then combine
        }

        public HypothesisPath(HypothesisPath hp, int splitIndex, Hypothesis arc, Hypothesis winner)
        {
            this.path = new List<Hypothesis>();
            this.feature = new float[Model.NFEAT];
            // The totals are shifted by the difference between arc and the node it replaces.
            // Example: hp.Score -12, winner -8 and arc -9 give -13. Features and unknown counts
            // are adjusted the same way.
            this.Score = hp.Score - winner.Score + arc.Score;
            this.nUNK = hp.nUNK - winner.nUNK + arc.nUNK;
            int i = 0;
            for ( ; i < Model.NFEAT; i++)
                this.feature[i] = hp.feature[i] - winner.feature[i] + arc.feature[i];
            i = 0;
            // Nodes before splitIndex are shared with hp; from the arc onward, the path follows
            // the arc's own ancestors.
            while (i < splitIndex)
                path.Add(hp[i++]);
            path.Add(arc);
            Hypothesis node = arc.prevHypo;
            while (node != null)
            {
                this.path.Add(node);
                node = node.prevHypo;
            }
            this.lastSplit = splitIndex;
            this.size = this.path.Count; //get count then combine
        }
        public Hypothesis this[int n]
        {
            get
            {
                return this.path[n];
            }
        }

        /// <summary>
        /// 没得到最佳路径
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Skips path[0], the </s> hypothesis, and the last entry, <s>, and joins the targets
            // in decode order. This string is also the Translation used to drop duplicates.
            for (int i = this.size - 2; i >= 1; i--)
                sb.Append(this.path[i].curTgt + " ");
            return sb.ToString().Trim();
        }
        public virtual string GetBestDerivation(HypothesisPath hp)
        {
            List<Hypothesis> path = hp.path;
            StringBuilder sb = new StringBuilder();
            for (int i = path.Count - 2; i > 0; i--)
            {
                Span span = path[i].curSpan;
                String source = path[i].curSrc;
                sb.Append(span);
                sb.Append(" ||| ");
                sb.Append(source);
                sb.Append(" ||| ");
                // An empty target is shown as <UNK>.
                sb.Append(path[i].curTgt == "" ? "<UNK>" : path[i].curTgt);
                sb.Append("\n");
            }
            return sb.ToString();
        }
    
    }
}
