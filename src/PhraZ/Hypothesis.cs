using System;
using System.Collections.Generic;

namespace PhraZ
{
    /// <summary>
    /// A partial translation: the source words covered, the last phrase, the target boundary words
    /// the language models continue from, and the feature vector so far.
    /// </summary>
    public class Hypothesis : IComparable<Hypothesis>
    {
        public WordBitMap srcCoverage;
        public Span srcCurSpan;
        public string curSrc, curTgt, translation, totalTranslation;
        /// <summary>
        /// The last nGram-1 target word (character) ids, and their string forms as recombination keys.
        /// </summary>
        public int[] twidBound, twidBoundChar;
        public string wBound, wBoundChar;
        public Hypothesis prevHypo;
        public ReorderingStack reoStack;
        public List<Hypothesis> arcList;
        public float[] feature;
        public float curScore, futureScore, finalScore;
        public bool isFinal, isFirst;

        public Hypothesis(int sentDim)
        {
            srcCoverage = new WordBitMap((short)sentDim);
            feature = new float[SmtModel.featCount];
        }

        public void SetInitHypothesis()
        {
            srcCoverage.SetBit(0);
            srcCurSpan = new Span(0, 0);
            curSrc = curTgt = translation = totalTranslation = "<s>";
            if (SmtModel.isUseCharLM)
            {
                twidBoundChar = SmtModel.dictChar.GetSID("<s>");
                ConvertBoundCharToString();
            }
            if (SmtModel.isUseLM)
            {
                twidBound = SmtModel.dict.GetSID("<s>");
                ConvertBoundWordToString();
            }
            else
                wBound = wBoundChar;
            if (SmtModel.rm.featCnt != 0 && SmtModel.rm.reoConfig.cT == ConnectType.HIERO)
            {
                reoStack = new ReorderingStack();
                reoStack.ShiftReduce(srcCurSpan);
            }
            isFirst = true;
        }

        /// <summary>
        /// The last nGram-1 ids of bound followed by the option's ids.
        /// </summary>
        static int[] CombineBound(int[] bound, int[] twid)
        {
            int len = Math.Min(bound.Length + twid.Length, SmtModel.nGram - 1);
            int[] combined = new int[len];
            for (int i = 0; i < len; i++)
            {
                int k = bound.Length + twid.Length - len + i;
                combined[i] = k < bound.Length ? bound[k] : twid[k - bound.Length];
            }
            return combined;
        }

        public int[] CombineBoundWord(TranslationOption tOpt)
        {
            return CombineBound(twidBound, tOpt.twid);
        }

        public int[] CombineBoundChar(TranslationOption tOpt)
        {
            return CombineBound(twidBoundChar, tOpt.twidChar);
        }

        public void ConvertBoundWordToString()
        {
            wBound = string.Join(" ", twidBound);
        }

        public void ConvertBoundCharToString()
        {
            wBoundChar = string.Join(" ", twidBoundChar);
        }

        /// <summary>
        /// Best first: higher final scores sort earlier.
        /// </summary>
        public int CompareTo(Hypothesis other)
        {
            return other.finalScore.CompareTo(finalScore);
        }

        /// <summary>
        /// Recombination equivalence under the decoder's predicate.
        /// </summary>
        public override bool Equals(object obj)
        {
            return BeamSearch.recombPred.Equals(this, obj as Hypothesis);
        }

        public override int GetHashCode()
        {
            return BeamSearch.recombPred.ComputeHashCode(this);
        }

        public void Clear()
        {
            if (arcList != null)
                arcList.Clear();
            arcList = null;
            reoStack = null;
        }

        public override string ToString()
        {
            return totalTranslation;
        }
    }
}
