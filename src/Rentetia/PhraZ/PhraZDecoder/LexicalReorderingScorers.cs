/*
 * Scores how each newly translated span is ordered relative to the previous decoding step, using
 * lexical reordering tables loaded per translation model.
 * LexicalReorderingModelManager.SetFeatureNumber must run first: it parses Model.REOOPTION into a
 * ReorderingConfig, sizes the feature block and creates backward and/or forward scorers, after
 * which Load reads one table per translation model. Each scorer picks an orientation function and
 * a key builder once, in SetStaticParameters, from the shared configuration.
 * CombineTranslationScore then classifies the span and looks up the table probability through
 * GetProb. Phrase scorers compare against the hypothesis's current span, while hierarchical ones
 * use a shift-reduce stack (backward) or the coverage bits around the span (forward).
 */
using System;
using System.Collections.Concurrent;
using System.IO.Compression;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// The unit that orientation is measured over; WORD is handled by the same phrase scorers as
    /// PHRASE (see SetLRMScorer).
    /// </summary>
    public enum ConnectType
    {
        WORD = 0, 
        PHRASE = 1, 
        HIERO = 2
    }

    /// <summary>
    /// Which direction is scored; BIDIRECTIONAL doubles the feature count and makes forward scores
    /// read the upper half of each table row.
    /// </summary>
    public enum DirectionType
    {
        FORWARD = 0, BACKWARD = 1, BIDIRECTIONAL = 2
    }

    public delegate int DelegateGetReorderingTypeHandler(Hypothesis h, Span s);
    public delegate string DelegateGetKeyHandler(string c, string e);

    /// <summary>
    /// Base for the orientation scorers. The constants are column indices into a reordering table
    /// row, so labels from different model types share values: S, NM and L are all 1, and D and DL
    /// are both 2.
    /// </summary>
    public abstract class LexicalReorderingScorer
    {
        public const int M = 0, NM = 1;
        public const int S = 1, D = 2, DL = 2, DR = 3;
        public const int R = 0, L = 1;

        /// <summary>
        /// Assigned by SetStaticParameters and null until it runs, so CombineTranslationScore must
        /// not be called before then.
        /// </summary>
        public DelegateGetReorderingTypeHandler dGetReordering;
        public DelegateGetKeyHandler dGetKey;

        /// <summary>
        /// Static, so every scorer instance shares the one configuration copied from the manager.
        /// </summary>
        public static ReorderingConfig ReoConfig { get; set; }
        /// <summary>
        /// Column shift added by forward scorers: 0 for a single direction, FeatCnt / 2 when
        /// bidirectional. For example, bidirectional MSD has FeatCnt 6 and Offset 3, so forward
        /// columns are 3 to 5.
        /// </summary>
        public int Offset { get; set; }

        public abstract float CombineTranslationScore(int modelID, Hypothesis h, Span s, TranslationOption tOpt, ref int reoID);
        public abstract int GetReorderingMONO(Hypothesis h, Span s);
        public abstract int GetReorderingMSD(Hypothesis h, Span s);
        public abstract int GetReorderingMSLR(Hypothesis h, Span s);
        public abstract int GetReorderingLR(Hypothesis h, Span s);

        /// <summary>
        /// Needs ReoConfig and FeatCnt already set by the manager's GetReorderingConfiguration. The
        /// model type picks the orientation function, with LR as the final fallback branch. Side
        /// type F keys on the source phrase alone; anything else keys on source and target.
        /// </summary>
        public void SetStaticParameters()
        {
            ReoConfig = LexicalReorderingModelManager.ReoConfig;

            dGetReordering = ReoConfig.mT == ModelType.MONO ? GetReorderingMONO : ReoConfig.mT == ModelType.MSD ? GetReorderingMSD : ReoConfig.mT == ModelType.MSLR ? (DelegateGetReorderingTypeHandler)GetReorderingMSLR : GetReorderingLR;
            dGetKey = ReoConfig.sT == SideType.F ? (DelegateGetKeyHandler)GetCKey : GetCEKey;
            Offset = (ReoConfig.dT == DirectionType.BACKWARD) ? 0 : ((ReoConfig.dT == DirectionType.FORWARD) ? 0 : LexicalReorderingModelManager.FeatCnt / 2);
        }

        /// <summary>
        /// Example: source "a b" and target "x" give the key "a b ||| x".
        /// </summary>
        public string GetCEKey(string c, string e)
        {
            return c + " ||| " + e;
        }


        /// <summary>
        /// Source-only key; the target argument is ignored.
        /// </summary>
        public string GetCKey(string c, string e)
        {
            return c;
        }

    }

    /// <summary>
    /// Classifies orientation by comparing the new span with the hypothesis's current span; only
    /// subclasses define CombineTranslationScore, and calling it here throws.
    /// </summary>
    public class PhraseReorderingScorer : LexicalReorderingScorer
    {
        public override float CombineTranslationScore(int modelID, Hypothesis h, Span s, TranslationOption tOpt, ref int reoID)
        {
            throw new Exception("No behaviour defined using PhraseReorderingScorer");
        }

        public override int GetReorderingMONO(Hypothesis h, Span s)
        {
            Span cs = h.curSpan;

            // Example: current span [2,4] and a new span starting at 5 give M (0); any other start
            // gives NM (1).
            if (s.start == cs.end + 1) //s follows h.curHypoSpan monotonically
                return M;
            return NM;
        }

        public override int GetReorderingMSD(Hypothesis h, Span s)
        {
            Span cs = h.curSpan;

            if (s.start == cs.end + 1) //s follows h.curHypoSpan monotonically
                return M;
            else if (s.end == cs.start - 1) //s precedes h.curHypoSpan monotonically
                return S;
            // A span that is adjacent on neither side, e.g. current [2,4] and new [6,7], is
            // discontinuous (DL = 2).
            return DL;
        }

        public override int GetReorderingMSLR(Hypothesis h, Span s)
        {
            Span cs = h.curSpan;

            if (s.start == cs.end + 1) //s follows h.curHypoSpan monotonically
                return M;
            else if (s.end == cs.start - 1) //s precedes h.curHypoSpan monotonically
                return S;
            else if (s.start > cs.start)
                return DR;
            // Non-adjacent spans are split by direction. A start after the current start gives DR
            // (3), e.g. [7,8] after [2,4]; a start at or before it falls through to DL (2).
            return DL;
        }

        public override int GetReorderingLR(Hypothesis h, Span s)
        {
            Span cs = h.curSpan;

            // Only the relative start matters: a span starting before the current one is L (1),
            // even when adjacent; otherwise it is R (0).
            if (s.start < cs.start)
                return L;
            return R;
        }

    }

    /// <summary>
    /// Backward scores key on the option's own source and lowercased translation and read columns
    /// from 0 without Offset.
    /// </summary>
    public class PhraseBackWardReorderingScorer : PhraseReorderingScorer
    {
        public override float CombineTranslationScore(int modelID, Hypothesis h, Span s, TranslationOption tOpt, ref int reoID)
        {
            reoID = dGetReordering(h, s);
            return LexicalReorderingModelManager.GetProb(modelID, dGetKey(tOpt.Source, tOpt.Translation.ToLower()), reoID);
        }
    }

    /// <summary>
    /// Forward scores key on the hypothesis's current source and target phrases rather than on the
    /// new option, and shift the column by Offset.
    /// </summary>
    public class PhraseForWardReorderingScorer : PhraseReorderingScorer
    {
        public override float CombineTranslationScore(int modelID, Hypothesis h, Span s, TranslationOption tOpt, ref int reoID)
        {
            reoID = dGetReordering(h, s);
            return LexicalReorderingModelManager.GetProb(modelID, dGetKey(h.curSrc, h.curTgt), reoID + Offset);
        }
    }

    /// <summary>
    /// Backward orientation comes from the hypothesis's reordering stack; a final hypothesis is
    /// always treated as monotone (M).
    /// </summary>
    public class HieroBackwardReorderingScorer : LexicalReorderingScorer
    {
        public override float CombineTranslationScore(int modelID, Hypothesis h, Span s, TranslationOption tOpt, ref int reoID)
        {
            reoID = dGetReordering(h, s);
            return LexicalReorderingModelManager.GetProb(modelID, dGetKey(tOpt.Source, tOpt.Translation.ToLower()), reoID);
        }

        public override int GetReorderingMONO(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return M;
            // The ShiftReduce result drives all four functions: 1 means M, -1 means S, and in MSLR
            // values above 1 mean DR while the rest mean DL.
            int st = h.reoStack.ShiftReduce(s);

            return st == 1 ? M : NM;
        }

        public override int GetReorderingMSD(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return M;
            int st = h.reoStack.ShiftReduce(s);

            return st == 1 ? M : st == -1 ? S : DL;
        }

        public override int GetReorderingMSLR(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return M;
            int st = h.reoStack.ShiftReduce(s);

            // Example: st = 3 gives DR (3) here, but DL (2) under MSD, which makes no right/left
            // split.
            return st == 1 ? M : st == -1 ? S : st > 1 ? DR : DL;
        }

        public override int GetReorderingLR(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return M;
            int st = h.reoStack.ShiftReduce(s);

            // Any positive result, including 1, counts as R (0); zero or negative counts as L (1).
            return st > 0 ? R : L;
        }
    }

    /// <summary>
    /// Forward orientation is read from the coverage bits next to the new span instead of a stack:
    /// an uncovered word right after the span gives M, and an uncovered word right before it gives
    /// S.
    /// </summary>
    public class HieroForwardReorderingScorer : LexicalReorderingScorer
    {
        public override float CombineTranslationScore(int modelID, Hypothesis h, Span s, TranslationOption tOpt, ref int reoID)
        {
            reoID = dGetReordering(h, s);
            return LexicalReorderingModelManager.GetProb(modelID, dGetKey(h.curSrc, h.curTgt), reoID + Offset);
        }

        public override int GetReorderingMONO(Hypothesis h, Span s)
        {
            // This bound uses source length plus two, so position s.end + 1 is checked only while
            // it is at most h.source.Length; the other functions bound by h.sentDim.
            int len = h.source.Length + 2;
            if (h.isFinal)
                return M;
            else if (s.end + 1 < len - 1 && !h.coverage.GetBit(s.end + 1)) // next not covered
                return M;
            return NM;
        }

        public override int GetReorderingMSD(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return M;
            else if (s.end + 1 < h.sentDim - 1 && !h.coverage.GetBit(s.end + 1)) // next not covered
                return M;
            else if (!h.coverage.GetBit(s.start - 1)) //prev not covered
                return S;
            // Reaching here needs s.start of at least 1, since the previous check reads bit
            // s.start - 1.
            return DL;
        }

        public override int GetReorderingMSLR(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return M;
            else if (s.end + 1 < h.sentDim - 1 && !h.coverage.GetBit(s.end + 1)) // next not covered
                return M;
            else if (!h.coverage.GetBit(s.start - 1)) //prev not covered
                return S;
            // No left/right split is made here: anything that is not M or S is DR (3), so DL is
            // never returned.
            return DR;
        }

        public override int GetReorderingLR(Hypothesis h, Span s)
        {
            if (h.isFinal)
                return M;
            else if (s.end + 1 < h.sentDim - 1 && !h.coverage.GetBit(s.end + 1)) // next not covered
                return M;
            else if (!h.coverage.GetBit(s.start - 1)) //prev not covered
                return S;
            // Results are M (0) or S (1), the same column indices that R and L use.
            return M;
        }
    }

    /// <summary>
    /// Static entry point that configures, loads and queries the reordering tables; lrmm holds one
    /// LexicalReorderingModel per translation model, indexed by translation-model ID.
    /// </summary>
    public class LexicalReorderingModelManager
    {
        /// <summary>
        /// Each stays null when the configured direction excludes it or the feature is off.
        /// </summary>
        public static LexicalReorderingScorer backWardLRMScore;
        public static LexicalReorderingScorer forWardLRMScore;

        static LexicalReorderingModelManager lrmm;
        LexicalReorderingModel[] arrLRM;

        /// <summary>
        /// Set when "LRM" is absent from the feature templates; Load then does nothing.
        /// </summary>
        static bool onHoliday;

        public static int FeatCnt { get; set; }
        public static ReorderingConfig ReoConfig { get; set; }

        public static event ShowMessageHandler ShowRegularMessage;
        public static event ShowMessageHandler ShowFatalErrorMessage;

        /// <summary>
        /// Must run before Load, which uses the message handlers attached here and checks onHoliday
        /// and FeatCnt. CreateAnInstanceWithNFeat must come before SetLRMScorer, which writes into
        /// that feature's static server.
        /// </summary>
        public static void SetFeatureNumber()
        {
            ShowRegularMessage += MessageManager.ShowRegularMessage;
            ShowFatalErrorMessage += MessageManager.ShowFatalErrorMessage;

            if (Array.IndexOf(Model.FEATTEMPLS, "LRM") < 0)
                onHoliday = true;
            else
            {
                GetReorderingConfiguration();
                LexicalReorderingModelFeature.CreateAnInstanceWithNFeat(FeatCnt);
                SetLRMScorer();
            }
        }

        public static void Load()
        {
            // With the feature off, lrmm stays null, so SetProb and GetProb must not be called.
            if (onHoliday || FeatCnt == 0) return;

            ShowRegularMessage(lrmm, MessageManager.GetMessage("LRMM_CS-1"), true);

            lrmm = new LexicalReorderingModelManager();
            lrmm.arrLRM = new LexicalReorderingModel[Model.NUM_TR_MODEL];

            // Each model gets the <unk> row its own options fall back to; model 0's also serves
            // unknown words.
            for (int trID = 0; trID < Model.NUM_TR_MODEL; trID++)
            {
                lrmm.arrLRM[trID] = new LexicalReorderingModel(Model.REORDERING_MODEL_FILE[trID], trID);
                lrmm.arrLRM[trID].AddMetaData();
            }
        }

        /// <summary>
        /// Parses REOOPTION as four '-'-separated prefixes in the order connection, model,
        /// direction, side. For example, "phrase-mslr-backward-fe" gives PHRASE, MSLR, BACKWARD, FE
        /// and FeatCnt 4. With fewer tokens, IndexOutOfRangeException is thrown after the earlier
        /// fields are set, and the remaining fields keep the defaults assigned above.
        /// </summary>
        private static void GetReorderingConfiguration()
        {
            ReorderingConfig cfg;
            cfg = new ReorderingConfig();
            string[] tokens = Model.REOOPTION.Split('-');

            cfg.cT = ConnectType.HIERO;
            cfg.mT = ModelType.MSD;
            cfg.dT = DirectionType.BIDIRECTIONAL;
            cfg.sT = SideType.FE;
            try
            {
                cfg.cT = tokens[0].StartsWith("p", StringComparison.CurrentCultureIgnoreCase) ? ConnectType.PHRASE : tokens[0].StartsWith("w", StringComparison.CurrentCultureIgnoreCase) ? ConnectType.WORD : ConnectType.HIERO;
                // "mono" is tested before "lr" and "mslr"; any other prefix, such as "msd", falls
                // through to MSD.
                cfg.mT = tokens[1].StartsWith("mono", StringComparison.CurrentCultureIgnoreCase) ? ModelType.MONO : tokens[1].StartsWith("lr", StringComparison.CurrentCultureIgnoreCase) ? ModelType.LR : tokens[1].StartsWith("mslr", StringComparison.CurrentCultureIgnoreCase) ? ModelType.MSLR : ModelType.MSD;
                cfg.dT = tokens[2].StartsWith("back", StringComparison.CurrentCultureIgnoreCase) ? DirectionType.BACKWARD : tokens[2].StartsWith("forward", StringComparison.CurrentCultureIgnoreCase) ? DirectionType.FORWARD : DirectionType.BIDIRECTIONAL;
                cfg.sT = tokens[3].StartsWith("fe", StringComparison.CurrentCultureIgnoreCase) ? SideType.FE : SideType.F;
            }
            catch (IndexOutOfRangeException e)
            {
                Console.Error.WriteLine("Warning : {0}\nUsing default parameter: phrase-fe-msd-bidirectional", e.Message);
            }

            // One column per orientation label: 2 for LR and MONO, 3 for MSD, 4 for MSLR.
            // Bidirectional doubles this, e.g. MSD gives 6.
            int negs = cfg.mT == ModelType.LR || cfg.mT == ModelType.MONO ? 2 : cfg.mT == ModelType.MSD ? 3 : 4;

            // "NULL" switches the reordering model off; the configuration keeps its defaults.
            FeatCnt = Model.REOOPTION.Equals("NULL", StringComparison.CurrentCultureIgnoreCase) ? 0 : negs * (cfg.dT == DirectionType.BIDIRECTIONAL ? 2 : 1);
            ReoConfig = cfg;
        }

        /// <summary>
        /// WORD connection takes the phrase branch. When both scorers exist, the backward block
        /// runs last, so the feature's offset ends up as the backward scorer's Offset; the two
        /// values are equal because Offset depends only on direction.
        /// </summary>
        private static void SetLRMScorer()
        {
            if (FeatCnt == 0) return;

            if (ReoConfig.cT == ConnectType.HIERO)
            {
                if (ReoConfig.dT == DirectionType.BACKWARD || ReoConfig.dT == DirectionType.BIDIRECTIONAL)
                    backWardLRMScore = new HieroBackwardReorderingScorer();
                if (ReoConfig.dT == DirectionType.FORWARD || ReoConfig.dT == DirectionType.BIDIRECTIONAL)
                    forWardLRMScore = new HieroForwardReorderingScorer();
            }
            else
            {
                if (ReoConfig.dT == DirectionType.BACKWARD || ReoConfig.dT == DirectionType.BIDIRECTIONAL)
                    backWardLRMScore = new PhraseBackWardReorderingScorer();
                if (ReoConfig.dT == DirectionType.FORWARD || ReoConfig.dT == DirectionType.BIDIRECTIONAL)
                    forWardLRMScore = new PhraseForWardReorderingScorer();
            }

            if (forWardLRMScore != null)
            {
                forWardLRMScore.SetStaticParameters();
                ((LexicalReorderingModelFeature)LexicalReorderingModelFeature.staticServer).offset = forWardLRMScore.Offset;
                ((LexicalReorderingModelFeature)LexicalReorderingModelFeature.staticServer).forWardLRMScore = forWardLRMScore;
            }

            if (backWardLRMScore != null)
            {
                backWardLRMScore.SetStaticParameters();
                ((LexicalReorderingModelFeature)LexicalReorderingModelFeature.staticServer).offset = backWardLRMScore.Offset;
                ((LexicalReorderingModelFeature)LexicalReorderingModelFeature.staticServer).backWardLRMScore = backWardLRMScore;
            }
        }

        /// <summary>
        /// Requires Load to have created lrmm; lrmID indexes the per-model array.
        /// </summary>
        public static void SetProb(int lrmID, string key, float[] score)
        {
            lrmm.arrLRM[lrmID].SetProb(key, score);
        }

        /// <summary>
        /// A negative model ID ignores the key and reads the &lt;unk&gt; entry of model 0 instead.
        /// </summary>
        public static float GetProb(int lrmID, string key, int reoType)
        {
            if (lrmID < 0) //Unknown Word
                return lrmm.arrLRM[0].GetProb("<unk>", reoType);
            return lrmm.arrLRM[lrmID].GetProb(key, reoType);
        }
    }
}
