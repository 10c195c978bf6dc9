/*
 * Builds the phrase table for a run stage, mapping each source phrase to a list of translation
 * options. Each option holds normalized target text, target word and character id sequences, and
 * log-probability and count features. If a StringDB opens at the chosen file, entries are looked
 * up in it per call; otherwise the whole text table is loaded into a dictionary, and Load binds
 * FindTranslationOption to the matching lookup. The sentence markers always live in the in-memory
 * dictionary, and the DB lookup falls back to it for keys it lacks. Target text passes through a
 * language-specific postprocessor held in a static field shared by all instances.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;

namespace PhraZ
{
    public class TranslationModel
    {
        /// <summary>
        /// Separator used in the text table, " ||| " including its spaces.
        /// </summary>
        protected static readonly string[] sep      = new string[] { " ||| " };
        /// <summary>
        /// Matches the bare "|||" that joins entries inside a DB value.
        /// </summary>
        protected static readonly Regex keyValueSep = new Regex(@"\|\|\|");
        protected static readonly Regex valueSep    = new Regex(@"\|\|");
        /// <summary>
        /// Splits one DB entry into its target and score string.
        /// </summary>
        protected static readonly Regex tgtScoreSep = new Regex(@"@@");
        public           string  language;
        public           bool    isLanguageDependentPP;
        public           Stage   curStage;
        public           Encoding encoding;
        public           WordDictionary dictTgt, dictTgtChar;

        protected bool isReadFromDB = false;
        /// <summary>
        /// Maps each source phrase to its options; in DB mode it holds only the sentence markers.
        /// </summary>
        protected IDictionary<string, IList<TranslationOption>> dictPhrase;
        private StringDB dbTable;

        /// <summary>
        /// Static, so the postprocessor from the latest BundlePostProcessDelegate call applies to
        /// every instance.
        /// </summary>
        public static ITranslationOptionPostprocess tOptPP;

        protected          string fn            = null;       // cached filename
        protected          string eVocFileName;
        protected          string eVocFileNameChar;

        public delegate IList<TranslationOption> FindTranslationOptionDelegate(string C);
        /// <summary>
        /// Bound by Load to the DB or memory lookup; null until Load has run.
        /// </summary>
        public FindTranslationOptionDelegate FindTranslationOption;

        public TranslationModel()
        {
        }

        public TranslationModel(Stage stage)
        {
            if (curStage == stage) return;
            curStage = stage;

            // Training uses the dev table, Testing the test table, and any other stage the decode
            // table.
            var file = stage == Stage.Training ? 
                       SmtModel.devTranslationModel:
                       stage == Stage.Testing?
                       SmtModel.testTranslationModel:
                       SmtModel.decodeTranslationModel;
            if (file == fn) return;                
            fn = file;

            // cache file setting
            language              = SmtModel.language;
            encoding              = SmtModel.encoding;
            isLanguageDependentPP = SmtModel.isLanguageDependentPP;

            dictPhrase = new Dictionary<string, IList<TranslationOption>>();
            if (dictTgt     == null) dictTgt     = new WordDictionary(SmtModel.eVocFile,     encoding);
            // Character dictionary only for JC and EC, compared here without regard to case.
            if (language.Equals("JC", StringComparison.CurrentCultureIgnoreCase) || 
                language.Equals("EC", StringComparison.CurrentCultureIgnoreCase))
            if (dictTgtChar == null) dictTgtChar = new WordDictionary(SmtModel.eVocCharFile, encoding);

            // The postprocessor must be set before Load, because every option added while loading
            // passes through it.
            BundlePostProcessDelegate();
            Load();
        }

        public void BundlePostProcessDelegate()
        {
            // These comparisons are case-sensitive, unlike the dictionary check in the
            // constructor; an unlisted language gets no postprocessing.
            if (!isLanguageDependentPP)                     tOptPP  = new NonePostprocess();
            else if (language == "JC")                      tOptPP  = new JtoCPostprocess();
            else if (language == "CE")                      tOptPP  = new CtoEPostprocess();
            else if (language == "EC")                      tOptPP  = new EtoCPostprocess();
            else                                            tOptPP  = new NonePostprocess();
        }

        public void Load()
        {
            // Any exception during DB setup falls back to reading fn as a text table.
            try
            {
                dbTable = new StringDB(fn);
                dbTable.CacheSize = 1024;
                isReadFromDB = true;
                // The sentence markers are not in the database: they are kept in memory.
                AddMetaTranslationOption("<s>");
                AddMetaTranslationOption("</s>");

                Console.WriteLine("Loading DB translation file {0}", fn);
            }
            catch (Exception) {
                LoadMemoryTranslationTable();
            }
            finally
            {
                // finally runs even if the text load throws, so the delegate follows whichever
                // mode isReadFromDB ended in.
                FindTranslationOption = isReadFromDB ? 
                                        new FindTranslationOptionDelegate(FindTranslationOptionFromDB) : 
                                        new FindTranslationOptionDelegate(FindTranslationOptionFromMemory);
            } 
        }
        
        public void LoadMemoryTranslationTable()
        {
            isReadFromDB = false;

            var start  = DateTime.Now;
            Console.Write("Loading memory translation table {0}", fn);
            string line = null, prev = null;
            IList<TranslationOption> list = null;

            // Each line must be "source ||| target ||| scores"; a line with fewer fields throws at
            // fields[1] or fields[2].
            using (var reader = new StreamReader(new FileStream(fn, FileMode.Open), encoding))
            while ((line = reader.ReadLine()) != null)
            {
                string[] fields = line.Split(sep, StringSplitOptions.None);
                string c = fields[0];  // foreign
                string e = fields[1];  // english
                string f = fields[2];  // count and logprobs
            
                // Consecutive lines with the same source are grouped; a source that comes back
                // after another joins its earlier list.
                if (prev != c && !dictPhrase.TryGetValue(c, out list))  // different word
                {
                    list = new List<TranslationOption>();
                    dictPhrase.Add(c, list);
                }

                AddTranslationOption(list, c, e, f);
                prev = c;
            }

            // Markers are added after the table; Dictionary.Add throws if the table already had
            // "<s>" or "</s>" as a source.
            AddMetaTranslationOption("<s>");
            AddMetaTranslationOption("</s>");

            var ended = DateTime.Now;
            Console.WriteLine(" [{0} ms]", (ended-start).TotalMilliseconds);
        }

        public IList<TranslationOption> FindTranslationOptionFromMemory(string C)
        {
              IList<TranslationOption> list = null;
              // Returns null for an unknown source, not an empty list.
              dictPhrase.TryGetValue(C, out list);
              return list;                   
        }

        public IList<TranslationOption> FindTranslationOptionFromDB(string C)
        {
            if (dbTable == null) throw new Exception("   Translation Table DB has not initialized yet!");

            string         docFromDB  = null;
            string[]       dbTriplets = null;
            IList<TranslationOption> list = null;
            string[]       fields;

            // The lock serializes reads through the single DB handle across threads using this
            // instance.
            lock (this) docFromDB = dbTable.GetValue(C);

            // Keys absent from the DB, such as the sentence markers, are looked up in the
            // in-memory dictionary.
            if (docFromDB == null || docFromDB.Length == 0) return FindTranslationOptionFromMemory(C);
            // A value has the form "tgt@@scores|||tgt@@scores"; every call builds a new list and
            // nothing is cached.
            dbTriplets = keyValueSep.Split(docFromDB);

            list  = new List<TranslationOption>();
            foreach (var triplet in dbTriplets)
            {
                // each entry is target@@score
                fields    = tgtScoreSep.Split(triplet);
                AddTranslationOption(list, C, fields[0], fields[1]);
            }
            return list;               
        }

        public void AddMetaTranslationOption(string C)
        {
            IList<TranslationOption> list = new List<TranslationOption>();
            var opt = new TranslationOption();
             
            // The marker maps to itself without normalization, and all three count features are
            // zero, so markers add nothing to those counts.
            SetTranslationOption(opt, C, C, true);
            opt.feature[FEATURE.COUNT_PHRASE] = 0;
            opt.feature[FEATURE.COUNT_WORD]   = 0;
            opt.feature[FEATURE.COUNT_CHAR]   = 0;
            list.Add(opt);
            // Throws if C is already a key.
            dictPhrase.Add(C, list);
        }

        public void AddTranslationOption(IList<TranslationOption> listOpt, string C, string E, string F)
        {
            var opt = new TranslationOption();
             
            // Target text is postprocessed before normalization and id lookup.
            string translation = tOptPP.Postprocess(E);
            SetTranslationOption(opt, C, translation);
            SetFeatures(F, opt);
            listOpt.Add(opt);
        }

        public TranslationOption AddUNKTranslationOption(string uc, int spanWidth = 1)
        {
            var opt         = new TranslationOption();
            string translation = tOptPP.Postprocess(uc);

            SetTranslationOption(opt, uc, translation);
            opt.feature[FEATURE.COUNT_PHRASE] = 1;
            opt.feature[FEATURE.COUNT_WORD]   = opt.twid.Length;
            opt.feature[FEATURE.COUNT_CHAR]   = opt.twidChar.Length;
            // All four translation-model features get -50 per unit of spanWidth, e.g. spanWidth 3
            // gives -150.
            opt.feature[FEATURE.TM_E2FLEX]    = 
            opt.feature[FEATURE.TM_F2ELEX]    = 
            opt.feature[FEATURE.TM_E2FPHR]    = 
            opt.feature[FEATURE.TM_F2EPHR]    = -50* spanWidth;

            // The word count above is taken before twid is swapped for the character ids.
            if (SmtModel.isUseCharLM && !SmtModel.isUseLM) // use only char LM
                opt.twid = opt.twidChar;

            return opt;
        }

        public void SetTranslationOption(TranslationOption tOpt, string source, string trans, bool isMetaData = false)
        {
            tOpt.source       = source;                     // no effect
            tOpt.translation  = isMetaData ? trans : Normalization.NormalizeEnglish(trans);
            // Ids come from the lowercased normalized text; an empty target maps to the <unk> id.
            tOpt.twid         = trans == "" ? dictTgt.GetSID("<unk>") : dictTgt.GetSID(tOpt.translation.ToLower());

            // This check is case-sensitive; for other languages the character fields simply alias
            // the word fields.
            if (language=="JC" || language=="EC")
            {
                tOpt.translationChar = isMetaData ? trans : Normalization.NormalizeChinese(trans);
                tOpt.twidChar        = trans == "" ? dictTgtChar.GetSID("<unk>") : dictTgtChar.GetSID(tOpt.translationChar.ToLower());
            }
            else
            {
                tOpt.translationChar = tOpt.translation;
                tOpt.twidChar        = tOpt.twid;
            }                
        }

        /// <param name="F">score string: phrase and lexical probabilities in both directions</param>
        /// 
        public void SetFeatures(string F, TranslationOption t)
        {
            // F holds at least four space-separated probabilities; any further fields are ignored.
            string[] stat   = F.Split(new char[]{' '});
            
            // Stored as natural logs: 0.5 becomes about -0.693, and a zero probability gives
            // negative infinity.
            t.feature[FEATURE.TM_F2EPHR]  = (float)Math.Log(float.Parse(stat[0], CultureInfo.InvariantCulture));
            t.feature[FEATURE.TM_F2ELEX]  = (float)Math.Log(float.Parse(stat[1], CultureInfo.InvariantCulture));
            
            t.feature[FEATURE.TM_E2FPHR]  = (float)Math.Log(float.Parse(stat[2], CultureInfo.InvariantCulture));
            t.feature[FEATURE.TM_E2FLEX]  = (float)Math.Log(float.Parse(stat[3], CultureInfo.InvariantCulture));            

            // Generation step basics
            t.feature[FEATURE.COUNT_PHRASE] = 1.0f;
            // Word and character counts come from the id sequences set by SetTranslationOption,
            // which must run first.
            t.feature[FEATURE.COUNT_WORD]   = t.twid.Length;
            t.feature[FEATURE.COUNT_CHAR]   = t.twidChar.Length;        
        }
   }
}
