/*
 * Stores, in static fields, where each scoring feature sits in the decoder's feature vector; -1
 * marks a feature left out of the current layout. The static constructor lays out the default
 * order 0 to 12 and then removes slots depending on SmtModel.language. Every removal shifts each
 * later index down by one, so the remaining features stay packed from 0 to COUNT - 1.
 * SetFeatureIndex overwrites the whole layout from a list of numbers, and AdjustFeatureIndex
 * supplies such a list for each SmtModel.settings name.
 */
using System;

namespace PhraZ
{
    internal static class FEATURE
    {
        /// <summary>
        /// Each field below is an index into a feature array such as TranslationOption.feature, or
        /// -1 when that feature is not in the layout.
        /// </summary>
        public static int TM_F2EPHR;
        public static int TM_F2ELEX;
        public static int TM_E2FPHR;
        public static int TM_E2FLEX;
        public static int COUNT_PHRASE;
        public static int COUNT_WORD;
        public static int COUNT_CHAR;
        public static int DISTORTION;
        public static int LM;
        public static int LM_CHAR;
        public static int LATTICE_PATH_COST;
        public static int UNK_CHAR_LEN;

        /// <summary>
        /// Length of the base feature vector; TranslationOption sizes its feature array with it.
        /// </summary>
        public static int COUNT;
        /// <summary>
        /// First index of the reordering features. It equals COUNT in every layout here, so the
        /// reorderers' feature[FEATURE.LRM + ...] slots come right after the base features.
        /// </summary>
        public static int LRM;

        /// <summary>
        /// Expects at least 14 integers in the field order below. Runs of spaces are ignored, fewer
        /// than 14 values throws IndexOutOfRangeException, and a non-number throws FormatException
        /// from int.Parse.
        /// </summary>
        public static void SetFeatureIndex(string strFeatInd)
        {
            string[] sword = strFeatInd.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int[] featInd = 
                Array.ConvertAll<string, int>(
                sword,
                d => int.Parse(d));
            TM_F2EPHR = featInd[0];
            TM_F2ELEX = featInd[1];
            TM_E2FPHR = featInd[2];
            TM_E2FLEX = featInd[3];
            COUNT_PHRASE = featInd[4];
            COUNT_WORD = featInd[5];
            COUNT_CHAR = featInd[6];
            DISTORTION = featInd[7];
            LM = featInd[8];
            LM_CHAR = featInd[9];
            LATTICE_PATH_COST = featInd[10];
            UNK_CHAR_LEN = featInd[11];
            COUNT = featInd[12];
            LRM = featInd[13];
        }

        /// <summary>
        /// Each preset matches what the static constructor derives from flags; for example
        /// "CE-SENT" gives -1 for LM_CHAR, LATTICE_PATH_COST and UNK_CHAR_LEN, and 9 for COUNT and
        /// LRM. A settings value not listed leaves the indices unchanged.
        /// </summary>
        private static void AdjustFeatureIndex()
        {
            if (SmtModel.settings == "CE-SENT")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5  6  7  8  -1  -1 -1 9  9");
            }
            else if (SmtModel.settings == "CE-LATTICE")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5  6  7  8  -1  -1 -1 9  9");
            }
            else if (SmtModel.settings == "CE-LATTICE-PC")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  8  -1 9 -1  10 10");
            }
            else if (SmtModel.settings == "CE-LATTICE-UCL")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  8  -1 -1 9  10 10");
            }
            else if (SmtModel.settings == "CE-LATTICE-PC-UCL")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  8  -1 9  10 11 11");
            }
            else if (SmtModel.settings == "EC-SENT-WC-WLM")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  8  -1 -1 -1 9  9");
            }
            else if (SmtModel.settings == "EC-SENT-CC-WLM")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  8  -1 -1 -1 9  9");
            }
            else if (SmtModel.settings == "EC-SENT-WCC-WLM")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  8  -1 -1 -1 9  9");
            }
            else if (SmtModel.settings == "EC-SENT-WC-CLM")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  -1 8  -1 -1 9 9");
            }
            else if (SmtModel.settings == "EC-SENT-CC-CLM")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  -1 8  -1 -1 9 9");
            }
            else if (SmtModel.settings == "EC-SENT-WCC-CLM")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  -1 8  -1 -1 9 9");
            }
            else if (SmtModel.settings == "EC-SENT-WC-WCLM")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  8  9  -1 -1 10 10");
            }
            else if (SmtModel.settings == "EC-SENT-CC-WCLM")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  8  9  -1 -1 10 10");
            }
            else if (SmtModel.settings == "EC-SENT-WCC-WCLM")
            {
                FEATURE.SetFeatureIndex("0 1 2 3 4  5 6  7  8  9  -1 -1 10 10");
            }
        }

        /// <summary>
        /// Trace for sentence input: after the first block LATTICE_PATH_COST is 9, UNK_CHAR_LEN 10
        /// and COUNT 11, and the SENT branch then clears both and COUNT ends at 9. Lattice input
        /// with path cost but no unknown-character length ends with LATTICE_PATH_COST 9 and COUNT
        /// 10.
        /// </summary>
        private static void AdjustCEFeature()
        {
            // Dropping the character LM slot (9) moves every later index down by one.
            LM_CHAR = -1;
            LATTICE_PATH_COST--;
            UNK_CHAR_LEN--;
            COUNT--;
            LRM--;
            if (SmtModel.inputType == InputType.LATTICE && SmtModel.isUsePathCost)
            // 1. CE-LATTICE-PC
            // 4. CE-LATTICE-PC-UCL
            {
                if (!SmtModel.isUseUNKCharLen)
                {
                    UNK_CHAR_LEN = -1;
                    COUNT--;
                    LRM--;
                }
            }
            else if (SmtModel.inputType == InputType.LATTICE)
            // 2. CE-LATTICE-UCL
            {
                // Without path cost, the unknown-character slot moves down once more, into the
                // freed position 9.
                LATTICE_PATH_COST = -1;
                UNK_CHAR_LEN--;
                COUNT--;
                LRM--;
                if (!SmtModel.isUseUNKCharLen)
                {
                    UNK_CHAR_LEN = -1;
                    COUNT--;
                    LRM--;
                }
            }
            else if (SmtModel.inputType == InputType.SENT)
            // 3. CE-SENT
            {
                // Two slots are removed, so COUNT and LRM drop by two together.
                LATTICE_PATH_COST = -1;
                UNK_CHAR_LEN = -1;
                COUNT -= 2;
                LRM -= 2;
            }
        }

        private static void AdjustECFeature()
        {
            // EC never uses the lattice features, so COUNT goes from 12 to 10 here.
            LATTICE_PATH_COST = -1;
            UNK_CHAR_LEN = -1;
            COUNT -= 2;
            LRM -= 2;
            // With both language models the layout stays 0..9 with COUNT 10.
            if (SmtModel.isUseLM && SmtModel.isUseCharLM)
            // 5. EC-SENT-WC-WCLM
            // 6. EC-SENT-CC-WCLM
            // 7. EC-SENT-WCC-WCLM
            // do nothing
            {
            }
            else if (SmtModel.isUseLM)
            // 8. EC-SENT-WC-WLM
            // 9. EC-SENT-CC-WLM
            // 10. EC-SENT-WCC-WLM
            {
                LM_CHAR = -1;
                COUNT -= 1;
                LRM -= 1;
            }
            else
            // 11. EC-SENT-WC-CLM
            // 12. EC-SENT-CC-CLM
            // 13. EC-SENT-WCC-CLM
            {
                // The character LM takes the slot the word LM vacated: LM_CHAR goes from 9 to 8
                // and COUNT ends at 9.
                LM = -1;
                LM_CHAR -= 1;
                COUNT -= 1;
                LRM -= 1;
            }
        }

        #region "C & E"
        /// <summary>
        /// A static constructor runs once, before the first use of any FEATURE member.
        /// SmtModel.language and the flags the Adjust methods read must therefore be set by then;
        /// later changes to them are not picked up.
        /// </summary>
        static FEATURE()
        {
            TM_F2EPHR = 0;
            TM_F2ELEX = 1;
            TM_E2FPHR = 2;
            TM_E2FLEX = 3;
            COUNT_PHRASE = 4;
            COUNT_WORD = 5;
            COUNT_CHAR = 6;
            DISTORTION = 7;
            LM = 8;
            LM_CHAR = 9;
            LATTICE_PATH_COST = 10;
            UNK_CHAR_LEN = 11;
            COUNT = 12;
            // LRM starts equal to COUNT, and every adjustment decrements both by the same amount.
            LRM = 12;
            if (SmtModel.language == "CE")
                FEATURE.AdjustCEFeature();
            else if (SmtModel.language == "EC")
                FEATURE.AdjustECFeature();
        }
        #endregion
    }
}
