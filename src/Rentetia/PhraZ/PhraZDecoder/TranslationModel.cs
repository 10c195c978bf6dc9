/*
 * Looks up translation options by source phrase. The options come either from a phrase table read
 * into memory or, in binary-rule mode, from the RUBIN reader chosen by ID, whose records are
 * parsed on each miss. Every option is built with this table's ID, and binary lookups also
 * register reordering probabilities.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Rentetia.PhraZ.RUBIN;

namespace Rentetia.PhraZ.PhraZDecoder
{
	/// <summary>
	/// Translation Model Class Implementation
	/// </summary>
	public class TranslationModel
	{
		/// <summary>
		/// Binary records separate options with '||' and separate the target from its scores with
		/// '@@'.
		/// </summary>
		protected Regex valueSep = new Regex(@"\|\|");
		protected Regex tgtScoreSep = new Regex(@"@@");
		protected static String[] barSep = new String[] { " ||| " };
		protected static Char[] charSep = new Char[] { ' ' };
		protected IDictionary<String, IList<TranslationOption>> tOptDict;
		protected int ID = 0;
		protected RUBINReader rbReader;

		/// <summary>
		/// Reordering probabilities are keyed by 'source ||| target' when the side type is FE, and
		/// by the source alone otherwise.
		/// </summary>
		private bool isCEKey = LexicalReorderingModelManager.ReoConfig.sT == SideType.FE;

		public TranslationModel(String fn, int ID = 0)
		{
			this.ID = ID;
			tOptDict = new Dictionary<String, IList<TranslationOption>>();
			if (Model.USE_BIN_RULE)
				LoadFromDB();
			else
				LoadFromASCIIFile(fn);
		}

		public void LoadFromDB()
		{
			rbReader = Model.BIN_RULE_READER[ID];
		}

		public void LoadFromASCIIFile(String fn)
		{
			/* normal rule table loading */
			String line = null;
			String prev_input = null;
			IList<TranslationOption> tOptList = null;

			String[] temp;
			using (StreamReader sr = new StreamReader(new FileStream(fn, FileMode.Open), Model.ENCODING))
			while ((line = sr.ReadLine()) != null)
			{
				// Each line needs at least three ' ||| ' fields: source, target and
				// space-separated scores. Any further fields are ignored.
				temp = line.Split(barSep, StringSplitOptions.None);
				String source = temp[0];
				String target = temp[1];
				String fvals = temp[2];
				// Options for one source are grouped; a source reappearing after another joins its
				// earlier list.
				if (prev_input != source && !tOptDict.TryGetValue(source, out tOptList))
				{
					tOptList = new List<TranslationOption>();
					tOptDict.Add(source, tOptList);
				}

				String[] strFields = fvals.Split(charSep);
				// Scores are written with a decimal point, whatever the machine's culture.
				float[] fields = Array.ConvertAll(strFields, x => float.Parse(x, CultureInfo.InvariantCulture));
				TranslationOption tOpt = new TranslationOption(source, target, this.ID, fields);
				tOptList.Add(tOpt);

				prev_input = source;
			}
		}

		public IList<TranslationOption> FindTranslationOptions(String input)
		{
			IList<TranslationOption> tOptList = null;
			// A miss in the in-memory table falls through to the binary reader in binary-rule mode.
			tOptDict.TryGetValue(input, out tOptList);
			if (tOptList == null && Model.USE_BIN_RULE)
				return FindTranslationOptionsFromDB(input);
			return tOptList;
		}

		public IList<TranslationOption> FindTranslationOptionsFromDB(String input)
		{
			// Results are not stored in tOptDict, so every lookup of the same phrase parses the
			// record again.
			String res = rbReader.GetValue(input);
			if (res == null) return null;
			String[] raw_tOpt = this.valueSep.Split(res);
			IList<TranslationOption> tOptList = new List<TranslationOption>();
			String[] fields;
			float[] flds;
			TranslationOption tOpt;
			foreach (String tOptStr in raw_tOpt)
			{
				fields = this.tgtScoreSep.Split(tOptStr);
				String[] strScores = fields[1].Split(charSep);
				flds = Array.ConvertAll(strScores, x => float.Parse(x, CultureInfo.InvariantCulture));
				// A record 'x@@0.5 0.5 0.5 0.5||y@@0.2 0.2 0.2 0.2' yields two options, with
				// targets x and y.
				tOpt = new TranslationOption(input, fields[0], ID, flds);
				tOptList.Add(tOpt);

				LexicalReorderingModelManager.SetProb(ID, isCEKey ? input + " ||| " + fields[0] : input, flds);
			}
			return tOptList;
		}

		/// <summary>
		/// Registers a single meta option whose target is the input itself. Dictionary.Add throws
		/// if C already has options.
		/// </summary>
		public void AddMetaTranslationOption(String C)
		{
			IList<TranslationOption> tOptList = new List<TranslationOption>();
			TranslationOption tOpt;
			tOpt = new MetaTranslationOption(C);
			tOptList.Add(tOpt);
			tOptDict.Add(C, tOptList);
		}
	}

}
