/*
 * Value type with an unsigned signature field plus int order and UnkID.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public struct SLMHEADER
    {
        public uint signature;
        public int order;
        public int UnkID;
    }
}
