/*
 * Keeps one Vocabulary for each file in Model.TGT_VOCABULARY_FILE behind a single static instance
 * and forwards every lookup to it by index. Load must run before any lookup.
 */
namespace Rentetia.PhraZ.PhraZDecoder
{
   public class VocabularyManager
   {
      public VocabularyManager()
      {
      }

      public static void Load()
      {
          vm = new VocabularyManager();
          vm.arrVocab = new Vocabulary[Model.TGT_VOCABULARY_FILE.Length];
          for (int i = 0; i < Model.TGT_VOCABULARY_FILE.Length; i++)
              vm.arrVocab[i] = new Vocabulary(Model.TGT_VOCABULARY_FILE[i]);
      }

      //Vocabulary objects
      Vocabulary[] arrVocab;

      private static VocabularyManager vm;

      /// <summary>
      /// vid is the position of the vocabulary's file in Model.TGT_VOCABULARY_FILE.
      /// </summary>
      public static int[] GetSID(int vid,  string input)
      {
          return vm.arrVocab[vid].GetSID(input);
      }

      public static int GetWID(int vid, string input)
      {
          return vm.arrVocab[vid].GetWID(input);
      }

      public static string GetWords(int vid, int [] id)
      {
          return vm.arrVocab[vid].GetWords(id);
      }
   }
}
