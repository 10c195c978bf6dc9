/*
 * Holds one process-wide round counter, starting at 0.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public static class RuntimeInfo
    {
        public static int curRound = 0;
    }
}
