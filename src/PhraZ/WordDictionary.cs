/*
 * Maps target words to integer IDs loaded from a vocabulary file with one word per line, numbered
 * by line from 0. Unknown words map to the ID of the <unk> entry, and GetSID converts a
 * space-separated sentence to IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PhraZ
{
    public class WordDictionary
    {
        //词典
        public IDictionary<string, int> dict;
        private Encoding encoding;

        public WordDictionary(string file, Encoding encoding)
        {
            dict = new Dictionary<string, int>();
            this.encoding = encoding;
            Load(file);
        }

        /// <summary>
        /// w->int
        /// </summary>
        public int GetWID(string w)
        {
            // Throws KeyNotFoundException for an unknown word when the file has no <unk> line.
            return dict.ContainsKey(w) ? dict[w] : dict["<unk>"];
        }

        /// <summary>
        /// s（字符串）->ints
        /// </summary>
        public int[] GetSID(string s)
        {
            // Repeated spaces yield no empty tokens.
            string[] words = s.Split(new char[]{' '}, System.StringSplitOptions.RemoveEmptyEntries);
            int[] ints = new int[words.Length];
            for (int i = 0; i < words.Length; i++)
                ints[i] = GetWID(words[i]);
            return ints;
        }

        public void Load(string file)
        {
            DateTime start = DateTime.Now;
            Console.Write("Loading target vocabulary {0,-40}", file);

            string line;
            int w = 0;
            // A repeated line makes Dictionary.Add throw, which stops the load.
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open), encoding))
                while ((line = reader.ReadLine()) != null)
                    dict.Add(line, w++);

            DateTime end = DateTime.Now;
            Console.WriteLine("[{0} ms]", (end - start).TotalMilliseconds);
        }
    }
}
