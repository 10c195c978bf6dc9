/*
 * Joins space-separated English tokens back into running text. Run pads the input, merges spaced
 * hyphens, splits on spaces and rebuilds the string token by token. prependSpace decides whether
 * the next token gets a leading space, and quoteCount tells opening quotes from closing ones. Both
 * are static, so the Synchronized attribute keeps concurrent calls from sharing them mid-sentence.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

// 该Tokenizer仅适用于英文分词，不适宜中文
namespace PhraZ
{
    class DeTokenizer
    {
        static Regex empty = new Regex(@"^\s*$");
        /// <summary>
        /// Currency signs and opening brackets, which attach to the following token.
        /// </summary>
        static Regex money = new Regex(@"^[$|￡|￥\[\{\(]+$");
        /// <summary>
        /// Closing punctuation, which attaches to the preceding token.
        /// </summary>
        static Regex punc = new Regex(@"^[\,\.\?\!\:\;\\\%\}\]\)]+$");
        static Regex puncQ = new Regex(@"^['\""]$");
        /// <summary>
        /// With puntctwx: a token ending in a letter or digit followed by one starting with an
        /// apostrophe, such as don 't, is joined.
        /// </summary>
        static Regex puntctw = new Regex(@"[a-zA-Z0-9]+$");
        static Regex puntctwx = new Regex(@"^'[a-zA-Z0-9]+");
        static Regex punthyp = new Regex(@"\s-\s");

        // 对于做单括号 和 双括号 追溯计数
        static Dictionary<string, int> quoteCount = new Dictionary<string, int>()
        {
            // 1. 表示引号情况的个数
            {"'", 0},
            {"\"", 0}
        };
        /// <summary>
        /// Space to put before the next token; it is empty right after an opening token.
        /// </summary>
        static string prependSpace;

        /// <summary>
        /// 把输入的带空格替换为不带空格的句子；利用quoteCount判断引号是哪端的引号；
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static string Run(string input)
        {
            // Each sentence starts with no quote open.
            quoteCount["'"] = quoteCount["\""] = 0;
            if (empty.IsMatch(input))
                return input;

            //增加头部空格 作用是观察后面一个字符串
            input = " " + input + " ";
            // For example, well - known becomes well-known.
            input = punthyp.Replace(input, "-");
            prependSpace = " ";

            string[] totalString = input.Split(new char[]{' '}, System.StringSplitOptions.RemoveEmptyEntries);
            input = "";
            // Example: He said " hi , there " becomes He said "hi, there".
            for (int i = 0; i < totalString.Length; i++)
            {
                if (money.IsMatch(totalString[i]))
                {
                    input = input + prependSpace + totalString[i];
                    prependSpace = "";
                }
                else if (punc.IsMatch(totalString[i]))
                {
                    input = input + totalString[i];
                    prependSpace = " ";
                }
                else if ((i > 0) && puntctw.IsMatch(totalString[i - 1]) && puntctwx.IsMatch(totalString[i]))
                {
                    input = input + totalString[i];
                    prependSpace = " ";
                } //关键是 't 如果没有空格也没有关系
                else if (puncQ.IsMatch(totalString[i]))
                {
                    // An even count means an opening quote that attaches to the next token, except
                    // ' after a word ending in s, which is a possessive and leaves the count
                    // unchanged.
                    if (quoteCount[totalString[i]] % 2 == 0)
                    {
                        if (totalString[i] == "'" && i > 0 && totalString[i - 1].EndsWith("s"))
                        {
                            // 如果是' 前面是 s 肯定需要做空格的处理。
                            input = input + totalString[i];
                            prependSpace = " ";
                        }
                        else
                        {
                            //Start Quote
                            input = input + prependSpace + totalString[i];
                            prependSpace = "";
                            quoteCount[totalString[i]]++;
                        }
                    }
                    else
                    {
                        // An odd count means a closing quote that attaches to the previous token.
                        input = input + totalString[i];
                        prependSpace = " ";
                        quoteCount[totalString[i]]++;
                    }
                }
                else
                {
                    input += (prependSpace + totalString[i]);
                    prependSpace = " ";
                }
            }
            // Collapses leftover space runs before trimming.
            input = System.Text.RegularExpressions.Regex.Replace(input, " +", " ");
            return input.Trim();
        }
    }
}
