/*
 * Decodes one source sentence by stack-based beam search over phrase translation options. The
 * constructor builds a TranslationTable from the sentence and one HypothesisStack per coverage
 * count. Run seeds stack 0, then walks the stacks in order, pruning each one and letting
 * ProcessOneHypothesis expand its hypotheses into later stacks through ExpandHypoAllTopt,
 * ExpandHypoOneTopt, CombineFeature and ComputeScore. Source positions run from 1 to sentDim - 2,
 * with 0 and sentDim - 1 as sentence boundaries. A hypothesis covering every word is closed with
 * the end-of-sentence option into the last stack, from which the n-best list and the derivation
 * text are built.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PhraZ
{
    public class BeamSearch
    {
        public string[] srcSent;
        /// <summary>
        /// Number of coverage positions: the table's words plus one boundary position at each end.
        /// </summary>
        public int sentDim;
        public TranslationTable ttable;
        /// <summary>
        /// Stack i holds hypotheses whose coverage WordCount is i + 1, so an expansion always lands
        /// in a stack after its parent's, since a phrase covers at least one word.
        /// </summary>
        public HypothesisStack[] hStacklist;
        /// <summary>
        /// These statics are shared by every instance; LoadParams refreshes maxPhraseLen and
        /// maxDistortion for each new sentence.
        /// </summary>
        public static int maxPhraseLen;
        public static int maxDistortion;
        public static int nGram;
        public static int featCnt;
        public static int nBest;
        public static AdditiveScore addScore;
        public static DistortionScore distScore;
        public static LMScore lmScore;
        public static LMCharScore lmCharScore;

        /// <summary>
        /// Per-sentence scorers, left null when not configured; CombineFeature skips a null one.
        /// </summary>
        public LexicalReorderingScore lrmBackWardScore;
        public LexicalReorderingScore lrmForWardScore;
        /// <summary>
        /// Chosen once, in the static constructor, from the reordering configuration.
        /// </summary>
        public static IRecombinationPredicate recombPred;
        /// <summary>
        /// Static but reassigned by each constructor, so ComputeScore in every instance uses the
        /// weights of the most recently built one.
        /// </summary>
        public static float[] weight;
        public string strBestDerivation;

        /// <summary>
        /// 根据调序类型以及调序方向确定scorer
        /// </summary>
        private void SetLRMScorer()
        {
            // With no reordering features neither scorer is created and both stay null.
            if (SmtModel.rm.featCnt == 0)
                return;
            // The connect type picks the hierarchical or the phrase-based scorer classes;
            // BIDIRECTIONAL passes both direction tests and so gets both scorers.
            if (SmtModel.rm.reoConfig.cT == ConnectType.HIERO)
            {
                if (SmtModel.rm.reoConfig.dT == DirectionType.BACKWARD ||
                   SmtModel.rm.reoConfig.dT == DirectionType.BIDIRECTIONAL)
                    lrmBackWardScore = new HieroBackwardReorderingScore(sentDim);
                if (SmtModel.rm.reoConfig.dT == DirectionType.FORWARD ||
                   SmtModel.rm.reoConfig.dT == DirectionType.BIDIRECTIONAL)
                    lrmForWardScore = new HieroForwardReorderingScore(sentDim);
            }
            else
            {
                if (SmtModel.rm.reoConfig.dT == DirectionType.BACKWARD ||
                   SmtModel.rm.reoConfig.dT == DirectionType.BIDIRECTIONAL)
                    lrmBackWardScore = new PhraseBackWardReorderingScore(sentDim);
                if (SmtModel.rm.reoConfig.dT == DirectionType.FORWARD ||
                   SmtModel.rm.reoConfig.dT == DirectionType.BIDIRECTIONAL)
                    lrmForWardScore = new PhraseForWardReorderingScore(sentDim);
            }
        }

        /// <summary>
        ///  根据不同的reoModel选择不同的重组规则, 即设置不同的recombPred
        ///  对于phrase的backward模型，为了衡量调序的代价，而不引入虚拟短语的开始和结束
        ///  recombPred = new RecombinationPhraseBackwardPredicate(); 
        ///  对于hiero的backward模型，为了衡量调序的代价，而引入虚拟短语的开始和结束
        ///  recombPred = new RecombinationHieroBackwardPredicate();

        /// 对于phrase的forward模型，为了衡量调序的代价，仅引入已确定的那个句尾，
        /// 即用已翻译的死左边界和之前的翻译结果生成调序特征
        ///  recombPred = new RecombinationPhraseForwardFPredicate();      
        /// 对于phrase的forward模型，为了衡量调序的代价，引入已确定的那个句尾和翻译过程中一直保留的句首
        ///   recombPred = new RecombinationPhraseForwardFEPredicate();    
        /// 对于hiero的forward模型，为了衡量调序的代价，而引入虚拟短语的开始和结束
        ///  recombPred = new RecombinationHieroForwardPredicate();
        /// </summary>
        private static void SetRecombinationPredicate()
        {
            // Without reordering features the phrase backward predicate serves as the default.
            if (SmtModel.rm.featCnt == 0)
                recombPred = new RecombinationPhraseBackwardPredicate();
            else if (SmtModel.rm.reoConfig.cT == ConnectType.HIERO)
            {
                // A hierarchical BIDIRECTIONAL model shares the backward predicate; a direction
                // matched by no branch leaves recombPred as it was.
                if (SmtModel.rm.reoConfig.dT == DirectionType.BACKWARD)
                    recombPred = new RecombinationHieroBackwardPredicate();
                else if (SmtModel.rm.reoConfig.dT == DirectionType.FORWARD)
                    recombPred = new RecombinationHieroForwardPredicate();
                else if (SmtModel.rm.reoConfig.dT == DirectionType.BIDIRECTIONAL)
                    recombPred = new RecombinationHieroBackwardPredicate();
            }
            else
            {
                if (SmtModel.rm.reoConfig.dT == DirectionType.BACKWARD)
                    recombPred = new RecombinationPhraseBackwardPredicate();
                else if (SmtModel.rm.reoConfig.dT == DirectionType.FORWARD ||
                        SmtModel.rm.reoConfig.dT == DirectionType.BIDIRECTIONAL)
                {
                    // Phrase forward and BIDIRECTIONAL models choose by side type: F gets the F
                    // predicate, any other side the FE predicate.
                    if (SmtModel.rm.reoConfig.sT == SideType.F)
                        recombPred = new RecombinationPhraseForwardFPredicate();
                    else
                        recombPred = new RecombinationPhraseForwardFEPredicate();
                }
            }
        }

        /// <summary>
        /// Runs once, before the first use of BeamSearch, so SmtModel's LM flags, nGram, featCount,
        /// nBest and reordering config must be set by then; later changes to them do not reach
        /// these fields.
        /// </summary>
        static BeamSearch()
        {
            addScore = new AdditiveScore();
            distScore = new DistortionScore();

            if (SmtModel.isUseLM)
                lmScore = new LMScore();
            if (SmtModel.isUseCharLM)
                lmCharScore = new LMCharScore();

            nGram = SmtModel.nGram;
            featCnt = SmtModel.featCount;
            nBest = SmtModel.nBest;
            SetRecombinationPredicate();
        }

        /// <summary>
        /// Sets no table or sentence size; sentDim is still 0 here, so the loop creates no stacks.
        /// </summary>
        public BeamSearch()
        {
            SetLRMScorer();
            for (int i = 0; i < sentDim; i++)
            {
                hStacklist[i] = new HypothesisStack();
            }
        }

        /// <summary>
        /// The order matters: sentDim comes from the table, and the stack array and the reordering
        /// scorers are both sized from it.
        /// </summary>
        public BeamSearch(string src)
        {
            LoadParams();
            weight = SmtModel.weight;

            ttable = new TranslationTable(src);
            // Two extra positions for the boundaries; a 5-word table gives sentDim 7, with words
            // at positions 1 to 5.
            sentDim = ttable.size + 2;
            hStacklist = new HypothesisStack[sentDim];

            SetLRMScorer();
            for (int i = 0; i < sentDim; i++)
            {
                hStacklist[i] = new HypothesisStack();
            }
        }

        /// <summary>
        /// 该参数用于求解最优权重时，对于每一个句子对象重新设置相应参数
        /// </summary>
        public void LoadParams()
        {
            // Copied into statics, so every instance sees the values loaded last.
            maxPhraseLen = SmtModel.maxPhraseLen;
            maxDistortion = SmtModel.maxDistortion;
        }

        /// <summary>
        /// Empties each stack and then drops the array, so Run needs new stacks after this.
        /// </summary>
        public void Clear()
        {
            foreach (HypothesisStack hStack in hStacklist)
            {
                hStack.Clear();
            }
            hStacklist = null;
        }

        /// <summary>
        /// 获得最优的最大匹配序列
        /// </summary>
        public virtual void GetBestDerivation(List<HypothesisPath> nBestList)
        {
            // Keyed by source span, so lines come out in source order rather than translation
            // order; Add throws if two steps share a span.
            SortedList<Span, string> ssList = new SortedList<Span, string>();
            List<Hypothesis> pl = nBestList[0].path;
            int plLength = pl.Count;

            StringBuilder s = new StringBuilder();
            StringBuilder s0 = new StringBuilder();
            StringBuilder s1 = new StringBuilder();
            // 第一个pl[plLength - 1]始终为空，最后一个pl[0]总为句子的"</s>"
            for (int j = plLength - 2; j > 0; j--)
            {
                Span curSpan = pl[j].srcCurSpan;
                s0.Clear();
                // Example: span 3 to 4 over words a b with translation X gives " 3 |  4 ||| ",
                // then "a b " padded to 20 columns, then "||| X".
                s0.Append(String.Format("{0,2}", curSpan.start)); s0.Append(" | "); s0.Append(String.Format("{0,2}", curSpan.end));
                s0.Append(" ||| ");
                s1.Clear();
                for (int m = curSpan.start; m <= curSpan.end; m++)
                {
                    // Position m maps to table word m - 1 because position 0 is the start
                    // boundary.
                    s1.Append(ttable.words[m - 1]); s1.Append(' ');
                }
                s0.Append(String.Format("{0,-20}", s1.ToString()));
                s0.Append("||| "); s0.Append(pl[j].translation);
                ssList.Add(curSpan, s0.ToString());
            }

            foreach (Span span in ssList.Keys)
            {
                s.Append(ssList[span]);
                s.Append('\n');
            }
            strBestDerivation = s.ToString();
        }

        public List<HypothesisPath> Run()
        {
            DateTime startTime = DateTime.Now;

            #region 初始化hypo
            Hypothesis h = new Hypothesis(sentDim);
            h.SetInitHypothesis();
            hStacklist[0].Add(h);
            #endregion

            #region 基于句子覆盖率进行扩展
            int stackIdx;
            // Stops before the last stack, which only receives finished hypotheses; afterwards
            // stackIdx equals sentDim - 1, the stack the n-best list is read from.
            for (stackIdx = 0; stackIdx < hStacklist.Length - 1; stackIdx++)
            {
                // Pruning comes before expansion, so only the kept hypotheses are extended; stack
                // i is complete by then because its entries come only from earlier stacks.
                hStacklist[stackIdx].PruneToSize();
                foreach (Hypothesis hypo in hStacklist[stackIdx].hypoList)
                {
                    ProcessOneHypothesis(hypo);
                }
            }
            #endregion

            // 在栈[sentDim-1]存储了所有扩展搜索结果，按得分高低构建n-best列表
            HypothesisPathHeap nBestHeap = new HypothesisPathHeap(nBest, hStacklist[stackIdx].hypoList);
            nBestHeap.GetNBestPath(true);
            // The derivation text is built from the best path, nBestList[0].
            GetBestDerivation(nBestHeap.nBestList);
            return nBestHeap.nBestList;
        }

        /// <summary>
        /// 对某假设进行已覆盖率w->h的拓展, 并产生一个新的假设h'。
        /// </summary>
        public virtual void ProcessOneHypothesis(Hypothesis h)
        {
            WordBitMap src = h.srcCoverage;
            Span curSpan = h.srcCurSpan;
            int firstGapPos = src.GetFirstGapPos();
            if (firstGapPos == sentDim - 1) // 表明所有的句子都被覆盖了
            {
                // Setting isFinal before the final expansion makes CombineFeature skip the
                // backward reordering scorer for the end-marker step; finished hypotheses bypass
                // recombination.
                h.isFinal = true;
                Hypothesis fnh = ExpandFinalHypoTopt(h);
                hStacklist[sentDim - 1].AddWithoutRecombination(fnh);
                return;
            }
            // Walks the uncovered blocks left to right. Example with sentDim 7 and words 1 and 4
            // covered: the first gap is 2 with E = 3, then start = 5 with E = 5, and then E + 1 =
            // 6 ends the loop.
            for (int start = firstGapPos; start < sentDim - 1; )
            {
                int E = src.GetRightGapClosureOf(start);
                for (int s = start; s <= E; s++)
                {
                    // Skips start positions too far from the end of the last translated span.
                    int jump = DistortionScore.ComputeDistortion(curSpan.end, s);
                    if (jump > maxDistortion)
                        continue;
                    for (int phraseLen = 1; phraseLen <= maxPhraseLen; phraseLen++)
                    {
                        int t = s + phraseLen - 1;
                        // A phrase may not run past E into a covered word, and longer ones from s
                        // would too, so the loop stops.
                        if (t > E)
                            break;
                        // No options for this range; a longer phrase from the same s may still
                        // have some.
                        if (ttable.GetToptList(s - 1, t - 1) == null)
                            continue;
                        /**
                        * 如果当前译文栈中没有源语句子从s到t短语的译文，则执行下一次循环；
                        * 由于加入第一个条件：如果被翻译的译文跳过了一些单词，
                        * 但是越过的单词大于3时，在下一次翻译中if (jump > MAX_DISTORTION)就会始终为真，
                        * 因此下一次不管被翻译哪个位置的单词都会被跳过
                        */
                        if (s != firstGapPos)
                        {
                            jump = DistortionScore.ComputeDistortion(t, firstGapPos);
                            if (jump > maxDistortion)
                                break;
                        }

                        //使用fromPos为s，toPos为t的短语扩展当前假设，并产生新的假设
                        ExpandHypoAllTopt(h, s, t);
                    }
                }
                if (E + 1 == sentDim - 1)
                    break;
                // Skips the covered block right after this gap to reach the start of the next gap.
                start = src.GetRightBlockClosureOf(E + 1) + 1;
                // 跳过连续已覆盖部分
                if (start == sentDim - 1)
                    break;
                E = src.GetRightGapClosureOf(start); 
                // 跳到下一个未覆盖block的起始位置 
            }
        }

        public void ExpandHypoAllTopt(Hypothesis h, int start, int end)
        {
            // Callers check that the list exists first; positions are shifted by one to the
            // table's 0-based index.
            IList<TranslationOption> toptList = ttable.GetToptList(start - 1, end - 1);
            foreach (TranslationOption t in toptList)
            {
                Hypothesis nh = ExpandHypoOneTopt(h, t, start, end);
                // The stack index is the new coverage count minus one.
                hStacklist[nh.srcCoverage.WordCount - 1].Add(nh);
            }
        }

        public Hypothesis ExpandHypoOneTopt(Hypothesis h, TranslationOption tOpt, int start, int end)
        {
            Hypothesis nh = new Hypothesis(sentDim);

            // A copy, so the parent's coverage, which its other expansions also start from, stays
            // unchanged.
            nh.srcCoverage = h.srcCoverage.Copy();
            nh.srcCoverage.SetBit(start, end);
            nh.srcCurSpan = new Span(start, end);
            nh.curSrc = tOpt.source;
            // curTgt is lowercased, while translation and totalTranslation keep the option's case.
            nh.curTgt = tOpt.translation.ToLower();
            nh.translation = tOpt.translation;
            nh.totalTranslation = h.totalTranslation + ' ' + tOpt.translation;
            if (SmtModel.isUseCharLM)
            {
                // The boundary context for the language models is derived from the parent plus the
                // new option.
                nh.twidBoundChar = h.CombineBoundChar(tOpt);
                nh.ConvertBoundCharToString();
            }
            if (SmtModel.isUseLM)
            {
                nh.twidBound = h.CombineBoundWord(tOpt);
                nh.ConvertBoundWordToString();
            }
            else
                nh.wBound = nh.wBoundChar;
            nh.prevHypo = h;
            // 指向父假设母串结构（下层->上层）
            if (h.reoStack != null)
                nh.reoStack = h.reoStack.Copy();
            CombineFeature(h, nh, tOpt);
            // The hierarchical backward scorer shifts the new span onto the parent's stack: the
            // new hypothesis takes that stack and the parent keeps the untouched copy.
            if (h.reoStack != null)
            {
                ReorderingStack shifted = h.reoStack;
                h.reoStack = nh.reoStack;
                nh.reoStack = shifted;
            }
            // 对nh进行所有特征处理，包括加权
            ComputeScore(nh);
            return nh;
        }

        public Hypothesis ExpandFinalHypoTopt(Hypothesis h)
        {
            // Uses the first option listed for the end marker.
            TranslationOption tOpt = ttable.GetToptList("</s>")[0];
            Hypothesis nh = new Hypothesis(sentDim);
            nh.srcCoverage = h.srcCoverage.Copy();
            // Marks the end boundary position, so the coverage count grows by one.
            nh.srcCoverage.SetBit(sentDim - 1, sentDim - 1);
            nh.curSrc = tOpt.source;
            nh.curTgt = tOpt.translation.ToLower();
            nh.translation = tOpt.translation;
            nh.srcCurSpan = new Span(sentDim - 1, sentDim - 1);
            // No reoStack is carried onto the final hypothesis.
            nh.prevHypo = h;
            // totalTranslation的意义是生成的全部译文（而非对当前句子对建模）
            nh.totalTranslation = h.totalTranslation + " </s>";
            
            if (SmtModel.isUseCharLM)
            {
                nh.twidBoundChar = h.CombineBoundChar(tOpt);
                nh.ConvertBoundCharToString();
            }
            if (SmtModel.isUseLM)
            {
                nh.twidBound = h.CombineBoundWord(tOpt);
                nh.ConvertBoundWordToString();
            }
            else
                nh.wBound = nh.wBoundChar;
            // 若没有使用LM，则wBound和wBoundChar都是指向twidBoundChar的.
            CombineFeature(h, nh, tOpt);
            ComputeScore(nh);
            return nh;
        }

        /// <summary>
        /// 计算hypothesis nh的特征向量，为了方面继承在前面加virtual
        /// </summary>
        public virtual void CombineFeature(Hypothesis h, Hypothesis nh, TranslationOption tOpt)
        {
            // Each scorer derives its features from the parent h and the option and writes them
            // into nh.feature.
            addScore.CombineTranslationScore(h, tOpt, nh.feature);

            if (SmtModel.isUseLM)
                lmScore.CombineTranslationScore(h, tOpt, nh.feature);
            if (SmtModel.isUseCharLM)
                lmCharScore.CombineTranslationScore(h, tOpt, nh.feature);

            distScore.CombineTranslationScore(h, nh.srcCurSpan, nh.feature);

            // Reordering slots from FEATURE.LRM upward start as the parent's values; this copy
            // must come before the reordering scorers below, which work on these slots.
            for (int j = FEATURE.LRM; j < featCnt; j++)
            {
                nh.feature[j] = h.feature[j];
            }

            // Backward scoring is skipped when the parent is already complete (the end-marker
            // step), forward scoring when the parent is the first hypothesis.
            if (lrmBackWardScore != null && !h.isFinal)
                lrmBackWardScore.CombineTranslationScore(h, nh.srcCurSpan, tOpt, nh.feature);
            if (lrmForWardScore != null && !h.isFirst)
                lrmForWardScore.CombineTranslationScore(h, nh.srcCurSpan, tOpt, nh.feature);
        }

        /// <summary>
        /// 计算扩展后的hypothesis nh的得分:
        /// 1. 综合当前分数(curScore)和future分数(futureScore)，作为hypothesis的最后得分(finalScore).
        /// </summary>
        public void ComputeScore(Hypothesis h)
        {
            // Example: a curScore of -4 and a futureScore of -6 give a finalScore of -10.
            h.futureScore = ComputeFutureScore(h);
            
            // Adds to curScore, so it runs once per new hypothesis, as both Expand methods do.
            for (int j = 0; j < featCnt; j++)
                h.curScore += weight[j] * h.feature[j];
            
            h.finalScore = h.futureScore + h.curScore;
        }

        /// <summary>
        /// 计算h的future分数：计算所有未覆盖的部分的查表代价之和
        /// </summary>
        public float ComputeFutureScore(Hypothesis h)
        {
            WordBitMap src = h.srcCoverage;
            // This local is the bitmap size and hides the field of the same name.
            int sentDim = src.Size;
            int firstGapPos = src.GetFirstGapPos();
            int gapEndPos;
            float score = 0.0f;
            // With sentDim 7 and words 1 and 4 covered, the gaps 2 to 3 and 5 to 5 add fcTable[1,
            // 2] + fcTable[4, 4]; a full coverage returns 0.
            while (firstGapPos < sentDim - 1)
            {
                gapEndPos = src.GetRightGapClosureOf(firstGapPos);
                // fcTable is indexed by 0-based word positions, hence the minus one.
                score += ttable.fcTable[firstGapPos - 1, gapEndPos - 1];
                if (gapEndPos + 1 == sentDim - 1)
                    break;
                firstGapPos = src.GetRightBlockClosureOf(gapEndPos + 1) + 1;
            }
            return score;
        }
    }
}
