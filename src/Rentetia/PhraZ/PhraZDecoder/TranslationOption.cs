/*
 * Describes one phrase pair and precomputes its static feature vector. The constructor maps the
 * target to word ids for each language model, sets a character count, then fills the translation,
 * count and per-word LM features. SetDynamicFeatures clones an option with a path cost.
 * MetaTranslationOption overrides the static features with zeros for an identity option.
 */
using System;
using System.Linq;

namespace Rentetia.PhraZ.PhraZDecoder
{/// <summary>
	/// Short for Translation Options
	/// </summary>
	public class TranslationOption
	{
		public TranslationOption()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="TranslationOption"/> class.
		/// </summary>
		public TranslationOption(String src, String tgt, int id = 0, float[] fields = null)
        {
            this.Source = src;
            this.Translation = tgt;
            this.Feature = new float[Model.NFEAT];
            this.wid = new int[Model.NUM_LANGUAGE_MODEL][];
            this.ScoreLM = new float[Model.NUM_LANGUAGE_MODEL][];
            this.TID = id;
			// Word ids are filled before CharCount and SetStaticFeatures, because both of them
			// read wid.
			GetWids();
            // With a character-segmented LM the character count is its word count.
            this.CharCount = (Model.WHICH_LM_IS_CHARSEG >= 0) ? wid[Model.WHICH_LM_IS_CHARSEG].Length :
				Model.NEED_CHAR_COUNT ? CharSegmenter.GetCharNumber(this.Translation) : 0;
            SetStaticFeatures(fields);
		}

		public String Source
        {
            get;
            set;
        }
		public String Translation
        {
            get;
            set;
        }
		public float[] Feature
        {
            get;
            set;
        }
		public int TID
        {
            get;
            set;
        }
		public int[][] wid
        {
            get;
            set;
        }
		/// <summary>
		/// the corresponding translation score
		/// </summary>
		public float Score
        {
            get;
            set;
        }
		public int CharCount
        {
            get;
            set;
        }
		public float[][] ScoreLM
        {
            get;
            set;
        }
		public float PathCost
        {
            get;
            set;
        }
        public string temp = null;

		/// <summary>
		/// get word id of the translation 
		/// </summary>
		public void GetWids()
		{
			String strSentence = null;
			// add lm index 
			for (int i = 0; i < Model.NUM_LANGUAGE_MODEL; i++)
			{
				strSentence = LanguageModelManager.GetLM(i).ForceSegmenter(this.Translation);
				this.wid[i] = VocabularyManager.GetSID(i, strSentence);
				this.ScoreLM[i] = new float[this.wid[i].Length];
			}
		}

		/// <summary>
		/// Each target word is scored with at most NGRAM-1 preceding words from the same phrase.
		/// With NGRAM 3, word i=4 uses the range shorter=2 to i+1=5, and i=0 starts at 0. Each
		/// score is stored in ScoreLM and passed to the LM feature.
		/// </summary>
		private void SetLMFeatures()
		{
			for (int j = 0; j < Model.NUM_LANGUAGE_MODEL; j++)
				
				for (int i = 0; i < wid[j].Length; i++)
				{
					int shorter = i - Model.NGRAM + 1 > 0 ? i - Model.NGRAM + 1 : 0;
					float score = LanguageModelManager.GetProb(j, shorter, i + 1, wid[j]);
					this.ScoreLM[j][i] = score;
					LanguageModelFeature.StaticSetFeature(Feature, j, score);
				}
		}
		
		/// <summary>
		/// fields must hold at least four positive probabilities, and their natural logs become the
		/// translation model features. Math.Log(0) gives negative infinity.
		/// </summary>
		public virtual void SetStaticFeatures(float[] fields)
		{
			TranslationModelFeature.StaticallySetAllFeaturesToVals(Feature, 
				new float[] { (float)Math.Log(fields[0]), (float)Math.Log(fields[1]), (float)Math.Log(fields[2]), (float)Math.Log(fields[3]) });
			CharacterCountFeature.StaticallySetFeature(Feature, 0, CharCount);
			WordCountFeature.StaticallySetFeature(Feature, 0, wid[0].Length);
			PhraseCountFeature.StaticallySetFeature(Feature, 0, 1);
			SetLMFeatures();
		}

		/// <summary>
		/// Works on the tOpt argument, not on this. The clone gets its own copy of the first
		/// FEAT_COUNT_SIZE bytes of features but shares the wid and ScoreLM arrays with tOpt. vals
		/// needs at least one entry, the path cost.
		/// </summary>
		public TranslationOption SetDynamicFeatures(TranslationOption tOpt, params float[] vals)
		{
			TranslationOption tOptClone = new TranslationOption();
			tOptClone.Source = tOpt.Source;
			tOptClone.Translation = tOpt.Translation;
            tOptClone.Feature = new float[Model.NFEAT];
            Buffer.BlockCopy(tOpt.Feature, 0, tOptClone.Feature, 0, Model.FEAT_COUNT_SIZE);
            tOptClone.wid = tOpt.wid;
			tOptClone.TID = tOpt.TID;
			tOptClone.ScoreLM = tOpt.ScoreLM;  //浅拷贝

			tOptClone.PathCost = vals[0];
			PathCostFeature.SetNonLocalFeatures(tOptClone, vals[0]);

			return tOptClone;
		}

		public override string ToString()
		{
			return this.Source + " ||| " + this.Translation + " ||| " + string.Join(" ", Feature)+"||"+temp;
		}
	}
	public class MetaTranslationOption : TranslationOption
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MetaTranslationOption"/> class.
		/// </summary>
		/// <param name="input">The input.</param>
		public MetaTranslationOption(string input)
			: base(input, input, 0)
		{
			// TID -1 marks meta options. It is set after the base constructor, which stored 0.
			this.TID = -1;
		}
		/// <summary>
		/// Runs from the base constructor through virtual dispatch with fields null. It does not
		/// read fields and sets no LM features.
		/// </summary>
		public override void SetStaticFeatures(float[] fields)
		{
			CharacterCountFeature.StaticallySetFeature(base.Feature, 0, 0f);
			WordCountFeature.StaticallySetFeature(base.Feature, 0, 0f);
			PhraseCountFeature.StaticallySetFeature(base.Feature, 0, 0f);
			TranslationModelFeature.StaticallySetAllFeaturesToOneVal(base.Feature, 0f);
		}
	}
}
