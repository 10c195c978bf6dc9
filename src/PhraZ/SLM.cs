/*
 * Answers n-gram language model queries from a memory-mapped table. levelPtr holds one array per
 * n-gram order. Each InnerNode's link gives the index of its first child in the next level, and
 * the next node's link bounds that child range. Children are sorted by wid, which allows binary
 * search. The highest order uses FinalNode, which has no back-off weight. Probabilities and
 * back-off weights are stored as logs and added together.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace PhraZ
{
    public partial class SLM
    {
        public struct SLMHEADER
        {
            public uint signature;
            public int order;
            public int UnkID;
        };

        public struct SLMINFO
        {
            public int N;
            public int nUnkID;
            public int nVocabSize;
            public IntPtr headerPtr;
        };

        public struct InnerNode
        {
            public int wid;	/* word id*/
            public float prob;	/* probability*/
            public int link;		/* index of first child*/
            public float bowt;		/* back-off weight*/
        };

        public struct FinalNode
        {
            public int wid;	/* word id*/
            public float prob;	/* probability*/
        };

        protected MemoryMappedFile mmf;
        protected IntPtr[] levelPtr;
        protected SLM.SLMINFO slm;
        protected int size, unkID;

        public SLM() { }

        public SLM(string fileName)
        {
            Load(fileName);
        }

        /// <summary>
        /// Searches the inclusive range [l, h] of a level for wid and returns -1 if it is absent.
        /// </summary>
        private unsafe int GetIndex(int l, int h, int wid, int level)
        {
            InnerNode *inNode = (InnerNode *)levelPtr[level].ToPointer();
            while (l <= h)
            {
                int m = ((l + h) >> 1);
                int c = inNode[m].wid - wid;
                if (c == 0) return m;
                else if (c > 0) h = m - 1;
                else l = m + 1;
            }
            return -1;
        }

        public unsafe float GetProb1(int w1)
        {
            // unigram probability in level 0
            if (w1 < 0 || w1 >= this.size)
                return (float)Math.Log(0.0001);
            else
                return ((InnerNode *)levelPtr[0].ToPointer())[w1].prob;
        }

        public float GetProb(params int[] wid)
        {
            return GetProb(0, wid.Length, wid);
        }

        /// <summary>
        /// Scores wid[end-1] given the preceding words in [start, end). Each miss backs off by
        /// dropping the first word and recursing.
        /// </summary>
        public unsafe float GetProb(int start, int end, int[] wid)
        {
            int k = end - start;
            if (k == 1) return this.GetProb1(wid[start]);
            // unknown first word, back off
            else if (wid[start] < 0 || wid[start] >= this.size || wid[start] == unkID)
                return this.GetProb(start + 1, end, wid);

            // handling inner node
            InnerNode* nd = null;
            // Level 0 is indexed directly by word id, so the first history word's node is
            // nd[wid[start]] with no search.
            int ind = wid[start], l, h;
            for (int i = 1; i < k - 1; ++i)
            {
                nd = (InnerNode *) levelPtr[i - 1].ToPointer();
                l = nd[ind].link;
                h = nd[ind + 1].link - 1;
                ind = GetIndex(l, h, wid[start + i], i);
                if (ind < 0)
                {
                    // A history word not found in the table backs off without adding a back-off
                    // weight.
                    return this.GetProb(start + 1, end, wid);
                }
            }

            nd = (InnerNode*) levelPtr[k - 2].ToPointer();
            float bow = nd[ind].bowt;

            l = nd[ind].link;
            h = nd[ind + 1].link - 1;

            // Below the model order the last word is searched among InnerNodes. At order N it is
            // searched among FinalNodes. For a trigram with N = 3, a missing w3 under (w1, w2)
            // returns bowt(w1 w2) + P(w3 | w2).
            if (k < slm.N)
            {
                ind = GetIndex(l, h, wid[start + k - 1], k - 1);
                if (ind >= 0)
                {
                    nd = (InnerNode*)levelPtr[k - 1].ToPointer();
                    return nd[ind].prob;
                }
                else
                    return bow + this.GetProb(start + 1, end, wid);
            }
            else
            {
                FinalNode *fnode = (FinalNode *)levelPtr[k - 1].ToPointer();
                int w = wid[start + k - 1];
                while (l <= h)
                {
                    int m = ((l + h) >> 1);
                    int c = fnode[m].wid - w;
                    if (c == 0)
                        return fnode[m].prob;
                    else if (c > 0) h = m - 1;
                    else l = m + 1;
                }
                return bow + this.GetProb(start + 1, end, wid);
            }
        }

        public float GetProb2(int w1, int w2)
        {
            return GetProb(new[] { w1, w2 });
        }

        public float GetProb3(int w1, int w2, int w3)
        {
            return GetProb(new[] { w1, w2, w3 });
        }

        public float GetProb4(int w1, int w2, int w3, int w4)
        {
            return GetProb(new[] { w1, w2, w3, w4 });
        }

        public float GetProb5(int w1, int w2, int w3, int w4, int w5)
        {
            return GetProb(new[] { w1, w2, w3, w4, w5 });
        }

    }

}
