using System;
using System.IO;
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
    }
}
