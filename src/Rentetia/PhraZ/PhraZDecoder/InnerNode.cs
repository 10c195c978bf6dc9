/*
 * Mutable value type whose four public fields are two ints and two floats.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public struct InnerNode
    {
        public int wid;
        public float prob;
        public int link;
        public float bowt;
    }
}
