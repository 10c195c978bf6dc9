/*
 * Plain records for the weight search: Intersection holds a coordinate with changes in the 1- to
 * 4-gram match and count totals and in the two reference lengths, SearchResult snapshots a BLEU
 * score with the weights of a FEATPARAM array, and MertResult keeps the weights and BLEU before
 * and after an update, formatted through Utility.FormatXMLWeight.
 */
namespace PhraZ {
    internal class Intersection {
        public float coord; // the intersection

        //extra info for more efficient oracle sentence search
        public int[] deltaMatch;
        public int[] deltaNgram;
        public int deltaIBMwcnt;
        public int deltaSBPwcnt;

        public Intersection() {
            deltaMatch = new int[4];
            deltaNgram = new int[4];
        }
    }
    #region search result
    class SearchResult
    {
        public float bleu;
        public float[] weight;

        public SearchResult(float bleu, FEATPARAM[] param)
        {
            this.bleu = bleu;
            weight = new float[param.Length];
            for (int i = 0; i < param.Length; ++i) weight[i] = (float)param[i].weight;
        }
    }

    public class MertResult { 
        public float[] oldWeight;
        public float[] newWeight;
        public float oldBLEU;
        public float newBLEU;

        /// <summary>
        /// Copies element by element, so later changes to the caller's array leave oldWeight as it
        /// was.
        /// </summary>
        public MertResult(float[] oldWeight) { 
            this.oldWeight = new float[oldWeight.Length];
            for (int i = 0; i < oldWeight.Length; ++i) this.oldWeight[i] = oldWeight[i];
        }
        public void UpdateMertResult(float[] weight, double bleu0, double bleu1) {
            oldBLEU = (float)bleu0;
            newBLEU = (float)bleu1;
            newWeight = new float[weight.Length];
            for (int i = 0; i < weight.Length; ++i) newWeight[i] = weight[i];
        }
        public string FormatOldWeight() {
            return Utility.FormatXMLWeight(oldBLEU, oldWeight);
        }
        public string FormatNewWeight() { 
            return Utility.FormatXMLWeight(newBLEU, newWeight);
        }
    }
    #endregion
}
