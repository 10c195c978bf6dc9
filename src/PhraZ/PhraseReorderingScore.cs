/*
 * Reordering scorers that add lexical reordering scores to a hypothesis's feature vector. Each
 * CombineTranslationScore gets a type index from dGetReordering, looks the score up with
 * lRM.GetProb and adds it at FEATURE.LRM plus that index. The forward scorers also add offset to
 * both the slot and the table column. HieroBackwardReorderingScore gets the type from
 * h.reoStack.ShiftReduce on the new span, while HieroForwardReorderingScore reads the source
 * coverage bits next to the span.
 */
using System;

namespace PhraZ
{
    public class PhraseForWardReorderingScore : PhraseReorderingScore
    {
        public PhraseForWardReorderingScore(int sentDim)
            : base(sentDim)
        {
        }

        public override void CombineTranslationScore(Hypothesis h, Span s, TranslationOption tOpt, params float[] feature)
        {
            int reoType = dGetReordering(h, s);
            // offset shifts the slot and the table column together, so forward scores use the
            // columns after those of the backward types.
            feature[FEATURE.LRM + offset + reoType] += lRM.GetProb(dGetKey(h.curSrc, h.curTgt), reoType + offset);
        }
    }

    public class HieroBackwardReorderingScore : LexicalReorderingScore
    {
        public HieroBackwardReorderingScore(int sentDim)
            : base(sentDim)
        {
        }

        public override void CombineTranslationScore(Hypothesis h, Span s, TranslationOption tOpt, params float[] feature)
        {

            int reoType = dGetReordering(h, s);
            // The key is the option's own source and its lowercased translation; the source keeps
            // its case.
            feature[FEATURE.LRM + reoType] += lRM.GetProb(dGetKey(tOpt.source, tOpt.translation.ToLower()), reoType);
        }

        public override int GetReorderingMONO(Hypothesis h, Span s)
        {
            // A final hypothesis always counts as monotone.
            if (h.isFinal)
                return Score.M;
            int rType = h.reoStack.ShiftReduce(s);
            if (rType == 1)
                return Score.M;
            else
                return Score.NM;
        }

        public override int GetReorderingMSD(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return Score.M;
            int rType = h.reoStack.ShiftReduce(s);
            // A ShiftReduce result of 1 means monotone and -1 means swap; any other value is
            // discontinuous.
            if (rType == 1)
                return Score.M;
            else if (rType == -1)
                return Score.S;
            else
                return Score.D;
        }

        public override int GetReorderingMSLR(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return Score.M;
            // Discontinuous results are split by sign: above 1 gives DR, and 0 or below -1 gives
            // DL.
            int rType = h.reoStack.ShiftReduce(s);
            if (rType == 1)
                return Score.M;
            else if (rType == -1)
                return Score.S;
            else if (rType > 1)
                return Score.DR;
            else
                return Score.DL;
        }

        public override int GetReorderingLR(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return Score.M;
            int rType = h.reoStack.ShiftReduce(s);
            // Any positive result counts as right, including 1; zero and negative results count as
            // left.
            if (rType > 0)
                return Score.R;
            else
                return Score.L;
        }
    }

    public class HieroForwardReorderingScore : LexicalReorderingScore
    {
        public HieroForwardReorderingScore(int sentDim)
            : base(sentDim)
        {
        }

        public override void CombineTranslationScore(Hypothesis h, Span s, TranslationOption tOpt, params float[] feature)
        {
            int reoType = dGetReordering(h, s);
            feature[FEATURE.LRM + offset + reoType] += lRM.GetProb(dGetKey(h.curSrc, h.curTgt), reoType + offset);
        }

        public override int GetReorderingMONO(Hypothesis h, Span s)
        {
            // Monotone for a final hypothesis, or when the position just after the span is
            // uncovered and is not index sentDim - 1. With sentDim 6, a span ending at 3 is
            // monotone if bit 4 is clear, while one ending at 4 falls through to discontinuous.
            if (h.isFinal)
                return Score.M;
            else if (s.end + 1 != sentDim - 1 && !h.srcCoverage.GetBit(s.end + 1))
                return Score.M;
            else
                return Score.D;
        }

        public override int GetReorderingMSD(Hypothesis h, Span s)
        {
            // Uses the same monotone test as MONO. Failing that, an uncovered position just before
            // the span gives swap, and otherwise the result is discontinuous.
            if (h.isFinal)
                return Score.M;
            else if (s.end + 1 != sentDim - 1 && !h.srcCoverage.GetBit(s.end + 1))
                return Score.M;
            else if (!h.srcCoverage.GetBit(s.start - 1))
                return Score.S;
            else
                return Score.D;
        }

        public override int GetReorderingMSLR(Hypothesis h, Span s)
        {
            // As in MSD, except the remaining case is always DR, so DL never comes from this
            // method.
            if (h.isFinal)
                return Score.M;
            else if (s.end + 1 != sentDim - 1 && !h.srcCoverage.GetBit(s.end + 1))
                return Score.M;
            else if (!h.srcCoverage.GetBit(s.start - 1))
                return Score.S;
            else
                return Score.DR;
        }

        public override int GetReorderingLR(Hypothesis h, Span s)
        {
            // Right for a final hypothesis, an uncovered next position, or both neighbours
            // covered. Left only when the next position is covered or last and the previous one is
            // uncovered.
            if (h.isFinal)
                return Score.R;
            else if (s.end + 1 != sentDim - 1 && !h.srcCoverage.GetBit(s.end + 1))
                return Score.R;
            else if (!h.srcCoverage.GetBit(s.start - 1))
                return Score.L;
            else
                return Score.R;
        }
    }

}
