/*
 * Answers named option lookups from a list of command-line style tokens, falling back to the
 * application's appSettings. Every typed getter goes through GetOpt, which scans the tokens first,
 * and UpdateParameter prepends new tokens so they are found before older ones.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;

namespace PhraZ
{
    public class AppConfig
    {
        /// <summary>
        /// Stays null when the string constructor gets null, until UpdateParameter builds it.
        /// </summary>
        private List<string> args;

        public AppConfig(String strOption) {
            if (strOption != null)
                args = new List<String>(strOption.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public AppConfig(AppConfig appConfig)
        {
            args = new List<String>(appConfig.args);
        }

        public AppConfig(String[] args)
        {
            this.args = new List<String>(args);
        }

        /// <summary>
        /// Scans tokens left to right and returns on the first one equal to '-' plus opt, ignoring
        /// case. Example: tokens -Beam 20 -v give "20" for "beam" and "true" for "v"; no match
        /// gives null.
        /// </summary>
        private String GetCmdOpt(String opt)
        {
            String optlow = opt.ToLower();
            for (int i = 0; i < args.Count; i += 1)
            {
                if (args[i].Length <= 1 || args[i][0] != '-') continue;// detect option

                // The next token is the value only if it does not begin with '-'; otherwise the
                // option reads as the flag "true".
                if ((args[i].Substring(1).ToLower() == optlow) && ((i + 1) < args.Count) && (false == args[i + 1].StartsWith("-")))
                    return args[i + 1];
                if ((args[i].Substring(1).ToLower() == optlow)) return "true";
            }
            return null;
        }

        /// <summary>
        /// Put the options of the given string in front of the current arguments, so that they take precedence.
        /// </summary>
        /// <param name="strOption"></param>
        public void UpdateParameter(String strOption) {
            if (strOption == null) return;
            String[] option = strOption.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            // Index 0 puts these tokens where GetCmdOpt looks first, so they win over earlier
            // ones.
            if (args != null) args.InsertRange(0,option);
            else args = new List<string>(option);
        }
        #region prompt
        public static void ThrowParameterUnknownException(String key, String value) { 
            throw new Exception("    unknown parameter -" + key + " " + value);
        }

        public static void ThrowParameterConflictException(String param1, String param2) { 
            throw new Exception(param1 + " can only be specified with " + param2);
        }
        #endregion
        #region retrieve attribute
        /// <summary>
        /// Returns null when neither the tokens nor appSettings hold the key.
        /// </summary>
        public String GetOpt(String opt)
        {
            String val = GetCmdOpt(opt);
            if (val != null) return val;

            return ConfigurationManager.AppSettings[opt];
        }
        public String GetOptionString(String key, String defaultValue = null)
        {
            String str = GetOpt(key);
            return str == null ? defaultValue : str.Trim();
        }
        public String[] GetOptionStringArray(String key)
        {
            String str = GetOpt(key);
            // Strips surrounding double quotes, then splits on spaces and tabs.
            if (str != null)
                return str.Trim(new char[] { '"' }).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return null;
        }
        public int GetOptionInt(String key, int defaultValue)
        {
            String str = GetOpt(key);
            return str == null ? defaultValue : int.Parse(str);
        }
        public int[] GetOptionIntList(String key) {
            string str = GetOpt(key);
            if (str == null) return null;

            string[] vals = str.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int[] ints = new int[vals.Length];
            for (int i = 0; i < vals.Length; i += 1)
                ints[i] = int.Parse(vals[i]);
            return ints;
        }
        public bool GetOptionBool(String key, bool defaultValue)
        {
            String str = GetOpt(key);
            // A present value is true only for "1" or "true" in any case, so a bare flag reads as
            // true and any other text as false.
            return str == null ? defaultValue : (String.Compare(str, "1") == 0 || String.Compare(str, "true", true) == 0);
        }
        public float GetOptionFloat(String key, float defaultValue)
        {
            String str = GetOpt(key);
            // InvariantCulture makes '.' the decimal point on any locale.
            return str == null ? defaultValue : float.Parse(str, CultureInfo.InvariantCulture);
        }
        public float[] GetOptionFloatList(String key) { 
            string str = GetOpt(key);
            if (str == null) return null;

            string[] vals = str.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            float[] floats = new float[vals.Length];
            for (int i = 0; i < vals.Length; i += 1)
                floats[i] = float.Parse(vals[i], CultureInfo.InvariantCulture);
            return floats;
        }
        public Object GetOptionEnum(string key, string enumTypeName, int defaultValue) { 
            // The enum type is looked up by name in the PhraZ namespace and throws if absent, even
            // when the option is missing.
            Type enumType = Type.GetType("PhraZ." + enumTypeName, true);
            string str = GetOpt(key);
            // A missing option yields the boxed int default, not an enum value; a present one is
            // upper-cased first, and Enum.Parse then matches names case-sensitively.
            return str == null ? defaultValue : Enum.Parse(enumType, str.ToUpper());
        }
        #endregion
    }
}
