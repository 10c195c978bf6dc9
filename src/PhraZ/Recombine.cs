/*
 * Defines five recombination predicates, each offering equality, a total ordering and a hash over
 * the same hypothesis state, so two hypotheses they consider equal can be merged during search.
 * Every one starts from srcCoverage and then adds its own state: the end of the current source
 * span, the whole span with wBound, the span with curTgt, the reordering stack, or wBound alone.
 * Equals, Compare and ComputeHashCode in a class must stay in step: equal hypotheses have to
 * compare as 0 and hash alike, so a field added to one method needs adding to all three.
 */
using System;
using System.Collections.Generic;

namespace PhraZ
{
    public class RecombinationPhraseBackwardPredicate : IRecombinationPredicate, IComparer<Hypothesis>
    {
        #region IRecombinationPredicate Members

        /// <summary>
        /// Only the end of the current span counts, so hypotheses whose last spans differ just in
        /// their start are still merged.
        /// </summary>
        public bool Equals(Hypothesis a, Hypothesis b)
        {
            return a.srcCoverage.Equals(b.srcCoverage)
                && a.srcCurSpan.end == b.srcCurSpan.end
                && a.wBound == b.wBound;
        }

        #endregion
        #region IComparer<Hypothesis> Members

        public int Compare(Hypothesis a, Hypothesis b)
        {
            int cmp = 0;

            // Lexicographic order: coverage first, then span end, then wBound, matching the fields
            // Equals checks.
            if ((cmp = a.srcCoverage.CompareTo(b.srcCoverage)) != 0)
                return cmp;
            if ((cmp = a.srcCurSpan.end.CompareTo(b.srcCurSpan.end)) != 0)
                return cmp;
            return a.wBound.CompareTo(b.wBound);
        }
        #endregion

        public int ComputeHashCode(Hypothesis a)
        {
            // XOR of the three parts; collisions are allowed because Equals decides, e.g. coverage
            // ID 5 with end 3 and ID 6 with end 0 both give 6 when the wBound hashes match.
            return (a.srcCoverage.GetID())
                 ^ (a.srcCurSpan.end)
                 ^ (a.wBound.GetHashCode());
        }
        
    }

    public class RecombinationPhraseForwardFPredicate : IRecombinationPredicate, IComparer<Hypothesis>
    {
        #region IRecombinationPredicate Members

        public bool Equals(Hypothesis a, Hypothesis b)
        {
            // Unlike the backward predicate, the whole span must match, start included.
            return a.srcCoverage.Equals(b.srcCoverage)
                && a.srcCurSpan.Equals(b.srcCurSpan)
                && a.wBound == b.wBound;
        }

        #endregion
        #region IComparer<Hypothesis> Members

        public int Compare(Hypothesis a, Hypothesis b)
        {
            int cmp = 0;

            if ((cmp = a.srcCoverage.CompareTo(b.srcCoverage)) != 0)
                return cmp;
            if ((cmp = a.srcCurSpan.CompareTo(b.srcCurSpan)) != 0)
                return cmp;
            return a.wBound.CompareTo(b.wBound);
        }
        #endregion

        public int ComputeHashCode(Hypothesis a)
        {
            return (a.srcCoverage.GetID())
                 ^ (a.srcCurSpan.hashCode)
                 ^ (a.wBound.GetHashCode());
        }
    }

    public class RecombinationPhraseForwardFEPredicate : IRecombinationPredicate, IComparer<Hypothesis>
    {
        #region IRecombinationPredicate Members

        public bool Equals(Hypothesis a, Hypothesis b)
        {
            // Keys on the current target instead of wBound, together with the full span.
            return a.srcCoverage.Equals(b.srcCoverage)
                && a.srcCurSpan.Equals(b.srcCurSpan)
                && a.curTgt == b.curTgt;
        }

        #endregion
        #region IComparer<Hypothesis> Members

        public int Compare(Hypothesis a, Hypothesis b)
        {
            int cmp = 0;

            if ((cmp = a.srcCoverage.CompareTo(b.srcCoverage)) != 0)
                return cmp;
            if ((cmp = a.srcCurSpan.CompareTo(b.srcCurSpan)) != 0)
                return cmp;
            return a.curTgt.CompareTo(b.curTgt);
        }
        #endregion

        public int ComputeHashCode(Hypothesis a)
        {
            return (a.srcCoverage.GetID())
                 ^ (a.srcCurSpan.hashCode)
                 ^ (a.curTgt.GetHashCode());
        }
    }

    public class RecombinationHieroBackwardPredicate : IRecombinationPredicate, IComparer<Hypothesis>
    {
        #region IRecombinationPredicate Members

        public bool Equals(Hypothesis a, Hypothesis b)
        {
            // The reordering stack takes the place of the current span here.
            return a.srcCoverage.Equals(b.srcCoverage)
                && a.reoStack.Equals(b.reoStack)
                && a.wBound == b.wBound;
        }

        #endregion
        #region IComparer<Hypothesis> Members

        public int Compare(Hypothesis a, Hypothesis b)
        {
            int cmp = 0;

            if ((cmp = a.srcCoverage.CompareTo(b.srcCoverage)) != 0)
                return cmp;
            if ((cmp = a.reoStack.CompareTo(b.reoStack)) != 0)
                return cmp;
            return a.wBound.CompareTo(b.wBound);
        }
        #endregion

        public int ComputeHashCode(Hypothesis a)
        {
            return (a.srcCoverage.GetID())
                 ^ (a.reoStack.hashCode)
                 ^ (a.wBound.GetHashCode());
        }
    }

    public class RecombinationHieroForwardPredicate : IRecombinationPredicate, IComparer<Hypothesis>
    {
        #region IRecombinationPredicate Members

        public bool Equals(Hypothesis a, Hypothesis b)
        {
            // Ignores the current span entirely: same coverage and same wBound are enough to
            // merge.
            return a.srcCoverage.Equals(b.srcCoverage)
                && a.wBound == b.wBound;
        }

        #endregion
        #region IComparer<Hypothesis> Members

        public int Compare(Hypothesis a, Hypothesis b)
        {
            int cmp = 0;

            if ((cmp = a.srcCoverage.CompareTo(b.srcCoverage)) != 0)
                return cmp;
            return a.wBound.CompareTo(b.wBound);
        }
        #endregion

        public int ComputeHashCode(Hypothesis a)
        {
            return (a.srcCoverage.GetID())
                 ^ (a.wBound.GetHashCode());
        }
    }



}
