/*
 * A translated piece of the source covering positions beg to end, with its translation text and a
 * type tag. Sorting compares beg only, so pieces with equal beg compare equal whatever their end.
 * ToString for beg 2, end 4, translation "x" and type "t" gives "[2,4]x(t)".
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class PartialTranslation : IComparable<PartialTranslation>
    {
        public int beg;
        public int end;
        public string source;
        public string translation;
        public string type;
        public PartialTranslation(int beg,int end,string source,string translation,string type)
        {
            this.beg = beg;
            this.end = end;
            this.translation = translation;
            this.source = source;
            this.type = type;
        }
        public int CompareTo(PartialTranslation pt)
        {
            return beg.CompareTo(pt.beg);
        }
        public override string ToString()
        {
            return "[" + beg + "," + end + "]" + translation+"("+type+")";
        }
    }
}
