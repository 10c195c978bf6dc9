/*
 * Static access point for the language models. SetFeatureNumber must run first: it subscribes the
 * message handlers. It then either switches the manager off when "LM" is missing from
 * Model.FEATTEMPLS, or creates the LM feature. Load then builds the single instance lmm, with one
 * LanguageModel per configured file, each paired with its segmenter name or the default. GetLM and
 * GetProb index lmm.arrLM, so they need Load to have run while the manager was on.
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{    
    public class LanguageModelManager
    {
        #region interfacing with external objects
        public static event ShowMessageHandler ShowRegularMessage;
        public static event ShowMessageHandler ShowFatalErrorMessage;
        #endregion

        #region set nFeat number
        public static void SetFeatureNumber()
        {
            // Each call adds handlers again, so calling this twice would deliver every message
            // twice.
            ShowRegularMessage += new ShowMessageHandler(MessageManager.ShowRegularMessage);
            ShowFatalErrorMessage += new ShowMessageHandler(MessageManager.ShowFatalErrorMessage);
            LanguageModel.ShowFatalErrorMessage += new ShowMessageHandler(MessageManager.ShowFatalErrorMessage);

            // FeatureTemplates not present
            if (Array.IndexOf(Model.FEATTEMPLS, "LM") < 0)
            { 
                // While off, Load returns at once and lmm stays null, so GetLM and GetProb throw
                // NullReferenceException.
                onHoliday = true;
                return;
            }
            else LanguageModelFeature.CreateAnInstanceWithNFeat(Model.NUM_LANGUAGE_MODEL);
        }
        #endregion

        #region static and non-static load
        public LanguageModel[] arrLM;
        public static void Load()
        {
            if (onHoliday) return;
            
            lmm = new LanguageModelManager();

            lmm.arrLM = new LanguageModel[Model.NUM_LANGUAGE_MODEL];
            // This runs before any model is built. It raises the events directly, so it relies on
            // the handlers that SetFeatureNumber subscribed.
            lmm.ValidateSegmenters();   // shows LMM_CS-2
            for (int i = 0; i < Model.NUM_LANGUAGE_MODEL; i++)
            {
                // With a single segmenter name, only model 0 gets it and the rest get the default.
                // For example, 3 files and 1 name give named, default, default.
                if (i < Model.NUM_LANGUAGE_MODEL_SEGMENTER)
                    lmm.arrLM[i] = new LanguageModel(Model.LANGUAGE_MODEL_FILE[i], Model.LANGUAGE_MODEL_SEGMENTER[i]);
                else //default segmenter
                    lmm.arrLM[i] = new LanguageModel(Model.LANGUAGE_MODEL_FILE[i]);
            }
        }
        #endregion

        #region get LM (usually after MOD_SEGMENTER)
        public static LanguageModel GetLM(int id)
        {
            return lmm.arrLM[id];
        }
        #endregion

        #region split a full segment s^K_1 into s_k...s_K for all languageModel
        public static float GetProb(int lmID, int start, int end, int[] wids) 
        {
            return lmm.arrLM[lmID].GetProb(start, end, wids);
        }
        #endregion

        #region ModSegmenter Delegates
        public void ValidateSegmenters()
        {
            // Segmenter names must number either one or exactly as many as the models. Otherwise a
            // fatal message is shown, and execution goes on once the handler returns.
            if (Model.NUM_LANGUAGE_MODEL_SEGMENTER != Model.NUM_LANGUAGE_MODEL && Model.NUM_LANGUAGE_MODEL_SEGMENTER != 1)
            {
                ShowFatalErrorMessage(this, MessageManager.GetMessage("LMM_CS-1"));
            }

            ShowRegularMessage(this, MessageManager.GetMessage("LMM_CS-2"));
            // The match ignores case. If several names start with "char", the last of them sets
            // WHICH_LM_IS_CHARSEG.
            for (int i = 0; i < Model.NUM_LANGUAGE_MODEL_SEGMENTER; i++)
            {
                if (Model.LANGUAGE_MODEL_SEGMENTER[i].StartsWith("char", StringComparison.CurrentCultureIgnoreCase))
                    Model.WHICH_LM_IS_CHARSEG = i;
            }
        }
        #endregion

        public static LanguageModelManager lmm;

        static bool onHoliday = false;
    }
}
