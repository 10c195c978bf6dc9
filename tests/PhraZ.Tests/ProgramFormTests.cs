using System.IO;
using Xunit;

namespace PhraZTests
{
    /// <summary>Tree A's table forms and inputs, decoded by the console program with stored weights.</summary>
    public class ProgramFormTests
    {
        static string[] Decode(string dir, string weights, string args)
        {
            ProgramJobTests.StoreWeights(dir, weights);
            var (code, output) = Helpers.Run("PhraZ.exe", dir, "-mode decode -weights \"'Dxx-8833'\" " + args);
            Assert.True(code == 0, output);
            return File.ReadAllLines(Path.Combine(dir, "output.txt"));
        }

        static string Data(string dir, string file)
        {
            string to = Path.Combine(dir, Path.GetFileName(file));
            File.Copy(Path.Combine(Helpers.Root, "tests", "data", file), to);
            return Path.GetFileName(file);
        }

        [Fact]
        public void BerkeleyDbTablesTranslateAsTheTextTables()
        {
            string dir = Helpers.Scratch();
            Assert.Equal(new[] { "their plane is very big", "we like their plane" }, Decode(dir, "1 1 1 1 0 2.630443 0 -1 1 1 1 1 1 1 1",
                "-DecodeTranslationModel " + Data(dir, "phrase-table.db") + " -DecodeReorderingModel " + Data(dir, "reordering-table.db")));
        }

        [Fact]
        public void LatticePathCostAndUnknownCharacterLengthAreScored()
        {
            string dir = Helpers.Scratch();
            File.WriteAllText(Path.Combine(dir, "lattice.txt"),
                "((('他们',0,1),('我们',-10,1),),(('的',0,1),),(('飞机',0,1),),)\nx\ntheir plane\n====\n" +
                "((('车',0,1),('汽车',0,1),),)\nx\n汽车\n====\n");
            // path cost and unknown-word length weigh 1 each
            Assert.Equal(new[] { "their plane", "汽车" }, Decode(dir, "1 1 1 1 0 0 0 -1 1 1 1 1 1 1 1 1 1",
                "-DecodeTranslationModel samples/tm/phrase-table.txt -tf lattice.txt -settings WLM-CE-LATTICE-PC -ucl"));
            // without -ucl the path cost is the last feature before the reordering ones
            const string weights = "1 1 1 1 0 0 0 -1 1 1 1 1 1 1 1 1";
            Assert.Equal(new[] { "their plane", "汽车" }, Decode(dir, weights, "-DecodeTranslationModel samples/tm/phrase-table.txt" +
                " -tf lattice.txt -settings WLM-CE-LATTICE-PC -default-WLM-CE-LATTICE-PC \"" + weights + "\""));
        }

        [Fact]
        public void HierarchicalBackwardOrientationIsThePhraseBasedOneForSingleWords()
        {
            // the same input as tree B's test of this (DecoderInputTests)
            string dir = Helpers.Scratch("tests/data/hier");
            foreach (string opt in new[] { "phrase-msd-backward-fe", "hier-msd-backward-fe", "hier-mslr-backward-fe -DecodeReorderingModel hier/tm/rm4.txt" })
            {
                string weights = "1 1 1 1 1 1 1 0 1 " + (opt.Contains("mslr") ? "1 1 1 1" : "1 1 1");
                Assert.Equal(new[] { "dog big" }, Decode(dir, weights, "-reorderingOpt " + opt + " -default-WLM-CE-SENT \"" + weights + "\"" +
                    " -tf hier/data/test.txt -LanguageModel hier/lm/en.lm.bin -eVocFile hier/lm/en.vocab" +
                    " -DecodeTranslationModel hier/tm/phrase-table.txt -DecodeReorderingModel hier/tm/reordering-table.txt"));
            }
        }

        [Fact]
        public void CharacterLanguageModelScoresEnglishToChinese()
        {
            string dir = Helpers.Scratch();
            const string weights = "1 1 1 1 0 0 0 -1 1 1 1 1 1 1 1";
            Assert.Equal(new[] { "我们 的 飞机 很 大" }, Decode(dir, weights,
                "-settings CLM-EC-SENT -default-CLM-EC-SENT \"" + weights + "\" -eVocFile " + Data(dir, "ec/word.vocab") +
                " -eVocCharFile " + Data(dir, "ec/char.vocab") + " -LanguageModelChar " + Data(dir, "ec/char.lm.bin") +
                " -DecodeTranslationModel " + Data(dir, "ec/phrase-table.txt") + " -DecodeReorderingModel " + Data(dir, "ec/reordering-table.txt") +
                " -tf " + Data(dir, "ec/test.txt")));
        }
    }
}
