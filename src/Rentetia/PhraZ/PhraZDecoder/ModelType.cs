/*
 * Four model types: MONO is set to zero, so MSD, MSLR and LR are one to three.
 */
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
    #region ModelType

    public enum ModelType
    {
        MONO = 0,
        MSD,
        MSLR,
        LR,
    }

    #endregion
}
