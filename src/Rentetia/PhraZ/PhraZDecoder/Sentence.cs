/*
 * Turns one input line into a source sentence and fills its translation chart. The line is split
 * into a word part, which is lowercased and tokenized, and an optional part of partial-translation
 * requests stored by start index. Parsing must come before BuildChart, because Length comes from
 * the word array. BuildChart then allocates Length-by-Length tables and adds options for every
 * n-gram up to Model.MAX_PHRASELEN. It adds partial translations when Model.ISNERT is set, and
 * finally gives each word no matched phrase covered an unknown-word option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Rentetia.PhraZ.PhraZDecoder
{
    class Sentence : Source
    {
        string sent;
        string[] words;

        public override string Type
        {
            get { return "sentence"; }
        }

        public Sentence(string sent)
        {
            this.sent = sent;
            ParsePartialTranslationList();
            BuildChart();
        }

        public override int Length
        {
            get { return words.Length; }
        }

        public override string ToString()
        {
            return sent;
        }

        public override void BuildChart()
        {
            //initialize chart
            InitTable();

            //search all phrase and add these phrases to chart
            EnumerateAllPhrases();

            //add partial translations
            if (Model.ISNERT)
                AddPartialTranslationPhrase();

            //add unknow words to chart
            AddUNKPhrase();
        }

        /// <summary>
        /// Every future cost starts at float.MinValue and every cell gets its own empty list, so
        /// later steps can add options to any [start, end] cell without null checks.
        /// </summary>
        public override void InitTable()
        {
            Chart = new TranslationChart(this);
            Chart.FutureCostChart = new float[Length, Length];
            Chart.PhraseChart = new List<TranslationOption>[Length, Length];
            for (int i = 0; i < Length; i++)
                for (int j = 0; j < Length; j++)
                {
                    Chart.FutureCostChart[i, j] = float.MinValue;
                    Chart.PhraseChart[i, j] = new List<TranslationOption>();
                }
        }

        /// <summary>
        /// For each start i, grows the phrase one word at a time and keeps the longest length that
        /// found options. Example: for words "a b c" with MAX_PHRASELEN 3, where "a" and "a b c"
        /// match but "a b" does not, longestMatch is 3 and positions 0 to 2 are marked covered.
        /// </summary>
        public override void EnumerateAllPhrases()
        {
            IsCovered = new bool[Length];

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < words.Length; i++)
            {
                int longestMatch = 0;
                sb.Remove(0, sb.Length);
                for (int j = 1; j <= Model.MAX_PHRASELEN; j++)
                {
                    // Stops when the phrase would run past the last word.
                    if (i + j - 1 == words.Length)
                    {

                        break;
                    }

                    if (j > 1) sb.Append(' ');
                    sb.Append(words[i + j - 1]);

                    if (AddCommonTranslationOptions(i, i + j - 1, sb.ToString(), 0f))
                        longestMatch = j;
                }

                for (int j = i; j < i + longestMatch; j++)
                    IsCovered[j] = true;
            }
        }

        /// <summary>
        /// Add unknow words to chart
        /// </summary>
        public void AddUNKPhrase()
        {
            // Unknown options go only on the diagonal cell [i, i], and only for words that no
            // matched phrase covered.
            for (int i = 0; i < Length; i++)
                if (!IsCovered[i])
                    Chart.PhraseChart[i, i].Add(new UNKTranslationOption(words[i],0f));
        }

        public void AddPartialTranslationPhrase()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < Length; i++)
                if (PartialTranslationList[i] != null)
                {
                    sb.Clear();
                    List<PartialTranslation> sl = PartialTranslationList[i];
                    // pt.end is exclusive, so each option spans cells i to end - 1.
                    foreach (PartialTranslation pt in sl)
                        AddPartialTranslationOptions(i, pt.end - 1, pt.source, pt.translation, 0);
                }
        }

        /// <summary>
        /// Only the first two parts after splitting by wordAndPtSep are read. Each request has the
        /// fields start, exclusive end, source text and translation; e.g. fields "2" and "4" join
        /// words 2 and 3. Requests with blank source text are skipped, and requests with the same
        /// start share one list.
        /// </summary>
        public void ParsePartialTranslationList()
        {
            string[] wordsAndPTs = sent.Split(wordAndPtSep, StringSplitOptions.RemoveEmptyEntries);
            words = (wordsAndPTs.Length > 0 ? wordsAndPTs[0] : "").ToLower().Split(wordSep, StringSplitOptions.RemoveEmptyEntries);
            PartialTranslationList = new List<PartialTranslation>[Length];
            if (wordsAndPTs.Length > 1)
            {
                string[] sub_ptRequestList = ptsSep.Split(wordsAndPTs[1]).Where(s=>!string.IsNullOrEmpty(s)).ToArray();
                foreach (string s in sub_ptRequestList)
                {
                    string[] fields = s.Split(ptFieldsSep, StringSplitOptions.None);
                    List<PartialTranslation> sl = new List<PartialTranslation>();
                    string source = fields[2];
                    if (source.Trim() == "")
                        continue;

                    int start = int.Parse(fields[0]);
                    int end = int.Parse(fields[1]);
                    PartialTranslation pt = new PartialTranslation(start, end, String.Join(" ",words,start,end-start),source.Trim(), fields[3]);

                    if (PartialTranslationList[int.Parse(fields[0])] == null)
                    {
                        PartialTranslationList[int.Parse(fields[0])] = new List<PartialTranslation>();
                    }

                    PartialTranslationList[int.Parse(fields[0])].Add(pt);
                }
            }
        }
    }
}
