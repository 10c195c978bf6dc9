/*
 * Text postprocessors behind ITranslationOptionPostprocess. NonePostprocess and EtoCPostprocess
 * return their input unchanged. CtoEPostprocess folds a set of accented Latin letters to plain
 * ones and removes everything above code 128. JtoCPostprocess keeps only characters in its listed
 * ranges, maps Japanese character forms to Chinese ones through a table built once from Jphans,
 * and converts the result to simplified Chinese with Strings.StrConv.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;		//Strings.StrConv

namespace PhraZ
{
    public class NonePostprocess : ITranslationOptionPostprocess
    {
        public string Postprocess(string input)
        {
            return input; 
        }
    }

    public class CtoEPostprocess : ITranslationOptionPostprocess
    {
        public string Postprocess(string input)
        {
            // Upper- and lowercase accented letters both map to the plain lowercase letter, so
            // "Àla" becomes "ala".
            input = Regex.Replace(input, @"[ÀàÂâ]", "a");
            input = Regex.Replace(input, @"[éèêë]", "e");
            input = Regex.Replace(input, @"[ÿŸ]", "y");
            input = Regex.Replace(input, @"[üÛûÙù]", "u");
            input = Regex.Replace(input, @"[ÎÏîï]", "i");
            input = Regex.Replace(input, @"[Ôô]", "o");
            StringBuilder sb = new StringBuilder();
            foreach (char ch in input)
            {
                // Keeps code points 0 to 128, so accented letters not listed above are dropped;
                // for example, "Crème façade" becomes "Creme faade".
                if (ch >= '\0' && ch <= 128)
                    sb.Append(ch);
            }
            return sb.ToString();
        }
    }

    public class EtoCPostprocess : ITranslationOptionPostprocess
    {
        public string Postprocess(string input)
        {
            return input;
        }
    }

    public class JtoCPostprocess : ITranslationOptionPostprocess
    {
        //	for post-processing
            public static readonly string Jphans = @"歴历,楽乐,経经,済济,気气,戦战,産产,
                    粛肃,黒黑,竜龙,徳德,齢龄,仏佛,呉吴,広广,沢泽,絶绝,
                    県县,対宾,権權,囲围,碁棋,荘庄,応应,豊丰,壌壤,脳脑,
                    訳译,伝傳,啓启,懐怀,観观,鉄铁,縁缘,児儿,転转,図图,
                    円圓,斉齊,恵惠,鉱矿,曽曾,厳嚴,粧妆,銭钱,単單,総總,
                    艶艷,剣角,闘鬥,圧压,煕熙,処处,関关,顔颜,覇霸,霊灵,
                    廻迴,塩盐,暦曆,乗乘,鶏鸡,郷乡,挙举,弾弹,薬药,隠隐,
                    舎舍,繍绣,実实,説说,剰剩,価价,値值,楡榆,栄荣,渓溪,
                    撃擊,醤酱,奨獎,蔵藏,鋳铸,辺边,屓屭,髄髓,緑綠,剤劑,
                    覧览,発炸,仮假,氷冰,殻壳,絵绘,斎齋,壊壞,渕渊,継继,
                    帯帶,縄繩,焼燒,売賣,麺面,捜搜,軽柴,従从,営营,巣巢,
                    団沱,亀龜,珪圭,歓歡,徴徵,稲稻,雑雜,増增,庁廳,満滿,
                    塁壘,駅站,亜亞,臓臟,効效,譲让,変变,顕顯,圏层,穂穗,
                    晩晚,凧鷂,頼賴,桜櫻,戸戶,姫姬,卍卐,両二,勲勳,収收,
                    滝瀧,楕椭,巌巖,読讀,獣獸,縦纵,茘荔,衆众,眞真,労劳,
                    働动,寛寬,幇幫,蛍萤,検檢,査测,録錄,歯齿,摂摄,渋涩,
                    渉涉,険險,戯戲,逓递,隣邻,尭尧,窓窗,膵胰,釈釋,壱壹,
                    歩步,鉢缽,悳德,瑠琉,瀬瀨,猟獵,続续,聡聰,隷隶,拝拜,
                    繊菌,畳叠,験验,嚢囊,兪俞,黙默,嬢孃,覚觉,拡放,倹俭,
                    涙泪,歳歲,廃廢,様樣,髪髮,帰歸,厰厂,掲揭,砕碎,靭韧,
                    専專,疎疏,賛赞,墺奥,択擇,薫薰,壷壶,暁晓,箚劄,悪恶,
                    毘毗,頬颧,聴听,浄淨,箒帚,蝋蜡,闇黑,騨驒,賎贱,謡謠,
                    稙材,錬炼,漑溉,遅遲,鴎鷗,払拂,槇槙,毎每,駆驅,倶俱,
                    嶋島,冨富,兎兔,銹綉,晧皓,巻卷,痩胞,穣穰,輌輛,呑吞,彑彐,鎌镰,姉姊,麹麴,
                    挿推,鰐鱷,隲騭,竪豎,朶朵,皐皋,裏後,頴穎,駄馱,寔實,穏穩,娯娛,讃讚,舘館,
                    勅敕,勧勸,偸偷,拠據,鳫雁,麿磨,喰食,繋繫,晹暘,呪咒,曁暨,倢婕,伃妤,尓爾,
                    筬箴,酔醉,暎瑛,焔焰,剱劍,蟷螳,粋粹,峠山,圀国,抜拔,榎檟,込迂,邨村,墻墙,
                    笹屉,堺界,騒骚,竈灶,邉边,宍肉,頚颈,峯峰,塙确,聟婿,鉾矛";

            /// <summary>
            /// Maps a one-character string to its replacement; the static constructor fills it
            /// before first use.
            /// </summary>
            public static Hashtable HashJ2Cmap = new Hashtable();
            static JtoCPostprocess()
            {
                // Jphans is a comma-separated list of two-character pairs in which the first
                // character maps to the second. Trim removes the line breaks and indentation
                // between pairs.
                string[] hanmap = Jphans.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string entry in hanmap)
                {
                    string pair = entry.Trim();
                    // Entries that are not exactly two characters after trimming are skipped.
                    if (pair.Length != 2)
                        continue;
                    // For a character listed twice, the first pair wins.
                    if (!HashJ2Cmap.ContainsKey(pair[0].ToString()))
                        HashJ2Cmap.Add(pair[0].ToString(), pair[1].ToString());
                }
            }

            public static bool IsCJK(char ch)
            {
                // Characters outside these ranges, such as kana (0x3040 to 0x30FF) or full-width
                // forms (0xFF00 block), return false and are removed by Postprocess.
                int ord = Convert.ToInt32(ch);
                if (ord >= 0x0000 && ord <= 0x0080 || 	// English (punctuation)
                    ord >= 0x2000 && ord <= 0x206F ||	// General Punctuation
                    ord >= 0x3000 && ord <= 0x303f ||	// CJK symbols & punctuation
                    ord >= 0x4e00 && ord <= 0x9fbb ||	// Ideograph
                    ord >= 0x3400 && ord <= 0x4db5 ||	// Ideograph
                    ord >= 0x20000 && ord <= 0x2a6d6)	// Ideograph
                {
                    return true;
                }
                else
                    return false;
            }

            public string Postprocess(string text)
            {
                StringBuilder sbuf = new StringBuilder();
                //	to remove punctuations, etc.
                foreach (char ch in text)
                {
                    // ASCII up to 0x80 passes this filter as well, so Latin letters and ASCII
                    // punctuation are kept.
                    if (IsCJK(ch))
                        sbuf.Append(ch);
                }
                string tt = sbuf.ToString();

                //	to map japanese chinese hans to chinese hans
                sbuf.Clear();
                // Input with nothing left after filtering returns "" without calling StrConv.
                if (!string.IsNullOrEmpty(tt))
                {
                    // Characters without a mapping are copied unchanged, and then the whole string
                    // goes through StrConv.
                    foreach (char ch in tt)
                        sbuf.Append((HashJ2Cmap.ContainsKey(ch.ToString())) ? HashJ2Cmap[ch.ToString()].ToString() : ch.ToString());
					
					//convert the result to simplified chinese
					return Strings.StrConv(sbuf.ToString(), VbStrConv.SimplifiedChinese, 0);
                }
                else return "";
            }
    }
}
