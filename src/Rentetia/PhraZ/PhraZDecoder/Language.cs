/*
 * Three-member enumeration of languages, with default values zero to two.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public enum Language
    {
        CHINESE,
        ENGLISH,
        JAPANESS
    }
}
