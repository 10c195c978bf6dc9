/*
 * Value type grouping one SideType, ModelType, ConnectType and DirectionType as public, mutable
 * fields.
 */
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
    #region ReorderingConfig

    public struct ReorderingConfig
    {
        public SideType   sT;
        public ModelType  mT;
        public ConnectType cT;
        public DirectionType dT;
    };

    #endregion
}
