/*
 * Holds one beam of decoding hypotheses. Add drops a hypothesis that scores below the current
 * threshold. It then looks the hypothesis up in hypoDict to find an equal one. If one exists, the
 * higher scorer stays and the other goes into its arc list; if not, the new one is appended to
 * hypoList. Once the list grows past bufferSize, it is sorted and cut back to Model.STACK_SIZE.
 * The static beam parameters come from Model when the type is initialised. After Clear, the
 * instance can no longer be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class HypothesisStack
    {
        #region beam-width, bufferSize
        public static float beamWidth;
        public static int bufferSize;
        #endregion

        public IDictionary<Hypothesis,Hypothesis> hypoDict; //fast accessing with LINQ pruning
        public List<Hypothesis> hypoList; //in order

        /// <summary>
        /// best-worstScore>=beamWidth ==> insertion failure
        /// </summary>
        float worstScore, bestScore;

        /// <summary>
        /// to load Model.paramFile to class static variables.
        /// </summary>
        public static void LoadParams()
        {
            // This is a log, so a BEAM_WIDTH below 1 gives a negative value, and bestScore +
            // beamWidth then sits below the best score.
            beamWidth = (float)Math.Log(Model.BEAM_WIDTH);
            // Pruning waits until the list exceeds this size. For example, with STACK_SIZE 100 the
            // list prunes on the 300th entry and drops back to 100.
            bufferSize = 3 * Model.STACK_SIZE - 1;
        }

        static HypothesisStack()
        {
            LoadParams();
        }
        public HypothesisStack()
        {
            // Both start at float.MinValue, so the first hypothesis always passes the score check
            // and becomes the best.
            worstScore = bestScore = float.MinValue;
            
            hypoDict = new Dictionary<Hypothesis, Hypothesis>(); //fast accessing with Distinct Filering
            hypoList = new List<Hypothesis>(); //in order
        }

        public void Clear() 
        {
            // The collections are set to null, so any later Add, Insert or indexer call throws
            // NullReferenceException.
            hypoList.Clear(); hypoList = null;
            hypoDict.Clear(); hypoDict = null;
        }

		/// <summary>
		/// A hypothesis with no equal entry is registered here before it is inserted, and the
		/// method returns null. Otherwise the stored entry is returned and h is not added.
		/// </summary>
		public Hypothesis CheckRecombination(Hypothesis h)
        {
            if (!hypoDict.ContainsKey(h))
            {
                hypoDict.Add(h, h);
                return null;
            }
            else return hypoDict[h];
        }

        /// <summary>
        /// score check and internal recombination
        /// </summary>
        public void Add(Hypothesis h)
        {
            // The comparison is strict, so a score exactly equal to worstScore is still accepted.
            if (h.Score < worstScore)
                return;
            else {
                Hypothesis existH=CheckRecombination(h);
                if (existH == null) Insert(h); //no recombination
                else Recombination(existH, h); //do recombination
            }
        }

        /// <summary>
        /// score check
        /// </summary>
        public void AddWithoutRecombination(Hypothesis h)
        {
            // This path never touches hypoDict, so a later Add of an equal hypothesis will not
            // find this one.
            if (h.Score < worstScore)
                return;
            Insert(h); //no recombination
        }

        /// <summary>
        /// both hypotheses must be scored
        /// </summary>
        public void Recombination(Hypothesis hExist, Hypothesis hNew)
        {
            // On a tie the new hypothesis wins.
            if (hExist.Score > hNew.Score)
                AddArc(hExist, hNew);
            else
            {
                AddArc(hNew, hExist);
                
                // Remove followed by Add makes hNew the stored key as well. Setting the value
                // through the indexer would keep the old key object.
                hypoDict.Remove(hExist);
                hypoDict.Add(hNew, hNew);
                
                hypoList.Remove(hExist);
                Insert(hNew);
            }
        }

        /// <summary>
        /// gracefully add an arc with arcList initialization
        /// </summary>
        public static void AddArc(Hypothesis winner, Hypothesis loser)
        {
            // If the winner has no list, it adopts the loser's list object itself; otherwise the
            // loser's arcs are appended. Either way, the loser is added last.
            if (winner.arcList == null)
            {
                if (loser.arcList != null) winner.arcList = loser.arcList; // arcList is a reference type
                else winner.arcList = new List<Hypothesis>();
            }
            else if (loser.arcList != null) winner.arcList.AddRange(loser.arcList);

            winner.arcList.Add(loser);
        }

        /// <summary>
        /// insert into hyoList and update search parameters
        /// </summary>
        /// <param name="h"></param>
        public void Insert(Hypothesis h)
        {
            // worstScore is only ever raised, to bestScore + beamWidth. Entries already in the
            // list that fall below the new bound are not removed here.
            if (h.Score > bestScore)
            {
                bestScore = h.Score;
                if (worstScore < bestScore + beamWidth)
                    worstScore = bestScore + beamWidth;
            }
            hypoList.Add(h);

            if (hypoList.Count > bufferSize) 
                PruneToSize();
        }

        public void PruneToSize()
        {
            if (hypoList.Count < Model.STACK_SIZE) return;
            // The entries kept are the first STACK_SIZE in Hypothesis's own sort order. Each
            // dropped entry is removed from hypoDict and cleared.
            hypoList.Sort();
            for (int i = Model.STACK_SIZE; i < hypoList.Count; i++)
            {
                hypoDict.Remove(hypoList[i]);
                hypoList[i].Clear();
                hypoList[i] = null;
            }
            hypoList.RemoveRange(Model.STACK_SIZE, hypoList.Count - Model.STACK_SIZE);
        }

        /// <summary>
        /// Indexes hypoList in insertion order, unless a prune has sorted it.
        /// </summary>
        public Hypothesis this[int n]
        {
            get
            {
                return hypoList[n];
            }
        }
    }
}
