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
            var slm = new SLM(Path.Combine(Helpers.Root, "samples", "lm", "en.lm.bin"));
            // ids: 0 <s>, 3 our, 4 plane, 9 like, 10 we, 18 likes
            Assert.Equal(Math.Log(0.5), slm.GetProb(3, 4), 4);
            Assert.Equal(Math.Log(0.25), slm.GetProb(0, 3, 4), 4);
            Assert.Equal(-3.5423, slm.GetProb(10, 4), 4);
            Assert.Equal(slm.GetProb(3, 4), slm.GetProb(18, 3, 4), 4);
            // the history "<s> we" is node 2 of its level, the number of the unknown word
            Assert.Equal(Math.Log(0.75), slm.GetProb(0, 10, 9), 4);
            Assert.Equal(Math.Log(1e-4), slm.GetProb(99), 4);
        }

        static Hypothesis Make(float score, string bound)
        {
            var h = new Hypothesis(5) { srcCurSpan = new Span(1, 2), wBound = bound, finalScore = score };
            h.srcCoverage.SetBit(0, 2);
            return h;
        }

        [Fact]
        public void HypothesesWithEqualStateRecombine()
        {
            SmtModel.stackSize = 10;
            SmtModel.beamWidth = 0.00001f;
            SmtModel.rm = new LexicalReorderingModel();
            var stack = new HypothesisStack();
            Hypothesis worse = Make(-2, "3 4"), better = Make(-1, "3 4"), other = Make(-3, "3 5");
            stack.Add(worse);
            stack.Add(better);
            stack.Add(other);
            Assert.Equal(new[] { better, other }, stack.hypoList);
            Assert.Equal(new[] { worse }, better.arcList);
        }
    

        [Fact]
        public void NBestHeapKeepsTheBestPaths()
        {
            var hypotheses = new List<Hypothesis>();
            foreach (float score in new float[] { -5, -1, -3, -2, -4, -6 })
                hypotheses.Add(new Hypothesis(3) { finalScore = score, translation = score.ToString() });
            var heap = new HypothesisPathHeap(3, hypotheses);
            heap.GetNBestPath(true);
            Assert.Equal(new float[] { -1, -2, -3 }, heap.nBestList.Select(p => p.score));
        }

        [Fact]
        public void BleuCombinesPrecisionsAndBrevity()
        {
            SmtModel.encoding = new UTF8Encoding();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "x\nx\nthe cat sat on the mat\n====\n");
            var data = new DevData(file);
            DevSent sent = data[0];
            sent.bestDecodingCandidate = sent.AddCandidate("the cat sat on mat");
            sent.bestDecodingCandidate.wCnt = 5;
            double expected = Math.Exp((Math.Log(3.0 / 4) + Math.Log(2.0 / 3) + Math.Log(1.0 / 2)) / 4 + (1 - 6.0 / 5));
            Assert.Equal(expected, DevData.ComputeBLEU(data, EvalMetric.NIST), 6);
            Assert.Equal(expected, DevData.ComputeBLEU(data, EvalMetric.IBM), 6);
            // orders without a match are left out
            sent.bestDecodingCandidate = sent.AddCandidate("dog");
            sent.bestDecodingCandidate.wCnt = 1;
            Assert.Equal(Math.Exp(1 - 6.0), DevData.ComputeBLEU(data, EvalMetric.NIST), 6);
        }
    }
}
