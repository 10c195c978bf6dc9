/*
 * Static helpers: elapsed-time text, parsing of reordering and encoding settings, a word-lattice
 * test, MERT weight output as an XML setting, and a dash-separated setting string that switches
 * global SmtModel flags. The methods keep no state of their own; UpdateParameterFromString writes
 * only SmtModel fields and reports conflicts through AppConfig.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace PhraZ
{    
    public class Utility
    {
        #region format
        /// <summary>
        /// Gives hh:mm:ss of the absolute span; hours do not wrap at 24, so 90061 seconds prints
        /// 25:01:01.
        /// </summary>
        public static string FormatTimeTicks(long ticks) { 
            if (ticks < 0) ticks = -ticks;
            long ms = ticks / TimeSpan.TicksPerMillisecond;
            long second = ms / 1000;
            long minute = second / 60;
            long hour = minute / 60;
            ms %= 1000;
            second %= 60;
            minute %= 60;
            return string.Format("{0:D2}:{1:D2}:{2:D2}", hour, minute, second);
        }

        public static string FormatTimeSpan(DateTime d1, DateTime d2) {
            return FormatTimeTicks(d2.Ticks - d1.Ticks);
        }
        #endregion

        #region parse auxiliary classes
        /// <summary>
        /// Returns the number of reordering features: 2 parts for LR or MONO, 3 for MSD and 4 for
        /// MSLR, doubled when bidirectional. Example: "p-msd-bi-fe" gives 3*2 = 6, "x-lr-back-f"
        /// gives 2. "NULL" returns 0 and leaves reoConfig untouched.
        /// </summary>
        public static int ParseReorderingParams(string opt, ref ReorderingConfig reoConfig) {
            if (opt.Equals("NULL", StringComparison.CurrentCultureIgnoreCase)) return 0;            

            string[] param = opt.Split('-');
            // Defaults are set before parsing, so when the string has fewer than four dash parts
            // the caught index error leaves the remaining fields at these values.
            reoConfig.cT = ConnectType.HIERO;
            reoConfig.mT = ModelType.MSD;
            reoConfig.dT = DirectionType.BIDIRECTIONAL;
            reoConfig.sT = SideType.FE;
            try
            {
                reoConfig.cT = param[0].StartsWith("p", StringComparison.CurrentCultureIgnoreCase) ? ConnectType.PHRASE :
                               param[0].StartsWith("w", StringComparison.CurrentCultureIgnoreCase) ? ConnectType.PHRASE : ConnectType.HIERO;

                // Any second part not starting with mono, lr or mslr falls to MSD.
                reoConfig.mT = param[1].StartsWith("mono", StringComparison.CurrentCultureIgnoreCase) ? ModelType.MONO :
                               param[1].StartsWith("lr", StringComparison.CurrentCultureIgnoreCase) ? ModelType.LR :
                               param[1].StartsWith("mslr", StringComparison.CurrentCultureIgnoreCase) ? ModelType.MSLR : ModelType.MSD;

                reoConfig.dT = param[2].StartsWith("back", StringComparison.CurrentCultureIgnoreCase) ? DirectionType.BACKWARD :
                               param[2].StartsWith("forward", StringComparison.CurrentCultureIgnoreCase) ? DirectionType.FORWARD : DirectionType.BIDIRECTIONAL;

                reoConfig.sT = param[3].StartsWith("fe", StringComparison.CurrentCultureIgnoreCase) ? SideType.FE : SideType.F;
            }
            catch (IndexOutOfRangeException e)
            {
                Console.Error.WriteLine("Warning : {0}\nUsing default parameter: phrase-fe-msd-bidirectional", e.Message);
            }
            int nPortion = reoConfig.mT == ModelType.LR || reoConfig.mT == ModelType.MONO ? 2 :
                           reoConfig.mT == ModelType.MSD ? 3 : 4;

            return nPortion * (reoConfig.dT == DirectionType.BIDIRECTIONAL ? 2 : 1);
        }

        /// <summary>
        /// Only "utf-8" in any case selects UTF-8; every other string, including "utf8", returns
        /// the gb2312 code page.
        /// </summary>
        public static Encoding ParseEncoding(string strEncoding) { 
            if (strEncoding.Equals("utf-8", StringComparison.CurrentCultureIgnoreCase))
                return new UTF8Encoding();
            return Encoding.GetEncoding("gb2312");
        }
        #endregion

        public static bool IsWordLattice(string src) {
            if (src.StartsWith("((('")) return true;
            return false;
        }

        #region MERT output

        /// <summary>
        /// format output format of MERT
        /// </summary>
        /// <param name="weight">weight needed to be formated</param>
        /// <returns>xml mode output</returns>
        public static string FormatXMLWeight(double bleu, float[] weight)
        {
            // BLEU is scaled by 10000 and truncated, so 0.31257 becomes key Dxx-3125; weights
            // follow with four decimals, space separated.
            string strBLEU = string.Format("{0}",(int)(bleu*10000));
            string str = "<add key=\"Dxx-" + strBLEU + "\" value=\"";
            for (int i = 0; i < weight.Length; ++i)
            {
                if (i > 0) str += ' ';
                str += string.Format("{0:F4}", weight[i]);
            }
            return str + "\" />";
        }
        #endregion

        #region Update Parameter
        /// <summary>
        /// Update Parameter based on setting. This function will enable complex situation, e.g., WLM-LATTICE-PC-fr-en
        /// </summary>
        /// <param name="setting"></param>
        public static void UpdateParameterFromString(string setting) {
            // Each pattern matches a whole dash-delimited token, so WLM does not match inside
            // WCLM. Within each group of else-ifs only the first matching token applies.
            if (Regex.IsMatch(setting, @"(?<=^|\-)WLM(?=$|\-)")) SmtModel.isUseLM = true;
            else if (Regex.IsMatch(setting, @"(?<=^|\-)CLM(?=$|\-)")) SmtModel.isUseCharLM = true;
            else if (Regex.IsMatch(setting, @"(?<=^|\-)WCLM(?=$|\-)")) { SmtModel.isUseCharLM = true; SmtModel.isUseLM = true; }

            // Because this group runs after the LM group, CE overrides it: word LM on, character
            // LM off.
            if (Regex.IsMatch(setting, @"(?<=^|\-)CE(?=$|\-)")) { SmtModel.language = "CE"; SmtModel.isUseLM = true; SmtModel.isUseCharLM = false; }
            else if (Regex.IsMatch(setting, @"(?<=^|\-)EC(?=$|\-)")) SmtModel.language = "EC";
            else if (Regex.IsMatch(setting, @"(?<=^|\-)JC(?=$|\-)")) SmtModel.language = "JC";

            if (Regex.IsMatch(setting, @"(?<=^|\-)SENT(?=$|\-)")) SmtModel.inputType = InputType.SENT;
            else if (Regex.IsMatch(setting, @"(?<=^|\-)LATTICE(?=$|\-)")) SmtModel.inputType = InputType.LATTICE;
            else if (Regex.IsMatch(setting, @"(?<=^|\-)CN(?=$|\-)")) SmtModel.inputType = InputType.CN;

            // The input-type check sees the value just set above, or the earlier SmtModel value
            // when no SENT, LATTICE or CN token is present. Example: "WLM-LATTICE-PC-fr-en" turns
            // on isUseLM, sets LATTICE and isUsePathCost, and ignores fr and en.
            if (Regex.IsMatch(setting, @"(?<=^|\-)PC(?=$|\-)")) { 
                if (SmtModel.inputType == InputType.SENT) AppConfig.ThrowParameterConflictException("PC", "LATTICE");
                SmtModel.isUsePathCost = true;
            }
            else if (Regex.IsMatch(setting, @"(?<=^|\-)UCL(?=$|\-)")) { 
                if (SmtModel.inputType == InputType.SENT) AppConfig.ThrowParameterConflictException("UCL", "LATTICE");
                SmtModel.isUseUNKCharLen = true;
            }
        }
        #endregion
    }
}
