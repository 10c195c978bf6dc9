/*
 * Holds one partial translation in the beam: its coverage, its last phrase, the accumulated text,
 * the feature vector, the score, a parent link, and the last NGRAM-1 target word ids for each
 * language model. SetInitHypothesis prepares the root. Each child's boundary is built by
 * CombineBound from its parent's boundary and trimmed by GetBoundary. Ordering sorts by score,
 * descending. Equality and hashing are handed to the recombination predicate, so stacks can merge
 * equivalent hypotheses.
 */
using System;
using System.Collections.Generic;

namespace Rentetia.PhraZ.PhraZDecoder
{
	public class Hypothesis : IComparable<Hypothesis>
	{
        public static int hypID = 0;
		public int hid = 0;
		/// <summary>
		/// 记录当前句子中最后一个被翻译的短语（不包括“”NULL）
		/// </summary>
        public Span curSpan;

		/// <summary>
		/// 记录当前句子中最后一个被翻译过的短语
		/// </summary>
		public String curSrc
		{
            get;
            set;
		}
        public String curTgt
        {
            get;
            set;
        }
        public String TotalTranslation
        {
            get;
            set;
        }
		/// <summary>
		/// 记录先前假设，用作n-best输出的回溯
		/// </summary>
		public Hypothesis prevHypo;
		public Source source;
		public float Score
        {
            get;
            set;
        }
		public CoverageVector coverage;
		/// <summary>
		/// HypothesisPathHeap.CreateNextPath branches through these hypotheses as alternatives at
		/// this node.
		/// </summary>
		public List<Hypothesis> arcList;
		public ReorderingStack reoStack;
		public TranslationOption lastTopt;
		public int nUNK;
		public float[] feature; //特征向量
        /// <summary>
        /// For each language model, the last NGRAM-1 target word ids at most; it starts as just
        /// &lt;s&gt;.
        /// </summary>
        public int[][] boundaryWID;
		public string strBoundary; //边界字符串

        public int unkCharLen;
        public int sentDim;
        public bool isFinal;
        public bool isFirst;
        public Hypothesis()
        {
        }
        public Hypothesis(int len)
		{
            coverage = new CoverageVector((short)len);
            feature = new float[Model.NFEAT];
            sentDim = len;
		}

		public void SetInitHypothesis()
		{
			this.coverage.SetBit(0);
			curSpan = new Span(0, 0);
			curTgt = curSrc = TotalTranslation = "<s>";
			this.InitBound();
            isFirst = true;
            // A reordering stack is created only for the HIERO connect type, and it is seeded with
            // the <s> span.
            if (LexicalReorderingModelManager.ReoConfig.cT == ConnectType.HIERO)
            {
                reoStack = new ReorderingStack();
                reoStack.ShiftReduce(curSpan);
            }
		}
		public void InitBound()
		{
			strBoundary = null;

			this.boundaryWID = new int[Model.NUM_LANGUAGE_MODEL][];
			for (int i = 0; i < Model.NUM_LANGUAGE_MODEL; i++)
			{
				this.boundaryWID[i] = new int[] { VocabularyManager.GetWID(i, "<s>") };
				strBoundary += VocabularyManager.GetWords(i, boundaryWID[i]);
			}
		}

		/// <summary>
		/// 1 copy last sentence</s>
		/// </summary>
		/// <param name="h"></param>
		public void CombineBound(Hypothesis h, int[][] tOptWID)
		{
			strBoundary = null;
			boundaryWID = new int[Model.NUM_LANGUAGE_MODEL][];
			for (int i = 0; i < Model.NUM_LANGUAGE_MODEL; i++)
			{
				boundaryWID[i] = new int[h.boundaryWID[i].Length];
				// The parent's ids are copied into a fresh array first, because GetBoundary can
				// write into arr1 in place and the parent's boundary has to stay unchanged.
				Buffer.BlockCopy(h.boundaryWID[i], 0, this.boundaryWID[i], 0, h.boundaryWID[i].Length * sizeof(int));
				GetBoundary(ref this.boundaryWID[i], tOptWID[i]);
				strBoundary += VocabularyManager.GetWords(i, this.boundaryWID[i]);
			}
		}

		#region IComparable<Hypothesis> Members

		/// <summary>
		/// The comparison is reversed, so sorting ascending puts the highest score first.
		/// </summary>
		public int CompareTo(Hypothesis other)
		{
			return (other.Score).CompareTo(this.Score);
			//按1-Hypothesis的得分,升序
			// stack从大到小进行排列
		}

		#endregion
		/// <summary>
		/// Two hypotheses are equal when the recombination predicate says they can be merged, not
		/// by identity. GetHashCode uses the same predicate so that the two agree.
		/// </summary>
		public override bool Equals(object obj)
		{
			Hypothesis hyp = obj as Hypothesis;
            return RecombinationManager.recombPred.Equals(this, hyp);
		}
		public override int GetHashCode()
		{
			//Hash(Overlap + 前T - 1 words + coverage vector)
            return RecombinationManager.recombPred.ComputeHashCode(this);
		}
		public void Clear()
		{
			if (this.arcList != null)
				this.arcList.Clear();
			this.arcList = null;
			if (this.reoStack != null)
				this.reoStack.Clear();
			this.reoStack = null;
		}
		public override string ToString()
		{
			return TotalTranslation;
		}
        /// <summary>
        /// Appends arr2 to arr1 but keeps only the last NGRAM-1 ids; la and lb are byte lengths.
        /// Examples with NGRAM 4: [a,b]+[c] gives [a,b,c]; [a]+[b,c,d,e] gives [c,d,e]; [a,b]+[c,d]
        /// takes b from arr1 and then c and d.
        /// </summary>
        public void GetBoundary(ref int[] arr1, int[] arr2)
        {
            int la = arr1.Length * 4, lb = arr2.Length * 4;
            if (arr1.Length + arr2.Length <= Model.NGRAM - 1)
            {
                int[] tmp = new int[arr1.Length + arr2.Length];
                //不能越界
                Buffer.BlockCopy(arr1, 0, tmp, 0, la);
                Buffer.BlockCopy(arr2, 0, tmp, la, lb);
                arr1 = tmp;
            }
            else
            {
                if (arr1.Length < Model.NGRAM - 1)
                {
                    int[] tmp = new int[Model.NGRAM - 1];
                    if (arr2.Length >= Model.NGRAM - 1)
                    {
                        Buffer.BlockCopy(arr2, lb - BOUNDARY_SIZE, tmp, 0, BOUNDARY_SIZE);
                    }
                    else
                    {
                        Buffer.BlockCopy(arr1,
                            la + lb - BOUNDARY_SIZE, tmp, 0, BOUNDARY_SIZE - lb);
                        Buffer.BlockCopy(arr2,
                          0, tmp, BOUNDARY_SIZE - lb, lb);
                    }
                    arr1 = tmp;
                }
                else
                {
                    // In this branch arr1 is already full, so it is overwritten in place. With
                    // [a,b,c]+[d], ids b and c shift left and d fills the end.
                    if (arr2.Length >= Model.NGRAM - 1)
                    {
                        Buffer.BlockCopy(arr2, lb - BOUNDARY_SIZE,
                            arr1, 0, BOUNDARY_SIZE);
                    }
                    else
                    {
                        Buffer.BlockCopy(arr1,
                          la + lb - BOUNDARY_SIZE, arr1, 0, BOUNDARY_SIZE - lb);
                        Buffer.BlockCopy(arr2,
                         0, arr1, BOUNDARY_SIZE - lb, lb);
                    }
                }

            }
        }
        /// <summary>
        /// This is the byte size of NGRAM-1 ints, since Buffer.BlockCopy counts bytes.
        /// </summary>
        private static int BOUNDARY_SIZE = (Model.NGRAM - 1) * 4;
		

	}
}
