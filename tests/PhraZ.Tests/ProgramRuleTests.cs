using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PhraZ;
using Xunit;

namespace PhraZTests
{
    /// <summary>Rules tree A's jobs rest on, called in this process.</summary>
    public class ProgramRuleTests
    {
        [Fact]
        public void LanguageModelBacksOffOnlyForMissingNGrams()
        {
            // Loads the binary LM from the samples tree; the id comment below matches this file.
            var slm = new SLM(Path.Combine(Helpers.Root, "samples", "lm", "en.lm.bin"));
            // ids: 0 <s>, 3 our, 4 plane, 9 like, 10 we, 18 likes
            Assert.Equal(Math.Log(0.5), slm.GetProb(3, 4), 4);
            // The trigram "<s> our plane" is stored, so its own probability is used, not the
            // bigram's.
            Assert.Equal(Math.Log(0.25), slm.GetProb(0, 3, 4), 4);
            // "we plane" is not stored, so this is the back-off value for a missing bigram.
            Assert.Equal(-3.5423, slm.GetProb(10, 4), 4);
            // "likes our plane" is not stored, yet the result equals the bigram "our plane", so no
            // back-off weight is added for this history.
            Assert.Equal(slm.GetProb(3, 4), slm.GetProb(18, 3, 4), 4);
            // the history "<s> we" is node 2 of its level, the number of the unknown word
            Assert.Equal(Math.Log(0.75), slm.GetProb(0, 10, 9), 4);
            // A word with no entry at all gets log(1e-4).
            Assert.Equal(Math.Log(1e-4), slm.GetProb(99), 4);
        }

        /// <summary>
        /// Coverage 0..2 and span 1..2 are the same for every hypothesis built here, so only the
        /// score and the boundary words set them apart.
        /// </summary>
        static Hypothesis Make(float score, string bound)
        {
            var h = new Hypothesis(5) { srcCurSpan = new Span(1, 2), wBound = bound, finalScore = score };
            h.srcCoverage.SetBit(0, 2);
            return h;
        }

        [Fact]
        public void HypothesesWithEqualStateRecombine()
        {
            // These are static and shared across the process, so the test sets each one it relies
            // on.
            SmtModel.stackSize = 10;
            SmtModel.beamWidth = 0.00001f;
            SmtModel.rm = new LexicalReorderingModel();
            var stack = new HypothesisStack();
            Hypothesis worse = Make(-2, "3 4"), better = Make(-1, "3 4"), other = Make(-3, "3 5");
            stack.Add(worse);
            stack.Add(better);
            stack.Add(other);
            // Same boundary "3 4" means worse and better recombine; "3 5" differs, so other stays.
            Assert.Equal(new[] { better, other }, stack.hypoList);
            // The loser is not dropped: it is kept on the winner's arc list.
            Assert.Equal(new[] { worse }, better.arcList);
        }
    

        [Fact]
        public void NBestHeapKeepsTheBestPaths()
        {
            var hypotheses = new List<Hypothesis>();
            // The scores are unsorted on purpose, so the heap has to order them.
            foreach (float score in new float[] { -5, -1, -3, -2, -4, -6 })
                hypotheses.Add(new Hypothesis(3) { finalScore = score, translation = score.ToString() });
            var heap = new HypothesisPathHeap(3, hypotheses);
            heap.GetNBestPath(true);
            // Only three paths fit, best first.
            Assert.Equal(new float[] { -1, -2, -3 }, heap.nBestList.Select(p => p.score));
            // the worst of the paths that filled the heap
            Assert.Equal(-5, heap.worstScore);
        }

        [Fact]
        public void CoveragesAndSpansCompareByTheirPositions()
        {
            // both get the ID 1 << 16: the first gap at 1 with position 17 covered, and the first
            // gap at 2
            WordBitMap far = new WordBitMap(20), near = new WordBitMap(20);
            far.SetBit(0);
            far.SetBit(17);
            near.SetBit(0, 1);
            // The IDs collide, so equality has to compare the bits themselves.
            Assert.False(far.Equals(near));
            // ID is start << 8 plus end: (1, 2) gives 256 + 2 = 258.
            Assert.Equal((1 << 8) + 2, new Span(1, 2).GetID());
            Assert.NotEqual(new Span(1, 2).GetID(), new Span(2, 1).GetID());
            // The constructor and the field initializer must hash the same.
            Assert.Equal(new Span(1, 2).GetHashCode(), new Span { start = 1, end = 2 }.GetHashCode());
        }

        [Fact]
        public void CaseKeepingNormalizationSplitsAsTheLowerCaseOne()
        {
            // The stage is static; it is put back in finally so later tests see the old value.
            Stage stage = SmtModel.stage;
            try
            {
                SmtModel.stage = Stage.Testing;
                SmtModel.isCaseSensitive = true;
                string kept = Normalization.NormalizeEnglish("Tom's car, Bob's.");
                SmtModel.isCaseSensitive = false;
                // Lower-casing the case-kept result must give the case-folded one, so the split of
                // "'s" and punctuation does not depend on case.
                Assert.Equal(Normalization.NormalizeEnglish("Tom's car, Bob's."), kept.ToLower());
                Assert.StartsWith("Tom", kept);
            }
            finally
            {
                SmtModel.stage = stage;
            }
            // Post-processing strips diacritics.
            Assert.Equal("naive role", new CtoEPostprocess().Postprocess("naïve rôle"));
        }

        [Fact]
        public void NumbersWithADecimalPointReadTheSameUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE reads "0.25" with a comma decimal, so every parse below must ignore the
                // thread culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var config = new AppConfig(new[] { "-b", "0.25", "-w", "0.5 1.5" });
                Assert.Equal(0.25f, config.GetOptionFloat("b", 0));
                Assert.Equal(new[] { 0.5f, 1.5f }, config.GetOptionFloatList("w"));
                // The cost is the second field of the tuple.
                Assert.Equal(-0.5, new LatticeArc(0, "('我们',-0.5,1)").cost);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BleuCombinesPrecisionsAndBrevity()
        {
            // Static encoding DevData reads the file with.
            SmtModel.encoding = new UTF8Encoding();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "x\nx\nthe cat sat on the mat\n====\n");
            var data = new DevData(file);
            DevSent sent = data[0];
            sent.bestDecodingCandidate = sent.AddCandidate("the cat sat on mat");
            sent.bestDecodingCandidate.wCnt = 5;
            // Candidate "the cat sat on mat" against the 6-word reference: n-gram matches 5/5,
            // 3/4, 2/3, 1/2; log 1 is zero; brevity 1 - 6/5 = -0.2.
            double expected = Math.Exp((Math.Log(3.0 / 4) + Math.Log(2.0 / 3) + Math.Log(1.0 / 2)) / 4 + (1 - 6.0 / 5));
            // Both metric variants give the same value for this sentence.
            Assert.Equal(expected, DevData.ComputeBLEU(data, EvalMetric.NIST), 6);
            Assert.Equal(expected, DevData.ComputeBLEU(data, EvalMetric.IBM), 6);
            // orders without a match are left out
            sent.bestDecodingCandidate = sent.AddCandidate("dog");
            sent.bestDecodingCandidate.wCnt = 1;
            // Nothing matches, so only brevity is left: 1 - 6/1 = -5.
            Assert.Equal(Math.Exp(1 - 6.0), DevData.ComputeBLEU(data, EvalMetric.NIST), 6);
        }
    }
}
