/*
 * One candidate translation of a source phrase with its language model and feature scores. feature
 * is sized from FEATURE.COUNT at construction, so the FEATURE layout must be settled first.
 */
namespace PhraZ
{
    public class TranslationOption
    {
        public int[] twid;
        public int[] twidChar;
        public string source;
        public string translation;
        public string translationChar;
        public float[] feature;
        public float[] scoreLM;
        public float[] scoreLMChar;
        public float score;
        public float pathCost;

        public TranslationOption()
        {
            feature = new float[FEATURE.COUNT];
        }

        public override string ToString()
        {
            // Uses the same " ||| " separator as the table formats.
            return source + " ||| " + translation;
        }
    }
}
