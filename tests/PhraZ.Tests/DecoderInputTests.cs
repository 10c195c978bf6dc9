/*
 * Runs the console decoder on small inputs written into a scratch copy of the samples and compares
 * the translation lines it writes. The inputs cover word lattices, forced translations, dropping
 * unknown words, a lattice path-cost feature, and reordering options from hierarchical through
 * NULL. Decode overwrites samples/data/in.txt, runs DECODE and reads Translation.decoding.txt.
 * Train first removes any earlier MERT.xml, runs a single TRAIN round and reads
 * Translation.dev.txt.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PhraZTests
{
    /// <summary>Tree B's input forms and reordering options, run through the console exe.</summary>
    public class DecoderInputTests
    {
        static string[] Decode(string dir, string input, string args = "")
        {
            File.WriteAllText(Path.Combine(dir, "samples", "data", "in.txt"), input);
            var (code, output) = Helpers.Run("PhraZConsole.exe", dir, "-mode DECODE -i in.txt " + args);
            // The console output is the assertion message, so a failed run shows the decoder's own
            // log.
            Assert.True(code == 0, output);
            return File.ReadAllLines(Path.Combine(dir, "Translation.decoding.txt"));
        }

        static string[] Train(string dir, string args)
        {
            File.Delete(Path.Combine(dir, "samples", "MERT.xml"));
            var (code, output) = Helpers.Run("PhraZConsole.exe", dir, "-mode TRAIN -nRound 1 " + args);
            Assert.True(code == 0, output);
            return File.ReadAllLines(Path.Combine(dir, "Translation.dev.txt"));
        }

        [Fact]
        public void LatticesDecodeUnknownWordsAndEmptyArcs()
        {
            // The expected lines show that a word with no translation passes through as itself
            // ("汽车"), and that a column offering an empty arc beside a word can be decoded along
            // the empty arc.
            Assert.Equal(new[] { "we like 汽车", "our plane", "we like" }, Decode(Helpers.Scratch(),
                "((('我们',0,1,<null>),),(('喜欢',0,1,<null>),),(('汽车',0,1,<null>),),)\n" +
                "((('我们',0,1,<null>),),(('<null>',0,1,<null>),('的',0,1,<null>),),(('飞机',0,1,<null>),),)\n" +
                // one word given two translations
                "((('我们',0,1,we),('我们',0,1,us),),(('喜欢',0,1,<null>),),)\n"));
        }

        [Fact]
        public void PathCostOfAMonotoneStepIsZero()
        {
            string dir = Helpers.Scratch();
            string mert = Path.Combine(dir, "samples", "MERT.xml");
            // Appends a fifteenth weight, -1, to the fourteen in the sample, giving the PATH entry
            // added to the feature template below its own weight.
            File.WriteAllText(mert, File.ReadAllText(mert).Replace("optWeight=\"1 1 1 1 3.095845 1 1 1 1 1 1 0 0 -1\"", "optWeight=\"1 1 1 1 3.095845 1 1 1 1 1 1 0 0 -1 -1\""));
            Assert.Equal(new[] { "plane we very big" }, Decode(dir,
                "((('飞机',0,1,<null>),),(('我们',0,1,<null>),),(('很',0,1,<null>),),(('大',0,1,<null>),),)\n",
                "-featureTemplate \"TM LM LRM PNUM WNUM DISTORTION PATH\""));
        }

        [Fact]
        public void ForcedTranslationCoversWordsStartToEndExclusive()
        {
            // The braces mark words 2 up to but not including 3, which is only the third word: in
            // "我们 喜欢 汽车" that word comes out as "cars", and in the second sentence "汽车" comes out
            // as "car".
            Assert.Equal(new[] { "we like cars", "our car very big" }, Decode(Helpers.Scratch(),
                "我们 喜欢 汽车 |||| {2 ||| 3 ||| cars ||| NN}\n我们 的 汽车 很 大 |||| {2 ||| 3 ||| car ||| NN}\n", "-isNert"));
        }

        [Fact]
        public void DropUnkLeavesUnknownWordsOut()
        {
            // Without -dropUnk this input ends with the untranslated "汽车", as in the lattice test
            // above; with it, that word is gone.
            Assert.Equal(new[] { "we like" }, Decode(Helpers.Scratch(), "我们 喜欢 汽车\n", "-dropUnk"));
        }

        [Fact]
        public void HierarchicalReorderingModelsTrain()
        {
            string dir = Helpers.Scratch();
            string tm = Path.Combine(dir, "samples", "tm");
            // two orientations a direction: monotone and non-monotone
            File.WriteAllLines(Path.Combine(tm, "rm4.txt"), File.ReadAllLines(Path.Combine(tm, "reordering-table.txt"))
                .Select(l => { var f = l.Split(new[] { " ||| " }, 0); var v = f[2].Split(' '); return f[0] + " ||| " + f[1] + " ||| " + v[0] + " " + v[1] + " " + v[3] + " " + v[4]; }));
            // Each rm4.txt line keeps the phrase pair and scores 0, 1, 3 and 4 of the six in the
            // third field, giving a four-score table.
            string[] expected = { "our plane is very big", "they like our plane", "we like big plane", "their plane is very big", "we like 汽车" };
            // The msd model and the monotone model read from rm4.txt must both tune to the same
            // five dev translations.
            Assert.Equal(expected, Train(dir, "-reorderingOpt hier-msd-bidirectional-fe"));
            Assert.Equal(expected, Train(dir, "-reorderingOpt hier-mono-bidirectional-fe -DevRM rm4.txt"));
        }

        [Fact]
        public void HierarchicalBackwardOrientationIsThePhraseBasedOneForSingleWords()
        {
            // tests/data/hier: 甲 big, 乙 dog; the LM prefers neither order; "dog big" scores
            // 乙 discontinuous and 甲 swap high, "big dog" 乙 monotone low
            string dir = Helpers.Scratch("tests/data/hier");
            // For each option, MERT.xml is rewritten with weights sized to it: the mslr model
            // takes four reordering weights, the others three.
            foreach (string opt in new[] { "phrase-msd-backward-fe", "hier-msd-backward-fe", "hier-mslr-backward-fe -DecodeRM rm4.txt" })
            {
                string lrm = opt.Contains("mslr") ? "1 1 1 1" : "1 1 1";
                File.WriteAllText(Path.Combine(dir, "hier", "MERT.xml"), "<Experiments><Experiment ID=\"1\"><Run ID=\"1\"><Final devScore=\"0 0 0\" " +
                    "optScore=\"0\" optWeight=\"1 1 1 1 1 " + lrm + " 1 1 0\" /></Run></Experiment></Experiments>");
                var (code, output) = Helpers.Run("PhraZConsole.exe", dir, "-mode DECODE -workingDir hier -i in.txt -reorderingOpt " + opt);
                Assert.True(code == 0, output);
                Assert.Equal("dog big", File.ReadAllText(Path.Combine(dir, "Translation.decoding.txt")).Trim());
            }
        }

        [Fact]
        public void NullReorderingOptionSwitchesTheModelOff()
        {
            string dir = Helpers.Scratch();
            Train(dir, "-reorderingOpt NULL");
            string mert = File.ReadAllText(Path.Combine(dir, "samples", "MERT.xml"));
            // One weight followed by exactly seven more means eight in all, against the fourteen
            // checked after a default TRAIN run.
            Assert.Matches("optWeight=\"[^ \"]+( [^ \"]+){7}\"", mert);
        }
    }
}
