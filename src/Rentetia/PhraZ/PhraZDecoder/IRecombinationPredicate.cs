/*
 * Pluggable ordering, hash code and equality tests over Hypothesis objects, each defined by the
 * implementer.
 */
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public interface IRecombinationPredicate
    {
        int Compare(Hypothesis a, Hypothesis b);
        int ComputeHashCode(Hypothesis a);
        bool Equals(Hypothesis a, Hypothesis b);
    }
}
