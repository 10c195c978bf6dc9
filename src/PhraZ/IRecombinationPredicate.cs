/*
 * Declares comparison, equality and hashing over pairs of Hypothesis values.
 */
namespace PhraZ
{
    public interface IRecombinationPredicate
    {
        int Compare(Hypothesis a, Hypothesis b);

        bool Equals(Hypothesis a, Hypothesis b);

        int ComputeHashCode(Hypothesis a);
    }
}
