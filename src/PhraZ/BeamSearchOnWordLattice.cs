/*
 * Runs the same beam search over a word lattice instead of a plain sentence. The base constructor
 * builds the table from the lattice string, and this constructor then parses the same string into
 * a WordLattice whose distances drive ProcessOneHypothesis. The walk over uncovered blocks matches
 * the base class, but jumps from the last span use lattice distances, and phrases whose end cannot
 * reach the rest of the block are dropped. CombineFeature adds two optional lattice features, and
 * no derivation text is produced.
 */
using System;
using System.Collections.Generic;

namespace PhraZ
{
    public class BeamSearchOnWordLattice : BeamSearch
    {
        private WordLattice wl;
        private LatticeDistortionScore ldScore;

        /// <summary>
        /// base(lattice) runs first, so the table, stacks and reordering scorers are built before
        /// wl exists.
        /// </summary>
        public BeamSearchOnWordLattice(string lattice)
            : base(lattice)
        {
            wl = new WordLattice(lattice);
            ldScore = new LatticeDistortionScore(wl);
        }

        /// <summary>
        /// Leaves strBestDerivation null; Run still calls this after building the n-best list.
        /// </summary>
        public override void GetBestDerivation(List<HypothesisPath> nBestList)
        {
            strBestDerivation = null;
        }

        /// <summary>
        /// 对某假设进行已覆盖率w->h的拓展, 并产生一个新的假设h'。
        /// </summary>
        public override void ProcessOneHypothesis(Hypothesis h)
        {
            WordBitMap src = h.srcCoverage;
            Span curSpan = h.srcCurSpan;

            int firstGapPos = src.GetFirstGapPos();
            if (firstGapPos == sentDim - 1) // 表明所有的句子都被覆盖了
            {
                h.isFinal = true;
                Hypothesis fnh = ExpandFinalHypoTopt(h);
                hStacklist[sentDim - 1].AddWithoutRecombination(fnh);
                return;
            }

            for (int start = firstGapPos; start < sentDim - 1; )
            {
                int E = src.GetRightGapClosureOf(start);
                
                for (int s = start; s <= E; s++)
                {
                    // Distance measured on the lattice rather than by word positions.
                    int jump = ldScore.ComputeDistortion(curSpan.end, s);
                    if (jump > maxDistortion)
                        continue;

                    for (int phraseLen = 1; phraseLen <= maxPhraseLen; phraseLen++)
                    {
                        int t = s + phraseLen - 1;
                        if (t > E)
                            break;

                        // kUNREACHABLE marks a phrase end from which the rest of the block cannot
                        // be reached.
                        int latticeDistortion = ldScore.ComputeDistortion(t, E + 1);
                        if (latticeDistortion == WordLattice.kUNREACHABLE)
                            continue; // 短语无效

                        // HasTranslationOption takes the place of the base class's null test on
                        // the option list.
                        if (!ttable.HasTranslationOption(s - 1, t - 1))
                            continue;
                        
                        /**
                        * 如果当前译文栈中没有源语句子从s到t短语的译文，则执行下一次循环；
                        * 由于加入第一个条件：如果被翻译的译文跳过了一些单词，
                        * 但是越过的单词大于3时，在下一次翻译中if (jump > MAX_DISTORTION)就会始终为真，
                        * 因此下一次不管被翻译哪个位置的单词都会被跳过
                        */
                        if (s != firstGapPos)
                        {
                            // This second check still uses plain positions, not lattice distances.
                            jump = DistortionScore.ComputeDistortion(t, firstGapPos);
                            if (jump > maxDistortion)
                                break;
                        }

                        //使用fromPos为s，toPos为t的短语扩展当前假设，并产生新的假设
                        ExpandHypoAllTopt(h, s, t);
                    }
                }
                if (E + 1 == sentDim - 1)
                    break;
                start = src.GetRightBlockClosureOf(E + 1) + 1;
                // 跳过连续已覆盖部分
                if (start == sentDim - 1)
                    break;
                E = src.GetRightGapClosureOf(start); // 跳到下一个未覆盖block的起始位置 
            }
        }

        public override void CombineFeature(Hypothesis h, Hypothesis nh, TranslationOption tOpt)
        {
            base.CombineFeature(h, nh, tOpt);

            // Path cost and unknown-character length add up along the derivation: the parent's
            // total plus the option's value.
            if (TranslationTable.isUsePathCost)
                nh.feature[FEATURE.LATTICE_PATH_COST] =
                    h.feature[FEATURE.LATTICE_PATH_COST] +
                    tOpt.feature[FEATURE.LATTICE_PATH_COST];
            if (TranslationTable.isUseUNKCharLen)
                nh.feature[FEATURE.UNK_CHAR_LEN] =
                    h.feature[FEATURE.UNK_CHAR_LEN] +
                    tOpt.feature[FEATURE.UNK_CHAR_LEN];
        }

    }
}
