/*
 * Splits English text into space-separated tokens for table lookup. NormalizeEnglish lowercases
 * unless case sensitivity is on outside training, pads with spaces and joins spaced hyphens. It
 * then applies seven regexes in a fixed order, separating symbols, non-numeric periods and commas,
 * and hyphens after digits, before collapsing spaces and reattaching possessives. NormalizeChinese
 * segments characters first and then takes the same path.
 */
using System;
using System.Text.RegularExpressions;

namespace PhraZ
{
    //这个脚本主要是做预处理的，类似于给词做Token，比较琐碎。
    //简单说就是给英文与数字之间隔开，以方便训练时候lookup等等。因为只有0、1、2、3、4、5、6、7、8、9这10个数字才可能在英文内部被无意义分开。
    public class Normalization
    {
        public static Regex[] normalizationRegexList;
        public static bool isCaseSensitive;

        static Normalization()
        {
            normalizationRegexList = new Regex[7];
            // Puts spaces around ASCII symbols other than apostrophe, comma, hyphen and period,
            // which the later patterns handle.
            normalizationRegexList[0] = new Regex(@"([\{-\~\[-\` -\&\(-\+\:-\@\/])", RegexOptions.Compiled);
            /// ENG 空格隔开 {} [] :;
            normalizationRegexList[1] = new Regex(@"([^0-9])([\.,])", RegexOptions.Compiled);
            /// 59 ，隔在异常数字前
            normalizationRegexList[2] = new Regex(@"([\.,])([^0-9])", RegexOptions.Compiled);
            /// 60 , 隔在异常数字后
            normalizationRegexList[3] = new Regex(@"([0-9])(-)", RegexOptions.Compiled);
            /// 61 - 隔开
            normalizationRegexList[4] = new Regex(@"\s{2,}", RegexOptions.Compiled);
            // Reattaches a split possessive: john 's car becomes john's car.
            normalizationRegexList[5] = new Regex(@" ('s) ", RegexOptions.Compiled);
            // Plural possessive: players ' ball becomes players' ball.
            normalizationRegexList[6] = new Regex(@"(s) (' )", RegexOptions.Compiled);
        }

        public static string NormalizeEnglish(string s)  // 处理流程对汉语的处理其实也是同样的，英文是根据空格处理的，那样处理汉语也更方便
        {
            isCaseSensitive = SmtModel.isCaseSensitive;
            // Text keeps its case only when case sensitivity is on and the stage is not Training;
            // the padding lets the later patterns match at both ends.
            string str = (isCaseSensitive == true && SmtModel.stage != Stage.Training) ? (" " + s + " ") : (" " + s.ToLower() + " ");

            str = HypenDeTokenizer.Run(str);

            //56  标点分开 ；
            str = normalizationRegexList[0].Replace(str, " $1 ");
            //59 将异常数字的标点分开 ，
            str = normalizationRegexList[1].Replace(str, "$1 $2 ");
            //60 同上
            str = normalizationRegexList[2].Replace(str, " $1 $2");

            // The two previous patterns keep periods and commas between digits, so 3.5 stays whole
            // while end. splits; here a hyphen after a digit is split off, so 3-4 becomes 3 - 4.
            str = normalizationRegexList[3].Replace(str, "$1 $2 ");

            str = normalizationRegexList[4].Replace(str, " ");

            // Needs a space on both sides, which the padding and space collapsing provide.
            str = normalizationRegexList[5].Replace(str, "$1 ");

            str = normalizationRegexList[6].Replace(str, "$1$2");

            str = str.Trim();
            return str;
        }

        public static string NormalizeChinese(string s)
        {
            // Each non-ASCII character becomes a token and ASCII runs stay together, e.g. "ab中"
            // becomes " ab 中".
            return NormalizeEnglish(Rentetia.ZLEX.CharSeg.CharacterSegmenter.SplitNonWesternChar(s));
        }
    }
}
