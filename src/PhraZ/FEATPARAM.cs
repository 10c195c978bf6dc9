/*
 * Holds one feature's lower bound, upper bound and weight as doubles.
 */
namespace PhraZ
{
    public struct FEATPARAM
    {
        public double minBound;
        public double maxBound;
        public double weight;
    }
}
