/*
 * Defines a value type that pairs an integer field with a float field.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public struct FinalNode
    {
        public int wid;
        public float prob;
    }
}
