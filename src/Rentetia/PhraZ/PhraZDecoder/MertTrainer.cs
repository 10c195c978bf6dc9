/*
 * Tunes the feature weights by minimum error rate training on the development set. Run repeats
 * NMERT independent trainings and averages their dev scores. Each RunOneMERT alternates decoding
 * with the current weights and coordinate-wise line search over each sentence's accCandList. For
 * every feature, LinearSearch calls ComputeIntersection per sentence to collect the points along
 * that weight where the top candidate changes, with the change in BLEU statistics at each point.
 * It then sweeps the sorted points, scores every interval, and moves the single best weight to the
 * midpoint of its best interval. Converged searches are gathered across random restarts, and
 * SaveWeight writes the best one into Model before the next decode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rentetia.Basics;
using System.Xml;

namespace Rentetia.PhraZ.PhraZDecoder
{
    //Refer to Moses MERT for some details.
	public class MertTrainer
	{
        /// <summary>
        /// Holds the breakpoints of all sentences for the dimension currently searched;
        /// LinearSearch clears it for each dimension.
        /// </summary>
        private List<Intersection> intersection = new List<Intersection>();

        /// <summary>
        /// Ascending order by coord, for List.Sort.
        /// </summary>
        private static int CoordCompare(Intersection x1, Intersection x2)
		{
			if (x1.coord > x2.coord) return 1;
			else if (x1.coord < x2.coord) return -1;
            else return 0;
		}

		//compute the piece-wise linear function for (dim, ds)
		private void ComputeIntersection(DevSent ds, int dim)
		{
			
			// Each candidate's model score along dim is a line: the slope is its value for feature
			// dim, and the intercept b is the weighted sum of its other features. For example,
			// feature values (2, 1) with weight 0.5 on feature 1 and dim 0 give slope 2 and b 0.5.
			List<DevCandidate> candList = ds.accCandList;

			// Finds the candidate on top at minBound, where the envelope starts, and the slope of
			// the one on top at maxBound, which bounds the slopes that can take over.
			double maxValue = Double.MinValue;
			double maxValueAtMax = Double.MinValue;
			double minSlope = Double.MinValue;
			double maxSlope = Double.MinValue;
			
			int minSlopeIdx = 0;
			int maxSlopeIdx = 0;
			
			int k = 0;
			
			foreach (DevCandidate cd in candList) {
				cd.slope = cd.featValue[dim];
				cd.b = 0.0f;
				for (int i = 0; i < param.Length; i++) {
					if (i != dim)
						cd.b += (float)param[i].weight * cd.featValue[i];
				}

				if (cd.slope * param[dim].minBound + cd.b > maxValue) {
					maxValue = cd.slope * param[dim].minBound + cd.b;
					minSlope = cd.slope;
					minSlopeIdx = k;
				}

				if (cd.slope * param[dim].maxBound + cd.b > maxValueAtMax) {
					maxValueAtMax = cd.slope * param[dim].maxBound + cd.b;
					maxSlope = cd.slope;
					maxSlopeIdx = k;
				}
				k++;
			}

			// The first breakpoint, at minBound, carries the full statistics of the starting top
			// candidate rather than a delta, so the sweep in LinearSearch starts from real totals.
			// deltaNgram[i] is its number of (i+1)-grams; for example, 5 words give 5, 4, 3, 2 for
			// the first four orders.
			Intersection isection = new Intersection();
			isection.coord = (float)param[dim].minBound;
			for (int i = 0; i < isection.deltaNgram.Length; i++)
			{
				isection.deltaMatch[i] = candList[minSlopeIdx].nGramMatch[i];
				isection.deltaNgram[i] = Math.Max(candList[minSlopeIdx].wCnt - i, 0);
			}

			isection.deltaSBPwcnt = candList[minSlopeIdx].sbpwcnt;
			isection.deltaIBMwcnt = candList[minSlopeIdx].ibmwcnt;
			// Statistics of the current top candidate, kept so that later breakpoints can store
			// differences from it.
			int hypoLen = candList[minSlopeIdx].wCnt;
			int[] nGramMatch = candList[minSlopeIdx].nGramMatch;
			int ibmwcnt = candList[minSlopeIdx].ibmwcnt;
			int sbpwcnt = candList[minSlopeIdx].sbpwcnt;
			
			intersection.Add(isection);
			
			int nIntersections = 1;
			// Walks the upper envelope left to right; each pass finds the next line that overtakes
			// the current top.
			while (true)
			{
				bool foundSteeper = false;
				double foundX = param[dim].maxBound;
				int foundSteeperIdx = -1;

				k = 0;
				foreach(DevCandidate cd in candList) {
					cd.slope = cd.featValue[dim];
					// Only lines steeper than the current top, and no steeper than maxSlope, can
					// overtake it to the right. Equal slopes are parallel and are skipped, which
					// also avoids a zero divisor below.
					if (cd.slope < minSlope || cd.slope > maxSlope || minSlope - cd.slope == 0)
					{
                        k++;
						continue;
					}

					// This is where the line meets the current top: solving b + s·x = bTop +
					// sTop·x. For example, a top with slope 1 and b 2 against a line with slope 3
					// and b 0 gives (0 - 2) / (1 - 3) = 1.
					double thisX = (cd.b - candList[minSlopeIdx].b) / (minSlope - cd.slope);
					
					// The nearest crossing wins. The search starts from maxBound, so crossings
					// beyond maxBound are never kept.
					if ((thisX < foundX) || (thisX == foundX && cd.slope > minSlope))
					{
						foundX = thisX;
						foundSteeperIdx = k;
						foundSteeper = true;
					}

                    k++;
				}

				// No line overtakes the top before maxBound, so the envelope for this sentence is
				// complete.
				if (!foundSteeper)
				{
					return;
				}

				minSlopeIdx = foundSteeperIdx;
				minSlope = candList[minSlopeIdx].slope;
				isection = new Intersection();
				isection.coord = (float)foundX;
				// Stores the changes from the previous top, so running sums in LinearSearch equal
				// the current top's statistics. For example, going from 5 to 3 words gives
				// deltaNgram of -2 for each of the first four orders.
				for (int i = 0; i < isection.deltaMatch.Length; i++)
				{
					isection.deltaMatch[i] = candList[minSlopeIdx].nGramMatch[i] - nGramMatch[i];
					isection.deltaNgram[i] = Math.Max(candList[minSlopeIdx].wCnt - i, 0) - Math.Max(hypoLen - i, 0);
				}

				isection.deltaIBMwcnt = candList[minSlopeIdx].ibmwcnt - ibmwcnt;
				isection.deltaSBPwcnt = candList[minSlopeIdx].sbpwcnt - sbpwcnt;

				intersection.Add(isection);
				
				++nIntersections;
				
				// The new top becomes the baseline for the next delta.
				nGramMatch = candList[minSlopeIdx].nGramMatch;
				hypoLen = candList[minSlopeIdx].wCnt;
				ibmwcnt = candList[minSlopeIdx].ibmwcnt;
				sbpwcnt = candList[minSlopeIdx].sbpwcnt;
			}
		}

        private static event ShowMessageHandler ShowRegularMessage;
		
		/// <summary>
		/// The log works as in Decoder: the new experiment's ID is one above the first child's, and
		/// a missing file starts a fresh root.
		/// </summary>
		public static void InitXMLLogFile() {
			doc = new XmlDocument();
            doc.XmlResolver = null;

            try { doc.Load(Model.MERT_XML_FILE); }
            catch (Exception)
            {
                doc = new XmlDocument();
            }

            if (doc.DocumentElement == null)
            {
                root = doc.CreateElement("Experiments");
                doc.AppendChild(root);
            }

            root = doc.DocumentElement;

            nodeExp = doc.CreateElement("Experiment");

            try { curExpID = int.Parse(root.FirstChild.Attributes["ID"].Value); }
            catch { curExpID = 0; }

            nodeExp.SetAttribute("ID", (curExpID + 1).ToString());
        
            nodeExp.SetAttribute("Start", DateTime.Now.ToString());
		}

        public void AddXMLNodeBeforeOneMERT(int id)
		{
            nodeRun = doc.CreateElement("Run");
            nodeExp.AppendChild(nodeRun);
            nodeRun.SetAttribute("ID", id.ToString());
			nodeRun.SetAttribute("Start", DateTime.Now.ToString());	
		}

        /// <summary>
        /// The round ID is two digits, for example "03". Weights are written right-aligned in width
        /// 5 with two decimals, for example " 0.50". The score is a percentage.
        /// </summary>
        public void AddXMLNodeBeforeOneRound(int curRound, double score)
        {
            nodeRound = doc.CreateElement("Round");
            nodeRound.SetAttribute("ID", String.Format("{0:00}", curRound));
            nodeRun.AppendChild(nodeRound);
            nodeRound.SetAttribute("weight", string.Join(" ", Array.ConvertAll(Model.weights, d => String.Format("{0,5:F2}", d))));
            nodeRound.SetAttribute("score", String.Format("{0:F2}", score * 100));
        }

		/// <summary>
		/// devScore must already hold this run's dev evaluation, which RunOneMERT sets just before
		/// the call.
		/// </summary>
		public void AddXMLNodeAfterOneMERT()
		{
            nodeFinal = doc.CreateElement("Final");
            nodeFinal.SetAttribute("devScore", string.Join(" ", Array.ConvertAll(devScore, d => String.Format("{0:F2}", d * 100))));
            nodeFinal.SetAttribute("optScore", String.Format("{0:F2}", optimizedScore * 100));
            nodeFinal.SetAttribute("optWeight", string.Join(" ", Model.weights));
            nodeRun.AppendChild(nodeFinal);
            nodeRun.SetAttribute("End", DateTime.Now.ToString());
		}

		/// <summary>
		/// Called once after all runs. Only here is the experiment prepended to the root and the
		/// file saved.
		/// </summary>
		public void AddXMLNodeAfterAllMERTs(double[] score)
		{
            nodeExp.SetAttribute("End", DateTime.Now.ToString());
            nodeExp.SetAttribute("devScore", string.Join(" ", Array.ConvertAll(score, d => String.Format("{0:F2}", d * 100))));
            nodeExp.SetAttribute("Features", string.Join(" ", Model.FEATTEMPLS));
            nodeExp.SetAttribute("TRMDir", string.Join(" ", Model.TR_MODEL_DIRS));
            nodeExp.SetAttribute("LMDir", string.Join(" ", Model.L_MODEL_DIRS));

            root.InsertBefore(nodeExp, root.FirstChild);
			doc.Save(Model.MERT_XML_FILE);
		}

        public void MERTInitialSettingCaption(FEATPARAM[] param, ConsoleColor color) {
            using (StringWriter sw = new StringWriter()) {

                Console.ForegroundColor = color;
			    sw.WriteLine("\nInitial MERT settings: ");
                for (int i = 0; i < param.Length; i++)
				    sw.WriteLine("  >> param[{0,2}] = {1}", i, param[i]);
                sw.WriteLine();
                ShowRegularMessage(this, new MessageArgs(sw.ToString()), true);

                Console.ResetColor();
            }
        }
		
		public void StartOneMERTCaption(int round, ConsoleColor color)
		{
            using (StringWriter sw = new StringWriter()) {
                Console.ForegroundColor = color;
	            sw.WriteLine("MERT  {0,2}", round);
                ShowRegularMessage(this, new MessageArgs(sw.ToString()), true);

                Console.ResetColor();
            }
		}

		public void FinishOneMERTCaption(FEATPARAM[] param, TimeSpan tSpan, ConsoleColor color)
		{
            using (StringWriter sw = new StringWriter()) {
                Console.ForegroundColor = color;
                sw.Write("Final weights: ");
                for (int i = 0; i < param.Length; i++)
				    sw.Write("{0:F4} ", param[i].weight);
                ShowRegularMessage(this, new MessageArgs(sw.ToString()), true);

                Console.ResetColor();
            }
		}

		/// <summary>
		/// The label is shown before the color is changed, and the number after, so only the number
		/// goes out under the new color.
		/// </summary>
		public void FinishOneRoundCaption(double score, ConsoleColor color)
		{
            using (StringWriter sw = new StringWriter()) {
                sw.Write(", optimized Score = ");
                ShowRegularMessage(this, new MessageArgs(sw.ToString()), false);
                StringWriter sw1 = new StringWriter();
                Console.ForegroundColor = color;
                sw1.Write("{0:F2}", score * 100);
                ShowRegularMessage(this, new MessageArgs(sw1.ToString()), true);

                Console.ResetColor();
            }		    
	    }
		
		public void FinishMERTDecodingCaption(int nRound, int nUpdated, double score, ConsoleColor color)
		{
            using (StringWriter sw = new StringWriter()) {
                // The text is kept in cache so that ReachToALocalOptimumCaption can reprint it
                // after \r; it has to be set here first.
                cache = String.Format("Round {0,2}: {1,2} sentences updated, decoding score = ", nRound, nUpdated);
                sw.Write(cache);
                ShowRegularMessage(this, new MessageArgs(sw.ToString()), false);
                StringWriter sw1 = new StringWriter();
                Console.ForegroundColor = color;
                sw1.Write("{0:F2}", score * 100);
                ShowRegularMessage(this, new MessageArgs(sw1.ToString()), false);

                Console.ResetColor();
            }
		}

		public void MaxScoreOfAllDirectionCaption(int maxDir, double weight, double maxScore, ConsoleColor color)
		{
            using (StringWriter sw = new StringWriter()) {
                Console.ForegroundColor = color;

                sw.Write("        Feature {0,-2} at {1,7:F4} with Score = {2:F4}\r", maxDir, weight, maxScore);
                ShowRegularMessage(this, new MessageArgs(sw.ToString()), true);

                Console.ResetColor();
            }		    
        }
		
		public void ReachToALocalOptimumCaption(int nConverged, double maxScore, ConsoleColor color)
		{
            using (StringWriter sw = new StringWriter()) {
                Console.ForegroundColor = ConsoleColor.DarkCyan;
                sw.Write("\r{0} ", cache);
                Console.ForegroundColor = color;
                sw.Write("Convergence {0} = {1:F4}", nConverged, maxScore);
                ShowRegularMessage(this, new MessageArgs(sw.ToString()), true);

                Console.ResetColor();
            }		    
        }


        public void StartOneDecode(int round, ConsoleColor color)
		{
            using (StringWriter sw = new StringWriter()) {
                Console.ForegroundColor = color;
                sw.WriteLine("Decode  {0,2}", round);
                ShowRegularMessage(this, new MessageArgs(sw.ToString()), true);

                Console.ResetColor();
            }
		}

        public void FinishOneDecodeCaption()
		{}	    
		
		private string cache;

		/// <summary>
		/// The decoder is shared with Run. Its Data is read as DevData, and each round calls its
		/// Decode.
		/// </summary>
		private Decoder d;

		//current best translation result
		private MertResult mertResult;
		private List<MertResult> mertResultList = new List<MertResult>();

		private DevData data;

		private Random rand;

		/// <summary>
		/// Filled with the three dev scores by RunForSelfTesting at the end of RunOneMERT, and
		/// summed across runs in Run.
		/// </summary>
		private double[] devScore = new double[3];
		private double decodedScore = 0.0;

		private double maxCoord;

		//best score after one round linear search
		private double maxScore;
		private double optimizedScore = 0.0;
        
		//Iterate over each direction of hypothesis space and find the best direction
		//that brings the greatest increment.
		private int maxDim;

		/// <summary>
		/// InitMERT loads each weight with its bounds and throws if the bounds are inconsistent.
		/// </summary>
		public MertTrainer(Decoder d)
		{
			data = d.Data as DevData;
			this.d = d;
            param = new FEATPARAM[Model.NFEAT];
            intersection = new List<Intersection>();
            rand = new Random((int)DateTime.Now.Ticks);
			InitMERT();
		}

		 /// <summary>
		 /// Each of the NMERT runs uses a fresh trainer. Their dev scores are averaged, and the
		 /// last trainer writes the experiment-level XML.
		 /// </summary>
		 public static void Run(Decoder d)
		 {
             MertTrainer.ShowRegularMessage += new ShowMessageHandler(MessageManager.ShowRegularMessage);

             MertTrainer.InitXMLLogFile();
			 MertTrainer mert= null;

			 double[] score = new double[3];
			 for (int i = 0; i < Model.NMERT; i++)
			 {
				 mert = new MertTrainer(d);
				 // The initial settings are shown only for the first run.
				 if (i == 0) {
                     mert.MERTInitialSettingCaption(mert.param, System.ConsoleColor.White);
                 }
                 mert.RunOneMERT(i + 1);
				 Misc.AddTo(score, mert.devScore);
			 }

			 Misc.Average(score, Model.NMERT);

             mert.AddXMLNodeAfterAllMERTs(score);
		 }
		
		
		
		/// <summary>
		/// Every run starts from the default weights with cleared n-best lists, so runs begin at
		/// the same point.
		/// </summary>
		private void CleanForMERT()
		{
			//Clean the N-Best list in every decoding result
			data.CleanForMERT();

			//Initialize the weight of component functions
            Model.SetDefaultWeights();

            for (int i = 0; i < param.Length; i++)
			{
				param[i].weight = Model.weights[i];
			}
		}
		
		private void RunOneMERT(int id)
		{

			CleanForMERT();
			
            AddXMLNodeBeforeOneMERT(id);
			StartOneMERTCaption(id, System.ConsoleColor.Magenta);
			DateTime startTime = DateTime.Now;

			int nUpdated = 0;
			int nRound = 0;
			int nConverged = 0;
			double score = 0;
			
			List<SearchResult> searchResults = new List<SearchResult>();
			
			// Runs at most NROUND rounds; inside the loop nRound counts from 1, and RuntimeInfo
			// gets the 0-based round.
			while (nRound++ < Model.NROUND)
			{
				RuntimeInfo.curRound = nRound - 1;
				d.Decode();
				decodedScore = BLEU.Compute(data, Model.METRIC, ref nUpdated);
				FinishMERTDecodingCaption(nRound, nUpdated, decodedScore, System.ConsoleColor.Cyan);
				
				//save ROUNDs of decoding to XML file
                AddXMLNodeBeforeOneRound(nRound, decodedScore);

				mertResult = new MertResult(Model.weights);	
				
				// The caption reports nUpdated as the number of sentences updated; zero or less
				// ends the rounds before any line search.
				if (nUpdated <= 0)
				{
                    ShowRegularMessage(this, new MessageArgs(", no update, terminated!"), true);
					break;		
				}

				searchResults.Clear();
				nConverged = 0;
				// Runs up to NITER line searches, each moving one weight. A change below 1e-5
				// counts as converged: the result is recorded and the weights are jittered for a
				// restart. Five convergences end the round. score persists across rounds.
				for (int i = 0; i < Model.NITER; i++)
				{
					LinearSearch();
					if (Math.Abs(maxScore - score) < 0.00001)
					{
						searchResults.Add(new SearchResult((float)maxScore, param));
                        if (++nConverged >= 5)
							break;
						RandomizeWeights();
					}
					// Updated after the check, so each search is compared with the one before it.
					score = maxScore;
				}
                //*************************enough for one round*******************//
                SaveWeight(searchResults);        
				FinishOneRoundCaption(optimizedScore, System.ConsoleColor.Green);
			}

			// The final dev evaluation decodes with the weights that SaveWeight left in Model.
			devScore = d.RunForSelfTesting();
            AddXMLNodeAfterOneMERT();
			DateTime endTime = DateTime.Now;
			FinishOneMERTCaption(param, endTime - startTime, System.ConsoleColor.White);
		}
		
		private void LinearSearch()
		{
			double curScore = 0.0f;
			
			maxDim = -1;
			maxScore = 0.0f;
			maxCoord = 0.0f;
			
			//Iterate over each direction of hypothesis space and find the best direction
			//that brings the greatest increment.
			for (int i = 0; i < FeatureManager.nFeat; ++i)
			{
				intersection.RemoveRange(0, intersection.Count);
				double temp = param[i].weight;
				// Zeroed so the weight does not enter the intercepts, and restored after this
				// dimension's sweep.
				param[i].weight = 0.0;

                foreach (DevSent ds in data.sentList)
					ComputeIntersection(ds, i);

				//Sort all the points we just computed in ComputeIntersection() from small to big
				intersection.Sort(CoordCompare);
				
				// A closing point at maxBound gives the last interval an end.
				Intersection T = new Intersection();
				T.coord = (float)param[i].maxBound;
				intersection.Add(T);

				int[] nGramMatch = new int[4];//[nBleuOrder];

				int[] ngramCount = new int[4];//[nBleuOrder];
				// The length totals live on data and are reset here, then summed from the deltas
				// like the n-gram counts.
				data.closestRefLen = 0;
				data.sbpLen = 0;
				
				//the main loop of Efficient Line Search
				for (int k = 0; k  < intersection.Count - 1; ++k)
				{
					// After adding breakpoint k, the sums equal the totals of every sentence's top
					// candidate just right of coord k.
					for (int j = 0; j  < nGramMatch.Length; ++j)
					{
						nGramMatch[j] += intersection[k].deltaMatch[j];
						ngramCount[j] += intersection[k].deltaNgram[j];
					}
					
					data.sbpLen += intersection[k].deltaSBPwcnt;
					data.closestRefLen += intersection[k].deltaIBMwcnt;
					
					//coordinate constraint: the entries at minBound are summed before the interval
					//up to the first crossing is scored
					if (intersection[k + 1].coord - param[i].minBound < 0.0001)
						continue;
					
					// Scores the interval between coord k and coord k + 1.
					curScore = BLEU.Compute(data, nGramMatch, ngramCount, Model.METRIC);

					// maxScore starts at 0, so only a positive score is kept, and strict > keeps
					// the first best across dimensions and intervals.
					if (curScore > maxScore)
					{
						maxDim = i;
						maxScore = curScore;
						// The midpoint of the best interval, for example 0.2 and 0.6 give 0.4.
						maxCoord = (intersection[k].coord + intersection[k + 1].coord)/2;
					}
				}

				param[i].weight = temp;
			}
			
			// If no direction scores above zero, maxDim stays -1 and the weights stay.
			if (maxDim >= 0)
				param[maxDim].weight = maxCoord;
		}
		
		/// <summary>
		/// Features with equal bounds are left alone. Next(20) gives 0 to 19, so each shift is
		/// -0.10 to +0.09, and a weight landing on or past a bound is set 0.001 inside it. For
		/// example, 0.95 with range 19 and maxBound 1.0 gives 1.04, which becomes 0.999.
		/// </summary>
		private void RandomizeWeights()
		{
			for (int i = 0; i < FeatureManager.nFeat; ++i)
			{
				if (param[i].minBound == param[i].maxBound) continue;
				
				int range = rand.Next(20);
				param[i].weight += (range - 10.0f) / 100;
				if (param[i].weight <= param[i].minBound)
					param[i].weight = param[i].minBound + 0.001;
				if (param[i].weight >= param[i].maxBound)
					param[i].weight = param[i].maxBound - 0.001;
			}
		}
		
		//Save the best score and the corresponding weight 
		private void SaveWeight(List<SearchResult> searchResults)
		{
			// Picks the highest recorded score, which must be above zero.
			optimizedScore = 0.0;

			int maxIdx = -1;
			for (int i = 0; i < searchResults.Count; i++)
			{
				if (searchResults[i].score > optimizedScore) {
					maxIdx = i;
                    optimizedScore = searchResults[i].score;
                }
			}
			// No line search converged above zero: the round's weights stay.
			if (maxIdx < 0)
				return;
			
            float[] weight = new float[FeatureManager.nFeat];
			for (int i = 0; i < FeatureManager.nFeat; ++i) weight[i] = searchResults[maxIdx].weight[i];

            Model.SetFeatWeight(weight);

			for (int i = 0; i < param.Length; i++)
			{
				param[i].weight = weight[i];
			}

			// mertResult was created this round with the weights before the search; it now gets
			// the chosen weights, the decode score and the optimized score.
			mertResult.UpdateMertResult(weight, decodedScore, optimizedScore);
			mertResultList.Add(mertResult);
		}
		
		private void InitMERT()
		{
			for (int i = 0; i < FeatureManager.nFeat; ++i)
			{
				param[i].weight = Model.weights[i];
				param[i].minBound = FeatureManager.arrLowerBoundWeight[i];
				param[i].maxBound = FeatureManager.arrUpperBoundWeight[i];
				
				// Each weight must lie within [minBound, maxBound], and the bounds must not be
				// inverted.
				if ((param[i].minBound > param[i].maxBound) ||
					(param[i].minBound > param[i].weight) || (param[i].maxBound < param[i].weight))
				{
					throw new Exception("Wrong Init of weight or bound");
				}
			}
		}
		
        private FEATPARAM[] param;
		
		private static XmlDocument doc = null;
        private static int curExpID = 0;
        private static XmlElement root, nodeExp, nodeRun, nodeRound, nodeFinal;
    }
}
