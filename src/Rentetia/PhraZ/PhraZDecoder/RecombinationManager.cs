/*
 * Chooses one recombination predicate from the lexical reordering configuration and stores it in
 * the static recombPred. Each predicate defines Equals, Compare and ComputeHashCode over the same
 * hypothesis fields. Every predicate uses the coverage, plus setup-dependent state: the end or the
 * whole of the current span, the boundary string, the current target or the reordering stack.
 * Compare checks those fields in order and returns the first nonzero result, giving a
 * lexicographic ordering.
 */
using System;
using System.Collections.Generic;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class RecombinationManager
    {
        /// <summary>
        /// Keeps whatever Load chose most recently; Load reads the reordering manager's settings,
        /// so that manager must be configured first.
        /// </summary>
        public static IRecombinationPredicate recombPred;

        public static void Load()
        {
            // With no reordering features, only coverage, the current span end and the boundary
            // string are compared.
            if (LexicalReorderingModelManager.FeatCnt == 0)
                recombPred = new RecombinationPhraseBackwardPredicate();
            else if (LexicalReorderingModelManager.ReoConfig.cT == ConnectType.HIERO)
            {
                // Bidirectional hiero setups reuse the backward predicate, which also compares the
                // reordering stack.
                if (LexicalReorderingModelManager.ReoConfig.dT == DirectionType.BACKWARD)
                    recombPred = new RecombinationHieroBackwardPredicate();
                else if (LexicalReorderingModelManager.ReoConfig.dT == DirectionType.FORWARD)
                    recombPred = new RecombinationHieroForwardPredicate();
                else if (LexicalReorderingModelManager.ReoConfig.dT == DirectionType.BIDIRECTIONAL)
                    recombPred = new RecombinationHieroBackwardPredicate();
            }
            else
            {
                // Backward phrase reordering needs only the end of the current span; forward or
                // bidirectional reordering keys on the whole span, paired with the boundary string
                // for side type F or with curTgt for any other side.
                if (LexicalReorderingModelManager.ReoConfig.dT == DirectionType.BACKWARD)
                    recombPred = new RecombinationPhraseBackwardPredicate();
                else if (LexicalReorderingModelManager.ReoConfig.dT == DirectionType.FORWARD
                    || LexicalReorderingModelManager.ReoConfig.dT == DirectionType.BIDIRECTIONAL)
                {
                    if (LexicalReorderingModelManager.ReoConfig.sT == SideType.F)
                        recombPred = new RecombinationPhraseForwardFPredicate();
                    else
                        recombPred = new RecombinationPhraseForwardFEPredicate();
                }
            }
        }
    }

    /// <summary>
    /// Hypotheses match when they share coverage, current span end and boundary string.
    /// </summary>
    public class RecombinationPhraseBackwardPredicate : IRecombinationPredicate, IComparer<Hypothesis>
    {
        public bool Equals(Hypothesis a, Hypothesis b)
        {
            return a.coverage.Equals(b.coverage)
                && a.curSpan.end == b.curSpan.end
                && a.strBoundary == b.strBoundary;
        }
        public int Compare(Hypothesis a, Hypothesis b)
        {
            int compare;
            if ((compare = a.coverage.CompareTo(b.coverage)) != 0)
                return compare;
            else if ((compare = a.curSpan.end.CompareTo(b.curSpan.end)) != 0)
                return compare;
            else
                return a.strBoundary.CompareTo(b.strBoundary);
        }

        /// <summary>
        /// XORs the same three fields that Equals compares.
        /// </summary>
        public int ComputeHashCode(Hypothesis a)
        {
            return a.coverage.GetHashCode()
                ^ a.curSpan.end
                ^ a.strBoundary.GetHashCode();
        }
    }

    /// <summary>
    /// Like the backward predicate, but compares the whole current span instead of only its end.
    /// </summary>
    public class RecombinationPhraseForwardFPredicate : IRecombinationPredicate, IComparer<Hypothesis>
    {
        public bool Equals(Hypothesis a, Hypothesis b)
        {
            return a.coverage.Equals(b.coverage)
                && a.curSpan.Equals(b.curSpan)
                && a.strBoundary == b.strBoundary;
        }
        public int Compare(Hypothesis a, Hypothesis b)
        {
            int compare;
            if ((compare = a.coverage.CompareTo(b.coverage)) != 0)
                return compare;
            else if ((compare = a.curSpan.CompareTo(b.curSpan)) != 0)
                return compare;
            else
                return a.strBoundary.CompareTo(b.strBoundary);
        }

        public int ComputeHashCode(Hypothesis a)
        {
            return a.coverage.GetHashCode()
                ^ a.curSpan.hashCode
                ^ a.strBoundary.GetHashCode();
        }
    }

    /// <summary>
    /// Keeps coverage and the whole current span but compares the current target instead of the
    /// boundary string.
    /// </summary>
    public class RecombinationPhraseForwardFEPredicate : IRecombinationPredicate, IComparer<Hypothesis>
    {
        public bool Equals(Hypothesis a, Hypothesis b)
        {
            return a.coverage.Equals(b.coverage)
                && a.curSpan.Equals(b.curSpan)                
                && a.curTgt == b.curTgt;
        }
        public int Compare(Hypothesis a, Hypothesis b)
        {
            int compare;
            if ((compare = a.coverage.CompareTo(b.coverage)) != 0)
                return compare;
            else if ((compare = a.curSpan.CompareTo(b.curSpan)) != 0)
                return compare;            
            else
                return a.curTgt.CompareTo(b.curTgt);
        }
        public int ComputeHashCode(Hypothesis a)
        {
            return a.coverage.GetHashCode() ^
                   a.curSpan.hashCode ^
                   a.curTgt.GetHashCode();
        }
    }


    /// <summary>
    /// Compares the reordering stack in place of any span information.
    /// </summary>
    public class RecombinationHieroBackwardPredicate: IRecombinationPredicate, IComparer<Hypothesis>
    {
        public bool Equals(Hypothesis a, Hypothesis b)
        {
            return a.coverage.Equals(b.coverage)
                && a.reoStack.Equals(b.reoStack)
                && a.strBoundary == b.strBoundary;
        }
        public int Compare(Hypothesis a, Hypothesis b)
        {
            int compare;
            if ((compare = a.coverage.CompareTo(b.coverage)) != 0)
                return compare;
            else if ((compare = a.reoStack.CompareTo(b.reoStack)) != 0)
                return compare;
            else
                return a.strBoundary.CompareTo(b.strBoundary);
        }

        public int ComputeHashCode(Hypothesis a)
        {
            return a.coverage.GetHashCode()
                ^ a.reoStack.hashCode
                ^ a.strBoundary.GetHashCode();
        }
    }

    /// <summary>
    /// Keys only on coverage and the boundary string, so hypotheses that differ only in span or
    /// stack count as equal.
    /// </summary>
    public class RecombinationHieroForwardPredicate : IRecombinationPredicate, IComparer<Hypothesis>
    {
        public bool Equals(Hypothesis a, Hypothesis b)
        {
            return a.coverage.Equals(b.coverage)
                && a.strBoundary == b.strBoundary;
        }
        public int Compare(Hypothesis a, Hypothesis b)
        {
            int compare;
            if ((compare = a.coverage.CompareTo(b.coverage)) != 0)
                return compare;            
            else
                return a.strBoundary.CompareTo(b.strBoundary);
        }

        public int ComputeHashCode(Hypothesis a)
        {
            // Coverage enters the hash through GetID rather than GetHashCode.
            return a.coverage.GetID()
                ^ a.strBoundary.GetHashCode();
        }      
    }
}
