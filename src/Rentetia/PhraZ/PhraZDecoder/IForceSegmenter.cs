/*
 * Contract for turning one input string into a segmented output string.
 */
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public interface IForceSegmenter
    {
        string Segment(string input);
    }
}
