/*
 * Static access point for the phrase tables. SetFeatureNumber subscribes the message handlers. It
 * then either switches the manager off when "TM" is absent from Model.FEATTEMPLS, or creates the
 * TM feature with 4 features. Load builds the single instance tmm, with one TranslationModel per
 * file and the file's index passed as its id. It adds the sentence-boundary options to table 0
 * only. Both lookups query tmm.arrTM, so Load must have run while the manager was on.
 */
using System;
using System.Collections.Generic;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class TranslationModelManager
    {
        TranslationModel[] arrTM;
        
        #region singleton
        static TranslationModelManager tmm;
        #endregion

        #region interfacing with external objects
        public static event ShowMessageHandler ShowRegularMessage;
        public static event ShowMessageHandler ShowFatalErrorMessage;
        #endregion

        #region set nFeat number and whether to be ON or OFF-board
        public static void SetFeatureNumber()
        {
            ShowRegularMessage += new ShowMessageHandler(MessageManager.ShowRegularMessage);
            ShowFatalErrorMessage += new ShowMessageHandler(MessageManager.ShowFatalErrorMessage);

            // FeatureTemplates not present
            if (Array.IndexOf(Model.FEATTEMPLS, "TM") < 0)
            { 
                // Load then returns at once and tmm stays null, so both lookups throw
                // NullReferenceException.
                onHoliday = true; 
                return;
            }
            else TranslationModelFeature.CreateAnInstanceWithNFeat(4);
        }
        #endregion
        #region static and non-static load
        /// <summary>
        /// Loads every phrase table and adds the sentence-boundary options to the first one.
        /// </summary>
        public static void Load()
        {
            if (onHoliday) return;
            
            tmm = new TranslationModelManager();
            tmm.arrTM = new TranslationModel[Model.NUM_TR_MODEL];
            // The event is raised directly, so SetFeatureNumber must already have subscribed a
            // handler.
            ShowRegularMessage(tmm, MessageManager.GetMessage("TMM_CS-1"));
            for (int i = 0; i < Model.NUM_TR_MODEL; i++)
                tmm.arrTM[i] = new TranslationModel(Model.TRANSLATION_MODEL_FILE[i], i);
            // Only table 0 receives the <s> and </s> options, after every table is loaded.
            tmm.arrTM[0].AddMetaTranslationOption("<s>");
            tmm.arrTM[0].AddMetaTranslationOption("</s>");
        }
        #endregion

        #region find all OneWordPhraseTable
        /// <returns>true if any table has a match; tables without a match get null</returns>
        public static bool FindTranslationOptions(string input, ref IList<TranslationOption>[] arrToptList)
        {
            bool found = false;
            // The caller's array is replaced on every call, never filled in. Its length is
            // NUM_TR_MODEL, and found becomes true as soon as any table returns a non-null list.
            arrToptList = new IList<TranslationOption>[Model.NUM_TR_MODEL];

            for (int i = 0; i < Model.NUM_TR_MODEL; i++)
                if ((arrToptList[i] = tmm.arrTM[i].FindTranslationOptions(input)) != null)
                    found = true;

            return found;
        }

        public static bool FindTranslationOptions(int tid, string input, ref IList<TranslationOption> tOptList)
        {
            // tid must be a valid table index. tOptList is assigned even when the lookup returns
            // null.
            if ((tOptList = tmm.arrTM[tid].FindTranslationOptions(input)) != null) return true;
            return false;
        }

        /// <summary>
        /// This flag is shared and static, and nothing shown sets it back to false.
        /// </summary>
        static bool onHoliday = false;
        #endregion

    }
}
