/*
 * Decodes one sentence by beam search over coverage slots: slot 0 is <s>, slots 1 to n are the
 * source words and slot n+1 is </s>. Run seeds stack 0 with the root hypothesis, then visits the
 * stacks in order, pruning each one before expanding its hypotheses. Every expansion covers at
 * least one more slot and so lands in a later stack, which means a stack is complete by the time
 * it is reached. Hypotheses that cover all source words take the </s> option into the last stack,
 * and Run hands that stack to HypothesisPathHeap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Rentetia.PhraZ.PhraZDecoder
{
	public class BeamSearch
	{

		/// <summary>
        /// Source Sentence Dimension. the sentence with <s> and </s>
		/// </summary>
		public int sentDim;
        public DevSent devSent;
		/// <summary>
		/// hypothesis stacks
		/// </summary>
		public HypothesisStack[] hStacklist;
		public int SID; //id of sentence
		public int RID; //id of decode round
		public int HID; //id of hypothesis
		// each index of a hypostack indicate the number of words translated
		// from the start of source sideto be the Last-but-one
		public string strBestDerivation;
		/// <summary>
		/// Slot k holds source index k-1, which is why the span lookups below subtract one.
		/// </summary>
		public BeamSearch(DevSent ds, int SID = 0)
        {
			this.sentDim = ds.source.Length + 2;
			//init hStackList
			hStacklist = new HypothesisStack[this.sentDim];
            devSent = ds;
            devSent.source.UpdateFutureScore();
			for (int i = 0; i < sentDim; i++)
				hStacklist[i] = new HypothesisStack();

			this.SID = SID;
			this.RID = RuntimeInfo.curRound;
			this.HID = 0;
		}

		public void Clear()
		{
			foreach (HypothesisStack hStack in hStacklist)
				hStack.Clear();
			// The stacks are dropped after clearing, so Run cannot be used again on this instance.
			hStacklist = null;
		}

        public virtual void GetBestDerivation(HypothesisPath hp)
        {
            List<Hypothesis> path = hp.path;
            StringBuilder sb = new StringBuilder();
            // path runs from the final hypothesis back to the root, so walking down from Count-2
            // to 1 lists the phrases in the order they were decoded and skips the </s> and <s>
            // entries. Each phrase gives one 'span ||| source ||| target' line.
            for (int i = path.Count - 2; i > 0; i--)
            {
                Span span = path[i].curSpan;
                String source = path[i].curSrc;
                sb.Append(span);
                sb.Append(" ||| ");
                sb.Append(source);
                sb.Append(" ||| ");
                sb.Append(path[i].curTgt);
                sb.Append("\n");
            }
            strBestDerivation = sb.ToString();
        }

		public static SortedDictionary<String, List<String>> DebugDict = new SortedDictionary<String, List<String>>();

        public static SortedDictionary<String, String> DebugFC = new SortedDictionary<String, String>();

        private static object obj = new object();

		public HypothesisPathHeap Run()
		{
			Hypothesis h = new Hypothesis(sentDim);
			h.SetInitHypothesis();
			h.source = devSent.source;
			hStacklist[0].Add(h);
			Hypothesis.hypID = 0;
			int hstackID = 0;

			for (hstackID = 0; hstackID < hStacklist.Length - 1; hstackID++)
			{
				// The last stack is not pruned in this loop, so every hypothesis in it is passed
				// to the heap.
				hStacklist[hstackID].PruneToSize();

				foreach (Hypothesis hyp in hStacklist[hstackID].hypoList)
				{
					ProcessOneHypothesis(hyp);
				}
			}
			
			return new HypothesisPathHeap(Model.NBEST, hStacklist[hStacklist.Length - 1].hypoList);
		}

        public virtual void ProcessOneHypothesis(Hypothesis h)
        {
            int firstGapPos = h.coverage.GetFirstGapPos();
            // A first gap at slot sentDim-1 means every source word is covered, so the only move
            // left is translating </s> over its own slot.
            if (firstGapPos == sentDim - 1)
            {
                IList<TranslationOption> sentEndTOpt = null;
                TranslationModelManager.FindTranslationOptions(0, "</s>", ref sentEndTOpt);
                Hypothesis sentEndExpHyp = ExpandOneHypothesisUsingTranslationOption(h, sentEndTOpt[0], sentDim - 1, sentDim - 1);
                sentEndExpHyp.isFinal = true;
                hStacklist[sentDim - 1].AddWithoutRecombination(sentEndExpHyp);
            }
            else
            {
                int rightGapStart = firstGapPos;
                int rightGapEnd = h.coverage.GetRightGapClosureOf(firstGapPos);
                do
                {
					for (int start = rightGapStart; start <= rightGapEnd; start++)
						for (int len = 1; len <= Model.MAX_PHRASELEN; len++)
						{
							int end = start + len - 1; //end is the last word
                            // pruning of "initial segment length"
							int dist = Math.Abs(h.curSpan.end + 1 - start);
							// Example: if the previous phrase ended at slot 3 and start is 7, then
							// dist = |4-7| = 3. Starts farther than MAX_DISTORTION from the
							// previous end are skipped.
							if (dist > Model.MAX_DISTORTION) continue;

							// check phrase boundaries
							if (end > rightGapEnd)
								break;

							// find the set of translation options
							// for source span s(start, end)
							if ((devSent.source.GetToptList(start - 1, end - 1)) == null)
								continue;

							// pruning of "distortion distance"
							if (start != firstGapPos)
							{
								// For a start past the first gap, the span's end must stay within
								// MAX_DISTORTION of that gap. With firstGapPos 2, start 4 and len
								// 3, end is 6 and dist is 5. Longer lengths only raise dist, hence
								// the break.
								dist = end + 1 - firstGapPos;
								if (dist > Model.MAX_DISTORTION)
									break;
							}
							ExpandOneHypothesisUsingSpan(h, start, end);
						}
					// After each gap, the scan jumps past the next covered block to the following
					// gap, and it stops once the </s> slot is reached.
					if (rightGapEnd + 1 == (sentDim - 1)) break;
					rightGapStart = h.coverage.GetRightBlockClosureOf(rightGapEnd + 1) + 1;
					if (rightGapStart == sentDim - 1) break;
					rightGapEnd = h.coverage.GetRightGapClosureOf(rightGapStart);

				} while (true);
			}

        }

        public void ExpandOneHypothesisUsingSpan(Hypothesis h, int start, int end)
        {
            Hypothesis expHyp;

            IList<TranslationOption> tOptList = devSent.source.GetToptList(start - 1, end - 1);

            foreach (TranslationOption tOpt in tOptList)
            {
                expHyp = ExpandOneHypothesisUsingTranslationOption(h, tOpt, start, end);
                // WordCount includes the <s> slot, so a hypothesis covering k source words goes to
                // stack k.
                hStacklist[expHyp.coverage.WordCount - 1].Add(expHyp);
            }

        }

		/// <summary>
		/// Builds a child of h in four steps: extended coverage, the parent's features copied and
		/// then updated by each template, a combined LM boundary, and finally the score. It also
		/// modifies h through the stack swap below.
		/// </summary>
		public Hypothesis ExpandOneHypothesisUsingTranslationOption(Hypothesis h, TranslationOption tOpt, int start, int end)
		{
			Hypothesis expHyp = new Hypothesis(h.sentDim);
			expHyp.coverage = h.coverage.Extend(start, end);
			expHyp.curSpan = new Span(start, end);
			expHyp.curSrc = tOpt.Source;
			expHyp.curTgt = tOpt.Translation;
			expHyp.TotalTranslation = h.TotalTranslation + " " + tOpt.Translation;
			expHyp.lastTopt = tOpt;
			expHyp.prevHypo = h;
			expHyp.source = h.source;
			expHyp.hid = HID = HID + 1;
			expHyp.nUNK = h.nUNK + (tOpt.TID == -2 ? 1 : 0);
            Buffer.BlockCopy(h.feature, 0, expHyp.feature, 0, Model.FEAT_COUNT_SIZE);
            if (h.reoStack != null)
                expHyp.reoStack = h.reoStack.Copy();

			foreach (FeatureTemplateBase featTmpl in FeatureManager.arrFeatTmpl)
				featTmpl.UpdateFeature(h, expHyp, expHyp.curSpan, tOpt);
			// The hierarchical scorers shift the new span onto the parent's stack: the new
			// hypothesis takes that stack and the parent keeps the untouched copy.
			if (h.reoStack != null)
			{
				ReorderingStack shifted = h.reoStack;
				h.reoStack = expHyp.reoStack;
				expHyp.reoStack = shifted;
			}


			expHyp.CombineBound(h, tOpt.wid);
			ComputeScore(expHyp);
			return expHyp;
		}
        /// <summary>
        /// Score is the future cost of the uncovered slots plus the dot product of Model.weights
        /// with the first NFEAT features.
        /// </summary>
        public void ComputeScore(Hypothesis h)
        {
            h.Score = ComputeFutureScore(h);
            float tmpScore = 0;
            for (int i = 0; i < Model.NFEAT; i++)
                tmpScore += Model.weights[i] * h.feature[i];
			h.Score += tmpScore;
        }
        public float ComputeFutureScore(Hypothesis h)
        {
            int len = h.coverage.Size; // sentDim;
            int gapStart = h.coverage.GetFirstGapPos();
            int gapEnd;
            float futureCost = 0;
            // Sums the future cost of each uncovered gap, leaving out the </s> slot and shifting
            // slots by one to source indices. Example with sentDim 7 and slots 0, 1, 2 and 4
            // covered: the gaps at 3 and 5 add GetFutureCost(2,2) and GetFutureCost(4,4), and the
            // scan stops before </s>.
            while (gapStart < len - 1)
            {
                gapEnd = h.coverage.GetRightGapClosureOf(gapStart);
                futureCost += devSent.source.GetFutureCost(gapStart - 1, gapEnd - 1);
                if ((gapEnd = gapEnd + 1) == len - 1)
                {
                    //the last word is not filled
                    break;
                }
                else gapStart = h.coverage.GetRightBlockClosureOf(gapEnd) + 1;
            }
            return futureCost;
        }
	}




}
