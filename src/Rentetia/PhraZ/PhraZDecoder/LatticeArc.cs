/*
 * Parses one word-lattice arc written as ('label',cost,distance,translation). The arc starts at
 * the given position and ends that many positions later. Equality and hashing look only at Start,
 * End and Label, so Cost and Translation play no part.
 */
using System;

using System.Text.RegularExpressions;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// Invariant Data Type
    /// </summary>
    public class LatticeArc
    {
        public int Start
        {
            get;
            set;
        }

        public int End
        {
            get;
            set;
        }

        public int Dist2next
        {
            get;
            set;
        }

        public string Label
        {
            get;
            set;
        }

        public float Cost
        {
            get;
            set;
        }

        public string Translation
        {
            get;
            set;
        }

        public LatticeArc(int start, string strArc)
        {
            // For example, with start 3, "('ab',-1.5,2,x)" gives Label ab, Cost -1.5, Dist2next 2,
            // Translation x and End 5. The label group is greedy, so it can contain quotes and
            // commas.
            Match m = QuadSplit.Match(strArc);
            // On a mismatch the message is printed and parsing continues. The empty groups then
            // make the float.Parse call below throw FormatException.
            if (m.Groups.Count != 5) Console.Error.WriteLine("Syntax Error when parsing word lattice arc :\n{0}", strArc);
            Label = m.Groups[1].Value;
            // Costs are written with a decimal point, whatever the machine's culture.
            Cost = float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
            // Unlike Cost, the distance is parsed with the current culture.
            Dist2next = int.Parse(m.Groups[3].Value);
            Translation = m.Groups[4].Value;
            Start = start;
            End = start + Dist2next;
        }

        static Regex QuadSplit = new Regex(@"\('(.+)',(.+?),(.+?),(.+?)\)");

        public override bool Equals(object obj)
        {
            LatticeArc that = obj as LatticeArc;
            // If obj is null or not a LatticeArc, that is null and this line throws
            // NullReferenceException.
            return (Start == that.Start) && (End == that.End) && (Label == that.Label);
        }

        public override int GetHashCode()
        {
            // Addition binds tighter than XOR. For example, Start 1 and End 3 give 65539 XOR the
            // label's hash.
            return (Start << 16) + End ^ Label.GetHashCode();
        }

        /// <summary>
        /// for wordlattice
        /// </summary>
        public bool IsNullArc()
        {
            // The comparison ignores case under the current culture.
            return Label.Equals("<null>", StringComparison.CurrentCultureIgnoreCase);
        }

        public override string ToString()
        {
            return "(" + Label + "," + Cost + "," + Dist2next + ")";
        }
    }
}
