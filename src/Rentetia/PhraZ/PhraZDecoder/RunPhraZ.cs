/*
 * Entry point that runs one job according to Model.MODE. The static myRun instance builds a Model
 * when RunPhraZ is first used, so options, models and weights are all loaded before Run picks a
 * branch.
 */
using System.Text;

using Rentetia;
using Rentetia.Basics;
using Rentetia.PhraZ;

namespace Rentetia.PhraZ.PhraZDecoder
{  
    public class RunPhraZ
    {
        TransData data;
        Model model;
        Decoder decoder;
        /// <summary>
        /// The Model constructor runs here during type initialization, so a failure in it surfaces
        /// as a TypeInitializationException on first access to RunPhraZ.
        /// </summary>
        private static RunPhraZ myRun = new RunPhraZ();

        public RunPhraZ()
        {
            model = new Model();
        }
        
		public static void Run()
		{
			// TRAIN hands the decoder to MertTrainer, TEST runs it over DevData, and DECODE reads
			// plain TransData; any other MODE value does nothing.
			switch(Model.MODE)
			{
				case Mode.TRAIN:
					myRun.data = new DevData(Model.INPUT_FILE);
					myRun.decoder = new Decoder(myRun.data);
					MertTrainer.Run(myRun.decoder);
					break;
				case Mode.TEST:
					myRun.data = new DevData(Model.INPUT_FILE);
					myRun.decoder = new Decoder(myRun.data); 
					myRun.decoder.RunForTesting();
					break;
				case Mode.DECODE:
                    myRun.data = new TransData(Model.INPUT_FILE);
                    myRun.decoder = new Decoder(myRun.data);
					myRun.decoder.RunForDecoding();
					break;
			}
		}
    }
}
