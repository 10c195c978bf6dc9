/*
 * Prepares a sentence's reference translations for BLEU n-gram matching. The constructor counts
 * each reference's 1- to 4-grams in a scratch dictionary and merges them into a total that keeps,
 * for each n-gram, its largest count in any single reference; GetNGramMatchedCnt counts a
 * hypothesis's n-grams in the same scratch dictionary and clips each count against that total.
 */
using System;
using System.Collections.Generic;


namespace PhraZ
{
    public class RefSent
    {
        /// <summary>
        /// Scratch counts for one word sequence, cleared and refilled by the constructor per
        /// reference and by GetNGramMatchedCnt per n, so each call overwrites it.
        /// </summary>
        private IDictionary<String, int> gramCountOneSent;
        private IDictionary<String, int> gramCountTotal;

        public IList<String> refList; //references for a sentence
        /// <summary>
        /// Taken as given from the caller, not computed from refs.
        /// </summary>
        public int shortestLen;

        public RefSent(string[] refs, int shortestLen){
            refList = refs;
            this.shortestLen = shortestLen;

            gramCountOneSent = new Dictionary<String, int>();
            gramCountTotal = new Dictionary<String, int>();
            foreach (string refs0 in refs) {
                gramCountOneSent.Clear();
                // N-gram keys join words with a single space, so a hypothesis split the same way
                // produces matching keys; only ' ' separates words, not tabs.
                string[] wordsInRef = refs0.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); //split a reference to word sequence
                for (int start = 0; start < wordsInRef.Length; start += 1) {
                    RegisterNGram(gramCountOneSent, wordsInRef[start]);
                    if (start + 1 < wordsInRef.Length)
                        RegisterNGram(gramCountOneSent, wordsInRef[start] + ' ' + wordsInRef[start + 1]);
                    if (start + 2 < wordsInRef.Length)
                        RegisterNGram(gramCountOneSent, wordsInRef[start] + ' ' + wordsInRef[start + 1] + ' ' + wordsInRef[start + 2]);
                    if (start + 3 < wordsInRef.Length)
                        RegisterNGram(gramCountOneSent, wordsInRef[start] + ' ' + wordsInRef[start + 1] + ' ' + wordsInRef[start + 2] + ' ' + wordsInRef[start + 3]);
                }

                UpdateGramCountTotal();
            }
        }

        public void UpdateGramCountTotal() {
            IEnumerator<String> i = gramCountOneSent.Keys.GetEnumerator();
            while (i.MoveNext())//for each ngram in this ref
            {
                String ngram = i.Current;
                int ngramCnt = gramCountOneSent[ngram];
                int ngramCnt2 = gramCountTotal.ContainsKey(ngram) ? gramCountTotal[ngram] : 0;
                // Keeps the maximum: with references "a a b" and "a b", "a" ends at 2, not 3.
                if (gramCountTotal.ContainsKey(ngram)) gramCountTotal[ngram] = (ngramCnt > ngramCnt2 ? ngramCnt : ngramCnt2);
                else gramCountTotal.Add(ngram, ngramCnt > ngramCnt2 ? ngramCnt : ngramCnt2);
            }
        }

        public void RegisterNGram(IDictionary<String, int> dict, String gram)
        {
            if (dict.ContainsKey(gram))
                dict[gram] = dict[gram] + 1;
            else
                dict.Add(gram, 1);
        }

        /// <summary>
        /// Returns four totals, index 0 for unigrams up to 3 for 4-grams; a hypothesis shorter than
        /// n+1 words gets 0 at index n.
        /// </summary>
        public int[] GetNGramMatchedCnt(String hyp)
        {
            String[] words = hyp.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int[] nGramMatchCnt = new int[4];
            for (int n = 0; n < 4; n++)
            {
                gramCountOneSent.Clear();
                for (int start = 0; start < words.Length; start++)
                {
                    if (n == 0) RegisterNGram(gramCountOneSent, words[start]);
                    if (n == 1 && start + 1 < words.Length) RegisterNGram(gramCountOneSent, words[start] + ' ' + words[start + 1]);
                    if (n == 2 && start + 2 < words.Length) RegisterNGram(gramCountOneSent, words[start] + ' ' + words[start + 1] + ' ' + words[start + 2]);
                    if (n == 3 && start + 3 < words.Length) RegisterNGram(gramCountOneSent, words[start] + ' ' + words[start + 1] + ' ' + words[start + 2] + ' ' + words[start + 3]);
                    
                }
                IEnumerator<String> i = gramCountOneSent.Keys.GetEnumerator();
                while (i.MoveNext())//for each ngram in this sentence
                {
                    String ngram = i.Current;
                    if (!gramCountTotal.ContainsKey(ngram)) continue;
                    int hypCnt = gramCountOneSent[ngram];
                    int refCnt = gramCountTotal[ngram];
                    // Clipping: hypothesis "a a a" against a total of 2 for "a" adds 2, not 3, to
                    // the unigram matches; n-grams absent from every reference add nothing.
                    nGramMatchCnt[n] += hypCnt < refCnt ? hypCnt : refCnt;
                }
            }

            return nGramMatchCnt;
        }
    }
}
