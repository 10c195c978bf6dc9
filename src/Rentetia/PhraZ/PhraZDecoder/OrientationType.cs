/*
 * Four-member enumeration of orientation types, with default values zero to three.
 */
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
    #region OrientationType

    public enum OrientationType
    {
        MONO,
        SWAP,
        DLEFT,
        DRIGHT
    }

    #endregion
}
