/*
 * Defines the option types for uncovered words and for requested partial translations. Each marks
 * itself with a TID (-2 unknown, -3 partial) and fills its static feature block.
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    //**********************************TranslationOption***************************************//
    //for unknow words
    public class UNKTranslationOption : TranslationOption
    {
        public UNKTranslationOption()
        {
            TID = -2;
        }

        /// <summary>
        /// When Model.ISDROPUNK is set, the target is empty, so the option produces no output
        /// words.
        /// </summary>
        public UNKTranslationOption(string input, float pathCost = 0f)
            : base(input, Model.ISDROPUNK ? "" : input, 0, null)
        {
            PathCost = pathCost;
            TID = -2;
        }

        public override void SetStaticFeatures(float[] fields)
        {
            // Dropped words get no character, word or phrase count.
            if (!Model.ISDROPUNK)
            {
                CharacterCountFeature.StaticallySetFeature(Feature, 0, CharCount);
                WordCountFeature.StaticallySetFeature(Feature, 0, wid[0].Length);
                PhraseCountFeature.StaticallySetFeature(Feature, 0, 1.0f);

            }
            // Adds -50 to each translation-model feature, whether or not the word is dropped.
            TranslationModelFeature.StaticallySetAllFeaturesToOneVal(Feature, -50.0f);
        }
    }

    public class PartialTranslationOption : TranslationOption
    {
        public PartialTranslationOption(string input, string output)
            : base(input, output, 0, null)
        {
            TID = -3;
        }

        public override void SetStaticFeatures(float[] fields)
        {
            CharacterCountFeature.StaticallySetFeature(Feature, 0, CharCount);
            WordCountFeature.StaticallySetFeature(Feature, 0, wid[0].Length);
            PhraseCountFeature.StaticallySetFeature(Feature, 0, 1.0f);
            // Math.Log(1.0) is 0, so the translation-model features are left unchanged and the
            // option gains or loses nothing there.
            TranslationModelFeature.StaticallySetAllFeaturesToOneVal(Feature, (float)Math.Log(1.0));
        }
    }
}
