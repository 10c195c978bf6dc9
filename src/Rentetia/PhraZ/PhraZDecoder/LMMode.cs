/*
 * Three-member enumeration of LM modes, with default values zero to two.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public enum LMMode
    {
        NJU32bit,
        NJU,
        MSRA,
    }
}
