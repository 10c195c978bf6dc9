/*
 * Runs the console exe in TRAIN, TEST and DECODE modes on a scratch copy of the samples, the way a
 * user would. It checks the console log, the XML result files and the translation and derivation
 * files each mode writes.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace PhraZTests
{
    /// <summary>Tree B's console jobs, each run as a user runs it on the sample.</summary>
    public class DecoderJobTests
    {
        [Fact]
        public void TrainWritesTunedWeightsAndTranslations()
        {
            string dir = Helpers.Scratch();
            // With no MERT.xml present, TRAIN writes a fresh one, which is then read back below.
            File.Delete(Path.Combine(dir, "samples", "MERT.xml"));
            var (code, output) = Helpers.Run("PhraZConsole.exe", dir, "-mode TRAIN");
            Assert.True(code == 0, output);
            Assert.Contains("BLEU-IBM", output);
            var doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "samples", "MERT.xml"));
            var final = (XmlElement)doc.SelectSingleNode("/Experiments/Experiment[@ID='1']/Run[@ID='1']/Final");
            // Fourteen tuned weights are expected with the default feature set, one for each
            // feature.
            Assert.Equal(14, final.GetAttribute("optWeight").Split(' ').Length);
            // the line search scores each weight's first interval too, where the first weight ties
            Assert.StartsWith("0.1782901 ", final.GetAttribute("optWeight"));
            string[] dev = File.ReadAllLines(Path.Combine(dir, "Translation.dev.txt"));
            Assert.Equal(5, dev.Length);
            Assert.Equal("our plane is very big", dev[0]);
            Assert.Equal("we like 汽车", dev[4]);
        }

        [Fact]
        public void TestDecodesWithTunedWeightsAndLogsScores()
        {
            string dir = Helpers.Scratch();
            var (code, output) = Helpers.Run("PhraZConsole.exe", dir, "-mode TEST -i test.txt");
            Assert.True(code == 0, output);
            // TEST prints a header line of BLEU variants before its scores.
            Assert.Contains("BLEU-IBM  BLEU-NIST BLEU-SBP", output);
            Assert.Equal(new[] { "their plane is very big", "we like their aircraft" },
                File.ReadAllLines(Path.Combine(dir, "Translation.test.txt")));
            // Each derivation line gives the source span in brackets, then the source phrase and
            // its translation, separated by " ||| ".
            Assert.Contains("[1-2] ||| 他们 的 ||| their", File.ReadAllText(Path.Combine(dir, "Derivation.test.txt")));
            var doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "samples", "Decode.xml"));
            Assert.NotNull(doc.SelectSingleNode("/Experiments/Experiment/Run[@ID='1']/@Score"));
        }

        [Fact]
        public void DecodeTranslatesPlainInput()
        {
            string dir = Helpers.Scratch();
            string input = Path.Combine(dir, "samples", "data", "input.txt");
            // Doubling every newline places a blank line after each input line, so two input lines
            // ending in a newline become four lines, every second one blank.
            File.WriteAllText(input, File.ReadAllText(input).Replace("\n", "\n\n"));
            var (code, output) = Helpers.Run("PhraZConsole.exe", dir, "-mode DECODE -i input.txt");
            Assert.True(code == 0, output);
            // a blank line gets a blank translation
            Assert.Equal(new[] { "our plane is very big", "", "they like big plane", "" },
                File.ReadAllLines(Path.Combine(dir, "Translation.decoding.txt")));
        }
    }
}
