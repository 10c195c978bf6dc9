/*
 * Two-member enumeration of side types: F is zero and FE is one.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public enum SideType
    {
        F,
        FE,
    }
}
