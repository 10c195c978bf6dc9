using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Rentetia.PhraZ.RUBIN
{
    /// <summary>
    /// Binary rule store. voc.sort.txt: the source words, one a line in ordinal order, id = line number.
    /// key.bin: int32 count, then per key in ascending order: int32 n, n int32 word ids, int64 offset
    /// and int32 length of its value in val.bin. val.bin: the UTF-8 values, back to back.
    /// </summary>
    public class RUBINReader
    {
        Dictionary<string, int> voc = new Dictionary<string, int>();
        int[][] keys;
        long[] offsets;
        int[] lengths;
        FileStream val;

        public RUBINReader(string vocFile, string keyFile, string valFile)
        {
            int id = 0;
            foreach (string word in File.ReadAllLines(vocFile, Encoding.UTF8))
                voc[word] = id++;
            using (BinaryReader br = new BinaryReader(File.OpenRead(keyFile)))
            {
                int count = br.ReadInt32();
                keys = new int[count][];
                offsets = new long[count];
                lengths = new int[count];
                for (int i = 0; i < count; i++)
                {
                    keys[i] = new int[br.ReadInt32()];
                    for (int j = 0; j < keys[i].Length; j++)
                        keys[i][j] = br.ReadInt32();
                    offsets[i] = br.ReadInt64();
                    lengths[i] = br.ReadInt32();
                }
            }
            val = File.OpenRead(valFile);
        }

        static int Compare(int[] a, int[] b)
        {
            for (int i = 0; i < a.Length && i < b.Length; i++)
                if (a[i] != b[i]) return a[i] < b[i] ? -1 : 1;
            return a.Length - b.Length;
        }

        /// <summary>
        /// The value stored for the phrase, or null when a word or the phrase is absent.
        /// </summary>
        public string GetValue(string sourcePhrase)
        {
            string[] words = sourcePhrase.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int[] key = new int[words.Length];
            for (int i = 0; i < words.Length; i++)
                if (!voc.TryGetValue(words[i], out key[i])) return null;

            int low = 0, high = keys.Length - 1;
            while (low <= high)
            {
                int mid = (low + high) / 2;
                int diff = Compare(keys[mid], key);
                if (diff == 0)
                {
                    byte[] bytes = new byte[lengths[mid]];
                    lock (val)
                    {
                        val.Position = offsets[mid];
                        val.Read(bytes, 0, bytes.Length);
                    }
                    return Encoding.UTF8.GetString(bytes);
                }
                if (diff > 0) high = mid - 1;
                else low = mid + 1;
            }
            return null;
        }
    }
}
