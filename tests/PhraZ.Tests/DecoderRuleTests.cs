extern alias B;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using B::Rentetia.Basics;
using B::Rentetia.PhraZ.PhraZDecoder;
using B::Rentetia.PhraZ.RUBIN;
using Xunit;

namespace PhraZTests
{
    /// <summary>Rules tree B's jobs rest on, called in this process.</summary>
    public class DecoderRuleTests
    {
        static DecoderRuleTests()
        {
            // Model reads the settings in its static initialisers: the sample with its language
            // model twice and the hierarchical reordering model.
            ParameterReader.SetParameterReader(new[] { "-mode", "TRAIN", "-workingDir", Path.Combine(Helpers.Root, "samples"),
                "-TRModelDirs", "tm", "-LModelDirs", "lm lm", "-LMSegmenter", "Default Default", "-DevTM", "phrase-table.txt", "-DevRM", "reordering-table.txt",
                "-featureTemplate", "TM LM LRM PNUM WNUM DISTORTION", "-reorderingOpt", "hier-msd-bidirectional-fe", "-nGram", "3" });
            new Model();
            Model.ENCODING = new UTF8Encoding();
            Model.TGT_LANG = Language.ENGLISH;
        }

        [Fact]
        public void EachHypothesisShiftsItsSpanOntoItsOwnReorderingStack()
        {
            HypothesisPath best = new BeamSearch(new DevSent("我们 的 飞机 很 大"), 0).Run().GetMaxElement();
            // a monotone path merges <s>, the five words and </s> into one block
            Assert.Equal("[0-6]", best[0].reoStack.ToString());
            Assert.Equal("[0-0]", best[best.size - 1].reoStack.ToString());
        }

        [Fact]
        public void EachLanguageModelScoresInItsOwnSlot()
        {
            HypothesisPath best = new BeamSearch(new DevSent("我们 的 飞机 很 大"), 0).Run().GetMaxElement();
            int lm = FeatureManager.dictFeatTmpl["LM"].Start;
            Assert.True(best.feature[lm] < 0);
            Assert.Equal(best.feature[lm], best.feature[lm + 1]);
        }

        [Fact]
        public void CommandLineOptionsComeBeforeAppSettings()
        {
            var para = new ParameterReader("-nGram 4 -NGRAM 2 -pd -i dev.txt");
            Assert.Equal(4, para.GetOptionInt("ngram", 5));
            Assert.Equal(9, para.GetOptionInt("nBest", 100));
            Assert.Equal(3, para.GetOptionInt("nRound", 3));
            Assert.True(para.GetOptionBool("pd", false));
            Assert.Equal("dev.txt", para.GetOptionString("i", "06.txt"));
        }

        [Fact]
        public void SettingAndIntervalValuesAreParsed()
        {
            string[] settings = null;
            Utils.ParseWeightSettings(null, ref settings);
            Assert.Null(settings);
            Utils.ParseWeightSettings("1-2,3-1", ref settings);
            Assert.Equal(new[] { "1-2", "3-1" }, settings);
            int start = 0, mid = int.MaxValue, end = int.MaxValue;
            Utils.ParseInterval(null, ref start, ref mid, ref end);
            Assert.Equal(new[] { 0, int.MaxValue, int.MaxValue }, new[] { start, mid, end });
            Utils.ParseInterval("2:-1:9", ref start, ref mid, ref end);
            Assert.Equal(new[] { 2, -1, 9 }, new[] { start, mid, end });
        }

        [Fact]
        public void LanguageModelReadsProbabilitiesAndBacksOff()
        {
            Model.LMMODE = LMMode.MSRA;
            var lm = new LanguageModel(Path.Combine(Helpers.Root, "samples", "lm", "en.lm.bin"));
            // ids: 0 <s>, 3 our, 4 plane, 10 we
            Assert.Equal(Math.Log(0.5), lm.GetProb(0, 2, new[] { 3, 4 }), 4);
            Assert.Equal(Math.Log(0.25), lm.GetProb(0, 3, new[] { 0, 3, 4 }), 4);
            // "we plane" is unseen: bow(we) + p(plane)
            Assert.Equal(-3.5423, lm.GetProb(0, 2, new[] { 10, 4 }), 4);
            // an unseen history drops its first word with no back-off weight
            Assert.Equal(lm.GetProb(0, 2, new[] { 3, 4 }), lm.GetProb(0, 3, new[] { 18, 3, 4 }), 4);
            Assert.Equal(Math.Log(1e-4), lm.GetProb(0, 1, new[] { 99 }), 4);
        }

        [Fact]
        public void NjuLayoutGivesTheSameProbabilities()
        {
            string msraFile = Path.Combine(Helpers.Root, "samples", "lm", "en.lm.bin");
            string njuFile = Path.GetTempFileName();
            NjuModel.Convert(msraFile, njuFile);
            Model.LMMODE = LMMode.MSRA;
            var msra = new LanguageModel(msraFile);
            Model.LMMODE = LMMode.NJU;
            var nju = new LanguageModel(njuFile);
            Model.LMMODE = LMMode.MSRA;
            for (int a = 0; a < 19; a++)
                for (int b = 0; b < 19; b++)
                {
                    Assert.Equal(msra.GetProb(0, 2, new[] { a, b }), nju.GetProb(0, 2, new[] { a, b }));
                    Assert.Equal(msra.GetProb(0, 3, new[] { 0, a, b }), nju.GetProb(0, 3, new[] { 0, a, b }));
                }
        }

        [Fact]
        public void RubinReaderFindsStoredPhrasesOnly()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rubin-" + Guid.NewGuid().ToString("N"));
            RubinFiles.Write(dir, new Dictionary<string, string> {
                { "b", "B@@0.5 0.5 0.5 0.5" }, { "a b", "AB@@1 1 1 1" }, { "c", "C@@1 1 1 1||CC@@1 1 1 1" }, { "a", "A@@1 1 1 1" } });
            var reader = new RUBINReader(Path.Combine(dir, "voc.sort.txt"), Path.Combine(dir, "key.bin"), Path.Combine(dir, "val.bin"));
            Assert.Equal("AB@@1 1 1 1", reader.GetValue("a b"));
            Assert.Equal("C@@1 1 1 1||CC@@1 1 1 1", reader.GetValue("c"));
            Assert.Equal("A@@1 1 1 1", reader.GetValue("a"));
            Assert.Null(reader.GetValue("b a"));
            Assert.Null(reader.GetValue("d"));
        }

        [Fact]
        public void BleuCombinesPrecisionsBrevityAndSmoothing()
        {
            var data = new NoRecords { shortestRefLen = 6 };
            double expected = Math.Exp((Math.Log(5.0 / 6) + Math.Log(3.0 / 5) + Math.Log(2.0 / 4) + Math.Log(1.0 / 3)) / 4);
            Assert.Equal(expected, BLEU.Compute(data, new[] { 5, 3, 2, 1 }, new[] { 6, 5, 4, 3 }, Metric.BLEU_NIST), 6);
            // a shorter output pays 1 - r/c; an order with no match counts as half a match
            expected = Math.Exp((Math.Log(3.0 / 3) + Math.Log(1.0 / 2) + Math.Log(0.5 / 1) + Math.Log(0.25 / 1)) / 4 + (1 - 6.0 / 3));
            Assert.Equal(expected, BLEU.Compute(data, new[] { 3, 1, 0, 0 }, new[] { 3, 2, 1, 1 }, Metric.BLEU_NIST), 6);
            // a sentence that got no candidate adds nothing, and scoring goes on
            data.sentList.Add(new DevSent("我们"));
            int nUpdate = -1;
            BLEU.Compute(data, Metric.BLEU_NIST);
            BLEU.Compute(data, Metric.BLEU_NIST, ref nUpdate);
            Assert.Equal(0, nUpdate);
        }

        [Fact]
        public void SearchStatesCompareAndHashByTheirPositions()
        {
            // both get the ID 1 << 16: the first gap at 1 with position 17 covered, and the first
            // gap at 2
            CoverageVector far = new CoverageVector(20), near = new CoverageVector(20);
            far.SetBit(0);
            far.SetBit(17);
            near.SetBit(0, 1);
            Assert.False(far.Equals(near));
            Assert.Equal(new Span(1, 2).GetHashCode(), new Span { start = 1, end = 2 }.GetHashCode());
            Assert.NotEqual(new Span(1, 2).GetHashCode(), new Span(2, 1).GetHashCode());
            // [1-1][3-4] reached by a merge, on a copy, and by a plain shift
            var merged = new ReorderingStack();
            merged.ShiftReduce(new Span(1, 1));
            merged.ShiftReduce(new Span(3, 3));
            merged = merged.Copy();
            merged.ShiftReduce(new Span(4, 4));
            var shifted = new ReorderingStack();
            shifted.ShiftReduce(new Span(1, 1));
            shifted.ShiftReduce(new Span(3, 4));
            Assert.Equal("[1-1][3-4]", merged.ToString());
            Assert.True(merged.Equals(shifted));
            Assert.Equal(shifted.hashCode, merged.hashCode);
            Assert.NotEqual(new ReorderingStack().hashCode, shifted.hashCode);
        }

        [Fact]
        public void NumbersWithADecimalPointReadTheSameUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            string table = Path.GetTempFileName();
            File.WriteAllText(table, "我们 ||| we ||| 0.5 0.5 0.5 0.5\n");
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal(-0.5f, new LatticeArc(0, "('我们',-0.5,1,<null>)").Cost);
                TranslationOption we = new TranslationModel(table).FindTranslationOptions("我们")[0];
                Assert.Equal((float)Math.Log(0.5), we.Feature[FeatureManager.dictFeatTmpl["TM"].Start]);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        class NoRecords : DevData
        {
            public NoRecords() : base(null) { }
            public override void Read(string file) { }
        }

        class Item : IHeapItem
        {
            public float Score { get; set; }
            public string Translation { get; set; }
        }

        [Fact]
        public void NBestHeapKeepsTheBestOfEachTranslation()
        {
            var rand = new Random(7);
            for (int trial = 0; trial < 300; trial++)
            {
                var heap = new MinMaxHeap<Item>(6);
                var best = new Dictionary<string, float>();
                for (int k = 0; k < 12; k++)
                {
                    var item = new Item { Score = (float)rand.NextDouble(), Translation = "t" + rand.Next(5) };
                    heap.Update(item);
                    best[item.Translation] = Math.Max(item.Score, best.TryGetValue(item.Translation, out float s) ? s : 0);
                }
                Assert.Equal(best.Values.Max(), heap.GetMaxElement().Score);
            }
        }
    }
}
