/*
 * Parses a bracketed text lattice into one arc list per column and builds the translation chart
 * for it. ReadLattice fills latticeMatrix, then ComputeDistance fills dist with hop counts and
 * arcBetween with arcs grouped by start and end node. BuildChart sizes the span tables, enumerates
 * phrases over spans in order of increasing length, and then calls UpdateFutureScore. A span
 * [start, end] covers columns start to end, which runs from node start to node end + 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rentetia.PhraZ.PhraZDecoder
{
	public class WordLattice : Source
	{
		private int nodeCnt;
		public int NodeCnt
		{
			get { return nodeCnt; }
			set { nodeCnt = value; }
		}
		/// <summary>
		/// Number of arc columns: 3 columns make 4 nodes and a Length of 3.
		/// </summary>
		public override int Length { get { return NodeCnt-1; } }
		private int[,] dist;
		public int[,] Dist
		{
			get { return dist; }
			set { dist = value; }
		}
		public override string Type { get { return "lattice"; } }

		/// <summary>
		/// Matches each column's arc tuples, starting after the column's opening bracket and ending
		/// lazily at the "),(" or final "),)" that closes it.
		/// </summary>
		private static Regex nodeDelimiter = new Regex(@"(?<=(,\()|(^\(\())(\(.+?\),)(?=(\),\()|(\),\)$))");
		/// <summary>
		/// Splits a column between arc tuples at each comma after a closing parenthesis; the empty
		/// piece after the last comma is filtered out where the split is used.
		/// </summary>
		private static Regex arcDelimiter = new Regex(@"(?<=\)),");
		/// <summary>
		/// Replacing with "" deletes all whitespace before parsing, not only repeated spaces.
		/// </summary>
		private static Regex RemoveMultipleSpace = new Regex (@"\s+");
		/// <summary>
		/// Adding two sentinels still fits in an int, and pairs with no path keep exactly this
		/// value, which is what IsConnected tests for.
		/// </summary>
		private static int kUNREACHABLE = 999999;
		private List<List<LatticeArc>> latticeMatrix;
		public List<LatticeArc> this[int index]
		{
			get { return latticeMatrix[index]; }
		}

		/// <summary>
		/// Holds the arcs that leave node start and land on node end; an entry stays null when
		/// there is no such arc.
		/// </summary>
		private List<LatticeArc>[,] arcBetween;
		public List<LatticeArc> this[int start, int end]
		{
			get { return arcBetween [start, end]; }
		}

		/// <summary>
		/// ReadLattice must come first because BuildChart sizes its tables from Length and reads
		/// dist and arcBetween.
		/// </summary>
		public WordLattice(string plfSent)
		{
			latticeMatrix = new List<List<LatticeArc>>();
			ReadLattice(plfSent);
			BuildChart();
		}

		public void ReadLattice(string plfSent)
		{
			plfSent = RemoveMultipleSpace.Replace(plfSent, "");
			// A malformed string is only reported, and parsing goes on with whatever columns the
			// regex finds.
			if (!plfSent.StartsWith("((('") || !plfSent.EndsWith("),),)"))
				Console.Error.WriteLine("Syntax Error when parsing word lattice :\n{0}", plfSent);	
			int col = 0;
			MatchCollection localMatchList = nodeDelimiter.Matches(plfSent);
			foreach (Match localMatch in localMatchList)
			{
				List<LatticeArc> localArcList = new List<LatticeArc>();
				string[] localArcStringList = arcDelimiter.Split(localMatch.Value).Where(s => !(string.IsNullOrEmpty(s))).ToArray();
				foreach (string localArcString in localArcStringList)
					localArcList.Add(new LatticeArc(col, localArcString));
				latticeMatrix.Add(localArcList);
				col += 1;
			}
			// There is one node more than there are columns, because the last node has no outgoing
			// arcs.
			NodeCnt = latticeMatrix.Count + 1;
			dist = new int[NodeCnt,NodeCnt];
			arcBetween = new List<LatticeArc>[NodeCnt, NodeCnt];
			ComputeDistance();
		}

		/// <summary>
		/// Gives each direct arc a distance of 1, whatever its Dist2next, then relaxes through
		/// every intermediate node k. dist[i, j] ends as the fewest arcs from i to j, so arcs 0→1
		/// and 1→3 give dist[0, 3] = 2. i + Dist2next must stay below NodeCnt or the array write
		/// throws.
		/// </summary>
		public void ComputeDistance()
		{
			int i = 0;
			int j = 0;
			while (i < NodeCnt) {
				j = 0;
				for (; j < NodeCnt; j++)
					dist [i, j] = i == j ? 0 : kUNREACHABLE;
				i++;
			}
			i = 0;
			int length, end;
			for (; i < NodeCnt-1; i++) {
				var arcList = latticeMatrix [i];
				j = 0;
				for (; j < arcList.Count; j++) {
					length = arcList [j].Dist2next;
					end = i + length;
					dist [i, end] = 1;
					if (arcBetween [i, end] == null)
						arcBetween [i, end] = new List<LatticeArc> ();
					arcBetween [i, end].Add (latticeMatrix [i] [j]);
				}
			}
			//Dynamic Programming to fill in unreachable spans
			int k;
			for (k = 0; k < NodeCnt; k++)
			{
				i = 0;
				for (; i < NodeCnt; i++)
				{
					j = 0;
					for (; j < NodeCnt; j++)
					{
						int newDist = dist[i, k] + dist[k, j];
						if (dist[i, j] > newDist)
							dist[i, j] = newDist;
					}
				}
			}
		}

		public bool IsConnected(int start, int end)
		{
			return (dist[start, end] != kUNREACHABLE);
		}

		public override void BuildChart()
		{
			Chart = new TranslationChart(this);
			InitTable();
			EnumerateAllPhrases();
			UpdateFutureScore();
		}

		/// <summary>
		/// Every table is Length by Length and indexed by inclusive column span; future costs start
		/// at float.MinValue.
		/// </summary>
		public override void InitTable()
		{
			//initialize FutureCostChart and PhraseOptions

			Chart.FutureCostChart = new float[Length, Length];
			Chart.PhraseChart = new List<TranslationOption>[Length, Length];
			Chart.PhraseLengthChart = new IDictionary<string, byte>[Length, Length];
			Chart.PhrasePathCostChart = new IDictionary<string, float>[Length, Length];
			for (int i = 0; i < Length; i++)
			{
				for (int j = 0; j < Length; j++)
				{
					Chart.FutureCostChart[i, j] = float.MinValue;
					Chart.PhraseChart[i, j] = new List<TranslationOption>();
					Chart.PhraseLengthChart[i, j] = new Dictionary<string, byte>();
					Chart.PhrasePathCostChart[i, j] = new Dictionary<string, float>();
				}
			}

		}

		/// <summary>
		/// Shorter spans are handled first so that their phrase lengths and costs exist when a
		/// longer span combines them. PhraseLengthChart is rebuilt here, which discards anything
		/// stored in it before.
		/// </summary>
		public override void EnumerateAllPhrases()
		{
			IsCovered = new bool[Length];

			Chart.PhraseLengthChart = new Dictionary<string, byte>[Length, Length];
			for (int i = 0; i < Length; i++)
			{
				for (int j = 0; j < Length; j++)
					Chart.PhraseLengthChart[i, j] = new Dictionary<string, byte>();
			}
			//enumerate all possible phrases(translation options) for spans in the given lattice
			for (int spanLength = 0; spanLength < Length; spanLength++)
			{
				for (int start = 0; start < Length - spanLength; start++)
				{
					int end = start + spanLength;
					List<LatticeArc> arcs = this[start, end + 1];
					//enumerate all basic phrases
					EnumerateBasicPhrases(start, end, arcs);
					//enumerate phrases for spans greater than 1
					EnumerateCombinedPhrases(start, end);
				}
			}
		}

		public void EnumerateBasicPhrases(int start, int end, List<LatticeArc> arcs)
		{
			if (arcs == null)
				return;
			string word=null;
			foreach (LatticeArc arc in arcs)
			{
				if (!arc.IsNullArc())
				{
					word = arc.Label;
					if (arc.Translation != "<null>")//Translation provided in arc (typically each source word carries its own translation):
					{
						AddPartialTranslationOptions(start, end, arc.Label, arc.Translation, arc.Cost);
						AddCommonTranslationOptions(start, end, word, arc.Cost);
					}
					else	//no translation provided, typically translation lookup in the phrase table:
					{
						// An unknown-word option is added only when the lookup finds nothing.
						if (!AddCommonTranslationOptions(start, end, word, arc.Cost))
							AddUNKPhrase(start, end, word, arc.Cost);
					}
				}
				else
				{
					// A null arc is stored as "<null>" with a word length of 0, so combining it
					// with a neighbour leaves that neighbour's phrase unchanged.
					word = "<null>";
					Chart.PhraseLengthChart[start, end].Add(word, 0);
					Chart.PhrasePathCostChart[start, end].Add(word, arc.Cost);
				}
			}
		}

		/// <summary>
		/// Uses only the first split node mid, scanning from the left, that start reaches and that
		/// reaches end + 1. For span 0..2 it first tries mid 1 by checking dist[0, 1] and dist[1,
		/// 3].
		/// </summary>
		public void EnumerateCombinedPhrases(int start, int end)
		{
			if (start == end)
				return;
			for (int mid = start + 1; mid <= end; mid++)
			{
				if (IsConnected(start, mid) && IsConnected(mid, end + 1))
				{
					CombinePhrasesFromSmallSpans(start, mid - 1, end);
					return;
				}
			}
		}

		/// <summary>
		/// Joins every left phrase with every right phrase, adding their stored word counts and
		/// path costs. It skips pairs longer than Model.MAX_PHRASELEN and phrases already recorded
		/// for the span.
		/// </summary>
		public void CombinePhrasesFromSmallSpans(int start, int mid, int end)
		{
			//combine each pair of half spans
			IDictionary<string, byte> leftPhrases = Chart.PhraseLengthChart[start, mid];
			IDictionary<string, byte> rightPhrases = Chart.PhraseLengthChart[mid + 1, end];
			if (leftPhrases.Count == 0 || rightPhrases.Count == 0)
				return;
			int nullnum = 0;
			int leftwcnt = 0;
			int rightwcnt = 0;
			float pathCost = 0.0f;
			string newword;
			foreach (string leftphrase in leftPhrases.Keys)
			{
				foreach (string rightphrase in rightPhrases.Keys)
				{
					leftwcnt = leftPhrases[leftphrase];
					rightwcnt = rightPhrases[rightphrase];
					if ((nullnum = leftwcnt + rightwcnt) > Model.MAX_PHRASELEN)
						continue;//combined phrase too long
					// A total of zero gives "<null>", and a side of length zero adds no text, so
					// "a b" joined with "<null>" stays "a b" with length 2.
					newword = nullnum == 0 ? "<null>" : leftwcnt == 0 ? rightphrase : rightwcnt == 0 ? leftphrase : leftphrase + " " + rightphrase;
					if (Chart.PhraseLengthChart[start, end].ContainsKey(newword))
						continue; //check existence in the dictionary first
					AddCommonTranslationOptions(start, end, newword, pathCost = (Chart.PhrasePathCostChart[start, mid][leftphrase] + Chart.PhrasePathCostChart[mid + 1, end][rightphrase]));
					Chart.PhraseLengthChart[start, end][newword] = (byte)nullnum;
					Chart.PhrasePathCostChart[start, end][newword] = pathCost;
				}
			}

		}
		/// <summary>
		/// Returns the base result, which EnumerateBasicPhrases uses to decide whether to add an
		/// unknown-word option.
		/// </summary>
		public override bool AddCommonTranslationOptions(int beg, int end, string phrase, float pathScore = 0)
		{
			bool found = base.AddCommonTranslationOptions(beg, end, phrase, pathScore);

			// Records every phrase with length 1, whatever its real word count, so that longer
			// spans can combine it; CombinePhrasesFromSmallSpans then sets the real length and cost.
			Chart.PhraseLengthChart[beg, end][phrase] = 1;
			Chart.PhrasePathCostChart[beg, end][phrase] = pathScore;
			return found;

		}
		/// <summary>
		/// Adds the arc's own translation as an option and marks columns beg to end as covered.
		/// </summary>
		public override void AddPartialTranslationOptions(int beg, int end, string source, string translation, float pathCost = 0)
		{
			TranslationOption onePhrase = new PartialTranslationOption(source, translation);
			Chart.PhraseChart[beg, end].Add(onePhrase);
			onePhrase.PathCost = pathCost;
			// A source word already recorded for this span keeps one entry.
			Chart.PhraseLengthChart[beg, end][source] = 1;
			Chart.PhrasePathCostChart[beg, end][source] = pathCost;
			for (int i = beg; i <= end; i++)
				IsCovered[i] = true;
		}

		/// <summary>
		/// Only PhraseChart gets this option; the word is already in the length and cost charts
		/// because the AddCommonTranslationOptions override records it even when nothing is found.
		/// </summary>
		public void AddUNKPhrase(int beg, int end, string phrase, float pathScore=0)
		{
			TranslationOption tr = new UNKTranslationOption(phrase, pathScore);
			Chart.PhraseChart[beg, end].Add(tr);
		}

	}


}
