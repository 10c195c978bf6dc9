/*
 * Updates the feature vector of a hypothesis as it is extended by a translation option over a
 * source span. Each subclass writes only its own feature slots, taking h's accumulated value and
 * adding the increment. The base class has three empty overloads (option, span, or both), and each
 * subclass overrides only the one its inputs need, so calling another overload does nothing.
 * LexicalReorderingScore's constructor reads SmtModel.rm and binds static delegates for the
 * reordering class and the table key, so the reordering model must be loaded first.
 */
using System;

namespace PhraZ
{
    public class Score
    {
        /// <summary>
        /// Reordering class indices, added to FEATURE.LRM to pick a slot; the schemes reuse values,
        /// so NM, S and L are all 1.
        /// </summary>
        public static int M = 0, NM = 1; // Monotone, Nonmonotone
        public static int S = 1, D = 2; // Swap, Discontinuous
        public static int DL = 2, DR = 3; // Discontinuous Left, Discontinuous Right
        public static int R = 0, L = 1; // Right, Left

        public virtual void CombineTranslationScore(Hypothesis h, TranslationOption tOpt, params float[] feature) { }
        public virtual void CombineTranslationScore(Hypothesis h, Span s, params float[] feature) { }
        public virtual void CombineTranslationScore(Hypothesis h, Span s, TranslationOption tOpt, params float[] feature) { }
    }

    public class AdditiveScore : Score // MIRA, MERT Tuning
    {
        public override void CombineTranslationScore(Hypothesis h, TranslationOption tOpt, params float[] feature)
        {
            // Each entry is h's running total plus the option's value; slots not named here are
            // left as the array already holds them.
            feature[FEATURE.TM_F2ELEX] = h.feature[FEATURE.TM_F2ELEX] + tOpt.feature[FEATURE.TM_F2ELEX];
            feature[FEATURE.TM_F2EPHR] = h.feature[FEATURE.TM_F2EPHR] + tOpt.feature[FEATURE.TM_F2EPHR];
            feature[FEATURE.TM_E2FLEX] = h.feature[FEATURE.TM_E2FLEX] + tOpt.feature[FEATURE.TM_E2FLEX];
            feature[FEATURE.TM_E2FPHR] = h.feature[FEATURE.TM_E2FPHR] + tOpt.feature[FEATURE.TM_E2FPHR];
            feature[FEATURE.COUNT_WORD] = h.feature[FEATURE.COUNT_WORD] + tOpt.feature[FEATURE.COUNT_WORD];
            feature[FEATURE.COUNT_PHRASE] = h.feature[FEATURE.COUNT_PHRASE] + tOpt.feature[FEATURE.COUNT_PHRASE];
            feature[FEATURE.COUNT_CHAR] = h.feature[FEATURE.COUNT_CHAR] + tOpt.feature[FEATURE.COUNT_CHAR];
        }
    }

    public class DistortionScore: Score
    {
        public override void CombineTranslationScore(Hypothesis h, Span cur, params float[] feature)
        {
            Span src = h.srcCurSpan;
            // Jump size from the word after the previous span to the new start: previous end 3 and
            // new start 4 give 0, new start 7 gives 3, and new start 0 gives 4.
            feature[FEATURE.DISTORTION] = h.feature[FEATURE.DISTORTION] + Math.Abs(src.end + 1 - cur.start);
        }

        public static int ComputeDistortion(int lastEnd, int CurStart)
        {
            return Math.Abs(lastEnd + 1 - CurStart);
        }
    }

    public class LatticeDistortionScore : DistortionScore
    {
        WordLattice wl;
        
        public LatticeDistortionScore(WordLattice wl)
        {
            this.wl = wl;
        }

        public override void CombineTranslationScore(Hypothesis h, Span cur, params float[] feature)
        {
            Span src = h.srcCurSpan;
            // Resolves to the lattice-aware ComputeDistortion declared below, which hides the
            // static one in DistortionScore.
            feature[FEATURE.DISTORTION] = h.feature[FEATURE.DISTORTION] + ComputeDistortion(src.end, cur.start);
        }

        public int ComputeDistortion(int lastEnd, int CurStart)
        {
            // The lower position always goes first: last end 3 with new start 6 asks
            // GetDistance(3, 5); last end 6 with new start 2 asks GetDistance(1, 6).
            return lastEnd < CurStart ? wl.GetDistance(lastEnd, CurStart - 1) : wl.GetDistance(CurStart - 1, lastEnd);
        }
    }


    public class LMScore : Score
    {
        public static int nGram = SmtModel.nGram;

        public override void CombineTranslationScore(Hypothesis h, TranslationOption tOpt, params float[] feature)
        {
            float score = h.feature[FEATURE.LM];
            int[] hwidBound = h.twidBound;      // 1 x (n-1) words
            int[] twid = tOpt.twid;             // n x k words
            // c1 is the history kept (at most n-1 words), and c2 is the number of opening target
            // words whose context reaches into that history.
            int c1 = hwidBound.Length < nGram - 1 ? hwidBound.Length : nGram - 1;  // n-1
            int c2 = twid.Length < nGram - 1 ? twid.Length : nGram - 1;                           // k

            int[] fullwid = new int[c1 + c2];  // c1 + c2 words 
            for (int i = 0; i < fullwid.Length; i++)
            {
                if (i < c1)
                    fullwid[i] = hwidBound[i];
                else
                {
                    fullwid[i] = twid[i - c1];
                    int next = i + 1;
                    // Each new word is scored on a window of up to nGram words ending at it: with
                    // nGram 5 and c1 4, word index 4 uses 0..4 and index 6 uses 2..6.
                    int prev = next - nGram <= 0 ? 0 : next - nGram;
                    score += SmtModel.GetLMProb(prev, next, fullwid);
                }                
            }

            // Later words have their whole context inside the phrase, so their precomputed option
            // scores are added; a 6-word phrase with nGram 5 rescores words 0-3 and takes 4-5 from
            // scoreLM.
            for (int i = c2; i < twid.Length; i++)
                score += tOpt.scoreLM[i];

            feature[FEATURE.LM] = score;
        }
    }

    public class LMCharScore : Score
    {
        public static int nGram = SmtModel.nGram;
        public override void CombineTranslationScore(Hypothesis h, TranslationOption tOpt, params float[] feature)
        {
            float score = h.feature[FEATURE.LM_CHAR];
            int[] hwidBound = h.twidBoundChar;      // 1 x (n-1) words
            int[] twid = tOpt.twidChar;             // n x k words
            int c1 = hwidBound.Length < nGram - 1 ? hwidBound.Length : nGram - 1;  // n-1
            int c2 = twid.Length < nGram - 1 ? twid.Length : nGram - 1;                           // k

            int[] fullwid = new int[c1 + c2];  // c1 + c2 words 
            for (int i = 0; i < fullwid.Length; i++)
            {
                if (i < c1)
                    fullwid[i] = hwidBound[i];
                else
                {
                    fullwid[i] = twid[i - c1];
                    int next = i + 1;
                    int prev = next - nGram <= 0 ? 0 : next - nGram;
                    score += SmtModel.GetCLMProb(prev, next, fullwid);
                }
            }

            for (int i = c2; i < twid.Length; i++)
                score += tOpt.scoreLMChar[i];

            feature[FEATURE.LM_CHAR] = score;
        }
    }

    public abstract class LexicalReorderingScore : Score
    {
        public int offset;
        public int featCnt;
        abstract public int GetReorderingMONO(Hypothesis h, Span s);
        abstract public int GetReorderingMSD(Hypothesis h, Span s);
        abstract public int GetReorderingMSLR(Hypothesis h, Span s);
        abstract public int GetReorderingLR(Hypothesis h, Span s);
        /// <summary>
        /// Static and rebound by every constructor, so the instance built last decides how all
        /// reordering scores are classified.
        /// </summary>
        public static DelegateGetReordering dGetReordering;
        public static DelegateGetKey dGetKey;
        public static LexicalReorderingModel lRM;
        public static int sentDim;

        public LexicalReorderingScore(int sentDim)
        {
            lRM = SmtModel.rm;
            // 0 for BACKWARD or FORWARD, otherwise half of featCnt, e.g. 3 when featCnt is 6.
            offset = lRM.reoConfig.dT == DirectionType.BACKWARD ? 0 : (lRM.reoConfig.dT == DirectionType.FORWARD ? 0 : lRM.featCnt / 2);
            featCnt = lRM.featCnt;
            dGetReordering = lRM.reoConfig.mT == ModelType.MONO ? new DelegateGetReordering(GetReorderingMONO) :
                lRM.reoConfig.mT == ModelType.MSD ? new DelegateGetReordering(GetReorderingMSD) :
                lRM.reoConfig.mT == ModelType.MSLR ? new DelegateGetReordering(GetReorderingMSLR) : new DelegateGetReordering(GetReorderingLR);
            // F-side tables key on the source phrase alone; otherwise the key is source and target
            // joined with the ||| separator.
            dGetKey = lRM.reoConfig.sT == SideType.F ? new DelegateGetKey(GetCKey) : new DelegateGetKey(GetCEKey);
            LexicalReorderingScore.sentDim = sentDim;
        }

        #region get key
        public string GetCEKey(string c, string e)
        {
            return c + " ||| " + e;
        }

        public string GetCKey(string c, string e)
        {
            return c;
        }
        #endregion
    }

    public class PhraseReorderingScore : LexicalReorderingScore
    {
        public PhraseReorderingScore(int sentDim)
            : base(sentDim)
        {
        }

        #region Get Reordering
        public override int GetReorderingMONO(Hypothesis h, Span s)
        {
            Span src = h.srcCurSpan;
            return s.start == src.end + 1 ? M : NM;
        }

        public override int GetReorderingMSD(Hypothesis h, Span s)
        {
            Span src = h.srcCurSpan;

            // With previous span [4,6]: new [7,8] is M, new [2,3] is S, and new [0,1] is D.
            return (s.start == src.end + 1) ? M :
                    ((s.end == src.start - 1) ? S : D);
        }

        public override int GetReorderingMSLR(Hypothesis h, Span s)
        {
            Span src = h.srcCurSpan;

            // Discontinuous moves are split by direction: previous span [4,6] with new [9,9] gives
            // DR, and with new [0,1] gives DL.
            return (s.start == src.end + 1) ? M :
                    ((s.end == src.start - 1) ? S : (s.start > src.start ? DR : DL));
        }

        public override int GetReorderingLR(Hypothesis h, Span s)
        {
            Span src = h.srcCurSpan;

            return s.start < src.start ? L : R;
        }
        #endregion
    }

    public class PhraseBackWardReorderingScore : PhraseReorderingScore
    {
        public PhraseBackWardReorderingScore(int sentDim)
            : base(sentDim)
        {
        }

        #region Combine
        public override void CombineTranslationScore(Hypothesis h, Span s, TranslationOption tOpt, params float[] feature)
        {
            int reoType = dGetReordering(h, s);
            // Adds into the class slot rather than overwriting, and lowercases the target before
            // building the key, so the table must hold lowercased targets to match.
            feature[FEATURE.LRM + reoType] += lRM.GetProb(dGetKey(tOpt.source, tOpt.translation.ToLower()), reoType);
        }
        #endregion


    }
}
