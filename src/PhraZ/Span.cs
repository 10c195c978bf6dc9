namespace PhraZ
{
    /// <summary>
    /// An inclusive source position range; ordering is by start, then by end.
    /// </summary>
    public class Span : System.IComparable<Span>
    {
        /// <summary>
        /// Span is a part of the whole sentence. It represent string from start to end.
        /// </summary>
        public int start;
        public int end;
        public int hashCode;

        public Span()
        {
            this.start = -1;
            this.end = -1;
            // Only this constructor sets hashCode; spans made with (start, end) keep hashCode 0,
            // and GetHashCode computes its value from the fields.
            hashCode = GetID();
        }
        public Span Copy()
        {
            return new Span(start, end);
        }
        public Span(int start, int end)
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// Compares by value, so SortedList keys are ordered by position.
        /// </summary>
        public int CompareTo(Span s) { return (this == s) ? (0) : ((this < s) ? (-1) : 1); }
        // equal返回0，小于返回-1，大于返回1 

        public override bool Equals(object obj)
        {
            // Casting fails for objects that are not spans.
            return this == (Span)obj;
        }

        public static bool operator <(Span s1, Span s2)
        {
            return (s1.start < s2.start) || (s1.start == s2.start && s1.end < s2.end);
        }

        public static bool operator >(Span s1, Span s2)
        {
            return !(s1 < s2) && (s1 != s2);
        }

        //!=是同位求非
        public static bool operator !=(Span s1, Span s2)
        {
            return !(s1 == s2);
        }

        public static bool operator ==(Span s1, Span s2)
        {
            return s1.start == s2.start && s1.end == s2.end;
        }

        public int GetID()
        {
            return (start << 8) + end;
        }

        public override int GetHashCode()
        {
            return GetID();
        }
        public override string ToString()
        {
            return "[" + start + "-" + end + "]";
        }
    }
}
