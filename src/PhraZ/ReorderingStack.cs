using System;
using System.Collections.Generic;

namespace PhraZ
{
    /// <summary>
    /// The blocks of source positions translated so far, as a shift-reduce stack: a span that
    /// continues the top block is merged into it, any other span is pushed.
    /// </summary>
    public class ReorderingStack : IComparable<ReorderingStack>
    {
        private List<Span> stack = new List<Span>();
        public int hashCode;

        public ReorderingStack Copy()
        {
            ReorderingStack copy = new ReorderingStack();
            foreach (Span span in stack)
                copy.stack.Add(span.Copy());
            copy.hashCode = hashCode;
            return copy;
        }

        /// <summary>
        /// Returns 1 / -1 when input joins the top block on its right / left (blocks that then
        /// touch are merged too); otherwise pushes input and returns the signed gap to the top block.
        /// </summary>
        public int ShiftReduce(Span input)
        {
            int diff = input.start + 1;
            if (stack.Count == 0)
                stack.Add(input.Copy());
            else
            {
                Span top = stack[stack.Count - 1];
                diff = input.start < top.start ? input.end - top.start : input.start - top.end;
                if (diff == 1 || diff == -1)
                {
                    stack.RemoveAt(stack.Count - 1);
                    Span block = new Span(Math.Min(top.start, input.start), Math.Max(top.end, input.end));
                    while (stack.Count > 0)
                    {
                        Span last = stack[stack.Count - 1];
                        if (last.start == block.end + 1) block.end = last.end;
                        else if (last.end == block.start - 1) block.start = last.start;
                        else break;
                        stack.RemoveAt(stack.Count - 1);
                    }
                    stack.Add(block);
                }
                else
                    stack.Add(input.Copy());
            }
            hashCode = 0;
            foreach (Span span in stack)
                hashCode = hashCode * 31 + (span.start << 8) + span.end;
            return diff;
        }

        public int CompareTo(ReorderingStack other)
        {
            int cmp = stack.Count.CompareTo(other.stack.Count);
            for (int i = 0; cmp == 0 && i < stack.Count; ++i)
                cmp = stack[i].CompareTo(other.stack[i]);
            return cmp;
        }

        public override bool Equals(object obj)
        {
            return CompareTo((ReorderingStack)obj) == 0;
        }

        public override int GetHashCode()
        {
            return hashCode;
        }
    }
}
