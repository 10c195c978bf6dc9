using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// class intended for storing the start and end pos.
    /// </summary>
    public class Span : IComparable<Span>
    {
        public int start;
        public int end;

        /// <summary>
        /// The constructors fill hashCode; a span whose fields change afterwards keeps the old
        /// value here, while GetHashCode computes it from the fields.
        /// </summary>
        public int hashCode;
        /// <summary>
        ///Creates a new <see cref="Span"/> instance.
        /// </summary>
        public Span()
        {
            this.start = -1;
            this.end = -1;
            hashCode = GetID();
        }

        public Span Copy()
        {
            return new Span(this.start, this.end);
        }
        /// <summary>
        /// Creates a new <see cref="Span"/> instance.
        /// </summary>
        /// <param name="start">start index.They are ordered by start.</param>
        /// <param name="end">end index.</param>
        public Span(int start, int end)
        {
            this.start = start;
            this.end = end;
            hashCode = GetID();
        }

        public int CompareTo(Span s)
        {
            // The overloaded == compares start and end, so equal ranges return 0 even when they
            // are different objects.
            if (this == s)
                return 0;
            return  this < s ? -1 : 1;
        }
        public override bool Equals(object obj)
        {
            // A direct cast, so a non-Span argument throws InvalidCastException and null throws
            // NullReferenceException inside ==.
            return this == (Span)obj;
        }
        public static bool operator <(Span s1, Span s2)
        {
            return (s1.start < s2.start) || (s1.start == s2.start && s1.end < s2.end);
        }
        public static bool operator >(Span s1, Span s2)
        {
            return (s1 < s2) ? false : s1 != s2;
        }
        public static bool operator !=(Span s1, Span s2)
        {
            return !(s1 == s2);
        }
        /// <summary>
        /// Compares values without checking for null, so comparing with null throws instead of
        /// returning false.
        /// </summary>
        public static bool operator ==(Span s1, Span s2)
        {
            return s1.start == s2.start && s1.end == s2.end;
        }
        public int GetID()
        {
            // start in the high bits and end in the low 8; e.g. start 1 and end 2 give 258.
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
    /// <summary>
    /// A class used for representing a coverage/reordering status of the source sentence.
    /// It can also be viewed as an internal node in an unordered SpanTree.
    /// </summary>
    public class ReorderingStack : IComparable<ReorderingStack>
    {
        private List<Span> stack;
        /// <summary>
        /// XOR of the span hashes. It is order-insensitive, while Equals compares in order, so
        /// equal hashes do not imply equal stacks.
        /// </summary>
        public int hashCode;
        public int CompareTo(ReorderingStack other)
        {
            int cmp = 0;
            if ((cmp = stack.Count.CompareTo(other.stack.Count)) != 0)
                return cmp;
            for (int i = 0; i < stack.Count; ++i)
            {
                cmp = stack[i].CompareTo(other.stack[i]);
                if (cmp != 0)
                    return cmp;
            }
            return 0;
        }
        /// <summary>
        /// Recomputes the value as the XOR of the spans now on the stack.
        /// </summary>
        public void UpdateHashCode()
        {
            hashCode = 0;
            foreach (Span span in stack)
            {
                hashCode ^= span.GetID();
            }
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < stack.Count; ++i)
            {
                sb.Append(stack[i]);
            }
            return sb.ToString();
        }
        public override int GetHashCode()
        {
            return hashCode;
        }
        public override bool Equals(object obj)
        {
            ReorderingStack rs = (ReorderingStack)obj;
            if (this.stack.Count != rs.stack.Count)
                return false;
            for (int i = 0; i < this.stack.Count; ++i)
            {
                if (this.stack[i] != rs.stack[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Creates an empty <see cref="ReorderingStack"/> instance.
        /// </summary>
        public ReorderingStack()
        {
            stack = new List<Span>();
            hashCode = 0;
        }
        /// <summary>
        /// This method should be used when the object is not going to be used anymore.
        /// Clear is simply by setting the reference to null;
        /// </summary>
        public void Clear()
        {
            stack.Clear();
            stack = null;
            hashCode = 0;
        }

        public ReorderingStack Copy()
        {
            ReorderingStack last = new ReorderingStack();
            last.stack = new List<Span>();
            for (var i = 0; i < this.stack.Count; i++)
                last.stack.Add(this.stack[i].Copy());
            last.hashCode = this.hashCode;
            return last;
        }
        /// <summary>
        /// In English/Chainese order as default, each span is supposed to be inserted within the very (continous) right,
        /// however, in treelet translation, some foreign phrase may also exist in another order, so we reduce them
        /// as coming out in right order, it helps us find answers faster.
        /// </summary>
        /// <param name="input">The input span to insert</param>
        /// <returns></returns>
        public int ShiftReduce(Span input)
        {
            //Stack is empty
            if (stack.Count == 0)
            {
                stack.Add(input);
                hashCode ^= input.GetID();
                return input.start + 1;
            }
            //Ordinary shift here
            int diff;
            Span last = stack.Last();
            // When input is to the left, this gives input.end - last.start, so adjacency on the
            // left gives -1. Otherwise it gives input.start - last.end, so adjacency on the right
            // gives 1.
            diff = (input.start < last.start) ? input.end - last.start : input.start - last.end;
            Span temp;
            //Adjust the order of the coverages//
            switch (diff)
            {
                case 1:
                    stack.RemoveAt(stack.Count - 1);
                    temp = new Span(last.start, input.end);
                    Reduce(temp);
                    this.UpdateHashCode();
                    return diff;
                //astack <- bstack
                case -1:       
                    diff = -1;
                    stack.RemoveAt(stack.Count - 1);
                    temp = new Span(input.start, last.end);
                    Reduce(temp);
                    this.UpdateHashCode();
                    return diff;
                //error in order (or gap found)--but still running
                default:
                    //just add the hyps onto normally
                    stack.Add(input);
                    // An unmerged span's GetID value is XORed in, as UpdateHashCode does.
                    hashCode ^= input.GetID();
                    return diff;
            }
        }
        /// <summary>
        /// 贪心合并Hypothese的Eden
        /// </summary>
        /// <param name="temp">新输入的Hypothese的Eden</param>
        public void Reduce(Span temp)
        {
            int i = stack.Count;
            while(i>0)
            {
                Span last = stack[i - 1];
                if (last.start == temp.end + 1)
                {
                    temp.end = last.end;
                    stack.RemoveAt(i - 1);
                }
                else if (last.end == temp.start - 1)
                {
                    temp.start = last.start;
                    stack.RemoveAt(i - 1);
                }
                else
                    break;
                i--;
            }
            stack.Add(temp);
        }
    }
    
}
