/*
 * Extracts distinct n-best translations. The constructor pushes one path per final hypothesis.
 * GetNBestPath then repeatedly pops the best path, keeps it if its translation is new, and pushes
 * the paths that branch from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;

namespace Rentetia.PhraZ.PhraZDecoder
{
	public class HypothesisPathHeap : MinMaxHeap<HypothesisPath>, IEnumerable
	{
		public List<HypothesisPath> nBestDerivation;
		public Dictionary<string, object> nBestDict;
		private static bool PRINT = true;
		public int id = 0;

		public HypothesisPathHeap(int capacity, IList<Hypothesis> hypoList) : base(capacity)
		{
			nBestDerivation = new List<HypothesisPath>(); //maybe not so good to be here
			nBestDict = new Dictionary<string, object>();

			foreach (Hypothesis hypothesis in hypoList)
				Update(new HypothesisPath(hypothesis));
		}

		public IEnumerator GetEnumerator()
		{
			return nBestDerivation.GetEnumerator();
		}

		public void GetNBestPath()
		{
			int noWhile = 0;

			
			// Stops when the heap is empty, when capacity distinct translations are found, or
			// after 100*capacity pops. The last limit bounds the work when many paths share one
			// translation.
			while (count > 0 && nBestDerivation.Count < capacity && noWhile < 100 * capacity)
			{
				noWhile++;
				HypothesisPath one = PopMaxElement();
				if (!nBestDict.ContainsKey(one.Translation))
				{
					nBestDict[one.Translation] = null;
					nBestDerivation.Add(one);
				}
				CreateNextPath(one);
			}
		}
		public void Clear()
		{
			this.elemList = new HypothesisPath[capacity];
			this.nBestDerivation = new List<HypothesisPath>();
			nBestDict.Clear();
			count = 0;
		}
		public void CreateNextPath(HypothesisPath hp)
		{

			// Branching starts after lastSplit, so a derived path is not split again at or before
			// its own split point.
			for (int i = hp.lastSplit + 1; i < hp.size; i++)
			{
				//spurs is a list containing arcs  
				List<Hypothesis> spurs = hp[i].arcList;

				if (spurs == null)
					continue;
				foreach ( Hypothesis spur in spurs ) // each spur represent a spur and all spurs from the same Hypothesis are stored in the same list
				{
					HypothesisPath x = new HypothesisPath(hp, i, spur, hp[i]);
					Update(x);
				}
			}

		}
	}
}
