/*
 * Runs the beam-search decoder over a sentence set on thread-pool workers, and drives batch
 * decoding, self-testing, test runs and single-string online translation. Decode is the core.
 * RunForDecoding, RunForTesting and RunForSelfTesting each set weights through Model, call Decode,
 * then evaluate or write output through TransData. Each worker takes every NTHREAD-th sentence and
 * signals its own ManualResetEvent, and Decode blocks until all of them are set. Test runs are
 * logged to an XML file through static nodes built in order: InitXMLLogFile, then
 * AddXMLNodeBeforeDecoding and AddXMLNodeAfterDecoding per weight vector, then
 * AddXMLNodeAfterAllDecodings, which saves the file.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Rentetia.Basics;

namespace Rentetia.PhraZ.PhraZDecoder
{
	public class Decoder
	{
        static int curExpID = 0;
        static XmlDocument doc = null;
        /// <summary>
        /// The XML log state is static, so all Decoder instances share one document and one open
        /// experiment at a time.
        /// </summary>
        static XmlElement root, nodeExp, nodeRun, nodeFinal, nodeSetting, nodeFeature;
        static double[,] candScore;

        public static void InitXMLLogFile()
        {
            doc = new XmlDocument();
            doc.XmlResolver = null;
            try { doc.Load(Model.DECODE_XML_FILE); }
            catch (Exception)
            {
                // A missing or unreadable log file falls back to an empty document, which gets a
                // fresh Experiments root just below.
                doc = new XmlDocument();
            }

            if (doc.DocumentElement == null)
            {
                root = doc.CreateElement("Experiments");
                doc.AppendChild(root);
            }

            root = doc.DocumentElement;

            // New experiments are inserted as the first child, so the first child's ID is the
            // latest one. If it is absent or unparsable the count restarts at 0, and the new
            // experiment gets ID 1.
            try { curExpID = int.Parse(root.FirstChild.Attributes["ID"].Value); }
            catch { curExpID = 0; }

            nodeExp = doc.CreateElement("Experiment");
            nodeExp.SetAttribute("ID", (curExpID + 1).ToString());
            nodeExp.SetAttribute("Start", DateTime.Now.ToString());

            //setting node
            nodeSetting = doc.CreateElement("Setting");
            nodeSetting.SetAttribute("TM", string.Join(" ", Model.TR_MODEL_DIRS));
            nodeSetting.SetAttribute("LM", string.Join(" ", Model.L_MODEL_DIRS));
            nodeSetting.SetAttribute("StackSize", Model.STACK_SIZE.ToString());
            nodeSetting.SetAttribute("nBestSize", Model.NBEST.ToString());
            nodeSetting.SetAttribute("beamWidth", Model.BEAM_WIDTH.ToString());
            nodeExp.AppendChild(nodeSetting);

            //feature node
            nodeFeature = doc.CreateElement("Features");
            nodeFeature.SetAttribute("Template", string.Join(" ", Model.FEATTEMPLS));
            nodeExp.AppendChild(nodeFeature);
        }


        /// <summary>
        /// Must follow InitXMLLogFile. AddXMLNodeAfterDecoding writes its scores into the Run node
        /// created here.
        /// </summary>
        public static void AddXMLNodeBeforeDecoding(int id)
        {
            nodeRun = doc.CreateElement("Run");
            nodeExp.AppendChild(nodeRun);
            nodeRun.SetAttribute("ID", id.ToString());
        }

        public static void AddXMLNodeAfterDecoding(double[] score, float[] weight)
        {
            string scoreStr = null;
            // Each score is written as a percentage with two decimals, space separated; for
            // example 0.2534 becomes "25.34".
            for (int i = 0; i < score.Length; i++)
                scoreStr += String.Format("{0:F2}", score[i] * 100) + " ";

            nodeRun.SetAttribute("Score", scoreStr.Trim());
            nodeRun.SetAttribute("Weight", string.Join(" ", weight));
        }

        public static void AddXMLNodeAfterAllDecodings(double[] score)
        {
            nodeFinal = doc.CreateElement("Average");
            nodeExp.AppendChild(nodeFinal);

            // Expects at least three scores, in the order IBM, NIST, SBP, as labelled here.
            string scoreStr = String.Format("IBM-BLEU: {0:F2} NIST-BLEU: {1:F2} SBP-BLEU: {2:F2}",
                score[0] * 100, score[1] * 100, score[2] * 100) + " ";

            nodeFinal.SetAttribute("Score", scoreStr.Trim());


            nodeExp.SetAttribute("End", DateTime.Now.ToString());

            // The experiment joins the document and the file is saved only here, so the log on
            // disk is unchanged until all decodings finish.
            root.InsertBefore(nodeExp, root.FirstChild);
            doc.Save(Model.DECODE_XML_FILE);
        }

        #region  Output decoding information here

        static StringWriter swCaption = new StringWriter();
        private static event ShowMessageHandler ShowRegularMessage;

        public void StartOneDecodeCaption(int round, ConsoleColor color)
		{
            using (StringWriter sw = new StringWriter()) {
                Console.ForegroundColor = color;
				sw.Write("Decode  {0,2}", round);
                ShowRegularMessage(this, new MessageArgs(sw.ToString()), true);

                Console.ResetColor();
            }
		}

        //Display after Decode() finished
        public void FinishOneDecodeCaption()
		{
            ShowRegularMessage(this, new MessageArgs(""), false);
		}

        #endregion

        #region  Parallelization

        public static object obj = new object();
        public static int finishedCnt = 0;
        public static int totalFcnt = 0;

        /// <summary>
        /// The array length is fixed from Model.NTHREAD when the class loads, and Decode fills one
        /// event per thread.
        /// </summary>
        public static ManualResetEvent[] doneEvent = new ManualResetEvent[Model.NTHREAD];

        public static DateTime startTime;
        #endregion

        public TransData Data
        {
            get { return data; }
            set { data = value; }
        }

        private TransData data;

        //Sentence separator
        private static Regex sentSep = new Regex(@"(?<=[。！？!?])\s+(?![。！？!?])");
        
        public Decoder(TransData data)
		{
            // The event is static, so removing the handler before adding it keeps a single
            // subscription however many Decoders are constructed.
            Decoder.ShowRegularMessage -= new ShowMessageHandler(MessageManager.ShowRegularMessage);
            Decoder.ShowRegularMessage += new ShowMessageHandler(MessageManager.ShowRegularMessage);

            Data = data;
		}
		
		public  void Decode(int rid=0)
		{
			startTime = DateTime.Now;
			finishedCnt = 0;

			// Events from the previous call are closed and replaced before any worker is queued.
			for (int i = 0; i < Model.NTHREAD; i++) { doneEvent[i]?.Close(); doneEvent[i] = new ManualResetEvent(false); }
			
			for (int i = 0; i < Model.NTHREAD; i++)
			{
				doneEvent[i].Reset();
				// Training mode passes the sentence index to the beam search and to the n-best
				// storage.
				if (Model.MODE == Mode.TRAIN)
                    ThreadPool.QueueUserWorkItem(DecodeOnOneThreadForTraining, i);  //MERT using this method
				else
					ThreadPool.QueueUserWorkItem(DecodeOnOneThread, i);
			}
			
			// Blocks the caller until every worker has set its event, so the results for all
			// sentences are stored when Decode returns.
			WaitHandle.WaitAll(doneEvent);
		}

        public void RunForDecoding()
        {
            int round = 0;
            // Captions count from 0 here, while RunForTesting counts from 1.
            foreach (float[] weight in Model.weightForBatchDecoding)
            {
                StartOneDecodeCaption(round++, ConsoleColor.Magenta);
                Model.SetFeatWeight(weight);

                Decode();

                FinishOneDecodeCaption();

                Data.OutputTranslation("Translation.decoding.txt");
            }
        }


        //Single run
        public double[] RunForSelfTesting()
        {
            // Decodes with whatever weights Model holds at the moment of the call.
            Decode();
            FinishOneDecodeCaption();

            double[] score = Data.EvalResult();
            Misc.ShowEvaluation(score);
            Data.OutputTranslation("Translation.dev.txt");
            return score;
        }



        public void RunForTesting()
        {
            int round = 1;
            Decoder.InitXMLLogFile();

            double[] avgScore = new double[3];
            double[] score;

            foreach (float[] weight in Model.weightForBatchDecoding)
            {
                StartOneDecodeCaption(round++, ConsoleColor.Magenta);
                AddXMLNodeBeforeDecoding(round - 1);    
                Model.SetFeatWeight(weight);

                Decode();

                FinishOneDecodeCaption();

                //Evaluation
                score = Data.EvalResult();
                Misc.ShowEvaluation(score);

                Misc.AddTo(avgScore, score);

                AddXMLNodeAfterDecoding(score, weight);

                Data.OutputTranslation("Translation.test.txt");
                Data.OutputDerivation("Derivation.test.txt");
                Data.OutputStats();
            }

            // After the loop, round - 1 equals the number of weight vectors decoded.
            Misc.Average(avgScore, round - 1);
            AddXMLNodeAfterAllDecodings(avgScore);
        }

        public static string OnLineDecodeSentences(String sent)
        {
            // Online translation always uses the first batch weight vector.
            Model.SetFeatWeight(Model.weightForBatchDecoding[0]);

            // Splits on whitespace that follows one of 。！？!? and is not followed by another, so
            // the marks stay with their sentence; for example "Hi! Bye?" gives "Hi!" and "Bye?".
            String[] sents = sentSep.Split(sent);

            sents = Array.ConvertAll(sents, x => OnLineDecodeOneSentence(x));
            return string.Join(" ", sents);
        }

        //translate one sentence
        public static string OnLineDecodeOneSentence(string sent)
        {
            // A blank piece yields null, which string.Join in the caller writes as an empty
            // string.
            if (sent == null || sent.Trim() == "") return null;

            DevSent ds = new DevSent(sent);
            BeamSearch bs = new BeamSearch(ds, 0);
            return bs.Run().GetMaxElement().ToString();
        }


        protected void DecodeOnOneThread(object id)
        {
            // Workers stride through the sentences: with NTHREAD 4, thread 1 handles 1, 5, 9 and
            // so on.
            for (int i = (int)id; i < Data.SentCount; i += Model.NTHREAD)
            {
                BeamSearch beamSearch = new BeamSearch(Data[i], 0);
                Data[i].SetNBestList(beamSearch.Run());

                // The finished count and the progress line are shared by all workers, so they are
                // updated under a lock; the \r rewrites the same console line.
                lock (this)
                {
                    finishedCnt++;
                    Console.Write("Decoding: sentence {0} thread {1,2} [{2}]\r", finishedCnt, id, Rentetia.Basics.Utils.TimeDiff(startTime, DateTime.Now));
                }
            }

            doneEvent[(int)id].Set();
        }

        protected void DecodeOnOneThreadForTraining(object id)
        {
            for (int i = (int)id; i < Data.SentCount; i += Model.NTHREAD)
            {
                BeamSearch beamSearch = new BeamSearch(Data[i], i);
                Data[i].SetNBestListForTraining(beamSearch.Run(), i);
                lock (this)
                {
                    finishedCnt++;
                    Console.Write("Decoding: sentence {0} thread {1,2} [{2}]\r", finishedCnt, id, Rentetia.Basics.Utils.TimeDiff(startTime, DateTime.Now));
                }
            }

            doneEvent[(int)id].Set();
        }
    }
}
