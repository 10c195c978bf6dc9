/*
 * Tracks which source positions a hypothesis has translated. Positions 0 and size - 1 are
 * boundaries; the gap, word and closure helpers only look at positions 1 to size - 2, and the beam
 * search uses them to walk uncovered blocks. SetBit keeps wordCount and the cached hashCode
 * current, and Copy carries both over. Equality and ordering compare the positions one by one.
 */
namespace PhraZ
{
    using System;
    using System.Text;

    /// <summary>
    /// 首先用数组结构表示句子包含的单词覆盖情况（WORD），然后用BITMAP来表示。
    /// http://en.wikipedia.org/wiki/Bitmap
    /// </summary>
    ///
    public class WordBitMap : IComparable<WordBitMap>
    {
        public bool[] coverage;
        internal short size;
        /// <summary>
        /// 对该词的覆盖情况进行编码，方便hashtable索引。
        /// </summary>
        internal int hashCode;
        /// <summary>
        /// Maintained by SetBit rather than counted; GetWordsCnt counts the array instead.
        /// </summary>
        internal int wordCount;

        public WordBitMap(short size)
        {
            wordCount = 0;
            coverage = new bool[size];
            this.size = size;
            //bit 位上是否为已经被覆盖
            hashCode = GetID();
        }

        /// <summary>
        /// copy该对象的单词覆盖情况，存储到一个新的对象中。（CLONABLE）
        /// </summary>
        public WordBitMap Copy()
        {
            WordBitMap tmpSW = new WordBitMap(size);
            for (int i = 0; i < size; i++)
                tmpSW.coverage[i] = coverage[i];
            tmpSW.hashCode = hashCode;
            tmpSW.wordCount = wordCount;
            return tmpSW;
        }

        public int CompareTo(WordBitMap other)
        {
            // Shorter maps sort first; maps of equal size compare at the first differing position,
            // with uncovered before covered.
            if (size < other.size)
                return -1;
            if (size > other.size)
                return 1;
            for (int i = 0; i < size; ++i)
            {
                if (!coverage[i] && other.coverage[i])
                    return -1;
                if (coverage[i] && !other.coverage[i])
                    return 1;
            }
            return 0;
        }

        public int Size
        {
            get
            {
                return size;
            }
        }
        /// <summary>
        /// 获得该BitMap是否覆盖了n这个单词
        /// </summary>
        public bool GetBit(int n)
        {
            return coverage[n];
        }

        // 将第n位置为已覆盖
        public void SetBit(int n)
        {
            // Increments even when n was already covered, so WordCount stays right only if callers
            // set uncovered positions.
            wordCount++;
            coverage[n] = true;
            hashCode = GetID();
        }

        public int WordCount
        {
            get
            {
                return wordCount;
            }
        }

        public void SetBit(int start, int end)
        {
            // Adds the range length: start 2, end 3 adds 2, under the same rule about already
            // covered positions.
            wordCount += end - start + 1;
            for (int i = start; i <= end; i++)
                coverage[i] = true;
            hashCode = GetID();
        }

        /// <summary>
        /// 取得已翻译的单词个数
        /// </summary>
        public int GetWordsCnt()
        {
            int result = 0;
            for (int i = 0; i < size; i++)
                if (coverage[i])
                    result++;
            return result;
        }

        /// <summary>
        /// Returns size - 1 when every inner position is covered, which ProcessOneHypothesis treats
        /// as a full sentence.
        /// </summary>
        public int GetFirstGapPos()
        {
            int i = 1;
            for (; i < size - 1; i++)
                if (!coverage[i])
                    return i;
            return i;
        }

        /// <summary>
        /// Returns 0 when no inner position is uncovered.
        /// </summary>
        public int GetLastGapPos()
        {
            int i = size - 2;
            for (; i >= 1; i--)
                if (!coverage[i])
                    return i;
            return i;
        }

        public int GetFirstWordPos()
        {
            for (int i = 1; i < size - 1; i++)
                if (coverage[i])
                    return i;
            return -1;
        }

        public int GetLastWordPos()
        {
            for (int i = size - 2; i >= 1; i--)
                if (coverage[i])
                    return i;
            return -1;
        }
        /// <summary>
        /// 判断是否已翻译完所有的单词。
        /// </summary>
        public bool IsComplete()
        {
            // Counts the boundary positions too, so all size positions must be set.
            return GetWordsCnt() == size;
        }
        /// <summary>
        /// 获得从该位置开始而已经覆盖的前后界
        /// </summary>
        public int GetLeftBlockClosureOf(int l)
        {
            // The closures never go below 1 or above size - 2, and they do not test the starting
            // position itself.
            while ((l > 1) && (coverage[l - 1]))
                l--;
            return l;
        }

        public int GetRightBlockClosureOf(int r)
        {
            // Extends right while the next position is covered; with 4 covered and 5 not,
            // GetRightBlockClosureOf(4) returns 4.
            while ((r < size - 2) && (coverage[r + 1]))
                r++;
            return r;
        }

        public int GetLeftGapClosureOf(int l)
        {
            while ((l > 1) && (!coverage[l - 1]))
                l--;
            return l;
        }

        public int GetRightGapClosureOf(int r)
        {
            // Extends right while the next position is uncovered; with 2 and 3 uncovered and 4
            // covered, GetRightGapClosureOf(2) returns 3.
            while ((r < size - 2) && (!coverage[r + 1]))
                r++;
            return r;
        }
        /// <summary>
        /// 把该句子的覆盖率转化为一个二进制数值id ，
        /// </summary>
        /// <returns></returns>
        public int GetID()
        {
            // Example with size 7, positions 1 and 3 covered and 2 uncovered: the bits from 3 down
            // to 2 read binary 10, so the result is 2 + (1 << 16).
            int id = 0;
            int gapFPos = GetFirstGapPos();
            int wordRPos = GetLastWordPos();
            for (int i = wordRPos; i >= gapFPos; i--)
            {
                id <<= 1;
                id += coverage[i] ? 1 : 0;
            }
            // Every position before the first gap is covered, so the gap position alone stands for
            // them in the upper bits; an empty map gives 0.
            return id + ((gapFPos - 1) << 16);
        }

        public override int GetHashCode()
        {
            return this.hashCode;
        }

        /// <summary>
        /// 用ASCII编码（01）生成句子里哪些单词被覆盖的情况。
        /// </summary>

        public override string ToString()
        {
            StringBuilder bitMapString = new StringBuilder();
            foreach (bool bit in coverage)
            {
                bitMapString.Append(bit ? '1' : '0');
            }
            return bitMapString.ToString().Trim();
        }
        public override bool Equals(object obj)
        {
            // Equality compares every position, since distinct coverages may share an ID.
            return CompareTo((WordBitMap)obj) == 0;
        }
    }
}
