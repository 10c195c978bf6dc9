/*
 * Contract for scored items: a settable float score plus read-only translation text.
 */
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public interface IHeapItem
    {
        float Score { get; set; }
        string Translation { get; }
    }
}
