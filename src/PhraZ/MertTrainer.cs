/*
 * Tunes the decoder's feature weights on a dev set over repeated rounds. Each round decodes every
 * dev sentence in parallel to gather candidates. A coordinate line search then takes one feature
 * at a time, finds where each sentence's best candidate changes, and scores each interval between
 * those points with the corpus metric. The best converged weight set is saved back to SmtModel and
 * decoded again next round, until the round limit is reached, no sentence is flagged for update,
 * or a search never converges. The constructor, Run per experiment and FinishedMERT are called in
 * that order, with progress logged into an XML document.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PhraZ
{ 
    public class MertTrainer
    {
        /// <summary>
        /// Indexed by worker id; each AsyncDecode call sets its own entry once its share of
        /// sentences is decoded.
        /// </summary>
        public static ManualResetEvent[] doneEvent = new ManualResetEvent[SmtModel.nThread];
        public static Object obj = new Object();
        public static int totalFcnt = 0;

        private int    NF;
        private int    nIter;
        private int    nBest;
        private int    nRound;
        private int    nThread;
        private int    curRound;               // track MERT round
        private int    curMERT;                // track which MERT
        private string devFile;                // candidate filename
        private EvalMetric evalMetric;            // BLEU or PER
        /// <summary>
        /// Working copy of each weight with its configured range; in this class SmtModel.weight
        /// changes only through SaveWeight and CleanMertData.
        /// </summary>
        private FEATPARAM[] param;
        /// <summary>
        /// Created fresh in each round that reaches the line search; SaveWeight fills it and
        /// appends it to mrList.
        /// </summary>
        private MertResult  mr;
        private DevData     devData;
        /// <summary>
        /// Crossing points for the dimension being searched, filled by ComputeIntersection over all
        /// sentences, then sorted and summed in DoEstimate; cleared before each dimension.
        /// </summary>
        private List<Intersection> intersection;
        /// <summary>
        /// Static, so each new trainer replaces it; it gains one entry per round that saved
        /// weights.
        /// </summary>
        public static List<MertResult> mrList;
        public delegate void DecodeDelegate(int nround, int id);

        /// <summary>
        /// Log tree: one Experiment element per trainer, holding a Run element per Run call, each
        /// with Round entries and a Final entry.
        /// </summary>
        public System.Xml.XmlDocument doc;
        public System.Xml.XmlElement root;
        public System.Xml.XmlElement nodeExp;
        public System.Xml.XmlElement nodeRun;
        public System.Xml.XmlElement nodeRound;
        public System.Xml.XmlElement nodeWeight;
        public System.Xml.XmlElement nodeFinal;

        /// <summary>
        /// Start time and decoded-sentence count for the progress line; DecodeDevSet resets them
        /// and workers increment the count under a lock.
        /// </summary>
        DateTime startTime;
        int      sntDecoded;
        //--------------------------------------------------------------------
        public MertTrainer()
        {
            // The XML document is loaded first so every later step can add nodes to it.
            InitXMLLogFile();
            
            mrList    = new List<MertResult>();
            devFile   = SmtModel.devFile;
            
            Console.WriteLine("\nMERT on dev data {0}\n----------------------------------", devFile);
            // Upper limit on coordinate-search steps per round; the search can stop sooner after
            // five convergences.
            nIter     = 100;
            NF        = SmtModel.featCount;                  // Number of feature weights
            nBest     = SmtModel.nBest;                      // keep n hypotheses of the search algorithm
            nThread   = SmtModel.nThread;
            nRound    = SmtModel.nRound;                     // MERT maximum iterations
            evalMetric= SmtModel.evalMetric;
            param     = new FEATPARAM[NF];
            curRound  = 0;
            intersection = new List<Intersection>();

            // Needs NF and param allocated above, since it fills one entry per feature.
            LoadWeightInfo();
        }

        /// <summary>Initializing XML log file for running MERT</summary>
        /// 
        public void InitXMLLogFile()
        {
            doc = new System.Xml.XmlDocument();         // Empty document
            // A missing or unreadable MERT.xml is not an error: the document stays empty and a new
            // root is built below.
            try
            {
                doc.Load("MERT.xml");
            }
            catch (Exception)
            {
                Console.WriteLine("Creating MERT.xml");
            }

            if (doc.DocumentElement == null)
            {
                root = doc.CreateElement("Experiments");// <Experiments>
                doc.AppendChild(root);								    // add to tree </Experiments>
            }
            // Either way root now refers to the document element, whether loaded or newly created.
            root = doc.DocumentElement;
            
            // The experiment node is created here but attached to root only at the end of Run.
            nodeExp = doc.CreateElement("Experiment");  // <Experiment>
            nodeExp.SetAttribute("start", DateTime.Now.ToString());
        }

        public void Run(int id)
        {
            curMERT     = id;
            // Dev data is loaded fresh for each run and dropped again by CleanMertData, so a run
            // never sees the previous run's data.
            devData     = new DevData(devFile, false);
            
            nodeRun = doc.CreateElement("Run");
            nodeRun.SetAttribute("id", id.ToString());

            DateTime t0 = DateTime.Now;
            Console.Error.WriteLine("Running MERT with nRound={0} metric={1}", nRound, SmtModel.evalMetric.ToString());
            DoEstimate(nBest, nRound);
            DateTime t1 = DateTime.Now;
            
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(" {0}ms used", (t1-t0).TotalSeconds);
            Console.ForegroundColor = ConsoleColor.White;
            Console.Write("----------");

            // Weights are reset to defaults after each run, so the next Run call tunes from the
            // same starting point, not from this run's result.
            CleanMertData();

            nodeExp.AppendChild(nodeRun);                               // </Run>
            nodeExp.SetAttribute("end", DateTime.Now.ToString());       // </Experiment>
            // The newest experiment is placed ahead of earlier ones in the file.
            root.InsertBefore(nodeExp, root.FirstChild);
        }

        /// <summary>Show default decoding setting</summary>
        /// 
        public void DisplaySetting()
        {
            Console.WriteLine("\nInitial MERT settings: ");
            for (int i = 0; i < NF; ++i)
            {
                Console.WriteLine("  >> param[{0,2}] = {1,7:F4}  min = {2,4:F1}  max = {3,4:F1}", i, param[i].weight, param[i].minBound, param[i].maxBound);
            }
            Console.WriteLine();
            SmtModel.DisplayDecoderSetting();
        }

        /// <summary>Load linear bounds on each weight</summary>
        /// 
        private void LoadWeightInfo() 
        { 
            // The key depends on SmtModel.settings; the value is one space-separated min:max pair
            // per feature, e.g. "0:1 -1:1" gives param[0] range [0,1] and param[1] range [-1,1].
            string    pra  = SmtModel.appConfig.GetOpt("param-range-" + SmtModel.settings);
            string[]  bnd  = pra.Split(new char[] { ' ' });
            if (bnd == null)
                throw new Exception("parameter ranges not found in configuration file.");
            // A doubled space yields an extra empty entry and fails this count check.
            if (bnd.Length != NF)
                throw new Exception("Ranges doesn't match feature number.");
            
            for (int i = 0; i < NF; i++)
            {
                // Starting weights come from the model and bounds from configuration; a pair
                // without a colon throws at minMax[1].
                param[i].weight    = SmtModel.weight[i];
                string[] minMax    = bnd[i].Split(new char[] { ':' });
                param[i].minBound  = float.Parse(minMax[0], System.Globalization.CultureInfo.InvariantCulture);
                param[i].maxBound  = float.Parse(minMax[1], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>For feat_d, find where two lines intersect</summary>
        /// 
        private void ComputeIntersection(DevSent ds, int dim)
        {
            // Each candidate is a line in the weight of dimension dim: score(x) = slope*x + b,
            // where slope is its feature value in that dimension and b is the weighted sum of its
            // other features.
            List<Candidate> clist = ds.candList;

            // minX and maxX hold the best score found at minBound and maxBound; minY and maxY hold
            // the slopes of the lines that reach them.
            double minX = Double.MinValue,  maxX = Double.MinValue;
            double maxY = Double.MinValue,  minY = Double.MinValue;

            int minLocX = 0, maxLocX = 0;
            for (int j = 0; j < clist.Count; j++)
            {
                Candidate c = clist[j]; 
                // slope and b are written onto the candidate itself, and the crossing loop below
                // reads b back, so this pass must run first.
                c.slope = c.featValue[dim]; 
                c.b = 0;                                                // y-intersect
                for (int p = 0; p < param.Length; p++)
                {
                    if (p != dim) c.b += (float)param[p].weight * c.featValue[p];                
                }

                // ---------- min element ----------
                // Find steepest line (also y val on min x coord)
                double tmpY = c.slope * param[dim].minBound + c.b;    // y val on min x coord
                
                // The comparison is strict, so among equal top scores the first candidate in the
                // list wins.
                if (tmpY > minX)                                      // if steeper, this becomes min_x 
                {
                    minX    = tmpY;
                    minY    = c.slope;                                  // record slope val of this line
                    minLocX = j;                                        // point to candList for min 
                }

                // ---------- max element ----------
                // Find steepest line (also y val on max x coord)
                tmpY = c.slope * param[dim].maxBound + c.b;             // y val on max x coord
                
                if (tmpY > maxX)                                      // if steeper, this becomes max_x 
                {
                    maxX    = tmpY;                                        
                    maxY    = c.slope;                                  // record slope val of this line
                    maxLocX = j;                                        // point to candList for max 
                }
            }

            // compute first coord, deltaMatch, deltaNgram
            Intersection I  = new Intersection();
            // The first entry for a sentence sits at minBound and carries the absolute statistics
            // of the top line there; later entries hold differences from the previous top line.
            I.coord         = (float)param[dim].minBound;
            for (int t = 0; t < I.deltaMatch.Length; t++)
            {
                I.deltaMatch[t] = clist[minLocX].nGramMatch[t];
                // Number of (t+1)-grams in a hypothesis of wCnt words: with wCnt = 5, t = 0 gives
                // 5 and t = 3 gives 2.
                I.deltaNgram[t] = Math.Max(clist[minLocX].wCnt - t, 0);
            }
            I.deltaIBMwcnt = clist[minLocX].ibmwcnt;
            I.deltaSBPwcnt = clist[minLocX].sbpwcnt;
            // record new value
            int lastWCnt       = clist[minLocX].wCnt;
            int[] lastNGram    = clist[minLocX].nGramMatch;
            int lastIBMwcnt    = clist[minLocX].ibmwcnt;
            int lastSBPwcnt    = clist[minLocX].sbpwcnt;
            intersection.Add(I);
			
            // ---------- min element ----------
            int counter  = 1;
            // Walks the upper envelope left to right, each pass finding the nearest point where a
            // steeper line overtakes the current top line. The top slope strictly increases every
            // pass, so the loop ends.
            while (true)
            {
                Boolean isInterval = false;
                double  newIcoord  = param[dim].maxBound;
                int     newLocX    = -1;
                for (int j = 0; j < clist.Count; j++)
                {
                    Candidate c = clist[j]; 
                    c.slope = c.featValue[dim];

                    // Only lines steeper than the current top and no steeper than the top line at
                    // maxBound can take over; equal slopes are parallel and never cross.
                    if (c.slope < minY || c.slope > maxY || minY - c.slope == 0)
                       continue;

                    // Point where line c meets the current top line, e.g. top b=1 slope 0 and c
                    // with b=0 slope 2 gives x = (0-1)/(0-2) = 0.5.
                    double xcoord = (c.b - clist[minLocX].b) / (minY - c.slope);
                    // Crossings beyond maxBound never qualify because newIcoord starts there;
                    // otherwise the nearest crossing wins.
                    if (xcoord < newIcoord || (xcoord == newIcoord && c.slope > minY))
                    {   // if xcoord is smaller OR if xCoord is same but c.slope is steeper...
                        newIcoord = xcoord;
                        newLocX   = j;
                        isInterval= true;
                    }
                }  // for clist

                // return now because remaining candidates don't intersect within the 
                //    search space (resulting in no further changes to the error stat)
                if (!isInterval) 
                    return;

                minLocX = newLocX; 
                minY    = clist[minLocX].slope;

                I       = new Intersection();
                I.coord = (float)newIcoord;
                for (int j = 0; j < I.deltaMatch.Length; j++)
                {
                    // Differences from the previous top line let a running sum over all sentences'
                    // sorted entries give corpus totals at any coordinate.
                    I.deltaMatch[j] = clist[minLocX].nGramMatch[j] - lastNGram[j];
                    I.deltaNgram[j] = Math.Max(clist[minLocX].wCnt - j, 0) - Math.Max(lastWCnt - j, 0);
                }	
                I.deltaIBMwcnt = clist[minLocX].ibmwcnt - lastIBMwcnt;
                I.deltaSBPwcnt = clist[minLocX].sbpwcnt - lastSBPwcnt;
                intersection.Add(I);
                counter++;

                lastNGram = clist[minLocX].nGramMatch;
                lastWCnt  = clist[minLocX].wCnt;
                lastIBMwcnt = clist[minLocX].ibmwcnt;
                lastSBPwcnt = clist[minLocX].sbpwcnt;
            }
        } // function ComputeIntersection

        /// <summary>Using async thread pool to decode using <id> mod nThreads</summary>
        /// 
        private void AsyncDecode(Object id)
        {
            // Each worker builds its own Decoder; workers share devData, the progress counter and
            // the event array.
            Decoder decoder = new Decoder();
            // Sentences are striped by id: with nThread = 4, worker 1 takes 1, 5, 9 and so on, so
            // no sentence goes to two workers.
            for (int i = (int)id; i < devData.sentCnt; i += SmtModel.nThread)
            {
                devData[i].ThreadID = (int)id;
                devData[i].GetCandidate(decoder, nRound);

                // The lock keeps the shared counter and the console progress line from
                // interleaving across workers.
                lock(this)
                {
                    sntDecoded++;
                    Console.Write("\rMERT {0,2}: round {1,2} sent {2} thread {3,2} [{4}]", curMERT, curRound, sntDecoded, id, Utility.FormatTimeSpan(DateTime.Now, startTime));
                }
            }
            // Signaled after the loop, so the wait in DecodeDevSet ends only when every worker has
            // finished its stripe.
            doneEvent[(int)id].Set();
        }

        public void DecodeDevSet()
        {
            startTime  = DateTime.Now;
            // Reset each round so the progress line counts only this round.
            sntDecoded = 0;

            Console.WriteLine();
            // Events are recreated each round, the old ones closed, and the array length is fixed
            // by SmtModel.nThread when the class loads.
            for (int i = 0; i < SmtModel.nThread; i++) 
            {
                doneEvent[i]?.Close();
                doneEvent[i] = new ManualResetEvent(false);
            }

            for (int i = 0; i < SmtModel.nThread; i++) 
            {                
                doneEvent[i].Reset();
                // Each worker receives its index as state and decodes the sentences matching that
                // index modulo nThread.
                ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncDecode), i);// pass the iteration count number
            }

            // blocks current thread until all events are signaled
            WaitHandle.WaitAll(doneEvent); 
        }

       
        public void CleanMertData()
        {
            devData = null;
            // Defaults are restored in the model first and then copied into param, so the two
            // agree.
            SmtModel.InitDefaultWeight();
            for (int i = 0; i < NF; i++)
    			param[i].weight = SmtModel.weight[i];       // reset param[] to default weight
        }

        /// <summary>smooth search (add diversity)</summary> 
        /// 
        private void DoEstimate(int nbest, int nround)
        {
            int     sentToUpdate    = 0;
            int     sentCnt         = devData.sentCnt;
            curRound                = 0;

            double  bleu;                                        // ranges from [0,1]
            while (curRound < nround)                            // same feat set over iteration
            {
                curRound++;
                // Decoding comes first because BLEU and the line search read the candidates it
                // leaves on devData.
                DecodeDevSet();                                  // trigger new decoding
                sentToUpdate    = 0;
                bleu            = DevData.ComputeBLEU(devData, evalMetric, null);

                // Counts sentences flagged for update after decoding; a count of zero ends tuning
                // below.
                for (int i = 0; i < devData.sentCnt; i++)
                    if (devData[i].update) sentToUpdate++;

                Console.ForegroundColor = ConsoleColor.Cyan;
                Console.Write(" BLEU:{1:F3}", sentToUpdate, bleu * 100);
                Console.Error.WriteLine("\n{0} sentences updated and BLEU = {1:F6}", sentToUpdate, bleu);
                Console.ForegroundColor = ConsoleColor.White;

                nodeRound   = doc.CreateElement("Round");        // recording MERT details
                nodeRound.SetAttribute("id", curRound.ToString());
                nodeRun.AppendChild(nodeRound);
                // Stored in ten-thousandths as an integer: BLEU 0.2534 becomes 2534.
                nodeRound.SetAttribute("oldBLEU", ((int)(bleu * 10000)).ToString());

                nodeWeight  = doc.CreateElement("add");
                nodeWeight.SetAttribute("key", "Dxx-" + ((int)(bleu * 10000)).ToString());
                nodeWeight.SetAttribute("value", string.Join(" ", SmtModel.weight));
                nodeRound.AppendChild(nodeWeight);

                if (sentToUpdate <= 0)                           // no sentence updated, no need to redo
                    break;

                // A new result object for this round, built from the weights decoded this round.
                mr          = new MertResult(SmtModel.weight);

                List<SearchResult> results = new List<SearchResult>();

                // ---- coordinate search
                int convergeCnt     =  0;                       // counts # of converges (stop at 5)
                double preScore     =  0.0;                      // init starting w/ this feature setting
                // Each step scans every free feature and moves only the one whose best interval
                // scores highest.
                for (int step = 0; step < nIter; step++)
                {
                    double  maxDiff       = 0;
                    int     bestMergeID   = 0;                  // default feature
                    double  mergeValue    = param[bestMergeID].weight; // kept unless an interval scores above zero

                    for (int featDimension = 0; featDimension < NF; featDimension++)
                    {
                        // Features with equal bounds are fixed and never searched.
                        if (param[featDimension].minBound == param[featDimension].maxBound)
                            continue;

                        double standardWeight           =  param[featDimension].weight;  // backup
                        // The searched weight is zeroed while its lines are built and restored
                        // after scoring; ComputeIntersection already leaves this dimension out of
                        // b.
                        param[featDimension].weight     =  0.0;
                        // Drops entries left from the previous dimension.
                        intersection.RemoveRange (0, intersection.Count);  

                        for (int sentID = 0; sentID < sentCnt; sentID++)
                        {
                            ComputeIntersection(devData[sentID], featDimension);  // given fID, generate new cand w/ updated y-intersept 
                        }

                        // The sort is important, cuz to save memory, deltaMatch and deltaNgram are not excess cumu value
                        intersection.Sort(new Comparison<Intersection>(CoordCompare));

                        // Sentinel at maxBound closes the last interval; the scoring loop stops
                        // one short of it, so its deltas are never added.
                        Intersection I      =  new Intersection();
                        I.coord             =  (float)(param[featDimension].maxBound);
                        intersection.Add(I);

                        int[]   matchCount            =  new int[4]{0, 0, 0, 0};
                        int[]   totalCount            =  new int[4]{0, 0, 0, 0};
                        // Reference-length totals are rebuilt from the deltas, starting from zero
                        // for this dimension.
                        devData.closestRefLen         =  0;        // uses moving ref (flexible)
                        devData.sbpLen                =  0;

                        // After adding entry step1, the sums hold corpus statistics for every
                        // sentence's top candidate between that entry's coordinate and the next
                        // one's.
                        for (int step1 = 0; step1 < intersection.Count-1; step1++)
                        {
                            for (int i = 0; i < matchCount.Length; i++)
                            {
                                matchCount[i]         += intersection[step1].deltaMatch[i];
                                totalCount[i]         += intersection[step1].deltaNgram[i];
                            }
                            devData.sbpLen            += intersection[step1].deltaSBPwcnt;
                            devData.closestRefLen     += intersection[step1].deltaIBMwcnt;

                            // All entries at minBound are summed before the first interval, up to
                            // the first crossing, is scored.
                            if (intersection[step1 + 1].coord - param[featDimension].minBound < 0.0001)
                                continue;

                            // Corpus score for that interval, from the running counts and the
                            // length totals just set on devData.
                            double lineBLEU = DevData.ComputeBLEU(devData, matchCount, totalCount, evalMetric);
                            if (lineBLEU > maxDiff)
                            {
                                bestMergeID       = featDimension;
                                maxDiff           = lineBLEU;
                                // Midpoint of the interval, e.g. crossings at 0.2 and 0.4 give
                                // 0.3, keeping the new weight off both boundaries.
                                mergeValue        = (intersection[step1].coord+intersection[step1+1].coord)/2;
                            }
                        }
                        param[featDimension].weight = standardWeight;                      // restore backup
                    }  // per feature

                    // One weight moves per step; if no interval scored above zero, param[0] is set
                    // to its own value.
                    param[bestMergeID].weight       = mergeValue;  // apply intersection for update to best featID
                    Console.Error.Write("Feature {0,-2} at {1,7:F4} with BLEU = {2:F6}\r", bestMergeID, param[bestMergeID].weight, maxDiff);

                    // Two consecutive step scores within 1e-5 count as one convergence; the first
                    // step compares against 0.
                    if(Math.Abs(maxDiff - preScore) < 1e-5)        // converged
                    {
                        Console.Error.WriteLine("Convergence {0} BLEU = {1:F6} {2,16}", convergeCnt, maxDiff, ' ');
                        // Records this local optimum; each round collects at most five.
                        results.Add(new SearchResult((float)maxDiff, param));
                        convergeCnt++;

                        if (convergeCnt >= 5) 
                            break;

                        // Seeded from the clock, so perturbations differ between runs.
                        Random rnd                  =  new Random((int)DateTime.Now.Ticks);
                        for (int i = 0; i < NF; i++)
                        {
                            if (param[i].minBound             == param[i].maxBound)
                                continue;

                            // a is 0 to 19, so the shift lies between -0.10 and +0.09; a = 3 moves
                            // a weight by -0.07.
                            int a                   = rnd.Next(20);                               
                            param[i].weight         = param[i].weight+(a-10f)/100f;
                            // Kept strictly inside the bounds: a weight of 0.95 with maxBound 1.0
                            // shifted by +0.09 becomes 0.999.
                            if(param[i].weight      <= param[i].minBound) param[i].weight = param[i].minBound + 0.001;
                            if(param[i].weight      >= param[i].maxBound) param[i].weight = param[i].maxBound - 0.001;
                        }

                        bestMergeID             = -1;
                        // Zeroing maxDiff makes preScore 0, so the convergence test restarts from
                        // the perturbed point.
                        maxDiff                 = 0.0;
                    }
                    preScore                    = maxDiff;
                }  // trial over all weights

                // all searches are done -- now select the best one
                double newBLEU                  = 0.0;
                int index                       = -1;

                // Picks the best converged point.
                for (int step = 0; step < results.Count; step++)
                {
                    // Must beat the best so far, which starts at 0, so results scoring 0 are never
                    // chosen and the first of equal scores wins.
                    if (results[step].bleu      > newBLEU)
                    {
                        index                   = step;
                        newBLEU                 = results[step].bleu;
                    }
                }

                // No line search converged: keep this round's weights and stop.
                if (index < 0)
                    break;

                Console.Error.Write("Best BLEU = {0:F6} with feature weights ", newBLEU);
                float[] newFeatureWeights       = new float[NF];
                for (int i = 0; i < NF; i++)
                {
                    newFeatureWeights[i]        = results[index].weight[i];
                    Console.Error.Write("{0:F5} ", newFeatureWeights[i]);
                }
                Console.Error.WriteLine();
                // The old BLEU is the one measured after this round's decoding; the next round
                // decodes again and measures the saved weights.
                SaveWeight(newFeatureWeights, bleu, newBLEU);
            } // while round exists

            Console.Error.Write("Final weights: \n>>");
            for (int i = 0; i < NF; i++)
                Console.Error.Write("{0:F4} ", param[i].weight);
            
            Console.Error.WriteLine();

            nodeFinal           = doc.CreateElement("Final");
            // Reports mr from the last round that searched, whose new BLEU SaveWeight recorded.
            nodeFinal.SetAttribute("BLEU", mr.newBLEU.ToString());
            nodeWeight          = doc.CreateElement("add");               //<add key: value=  />                
            nodeWeight.SetAttribute("key", "Dxx-"+((int)(mr.newBLEU*10000)).ToString());
            // These weights are read from SmtModel.weight, not from param.
            nodeWeight.SetAttribute("value", string.Join(" ", SmtModel.weight));
            nodeFinal.AppendChild(nodeWeight);
            nodeRun.AppendChild(nodeFinal);
        }


        /// <summary>Store the new feature weights and record the MERT result</summary>
        /// 
        public void SaveWeight(float[] W, double bleu0, double bleu1)
        {
            // Model weights and param are set together so the next decode and the next line search
            // start from the same point.
            SmtModel.SetFeatWeight(W);                          // save
            for (int i = 0; i < NF; i++) param[i].weight = W[i];// update current weight
            mr.UpdateMertResult(W, bleu0, bleu1);
            // Appended once per saved round, so mrList grows by one object each time.
            mrList.Add(mr);
        }       

        public void FinishedMERT()
        {
            Console.WriteLine();
            // Writes every Experiment held in the document, overwriting MERT.xml; before this, Run
            // adds nodes only in memory.
            doc.Save("MERT.xml");
        }

        /// <summary>
        /// Ascending by coordinate; equal coordinates compare as equal, and List.Sort may leave
        /// them in either order.
        /// </summary>
        private static int CoordCompare(Intersection x1, Intersection x2)
        {
            if (x1.coord > x2.coord) 
                   return 1;
            else if (x1.coord < x2.coord) 
                   return -1;
            else
                   return 0;
        }
    }      
}
