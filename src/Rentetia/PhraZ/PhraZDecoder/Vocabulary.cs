/*
 * Maps words to ids and back, using a file with one word per line where the id is the line number
 * starting at 0.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Rentetia.PhraZ.PhraZDecoder
{
	/// <summary>
	/// Vocabulary Model Class
	/// </summary>
	public class Vocabulary
	{
		public IDictionary<String, int> dict;
		private IList<String> wordList;
		public Vocabulary(String file)
		{
			dict = new Dictionary<String, int>();
			wordList = new List<String>();
			Load(file);
		}
		public int GetWID(String w)
		{
			// Unknown words map to the id of '<unk>'. If the file lacks '<unk>', a
			// KeyNotFoundException is thrown.
			return dict.ContainsKey(w) ? dict[w] : dict["<unk>"];
		}
		public String GetWord(int i)
		{
			return wordList[i];
		}

		public String GetWords(int[] wid)
		{
			// Concatenates the words with no separator; an empty array gives null.
			String strSentence = null;
			for (int i = 0; i < wid.Length; i++)
				strSentence += GetWord(wid[i]);
			return strSentence;
		}

		/// <summary>
		/// inputs sentence string, return array of word index
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public int[] GetSID(string s)
		{
			String[] words = s.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
			int[] sid = new int[words.Length];
			for (int i = 0; i < words.Length; i++)
				sid[i] = GetWID(words[i]);
			return sid;
		}

		public void Load(String file)
		{
			String line = null;
			int count = 0;
			using (StreamReader sr = new StreamReader(new FileStream(file, FileMode.Open), Model.ENCODING))
			while ((line = sr.ReadLine()) != null)
			{
				wordList.Add(line);
				// A repeated line makes Dictionary.Add throw.
				dict.Add(line, count++);
			}
		}
	}
}
