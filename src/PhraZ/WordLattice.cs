/*
 * Parses a word lattice written as nested parenthesized tuples into per-node arc lists and
 * precomputes distances between nodes. LatticeArc parses one "('label',cost,distance)" arc, whose
 * end node is its start plus the distance. WordLattice strips whitespace and splits the text into
 * nodes and arcs with regexes. ComputeDistance then fills a hop-count matrix with Floyd–Warshall,
 * marks nodes that a longer arc jumps over, and groups arcs by start and end node for
 * GetArcListBetween and GetDistance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PhraZ
{
    public class LatticeArc
    {
        static char[] wrapupBrackets = { '(', ')' };
        /// <summary>
        /// The label is matched greedily up to the last "'," before the two numbers, so it may
        /// contain quotes and commas.
        /// </summary>
        static Regex fielderSplit = new Regex(@"\('(.+)',(.+?),(.+?)\)");

        public int start;
        public int end;
        public string label;
        public double cost;
        public int dist2next;

        public LatticeArc(int start, string l, double c, int d)
        {
            label = l;
            cost = c;
            dist2next = d;
            this.start = start;
            this.end = start + d;
        }

        public LatticeArc(int start, string arc) 
        {
            Match m = fielderSplit.Match(arc);
            // A failed match is only reported; the empty groups then make double.Parse throw
            // FormatException.
            if (!m.Success)
                Console.Error.WriteLine("Syntax Error when parsing word lattice arc :\n{0}", arc);
            this.label = m.Groups[1].Value;
            this.cost = double.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
            this.dist2next = int.Parse(m.Groups[3].Value);
            this.start = start;
            this.end = start + dist2next;
        }

        public override bool Equals(object obj)
        {
            LatticeArc y = obj as LatticeArc;
            // Arcs are equal by start, end and label only; cost is ignored.
            return this.start == y.start && this.end == y.end && this.label == y.label;
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal arcs hash alike.
            return ((this.start << 16) + this.end) ^ this.label.GetHashCode();
        }

        public bool IsNullArc()
        {
            // The label check ignores case under the current culture.
            return this.label.Equals("<NULL>", StringComparison.CurrentCultureIgnoreCase);
        }

        public override string ToString()
        {
            return "(" + label + "," + cost + "," + dist2next + ")";
        }
    }

    public class WordLattice : SrcSent
    {
        private static readonly Regex RemoveWS = new Regex(@"\s+");
        /// <summary>
        /// After whitespace removal, "((('a',0.5,1),),(('b',1.0,1),),)" yields the two nodes
        /// "('a',0.5,1)," and "('b',1.0,1),".
        /// </summary>
        private static readonly Regex NodeDelimiter = new Regex(@"(?<=(,\()|(^\(\())(\(.+?\),)(?=(\),\()|(\),\)$))");
        /// <summary>
        /// Splits only at commas that follow ")". So "('a',0.5,1),('b',1,2)," gives the two arcs
        /// and a trailing empty string, which ReadLattice filters out.
        /// </summary>
        private static readonly Regex arcDelimiter = new Regex(@"(?<=\)),");

        private List<List<LatticeArc>> latticeMatrix;
        int nodeCnt;
        int[,] dist;
        List<LatticeArc>[,] arcBetween;
        /// <summary>
        /// Small enough that adding two of them, 1999998, still fits in an int during
        /// ComputeDistance.
        /// </summary>
        internal static int kUNREACHABLE = 999999;
        bool[] isCrossed;

        private List<LatticeArc> this[int index]
        {
            get { return latticeMatrix[index]; }
            set { latticeMatrix[index] = value; }
        }

        public WordLattice(string plfSent)
            : base(plfSent)
        {
            latticeMatrix = new List<List<LatticeArc>>();
            ReadLattice(plfSent);
        }

        public bool IsNodeCrossed(int i)
        {
            return isCrossed[i];
        }

        public void ReadLattice(string plfSent)
        {
            // Whitespace is removed everywhere, including inside labels.
            plfSent = RemoveWS.Replace(plfSent, "");
            // A malformed frame is only reported, and parsing continues.
            if (!plfSent.StartsWith("((('") || !plfSent.EndsWith("),),)"))
                Console.Error.WriteLine("Syntax Error when parsing word lattice :\n{0}", plfSent);
            int start = 0;
            MatchCollection nodes = NodeDelimiter.Matches(plfSent);
            foreach (Match node in nodes)
            {
                List<LatticeArc> nodeArcs = new List<LatticeArc>();
                string[] arcs = arcDelimiter.Split(node.Value).Where(s => !string.IsNullOrEmpty(s)).ToArray();
                foreach (string arc in arcs)
                    nodeArcs.Add(new LatticeArc(start, arc));
                this.latticeMatrix.Add(nodeArcs);
                start++;
            }
            // The last node has no arc list of its own, so the node count is the number of parsed
            // lists plus one; two lists give nodes 0 to 2.
            this.size = this.nodeCnt = this.latticeMatrix.Count + 1;
            ComputeDistance();
        }

        public void ComputeDistance()
        {
            dist = new int[nodeCnt, nodeCnt];
            isCrossed = new bool[nodeCnt];
            arcBetween = new List<LatticeArc>[nodeCnt, nodeCnt];

            for (int i = 0; i < nodeCnt; i++)
                for (int j = 0; j < nodeCnt; j++)
                    dist[i, j] = kUNREACHABLE;

            for (int i = 0; i < nodeCnt - 1; i++)
            {
                List<LatticeArc> arcList = latticeMatrix[i];
                for (int j = 0; j < arcList.Count; j++)
                {
                    // Every arc counts as one hop regardless of its cost. An arc whose end lies
                    // past the final node makes the dist access below throw.
                    int d = arcList[j].dist2next;
                    int e = i + d;
                    dist[i, e] = 1;

                    // An arc from node 0 with distance 3 marks nodes 1 and 2 as crossed.
                    if (d > 1)
                        for (int k = 1; k < d; k++)
                            isCrossed[i + k] = true;

                    AddArcBetween(i, e, latticeMatrix[i][j]);
                }
            }

            // k must be the outer loop for Floyd–Warshall to give shortest hop counts through
            // every intermediate node.
            for (int k = 0; k < nodeCnt; k++)
                for (int i = 0; i < nodeCnt; i++)
                    for (int j = 0; j < nodeCnt; j++)
                    {
                        int d = dist[i, k] + dist[k, j];
                        if (dist[i, j] > d)
                            dist[i, j] = d;
                    }
        }

        private void AddArcBetween(int start, int end, LatticeArc arc)
        {
            if (arcBetween[start, end] == null)
                arcBetween[start, end] = new List<LatticeArc>();
            arcBetween[start, end].Add(arc);
        }

        public List<LatticeArc> GetArcListBetween(int start, int end)
        {
            // Returns null when no arc links the two nodes directly.
            return arcBetween[start, end];
        }

        public int GetDistance(int from, int to)
        {
            // The diagonal of dist is never set to 0, hence the explicit check for from == to.
            return (from == to) ? 0 : dist[from, to];
        }
    }
}
