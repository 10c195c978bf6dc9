/*
 * Tracks which source positions a partial translation covers, together with a running covered
 * count and a cached integer key derived from the coverage pattern. Extend copies the vector and
 * marks an inclusive span, so the parent is left unchanged. Positions 0 and Size-1 are treated as
 * boundaries: the gap, word and closure searches only look at 1 to Size-2, yet IsComplete needs
 * those two covered as well. Equality and ordering compare the full arrays, while GetHashCode
 * returns only the cached key.
 */
using System;
using System.Linq;
using System.Text;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class CoverageVector : IComparable<CoverageVector>
    {
        public bool[] coverage;////the actual data count |<- the length of source(sentence)
        
        /// <summary>
        /// A cached compact key, refreshed by every SetBit. GetHashCode relies only on this key.
        /// </summary>
        internal int hashCode;//added this part to distinct the different space-situation.
        /// <summary>
        /// SetBit adds to this without checking existing bits, so callers must mark only positions
        /// that are still uncovered for WordCount and IsComplete to stay exact.
        /// </summary>
        internal int wordCount;

        /// <summary>
        /// The array is copied element by element, so later SetBit calls on the copy leave this
        /// vector untouched.
        /// </summary>
        public CoverageVector Copy()
        {
            CoverageVector ret = new CoverageVector(this.Size);

            for (int i = 0; i < Size; i++)
                ret.coverage[i] = this.coverage[i];
            
            ret.hashCode = hashCode;
            ret.wordCount = wordCount;

            return ret;
        }

        public CoverageVector Extend(int start,int end)
        {
            //position is begin with 0
            CoverageVector ret = this.Copy();   //parent's tag (parent translated) 
            ret.SetBit(start,end);//hash code added.

            return ret;
        }

        //add for phrase-based decoding

        short size;
        public short Size { get { return size; } set { size = value; } }

        //add for phrase-based decoding

        public CoverageVector(short size)
        {
            wordCount = 0;
            coverage = new bool[size];
            this.Size = size;
            // Size must be set first because GetID scans by Size; an empty vector gets key 0.
            hashCode = GetID();//hash add
        }
        /// <summary>
        /// Shorter vectors sort first; at equal size the first differing position decides, with
        /// uncovered before covered.
        /// </summary>
        public int CompareTo(CoverageVector other)
        {
            if (this.Size < other.Size)
                return -1;
            else if (this.Size > other.Size)
                return 1;
            else
            {
                for (int i = 0; i < this.Size; i++)
                {
                    if (!this.coverage[i] && other.coverage[i])
                        return -1;
                    else if (this.coverage[i] && !other.coverage[i])
                        return 1;
                }
                return 0;
            }
        }

        public bool GetBit(int n)//return some space location coverage-True/False.
        {
            return coverage[n];
        }   
        public void SetBit(int n)//set some space location coverage-True/False.
        {
            /*已计算*/
            wordCount++;
            coverage[n] = true;

            hashCode = GetID();//更新哈希值
        }

        /// <summary>
        /// Number of Covered
        /// 已覆盖的词语计数
        /// </summary>
        public int WordCount
        {
            get
            {
                return wordCount;
            }
        }

        /// <summary>
        /// Example: start 2 and end 4 mark three positions and add 3 to wordCount.
        /// </summary>
        public void SetBit(int start, int end)
        {
            /*已计算*/
            wordCount += end - start + 1;//wordCount is the number of bits set to 1

            for (int i = start; i <= end; i++)
            {
                coverage[i] = true;
            }

            hashCode = GetID();
        }

        /// <summary>
        /// Returns Size-1 when positions 1 to Size-2 are all covered; GetLastGapPos returns 0 in
        /// that case, and the word searches return -1 when nothing is covered.
        /// </summary>
        public int GetFirstGapPos()
        {
            int i = 1;
            for (; i < Size - 1; i++)
                if (!coverage[i])
                    return i;
            return i;
        }
        public int GetLastGapPos()
        {
            int i = Size - 2;
            for (; i >= 1; i--)
                if (!coverage[i])
                    return i;
            return i;
        }
        public int GetFirstWordPos()
        {
            for (int i = 1; i < Size - 1; i++)
                if (coverage[i])
                    return i;
            return -1;
        }
        public int GetLastWordPos()
        {
            for (int i = Size - 2; i >= 1; i--)
                if (coverage[i])
                    return i;
            return -1;
        }

        public bool IsComplete()
        {
            return WordCount == Size;
        }

        /// <summary>
        /// Walks left while the neighbouring position is covered, never going below 1. Example:
        /// with positions 2 and 3 covered, l=4 gives 2. The gap variants walk across uncovered
        /// positions instead.
        /// </summary>
        public int GetLeftBlockClosureOf(int l)
        {
            while (l >= 2 && coverage[l - 1])
                l--;
            return l;
        }
        public int GetRightBlockClosureOf(int r)
        {
            while (r <= Size - 3 && coverage[r + 1])
                r++;
            return r;
        }
        public int GetLeftGapClosureOf(int l)
        {
            while (l >= 2 && !coverage[l - 1])
                l--;
            return l;
        }
        public int GetRightGapClosureOf(int r)
        {
            while (r <= Size - 3 && !coverage[r + 1])
                r++;
            return r;
        }
        /*根据哈希算法，获取某句子所有已覆盖和未覆盖情况,设置哈希表情况*/
        public int GetID()
        {
            // Packs the bits from the last covered word down to the first gap into the low bits,
            // then adds (first gap - 1) shifted left by 16. Example: Size 7 with coverage 1101101
            // has its first gap at 2 and last word at 4, giving bits 110 = 6 plus 1<<16, so 65542.
            int ret = 0;
            int firstGapPos = GetFirstGapPos();
            int lastWordPos = GetLastWordPos();
            for (int i = lastWordPos; i >= firstGapPos; i--)
            {
                ret <<= 1;
                ret += coverage[i] ? 1 : 0;
            }
            return ret + ((firstGapPos-1) << 16);
        }

        public override int GetHashCode()
        {
            return hashCode;//这个方法返回hascode 这的hashcode是自定义属性，并非hashtable的属性
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();//字符串组合工具
            foreach (bool b in this.coverage)
                sb.Append(b ? '1' : '0');//依次输出coverage
            return sb.ToString().Trim();//去掉字符串首位空格
        }
        /// <summary>
        /// Equality compares the arrays, since distinct coverages may share an ID.
        /// </summary>
        public override bool Equals(object obj)
        {
            // obj must be a non-null CoverageVector; anything else throws from the cast or from
            // CompareTo.
            return CompareTo((CoverageVector)obj) == 0;
        }
    }
}
