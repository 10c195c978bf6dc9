/*
 * Lays the configured feature templates end to end in one shared index space and records a default
 * weight and bounds for each slot. The constructor walks Model.FEATTEMPLS in order and maps each
 * short name to a class in this namespace. It calls that class's static
 * CreateAnInstanceWithStartIndex by reflection, passing the running slot total, so each template's
 * width must already be set. It then sizes Model.weights, publishes the total in Model.NFEAT,
 * builds default and bound arrays aligned with the slots and prints each template's index range.
 * All state is static and shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class FeatureManager
    {
        /// <summary>
        /// Running slot total; the constructor adds to it without resetting, so a second
        /// construction starts after the previous total.
        /// </summary>
        public static int nFeat = 0;
        public static ParameterReader pr;
        public static FeatureTemplateBase[] arrFeatTmpl;
        public static IDictionary<string, FeatureTemplateBase> dictFeatTmpl;
        public static IDictionary<string, bool> dictFeatTmplDefined;
        /// <summary>
        /// A short name missing from this map makes the lookup at the top of the constructor's loop
        /// throw KeyNotFoundException.
        /// </summary>
        public static IDictionary<string, string> shortNameMapping = new Dictionary<string, string>(){
            {"TM","TranslationModelFeature"},
            {"LM","LanguageModelFeature"},
            {"LRM","LexicalReorderingModelFeature"},
            {"PNUM","PhraseCountFeature"},
            {"WNUM","WordCountFeature"},
            {"CNUM","CharacterCountFeature"},
            {"DISTORTION","DistortionFeature"},
            {"PATH","PathCostFeature"}
        };
        public static float[] arrDefaultWeight;
        public static float[] arrLowerBoundWeight;
        public static float[] arrUpperBoundWeight;
        public FeatureManager()
        {
            pr = ParameterReader.para;
            string[] featureTypes = Model.FEATTEMPLS;
            arrFeatTmpl = new FeatureTemplateBase[featureTypes.Length];
            dictFeatTmpl = new Dictionary<string, FeatureTemplateBase>();
            Type type;
            System.Reflection.MethodInfo method;
            for (int i = 0; i < featureTypes.Length; ++i)
            {
                // Type.GetType returns null when no such class is found, and the GetMethod call on
                // it then throws.
                type = Type.GetType("Rentetia.PhraZ.PhraZDecoder." + shortNameMapping[featureTypes[i]]);
                method = type.GetMethod("CreateAnInstanceWithStartIndex");
                // The method is static, so the target is null. Example: widths 1, 2 and 1 give
                // starts 0, 1 and 3 and a total of 4.
                arrFeatTmpl[i] = method.Invoke(null, new object[] { nFeat }) as FeatureTemplateBase;
                nFeat += arrFeatTmpl[i].NFeat; //cumulative sum
                // A short name listed twice overwrites its dictionary entry but keeps both array
                // entries.
                dictFeatTmpl[featureTypes[i]] = arrFeatTmpl[i];
            }
            // One weight per slot, starting at zero.
            Model.weights = new float[nFeat];
            Model.NFEAT = nFeat;
            SetDefaultWeight();
            ShowFeatureTemplateIndex();
        }
        /// <summary>
        /// Prints in dictionary enumeration order, one line per distinct short name.
        /// </summary>
        public void ShowFeatureTemplateIndex()
        {
            System.Collections.Generic.IEnumerator<string> enumerator = dictFeatTmpl.Keys.GetEnumerator();
            while (enumerator.MoveNext())
                Console.WriteLine("FT: {0,-20} -> Index: [{1}, {2}]", enumerator.Current,dictFeatTmpl[enumerator.Current].Start,dictFeatTmpl[enumerator.Current].End);
        }
        /// <summary>
        /// Repeats each template's default and bounds NFeat times, so index k of each array
        /// describes weight slot k. For example, a one-slot DISTORTION template at slot 3 puts -1,
        /// -5 and 0 at index 3. Model.weights itself is not written here.
        /// </summary>
        public void SetDefaultWeight()
        {
            List<float> weightDefVal = new List<float>();
            List<float> weightLowerBound = new List<float>();
            List<float> weightUpperBound = new List<float>();
            for (int i = 0; i < arrFeatTmpl.Length; ++i)
            {
                FeatureTemplateBase ft = arrFeatTmpl[i];
                for (int j = 0; j < ft.NFeat; ++j)
                {
                    weightDefVal.Add(ft.weightDefVal);
                    weightLowerBound.Add(ft.weightLowerBound);
                    weightUpperBound.Add(ft.weightUpperBound);
                }
            }
            arrDefaultWeight = weightDefVal.ToArray();
            arrLowerBoundWeight = weightLowerBound.ToArray();
            arrUpperBoundWeight = weightUpperBound.ToArray();
        }
    }
}
