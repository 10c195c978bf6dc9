using System.Text;

namespace Rentetia.ZLEX.CharSeg
{
    public static class CharacterSegmenter
    {
        /// <summary>
        /// Every character of the phrase a token: "ab c" gives "a b c".
        /// </summary>
        public static string SplitChar(string input)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in input)
                if (!char.IsWhiteSpace(ch))
                    sb.Append(sb.Length == 0 ? "" : " ").Append(ch);
            return sb.ToString();
        }

        public static int GetCharNumber(string input)
        {
            return input.Replace(" ", "").Length;
        }

        /// <summary>
        /// Every non-ASCII character its own token, runs of ASCII characters kept together.
        /// </summary>
        public static string SplitNonWesternChar(string s)
        {
            StringBuilder sb = new StringBuilder();
            bool sym = false;
            foreach (char ch in s)
            {
                bool curState = ch <= 128 && ch > 0;
                if (!(sym && curState))
                    sb.Append(' ');
                sb.Append(ch);
                sym = curState;
            }
            return sb.ToString();
        }
    }
}
