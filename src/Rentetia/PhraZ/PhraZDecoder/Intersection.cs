namespace Rentetia.PhraZ.PhraZDecoder
{
   //Intersection:Represent a point (1/N, eta) that is a corner of the upper envelope in the overall score space.
   class Intersection
   {
      public float coord; //横座标
      public int[] deltaMatch;
      public int[] deltaNgram;
      public int deltaIBMwcnt;
      public int deltaSBPwcnt;
      public Intersection()
      {
         deltaMatch = new int[4];
         deltaNgram = new int[4];
         deltaIBMwcnt = 0;
         deltaSBPwcnt = 0;
      }

   }


}
