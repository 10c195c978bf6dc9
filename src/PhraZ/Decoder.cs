/*
 * Translates source text with a beam search and re-decodes a test set under weight vectors read
 * from MERT.xml, scoring each pass with three BLEU variants. Decode picks a lattice or plain
 * search from the input and keeps its n-best list. BestTranslation and DecodingCandidate read that
 * list, so Decode must run first. The DecodeFile methods set the global weights through SmtModel,
 * build fresh DevData, then call DecodeMultiThreads. That method spreads the sentences over
 * threadNum pool work items, each with its own Decoder, and waits on one event per item. Progress
 * state and the events are static, shared by every instance.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace PhraZ
{
    // the top level decoding module
    public class Decoder
    {
        private BeamSearch bsInstance;
        private List<HypothesisPath> nBestList;
        public string strBestDerivation;
        /// <summary>
        /// Set by DecodeFile before each pass; every worker thread reads sentences from it through
        /// this instance, not through its own per-thread Decoder.
        /// </summary>
        private DevData devData;

        static DateTime startTime;
        /// <summary>
        /// Static, so one count serves all threads of a pass; reset at the start of
        /// DecodeMultiThreads and only changed inside the lock in DecodeOneThread.
        /// </summary>
        static int sntDecoded; // Used for decoding progress bar
        static object synObj = new object();

        // Multi-thread decoding
        public static int threadNum = SmtModel.nThread;
        /// <summary>
        /// Sized from threadNum, which copies SmtModel.nThread when the type is first initialized,
        /// so options must be loaded before Decoder is touched, and later changes to nThread don't
        /// resize it. WaitHandle.WaitAll accepts at most 64 handles, so threadNum must stay within
        /// that.
        /// </summary>
        public static ManualResetEvent[] doneEvent = new ManualResetEvent[threadNum];
        public static object obj = new object();
        public static int totalFcnt = 0;

        public Decoder()
        {
        }

        public void Decode(string src)
        {
            bsInstance = Utility.IsWordLattice(src) ? new BeamSearchOnWordLattice(src) : new BeamSearch(src);
            // Index 0 of the returned list is treated as the best path by BestTranslation.
            nBestList = bsInstance.Run();
            strBestDerivation = bsInstance.strBestDerivation;
        }

        // return the best translation
        public string BestTranslation
        {
            // Throws when Decode has not run (nBestList is null) or when the search returned an
            // empty list.
            get { return nBestList[0].ToString(); }
        }

        // Multi-treading decoding
        public void DecodeMultiThreads()
        {
            startTime = DateTime.Now;
            sntDecoded = 0;
            int i;
            // Builds new events each call, closing the old ones, so every run waits on fresh handles.
            for (i = 0; i < threadNum; i++)
            {
                doneEvent[i]?.Close();
                doneEvent[i] = new ManualResetEvent(false);
            }
            for (i = 0; i < threadNum; i++)
            {
                doneEvent[i].Reset();
                ThreadPool.QueueUserWorkItem(new WaitCallback(DecodeOneThread), i);
            }

            WaitHandle.WaitAll(doneEvent);
        }

        protected void DecodeOneThread(object id)
        {
            // Each worker decodes with its own Decoder, so the search fields above are not shared
            // between threads.
            Decoder tDecoder = new Decoder(); // new decoder instance for each thread

            // Strided split: worker id takes sentences id, id + threadNum, and so on; with 4
            // threads and 10 sentences, worker 1 takes 1, 5 and 9, so no sentence is handled
            // twice.
            for (int i = (int)id; i < devData.sentCnt; i+= threadNum)
            {
                devData[i].ThreadID = (int)id;
                devData[i].GetCandidate(tDecoder, 0);

                lock (this)
                {
                    sntDecoded++;
                    Console.Write("Decoding: sentence {0} thread {1,2}  [{2}]\r", sntDecoded, id, Utility.FormatTimeSpan(DateTime.Now, startTime));
                }
            }
            // Reached only after the whole stride is decoded, which is what lets WaitAll in
            // DecodeMultiThreads return.
            doneEvent[(int)id].Set();
        }

        /// <summary>
        /// Static and self-contained: builds a new search per call, touches no instance or progress
        /// state, and returns only the top path's text.
        /// </summary>
        public static string DecodeAsWebService(string input)
        {
            BeamSearch bsInstance = Utility.IsWordLattice(input) ? new BeamSearchOnWordLattice(input) : new BeamSearch(input);
            List<HypothesisPath> n_best_list = bsInstance.Run();
            return n_best_list[0].ToString();
        }

        #region decoder as a feature function in MERT
        public List<Candidate> DecodingCandidate
        {
            get
            {
                List<Candidate> candList = new List<Candidate>();
                // One candidate per n-best path in list order; the word count is the COUNT_WORD
                // feature of the path's element 0 cast to int, and featValue refers to the path's
                // feature vector.
                foreach (HypothesisPath hp in nBestList)
                    candList.Add(new Candidate() { wCnt = (int)hp[0].feature[FEATURE.COUNT_WORD], translation = hp.ToString(), featValue = hp.feature });

                return candList;
            }
        }

        #endregion

        #region decode for mert training set
        /// <summary>
        /// Decodes the test file once for each run of the newest experiment (the first child of
        /// the root of MERT.xml), using the weights stored in that run's last element.
        /// </summary>
        public void DecodeFile()
        {
            XmlDocument mertResultXML = new XmlDocument();
            mertResultXML.Load("MERT.xml");
            XmlElement mertResultXMLRoot = mertResultXML.DocumentElement;
            // Starting from the first run inside that experiment, the loop walks sibling runs
            // until NextSibling is null.
            XmlElement currentRun = (XmlElement)mertResultXMLRoot.FirstChild.FirstChild;
            double finalNIST_BLEU = 0, finalIBM_BLEU = 0, finalSBP_BLEU = 0;
            string testFile = SmtModel.testFile;

            SmtModel.DisplayDecoderSetting();
            StreamWriter sw = new StreamWriter(new FileStream(SmtModel.outputFile, FileMode.Create), SmtModel.encoding);
            Console.Error.WriteLine("======== Decoding starts at {0}", DateTime.Now);

            // Traverse all <run>
            int k = 0;
            for (; currentRun != null; currentRun = (XmlElement)currentRun.NextSibling)
            {
                // Each run's last child carries the BLEU attribute, and that child's first child
                // holds key and value, value being the space-separated weight list.
                XmlElement rBLEU = (XmlElement)currentRun.LastChild;
                string s_rBLEU = rBLEU.Attributes["BLEU"].Value;
                string key = rBLEU.FirstChild.Attributes["key"].Value;
                string value = rBLEU.FirstChild.Attributes["value"].Value;
                SmtModel.SetFeatWeight(value);
                // Stored BLEU is a fraction; times 100 gives the percent printed, e.g. 0.3125
                // becomes 31.25.
                float cur_bleu = float.Parse(s_rBLEU) * 100.0f;

                // Rebuilt for every run so each pass starts from a freshly loaded test set.
                devData = new DevData(testFile, SmtModel.isCaseSensitive);
                DecodeMultiThreads();
                double nist_bleu = DevData.ComputeBLEU(devData, EvalMetric.NIST, sw);
                double ibm_bleu = DevData.ComputeBLEU(devData, EvalMetric.IBM, null);
                double sbp_bleu = DevData.ComputeBLEU(devData, EvalMetric.SBP, null);

                finalNIST_BLEU += nist_bleu;
                finalIBM_BLEU += ibm_bleu;
                finalSBP_BLEU += sbp_bleu;
                Console.Write("Run id: {0} ({1}) [{2:F2}] ", ++k, key, cur_bleu);
                Console.Error.Write("Run id: {0} ({1}) [{2:F2}] ", k, key, cur_bleu);
                string strOutput = string.Format("IBM-BLEU = {0:F2} NIST-BLEU = {1:F2} BLEU-SBP = {2:F2} ",
                    ibm_bleu * 100, nist_bleu * 100, sbp_bleu * 100);
                Console.WriteLine(strOutput);
                Console.Error.WriteLine(strOutput);
            }
            Console.ForegroundColor = ConsoleColor.Cyan;
            // k counts the runs; with none, 0.0 / 0 gives NaN in each average.
            string strBestOutput = string.Format("Average:            IBM-BLEU = {0:F2} NIST-BLEU = {1:F2} BLEU-SBP = {2:F2}",
                    finalIBM_BLEU / k * 100, finalNIST_BLEU / k * 100, finalSBP_BLEU / k * 100);
            Console.WriteLine(strBestOutput);
            Console.ForegroundColor = ConsoleColor.White;
            Console.Error.WriteLine("======== Decoding ends at {0}\n", DateTime.Now);
            sw.Flush();
            sw.Close();
        }

        public void DecodeFile(string[] weightKeys)
        {
            XmlDocument mertResultXML = new XmlDocument();
            mertResultXML.Load("MERT.xml");
            XmlElement mertResultXMLRoot = mertResultXML.DocumentElement;
            XmlElement currentRun = (XmlElement)mertResultXMLRoot.FirstChild;
            double finalNIST_BLEU = 0, finalIBM_BLEU = 0, finalSBP_BLEU = 0;
            string testFile = SmtModel.testFile;

            SmtModel.DisplayDecoderSetting();
            StreamWriter sw = new StreamWriter(new FileStream(SmtModel.outputFile, FileMode.Create), SmtModel.encoding);
            Console.Error.WriteLine("======== Decoding starts at {0}", DateTime.Now);

            // Starts at 1 and is bumped only for keys found, so k - 1 is the number of decoded
            // keys.
            int k = 1;
            XmlNodeList xmlRunList = currentRun.SelectNodes("//add");

            // for each key
            foreach (string key in weightKeys)
            {
                // The key is inserted into the XPath unquoted, so a key like Dxx-8833 is given
                // quoted ('Dxx-8833'); the first <Final> key in document order (newest) is used.
                XmlNode xmlRun = mertResultXML.SelectSingleNode("//Final/add[@key=" + key + "]");
                if (xmlRun == null)
                {
                    Console.Error.WriteLine("    Error! Key {0} not found", key);
                    continue;
                }
                
                string s_rBLEU = xmlRun.ParentNode.Attributes["BLEU"].Value;
                string cur_key = xmlRun.Attributes["key"].Value;
                string value = xmlRun.Attributes["value"].Value;
                SmtModel.SetFeatWeight(value);
                float cur_bleu = float.Parse(s_rBLEU) * 100.0f;

                Console.Error.Write("Run id {0} ({1}) [{2:F2}]: ", k++, cur_key, cur_bleu);
                devData = new DevData(testFile, SmtModel.isCaseSensitive);
                DecodeMultiThreads();
                double nist_bleu = DevData.ComputeBLEU(devData, EvalMetric.NIST, sw);
                double ibm_bleu = DevData.ComputeBLEU(devData, EvalMetric.IBM, null);
                double sbp_bleu = DevData.ComputeBLEU(devData, EvalMetric.SBP, null);

                finalNIST_BLEU += nist_bleu;
                finalIBM_BLEU += ibm_bleu;
                finalSBP_BLEU += sbp_bleu;

                string strOutput = string.Format("IBM-BLEU = {0:F2} NIST-BLEU = {1:F2} BLEU-SBP = {2:F2} ",
                    ibm_bleu * 100, nist_bleu * 100, sbp_bleu * 100);
                Console.Error.WriteLine(strOutput);
            }

            Console.ForegroundColor = ConsoleColor.Cyan;
            // Averages over found keys only: three keys with one missing leave k at 3, dividing
            // the sums by 2.
            string strBestOutput = string.Format("Average:            IBM-BLEU = {0:F2} NIST-BLEU = {1:F2} BLEU-SBP = {2:F2}",
                    finalIBM_BLEU / (k - 1) * 100, finalNIST_BLEU / (k - 1) * 100, finalSBP_BLEU / (k - 1) * 100);
            Console.WriteLine(strBestOutput);
            Console.ForegroundColor = ConsoleColor.White;
            Console.Error.WriteLine("======== Decoding ends at {0}\n", DateTime.Now);
            sw.Flush();
            sw.Close();
        }

        #endregion
    }
}
