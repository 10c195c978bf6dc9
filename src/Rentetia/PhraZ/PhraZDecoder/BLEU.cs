/*
 * Scores a development set's best decoding candidates with BLEU and tokenizes text for that
 * scoring. Normalize splits Chinese or Japanese characters first when that is the target language,
 * then applies the regex list built in the static constructor. The two Compute overloads that take
 * a Metric add up n-gram matches and counts across sentences and store reference-length totals on
 * the DevData. The array overload then reads those totals and combines the log precisions with a
 * brevity penalty.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Rentetia.ZLEX.CharSeg;

namespace Rentetia.PhraZ.PhraZDecoder
{
   public abstract class BLEU
   {
      //-------------------------------
      // Normalization functions
      //-------------------------------

      private const double SMOOTH = 0.1;

      private static readonly Regex[] normalizationRegexList = new Regex[7];

      static BLEU ()
      {
        
         //separate out all "other" special characters
         normalizationRegexList[0] = new Regex(@"([\{-\~\[-\` -\&\(-\+\:-\@\/])", RegexOptions.Compiled);
          
         //separate out periods and commas not preceded by a digit
         normalizationRegexList[1] = new Regex(@"([^0-9])([\.,])", RegexOptions.Compiled);
         //separate out periods and commas not followed by a digit
         normalizationRegexList[2] = new Regex(@"([\.,])([^0-9])", RegexOptions.Compiled);
         //separate out dashes preceded by a digit
         normalizationRegexList[3] = new Regex(@"([0-9])(-)", RegexOptions.Compiled);
         //merge multiple space
         normalizationRegexList[4] = new Regex(@"\s{2,}", RegexOptions.Compiled);
      }

      /// <summary>
      /// Lowercases, pads and splits punctuation into separate tokens: "Hello, world." gives "hello
      /// , world .", "3.5" stays whole, and "1990-2000" becomes "1990 - 2000".
      /// </summary>
      public static string NormalizeWesternTranslation(string s)
      {
         //rule from "mteval-v13.pl"
         string normalized = " " + s.ToLower() + " ";
         // The class covers ASCII symbols and punctuation, space included, but not hyphen, period,
         // comma or apostrophe; later rules handle some of those, and apostrophes stay attached.
         normalized = normalizationRegexList[0].Replace(normalized, " $1 ");
         normalized = normalizationRegexList[1].Replace(normalized, "$1 $2 ");
         // The padding added above lets a sentence-final period match here, because the rule needs
         // a non-digit after it.
         normalized = normalizationRegexList[2].Replace(normalized, " $1 $2");
         normalized = normalizationRegexList[3].Replace(normalized, "$1 $2 ");
         // Step 0 turns every space into three, so this merge is what leaves single spaces between
         // tokens.
         normalized = normalizationRegexList[4].Replace(normalized, " ");
         return normalized.Trim();
      }

      public static string Normalize(string s)
      {
         if (Model.TGT_LANG == Language.CHINESE || Model.TGT_LANG == Language.JAPANESS)
            s = CharacterSegmenter.SplitNonWesternChar(s);
         return NormalizeWesternTranslation(s);
      }

      /// <summary>
      /// Only sentences that have a best candidate add to the totals. closestRefLen and sbpLen on
      /// devData are reset and refilled here because the final overload reads them.
      /// </summary>
      public static double Compute(DevData devData, Metric metric)
      {
         int[] statMatch = new int[4];
         int[] statNgram = new int[4];

         devData.closestRefLen = 0;
         devData.sbpLen = 0;
         for (int i = 0; i < devData.SentCount; i++)
         {
            DevCandidate dev = devData[i].bestDecodingCandidate;
            if (dev == null)
            {
               // A sentence with no candidate adds nothing to the counts.
               Console.Error.WriteLine("{0}: {1}", i, devData[i].source);
               continue;
            }
            for (int j = 0; j < 4; j++)
            {
               statMatch[j] += dev.nGramMatch[j];
               // A candidate of wCnt words has wCnt - j n-grams of order j+1, so 5 words give 5,
               // 4, 3 and 2; shorter candidates add 0 instead of a negative count.
               statNgram[j] += Math.Max(0, dev.wCnt - j);
            }
            int sLen = dev.translation.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
            devData.closestRefLen += devData[i].ClosestRefLen(dev.translation);
            // Adds the candidate's space-separated word count, capped at that sentence's shortest
            // reference length.
            devData.sbpLen += Math.Min(sLen, devData[i].refs.shortestLen);
         }
         
         return Compute(devData, statMatch, statNgram, metric);
      }

      /// <summary>
      /// Does the same accumulation as the overload above. It also sets nUpdate to the number of
      /// counted sentences whose update flag is true; sentences without a candidate are not
      /// counted.
      /// </summary>
      public static double Compute(DevData devData, Metric metric, ref int nUpdate)
      {
         int[] statMatch = new int[4];
         int[] statNgram = new int[4];

         devData.closestRefLen = 0;
         devData.sbpLen = 0;

         nUpdate = 0;
         for (int i = 0; i < devData.SentCount; i++)
         {
            DevCandidate dev = devData[i].bestDecodingCandidate;
            if (dev == null)
            {
               Console.Error.WriteLine("{0}: {1}", i, devData[i].source);
               continue;
            }
            nUpdate += devData[i].update ? 1 : 0;
            for (int j = 0; j < 4; j++)
            {
               statMatch[j] += dev.nGramMatch[j];
               statNgram[j] += Math.Max(0, dev.wCnt - j);
            }
            int sLen = dev.translation.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
            devData.closestRefLen += devData[i].ClosestRefLen(dev.translation);
            devData.sbpLen += Math.Min(sLen, devData[i].refs.shortestLen);
         }

         return Compute(devData, statMatch, statNgram, metric);
      }


      /// <summary>
      /// Returns exp(mean of the four log n-gram precisions + brevity penalty), with the penalty
      /// kept in log form.
      /// </summary>
      public static double Compute(DevData devData, int[] statMatch, int[] statNgram, Metric metric)
      {
         // Each case computes 1 - reference length / hypothesis length. NIST and IBM use the
         // unigram total as the hypothesis length, so a reference of 100 against 80 words gives
         // -0.25.
         double BrevityPenalty = 0, CountRatio = 1;
         switch (metric)
         {
            case Metric.BLEU_NIST:
               BrevityPenalty = 1 - 1.0*devData.shortestRefLen/statNgram[0];
               break;
            case Metric.BLEU_IBM:
               BrevityPenalty = 1 - 1.0*devData.closestRefLen/statNgram[0];
               break;              
            default:
               BrevityPenalty = 1 - 1.0*devData.shortestRefLen/devData.sbpLen;
               break;
         }

         
         // A hypothesis at least as long as the reference gets no penalty, so positive values are
         // cut to 0.
         if (BrevityPenalty > 0)
            BrevityPenalty = 0;
         double logBLEU = 0;
         for (int j = 0; j < 4; j++)
         {
            // An order with no matches uses 1/(CountRatio·n) instead of log 0, and the value
            // halves again for each further such order. With counts {10,9,8,7} and matches
            // {6,3,0,0}, orders 3 and 4 use 1/16 and 1/28.
            if (statMatch[j] == 0)
            {
               CountRatio *= 2;
               logBLEU += Math.Log(1.0d/CountRatio/statNgram[j]);
            }
            else
               logBLEU += Math.Log(1.0*statMatch[j]/statNgram[j]);
         }
         return Math.Exp(logBLEU/4+BrevityPenalty);
      }
   }
}
