/*
 * Builds a translation model from a table passed in as a string rather than read from a file.
 * Settings come from SmtModel, and lookups are served from the in-memory dictPhrase.
 */
using System;
using System.Collections.Generic;

namespace PhraZ
{
    public class WebServiceTranslationModel : TranslationModel
    {
        public WebServiceTranslationModel(string table, WordDictionary dict)
        {
            eVocFileName = SmtModel.eVocFile;
            eVocFileNameChar = SmtModel.eVocCharFile;
            language = SmtModel.language;
            encoding = SmtModel.encoding;
            isLanguageDependentPP = SmtModel.isLanguageDependentPP;
            dictPhrase = new Dictionary<string, IList<TranslationOption>>();
            dictTgt = dict;
            BundlePostProcessDelegate();
            LoadDictionaryTranslationTable(table);
            FindTranslationOption = FindTranslationOptionFromMemory;
        }

        public void LoadDictionaryTranslationTable(string table)
        {
            #region "Load Segment Dictionary"
            // Splitting on both '\n' and '\r' with empty entries removed handles CRLF line endings
            // and blank lines.
            String[] inputs = table.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string input in inputs)
            {
                // Each line reads "source ||| target@@scores || target@@scores". The regex matches
                // only the bars, so the source keeps any surrounding spaces.
                string[] kvpair = keyValueSep.Split(input);
                IList<TranslationOption> translationOptions = new List<TranslationOption>();
                String source = kvpair[0];
                string[] tgtScoreLists = valueSep.Split(kvpair[1]);
                // A repeated source line makes Dictionary.Add throw.
                dictPhrase.Add(source, translationOptions);
                foreach (string tgtScoreList in tgtScoreLists)
                {
                    string[] fglist = tgtScoreSep.Split(tgtScoreList);
                    // A target without "@@" makes fglist[1] throw IndexOutOfRangeException.
                    AddTranslationOption(translationOptions, source, fglist[0], fglist[1]);
                }
            }
            AddMetaTranslationOption("<s>");
            AddMetaTranslationOption("</s>");
            #endregion
        }
    }
}
