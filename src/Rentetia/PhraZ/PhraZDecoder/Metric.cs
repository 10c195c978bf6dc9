/*
 * Three-member enumeration of metric variants, with default values zero to two.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
    public enum Metric
    {
        BLEU_NIST,
        BLEU_IBM,
        BLEU_SBP,
    }
}
