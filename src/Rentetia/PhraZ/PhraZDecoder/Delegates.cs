/*
 * Declares a delegate type that maps one input string to an output string.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public delegate string ForceSegmenterEventHandler(string input);
}
