/*
 * Builds a rule store from space-separated word keys: a sorted vocabulary whose line index is a
 * word's id, a key file of id arrays with value offsets and lengths, and a value file of
 * concatenated UTF-8 bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PhraZTests
{
    /// <summary>Writes a binary rule store in the layout RUBINReader documents.</summary>
    public static class RubinFiles
    {
        public static void Write(string dir, IDictionary<string, string> rules)
        {
            Directory.CreateDirectory(dir);
            var voc = rules.Keys.SelectMany(k => k.Split(' ')).Distinct().OrderBy(w => w, System.StringComparer.Ordinal).ToList();
            File.WriteAllLines(Path.Combine(dir, "voc.sort.txt"), voc);
            // Padding ids to eight digits makes string order match numeric order, so [2,10] gives
            // 00000002,00000010, which sorts before [10].
            var keys = rules.Keys.Select(k => k.Split(' ').Select(w => voc.IndexOf(w)).ToArray())
                .OrderBy(k => string.Join(",", k.Select(i => i.ToString("D8")))).ToList();
            using (var key = new BinaryWriter(File.Create(Path.Combine(dir, "key.bin"))))
            using (var val = File.Create(Path.Combine(dir, "val.bin")))
            {
                key.Write(keys.Count);
                foreach (int[] k in keys)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(rules[string.Join(" ", k.Select(i => voc[i]))]);
                    key.Write(k.Length);
                    foreach (int id in k) key.Write(id);
                    // Position is a long, so offsets take eight bytes while the other fields take
                    // four.
                    key.Write(val.Position);
                    key.Write(bytes.Length);
                    val.Write(bytes, 0, bytes.Length);
                }
            }
        }
    }
}
