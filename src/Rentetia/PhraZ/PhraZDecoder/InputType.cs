/*
 * Three-member enumeration of input kinds, with default values zero to two.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public enum InputType
    {
        SENT,
        LATTICE,
        CN
    }
}
