/*
 * Removes whitespace around every hyphen, turning well - known into well-known.
 */
using System;
using System.Text.RegularExpressions;

namespace PhraZ
{
    class HypenDeTokenizer
    {
        static Regex punthyp = new Regex(@"\s*-\s*");
        public static string Run(string input)
        {
            return punthyp.Replace(input, "-");
        }
    }
}
