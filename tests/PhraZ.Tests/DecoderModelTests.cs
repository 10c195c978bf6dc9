using System.IO;
using System.Xml;
using Xunit;

namespace PhraZTests
{
    /// <summary>Tree B's model options, run through the console exe on the sample.</summary>
    public class DecoderModelTests
    {
        static readonly string[] SampleInput = { "our plane is very big", "they like big plane" };

        static (int code, string output) Run(string dir, string args)
        {
            File.Delete(Path.Combine(dir, "Translation.decoding.txt"));
            return Helpers.Run("PhraZConsole.exe", dir, args);
        }

        static string[] Decode(string dir, string args)
        {
            var (code, output) = Run(dir, "-mode DECODE -i input.txt " + args);
            Assert.True(code == 0, output);
            return File.ReadAllLines(Path.Combine(dir, "Translation.decoding.txt"));
        }

        [Fact]
        public void CharacterSegmentedSecondLanguageModelWithCharacterCount()
        {
            string dir = Helpers.Scratch();
            var (code, output) = Run(dir, "-mode TRAIN -nRound 1 -LModelDirs \"lm lm\" -LMSegmenter \"Default Char\" -featureTemplate \"TM LM LRM PNUM WNUM DISTORTION CNUM\"");
            Assert.True(code == 0, output);
            Assert.Contains("FT: CNUM                 -> Index: [15, 15]", output);
            Assert.Equal("our plane is very big", File.ReadAllLines(Path.Combine(dir, "Translation.dev.txt"))[0]);
        }

        [Fact]
        public void NativeSegmenterRunsAndUnknownSegmenterIsRefused()
        {
            string dir = Helpers.Scratch();
            Assert.Equal(SampleInput, Decode(dir, "-LMSegmenter ICTCLAS"));
            var (code, output) = Run(dir, "-mode DECODE -i input.txt -LMSegmenter Foo");
            Assert.NotEqual(0, code);
            Assert.Contains("Only \"ICTCLAS\", \"Char\", and \"Default\" can be used as force segmenters!", output);
        }

        [Fact]
        public void SecondPhraseTableAddsItsOwnOptions()
        {
            string dir = Helpers.Scratch();
            string tm2 = Path.Combine(dir, "samples", "tm2");
            Directory.CreateDirectory(tm2);
            File.WriteAllText(Path.Combine(tm2, "phrase-table.txt"), "汽车 ||| cars ||| 0.9 0.9 0.9 0.9\n");
            // no row for "汽车 ||| cars": it falls back to this table's <unk> row
            File.WriteAllText(Path.Combine(tm2, "reordering-table.txt"), "汽车 ||| car ||| 0.7 0.2 0.1 0.6 0.2 0.2\n");
            File.WriteAllText(Path.Combine(dir, "samples", "data", "input.txt"), "我们 喜欢 汽车\n我们 的 飞机 很 大\n");
            Assert.Equal(new[] { "we like cars", "our plane is very big" }, Decode(dir, "-TRModelDirs \"tm tm2\""));
        }

        [Fact]
        public void BinaryRulesTranslateAsTheTextTables()
        {
            Assert.Equal(SampleInput, Decode(Helpers.Scratch(), "-binRule"));
        }

        [Fact]
        public void SettingPicksTheNamedExperimentRun()
        {
            string dir = Helpers.Scratch();
            string mert = Path.Combine(dir, "samples", "MERT.xml");
            var doc = new XmlDocument();
            doc.Load(mert);
            var newer = (XmlElement)doc.DocumentElement.FirstChild.CloneNode(true);
            newer.SetAttribute("ID", "2");
            ((XmlElement)newer.SelectSingleNode("Run/Final")).SetAttribute("optWeight", "1 1 1 1 1 1 1 1 1 1 1 0 0 -1");
            doc.DocumentElement.InsertBefore(newer, doc.DocumentElement.FirstChild);
            doc.Save(mert);

            string Weight(string args)
            {
                var (code, output) = Run(dir, "-mode TEST -i test.txt " + args);
                Assert.True(code == 0, output);
                var log = new XmlDocument();
                log.Load(Path.Combine(dir, "samples", "Decode.xml"));
                return ((XmlElement)log.SelectSingleNode("/Experiments/Experiment/Run")).GetAttribute("Weight");
            }
            Assert.Equal("1 1 1 1 1 1 1 1 1 1 1 0 0 -1", Weight(""));
            Assert.Equal("1 1 1 1 3.095845 1 1 1 1 1 1 0 0 -1", Weight("-setting 1-1"));
        }

        [Fact]
        public void IntervalSplitsDevRecordsFromTestRecords()
        {
            string dir = Helpers.Scratch();
            var (code, output) = Run(dir, "-mode TEST -i dev.txt -interval 0:2:4");
            Assert.True(code == 0, output);
            Assert.Equal(new[] { "their plane is very big", "we like 汽车" }, File.ReadAllLines(Path.Combine(dir, "Translation.test.txt")));
        }
    }
}
