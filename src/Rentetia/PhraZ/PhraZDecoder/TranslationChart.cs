/*
 * Stores per-span tables for one source, each indexed [start, end]: future costs, translation
 * options, phrase lengths and path costs. The constructor only records Size. Every table stays
 * null until a caller assigns it, as Sentence.InitTable does for FutureCostChart and PhraseChart.
 */
using System.Collections.Generic;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class TranslationChart
    {
        float[,] futureCost;

        /// <summary>
        /// store the phrase length
        /// </summary>
        IDictionary<string, byte>[,] phraseLengthChart;

        IList<TranslationOption>[,] phraseChart;

        IDictionary<string, float>[,] phrasePathCostChart;

        int size;

        public float[,] FutureCostChart
        {
            get { return futureCost; }
            set { futureCost = value; }
        }

        public IDictionary<string, byte>[,] PhraseLengthChart
        {
            get { return phraseLengthChart; }
            set { phraseLengthChart = value; }
        }

        public IList<TranslationOption>[,] PhraseChart
        {
            get { return phraseChart; }
            set { phraseChart = value; }
        }

        public IDictionary<string, float>[,] PhrasePathCostChart
        {
            get { return phrasePathCostChart; }
            set { phrasePathCostChart = value; }
        }

        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Constructor TranslationChart
        /// </summary>
        /// <param name="source">The source to be translated</param>
        public TranslationChart(Source source)
        {            
            // Size comes from source.Length, so the source must already know its length when the
            // chart is built.
            Size = source.Length;
        }
    }
}
