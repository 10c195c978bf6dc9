/*
 * Three-member enumeration of run modes, with default values zero to two.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public enum Mode
    {
        TRAIN,
        TEST,
        DECODE,
    }
}
