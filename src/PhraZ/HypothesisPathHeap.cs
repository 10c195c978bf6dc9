using System;
using System.Collections.Generic;
using System.Linq;

namespace PhraZ
{
    /// <summary>
    /// A bounded max-heap on score: the root is the best path kept, and a full heap rejects or
    /// replaces its worst leaf.
    /// </summary>
    public class HypothesisPathHeap
    {
        HypothesisPath[] hypoPathList;
        public List<HypothesisPath> nBestList;
        public short count = 0; // number of hyp in heap
        int capacity;
        public float worstScore = float.MaxValue;

        static HypothesisPathHeap()
        {
            // Sets HypothesisPath's static state once, before any path is built.
            HypothesisPath.Set();
        }

        public HypothesisPathHeap(int capacity, IList<Hypothesis> hypoList)
        {
            this.capacity = capacity;
            hypoPathList = new HypothesisPath[capacity];
            count = 0;
            nBestList = new List<HypothesisPath>();

            foreach (Hypothesis h in hypoList)
            {
                HypothesisPath hp = new HypothesisPath(h);
                Update(hp);
            }
        }

        public void Clear()
        {
            hypoPathList = new HypothesisPath[capacity];
            nBestList = new List<HypothesisPath>();
            count = 0;
            worstScore = float.MaxValue;
        }

        bool COMP(int i, int j)
        {
            // True when i scores higher than j; a parent must never score lower than its
            // children.
            return hypoPathList[i].score > hypoPathList[j].score;
        }

        /// <summary>
        /// Pops paths one by one while building the n-best list and adds their next-best variants,
        /// with a limit of capacity*1000 pops. The sorted flag has no effect.
        /// </summary>
        public void GetNBestPath(bool sorted)
        {
            // Expand the best path at each iteration
            for (int i = 0; nBestList.Count < capacity && count > 0 && i < capacity * 1000; i++)
            {
                HypothesisPath hp = Pop();
                nBestList.Add(hp);
                CreateNextPath(hp);
            }
        }

        public void Update(HypothesisPath hp)
        {
            if (count < capacity)
            {
                hypoPathList[count] = hp;
                BubbleUp(count);
                count++;
                // worstScore is updated only while filling; it is not lowered by later
                // replacements.
                if (hp.score < worstScore)
                    worstScore = hp.score;
                return;
            }

            // When full, a path worse than the current minimum, which is one of the leaves, is
            // dropped; otherwise it replaces that minimum.
            int worst = count / 2;
            for (int i = count / 2 + 1; i < count; i++)
                if (hypoPathList[i].score < hypoPathList[worst].score) worst = i;
            if (hp.score < hypoPathList[worst].score)
                return;

            hypoPathList[worst] = hp;
            BubbleUp(worst);
        }

        void TrickleDown(int n)
        {
            int i = n;
            while ((2 * i + 1) < count)
            {
                int j = 2 * i + 1;
                int k = 2 * i + 2;
                // Picks the higher scoring child; on a tie it takes the right one.
                int kid = (k < count && !COMP(j, k)) ? k : j;

                if (COMP(i, kid))
                    break;

                HypothesisPath hp = hypoPathList[i];
                hypoPathList[i] = hypoPathList[kid];
                hypoPathList[kid] = hp;
                i = kid;
            }
        }

        void BubbleUp(int n)
        {
            int i = n;
            for (int j = (i - 1) / 2; i > 0 && !COMP(j, i); i = j, j = (j - 1) / 2)
            {
                HypothesisPath hp = hypoPathList[i];
                hypoPathList[i] = hypoPathList[j];
                hypoPathList[j] = hp;
            }
        }

        public HypothesisPath Pop()
        {
            // Tests the array length, which stays at capacity, not count; popping with count 0
            // reads index -1 and throws.
            if (hypoPathList.Length == 0)
                throw new Exception("Empty Heap");

            HypothesisPath hp = hypoPathList[0];
            hypoPathList[0] = hypoPathList[count - 1];
            count--;
            hypoPathList[count] = null;
            TrickleDown(0);

            return hp;
        }

        public void CreateNextPath(HypothesisPath hp)
        {
            // Deviates only at positions after the last split, so each alternative path is
            // produced only once.
            for (int index = hp.lastSplit + 1; index < hp.size; index++)
            {
                List<Hypothesis> nextList = hp[index].arcList;
                if (nextList == null)
                    continue;
                foreach (Hypothesis arc in nextList)
                {
                    HypothesisPath newHypoPath = new HypothesisPath(hp, index, arc, hp[index]);
                    Update(newHypoPath);
                }
            }
        }
    }
}
