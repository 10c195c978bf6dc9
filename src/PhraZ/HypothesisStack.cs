using System;
using System.Collections.Generic;

namespace PhraZ
{
    /// <summary>
    /// Stack for store the partial translation hypotheses
    /// </summary>
    public class HypothesisStack
    {
        /// <summary>
        /// the maximum size of the hypothesis stack
        /// </summary>
        public static int maxStackSize;

        /// <summary>
        /// the beam width of the hypothesis stack
        /// </summary>
        public static float beamWidth;

        /// <summary>
        /// the size of the buffer for the hypothesis stack
        /// </summary>
        public static int bufferSize;

        /// <summary>
        /// read the parameters from SmtModel
        /// </summary>
        public static void LoadParams()
        {
            // the maximum size of the hypothesis stack
            maxStackSize = SmtModel.stackSize;
            // the beam width of the hypothesis stack
            beamWidth = (float)Math.Log(SmtModel.beamWidth);
            // the size of the buffer for the hypothesis stack
            bufferSize = maxStackSize * 3 - 1;
        }

        /// <summary>
        /// static constructor, load the params at backstage
        /// </summary>
        static HypothesisStack()
        {
            // SmtModel.stackSize and beamWidth must be set before HypothesisStack is first
            // touched; call LoadParams again if they change later.
            LoadParams();
        }

        /// <summary>
        /// use a dictionary to check if the hypothesis  satisfies the condition of hypothesis recombination
        /// </summary>
        public IDictionary<Hypothesis, Hypothesis> hypoDict;

        public List<Hypothesis> hypoList;

        private float worstScore;
        private float bestScore;

        /// <summary>
        /// constructor
        /// </summary>
        public HypothesisStack()
        {
            // Both start at Single.MinValue, so the first Insert always sets bestScore and nothing
            // is dropped before it.
            worstScore = bestScore = Single.MinValue;
            hypoDict = new Dictionary<Hypothesis, Hypothesis>();
            hypoList = new List<Hypothesis>();
        }

        /// <summary>
        /// call this function to release the stack when translation is done
        /// </summary>
        public void Clear()
        {
            hypoList.Clear();
            hypoList = null;
            hypoDict.Clear();
            hypoDict = null;
        }

        /// <summary>
        /// sort the hypotheses
        /// </summary>
        public void Sort()
        {
            hypoList.Sort();
        }

        /// <summary>
        /// check whether the two hypotheses meet the condition of hypothesis recombination or not
        /// </summary>
        /// <param name="h">the hypothesis to be inserted</param>
        /// <returns>the equavilent existing hypothesis</returns>
        public Hypothesis CheckRecombination(Hypothesis h)
        {

            // Recombination equality is whatever Hypothesis defines in Equals and GetHashCode; the
            // first hypothesis of each key becomes the stored representative.
            if (!hypoDict.ContainsKey(h))
            {
                hypoDict.Add(h, h);
                return null;
            }
            return hypoDict[h];
        }

        /// <summary>
        /// add a new hypothesis into stack
        /// </summary>
        /// <param name="h">newly created hypothesis</param>
        public void Add(Hypothesis h)
        {
            // Hypotheses below the beam threshold are dropped before they reach the recombination
            // dictionary.
            if (h.finalScore < worstScore) return;

            Hypothesis h2 = CheckRecombination(h);

            if (h2 == null)
            {
                Insert(h);
            }
            else
            {
                Recombination(h2, h);
            }
        }

        /// <summary>
        /// add a new hypothesis which has been fully translated and never expanded later (so won't be involved in recombination)
        /// add it anyway (also don't need to record to the dictionary)
        /// </summary>
        public void AddWithoutRecombination(Hypothesis h)
        {
            if (h.finalScore < worstScore) return;

            Insert(h);
        }

        /// <summary>
        /// insert the new created hypothesis into the stack
        /// </summary>
        /// <param name="h">newly created hypothesis</param>
        public void Insert(Hypothesis h)
        {
            if (h.finalScore > bestScore)
            {
                bestScore = h.finalScore;
                // beamWidth is a log value, so the threshold sits below the best score. For
                // example, a beam of 0.01 gives about -4.6, and a best score of -10 gives a
                // threshold of -14.6. The threshold only ever rises.
                if (worstScore < bestScore + beamWidth) worstScore = bestScore + beamWidth;
            }
            hypoList.Add(h);
            // Pruning waits until the list exceeds bufferSize, so sorting is paid rarely. With a
            // stack size of 100, bufferSize is 299 and the 300th insert cuts the list to 100.
            if (hypoList.Count > bufferSize) PruneToSize();
        }

        /// <summary>
        /// hypothesis recombination
        /// </summary>
        /// <param name="hExist"></param>
        /// <param name="hNew"></param>
        public void Recombination(Hypothesis hExist, Hypothesis hNew)
        {
            // On equal scores the new hypothesis replaces the existing one.
            if (hExist.finalScore > hNew.finalScore)
            {
                // hExist is better, discard hNew, the recombination is only some kind of "lazy" recombination
                AddArc(hExist, hNew);
            }
            else
            {
                // hNew is better, replace hExist
                AddArc(hNew, hExist);
                // replace in the dictionary
                hypoDict.Remove(hExist);
                // The old key must be removed first, because an equal key is still present and Add
                // would throw.
                hypoDict.Add(hNew, hNew);
                // remove from the heap
                hypoList.Remove(hExist);
                // Insert may raise bestScore and trigger pruning like any new entry.
                Insert(hNew);
            }
        }

        public static void AddArc(Hypothesis winner, Hypothesis loser)
        {
            if (winner.arcList == null)
            {
                // The winner takes the loser's list object itself rather than a copy, so both
                // hypotheses then refer to the same list.
                if (loser.arcList != null) winner.arcList = loser.arcList;
                else winner.arcList = new List<Hypothesis>();
            }
            else if (loser.arcList != null) winner.arcList.AddRange(loser.arcList);
            // The loser is appended after its own arcs, so the winner keeps every merged
            // alternative.
            winner.arcList.Add(loser);
        }

        /// <summary>
        /// prune the stack
        /// </summary>
        public void PruneToSize()
        {
            // Sort must put the entries to keep at the front; everything from index maxStackSize
            // on is discarded.
            if (hypoList.Count < maxStackSize) return;
            Sort();
            for (int i = maxStackSize; i < hypoList.Count; ++i)
            {
                // Pruned entries leave the dictionary too, so CheckRecombination never returns a
                // cleared hypothesis.
                hypoDict.Remove(hypoList[i]);
                hypoList[i].Clear();
                hypoList[i] = null;
            }
            hypoList.RemoveRange(maxStackSize, hypoList.Count - maxStackSize);
        }

        /// <summary>
        /// return the n-th hypothesis in the stack
        /// </summary>
        public Hypothesis this[int n]
        {
            get { return hypoList[n]; }
        }

    }
}
