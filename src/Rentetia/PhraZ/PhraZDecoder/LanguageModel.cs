using System;
using System.Linq;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// Language Model: AT&T ARPA / NJU binary format
    /// </summary>
    public unsafe class LanguageModel
    {
        /// <summary>
        /// Size of an int = 4 bytes
        /// </summary>
        const int SizeOfInt = 4;

        /// <summary>
        /// the memory-mapped binary LM-file
        /// </summary>
        MemoryMappedFile mmf;

        /// <summary>
        /// base pointer of mmf. [0:n_offsets], the offsets(in int) for each level; [n_offsets:end] the trie data.
        /// </summary>
        byte* pData = (byte*)-1;

        /// <summary>
        /// levelPtr maintains the base pointers of all levels
        /// </summary>
        IntPtr[] levelPtr;

        #region LM Properties
        int nOrder;
        int nVocab;

        /// <summary>
        /// The offset (in bytes) of each level
        /// </summary>
        long[] pOffset;
        LMMode lmMode;
        int innerNodeSize;  //ARPA: (2 words(long)* 2 items) NJU:(2 words(long)+1 (int|long)+1 word(long))
        int innerNodeInts; //ARPA: 4 NJU:6, the inner node size in 'Int'
        #endregion

        public ForceSegmenterEventHandler ForceSegmenter;
        public static event ShowMessageHandler ShowFatalErrorMessage;

        #region Load LM
        /// <summary>
        /// 1. Read in arrays nVocab, nOrder from header;
        /// 2. Load nGram[] array;
        /// 3. Compute ptr[], the offsets in bytes;
        /// 4. Calculate or read offsets for each level //NJU
        /// </summary>
        /// <param name="fileName">LM file name</param>
        public LanguageModel(string fileName, string strSegmenter="Default")
        {
            // The file is mapped before the segmenter is bound, so a failed segmenter lookup still
            // leaves a usable model.
            Load(fileName);
            
            //bind with segmenter
            try
            {
                // The type name is built from the argument, e.g. "Default" gives DefaultSegmenter
                // in this namespace; an unknown name or a type that is not an IForceSegmenter
                // throws and lands in the catch below.
                Type segType = System.Type.GetType("Rentetia.PhraZ.PhraZDecoder."+ strSegmenter + "Segmenter");
                ForceSegmenter = (Activator.CreateInstance(segType) as IForceSegmenter).Segment;
            }
            catch
            {
                // Any binding failure ends here, and ForceSegmenter is left null.
                ShowFatalErrorMessage?.Invoke(this, MessageManager.GetMessage("LM_CS-1"));
            }
        }

        /// <summary>
        /// 2. Load nGram[] array;
        /// 3. Compute ptr[], the offsets in bytes;
        /// 4. Calculate or read offsets for each level
        /// </summary>
        /// <param name="fileName">LM file name</param>
        public void Load(string fileName)
        {
            #region Pick right LM variant
            // The variant comes from the global Model setting, not from the file header, so it
            // must match the file being opened.
            lmMode = Model.LMMODE;

            // Trie positions below are counted in 4-byte ints, and each is multiplied by 4 to get
            // a byte offset.
            if (lmMode == LMMode.NJU) innerNodeSize = 24;
            else innerNodeSize = 16;

            innerNodeInts = innerNodeSize / SizeOfInt;
            #endregion

            #region Open File
            mmf = new MemoryMappedFile(fileName);
            pData = (byte*)mmf.GetDataPtr();
            nVocab = *(int*)(pData + 12);
            nOrder = *(int*)(pData + 4);
            #endregion

            #region Load nGram[] array;
            int pNg = 12;
            long* pPtrArr = (long*)(pData + pNg);
            long[] nGram = new long[nOrder];
            for (int i = 0; i < nOrder; i++)
            {
                // MSRA stores the n-gram counts as 4-byte ints; the other variants store 8-byte
                // longs.
                nGram[i] = lmMode == LMMode.MSRA ? *(int*)(pData + pNg + i * SizeOfInt) : *(pPtrArr + i);
            }
            #endregion

            #region Calculate or read offsets for each level
            pOffset = new long[nOrder];
            // Level 0 starts after a 12-byte header plus one long per order, e.g. nOrder 3 gives
            // 12 + 24 = 36. MSRA reads its stored offset instead.
            pOffset[0] = pNg + (nGram.Length << 3);
            if (lmMode == LMMode.MSRA) pOffset[0] = *(uint*)(pData + 12 + SizeOfInt * nOrder); //read the offset_free

            for (int i = 1; i < pOffset.Length; i++)
            {
                // Each level holds one node more than its n-gram count. The child range of node
                // wid ends at node wid+1's child index, so the last real node needs a following
                // node to read.
                pOffset[i] = pOffset[i - 1] + innerNodeSize * (nGram[i - 1] + 1);
            }
            #endregion

            #region Get base pointers for each level
            levelPtr = new IntPtr[nOrder];
            for (int i = 0; i < nOrder; i++)
                levelPtr[i] = (IntPtr)(pData + pOffset[i]);
            #endregion

            #region Get pBow in every variant of LM
            // Bow follows the word, the prob and the child index. In NJU the child index is a long
            // spanning ints 2–3, so bow moves to int 4.
            bowOffset = 3;
            if (lmMode == LMMode.NJU) bowOffset = 4;
            #endregion
        }
        #endregion

        int bowOffset;

        /// <summary>
        /// Log-probability of wids[end-1] given the history wids[start..end-2].
        /// An OOV word is skipped (or floored when it is a unigram); the history is walked down the trie,
        /// and if the n-gram is not found the backoff weight is added to the probability of the shorter history.
        /// </summary>
        public float GetProb(int start, int end, int[] wids)
        {
            // end is exclusive; len is the n-gram order being scored.
            int len = end - start;
            long wid = wids[start];

            #region MSRA Stuffs
            //OOV word: floor probability for a unigram, otherwise skip it
            if ((wid < 0) || (wid >= nVocab))
                return (len == 1) ? (float)Math.Log(1e-4) : GetProb(start + 1, end, wids);
            #endregion

            if (len >= 2)
            {
                // Walk history words 1..len-2 down the trie; after each step wid is an index
                // within level n.
                for (int n = 1; n <= len - 2; n++)
                {
                    // The child range of node wid is [child(wid), child(wid+1) - 1]; an empty
                    // range means no continuation.
                    IntPtr basePtr = (IntPtr)(pData + pOffset[n - 1] + SizeOfInt * (innerNodeInts * wid + 2));
                    IntPtr upperPtr = (IntPtr)(pData + pOffset[n - 1] + SizeOfInt * (innerNodeInts * wid + innerNodeInts + 2));
                    wid = (lmMode == LMMode.NJU) ?
                        IndexSearch(*(long*)basePtr, *(long*)upperPtr - 1, wids[start + n], n)
                        : IndexSearch(*(int*)basePtr, *(int*)upperPtr - 1, wids[start + n], n);
                    // A missing history is shortened from the left with no backoff weight added.
                    if (wid < 0)
                        return GetProb(start + 1, end, wids);
                }

                // The backoff weight belongs to the full history node, so it is read before wid is
                // replaced by the last word's index.
                IntPtr bowPtr = (IntPtr)(pData + pOffset[len - 2] + SizeOfInt * (innerNodeInts * wid + bowOffset));
                float bow = *(float*)bowPtr;
                {
                    IntPtr basePtr = (IntPtr)(pData + pOffset[len - 2] + SizeOfInt * (innerNodeInts * wid + 2));
                    IntPtr upperPtr = (IntPtr)(pData + pOffset[len - 2] + SizeOfInt * (innerNodeInts * wid + innerNodeInts + 2));
                    wid = (lmMode == LMMode.NJU) ?
                        IndexSearch(*(long*)basePtr, *(long*)upperPtr - 1, wids[start + len - 1], len - 1)
                        : IndexSearch(*(int*)basePtr, *(int*)upperPtr - 1, wids[start + len - 1], len - 1);
                }
                
                // If the n-gram is absent, the history's backoff is added to the shorter n-gram's
                // probability.
                if (wid < 0) return bow + GetProb(start + 1, end, wids);
            }
            // Highest-order nodes are only 2 ints (word, prob), with no child index or bow;
            // IndexSearch uses the same stride.
            float* prob = (float*)(pData + pOffset[len - 1] + SizeOfInt * ((len < nOrder ? innerNodeInts : 2) * wid + 1));
            return *prob;
        }

        /// <summary>
        /// for 1<=level<nOrder
        /// </summary>
        private long IndexSearch(long low, long high, int wid, int level)
        {
            //special case
            int stepLen = (level == nOrder - 1) ? 2 : innerNodeInts;
            // low..high must hold child entries sorted by word id. An empty range (high < low)
            // returns -1 at once.
            while (low <= high)
            {
                long mid = (low + high) / 2;
                // The word id is the first int of each entry, and entries are stepLen ints apart.
                int diff = *(int*)((byte*)levelPtr[level] + stepLen * mid * SizeOfInt) - wid;

                if (diff == 0) return mid;
                else if (diff > 0) high = mid - 1;
                else low = mid + 1;
            }
            return -1;
        }
    }
}
