/*
 * Keeps up to twice the requested number of hypotheses in an array-based binary min-heap ordered
 * by finalScore, so the root is the weakest entry kept. Once the heap is full, a newcomer replaces
 * the root only if its score is not lower, and TrickleDown then restores heap order.
 */
namespace PhraZ
{
    public class HypothesisHeap
    {
        private Hypothesis[] hypoList = null;
        public short count = 0;
        int capacity;

        public HypothesisHeap(int size)
        {
            // Holds twice the given size.
            this.capacity = size * 2;
            this.hypoList = new Hypothesis[capacity];
            count = 0;
        }

        public void Clear()
        {
            // A fresh array drops the references to earlier hypotheses.
            this.hypoList = new Hypothesis[capacity];
            this.count = 0;
        }

        private bool COMP(int i, int j)
        {
            return hypoList[i].finalScore < hypoList[j].finalScore;
        }

        public void Update(Hypothesis h)
        {
            if (count < capacity)
            {
                this.hypoList[count] = h;
                BubbleUp(count);
                count++;
            }
            else
            {
                // A score equal to the root's still replaces it.
                if (h.finalScore < hypoList[0].finalScore)
                    return;
                hypoList[0] = h;
                TrickleDown(0);
            }
        }

        private void TrickleDown(int n)
        {
            int bestDescendant, leftChild, rightChild;
            int pos = n;
            while (2 * pos + 1 < count)
            {
                leftChild = 2 * pos + 1;
                rightChild = 2 * pos + 2;
                // Picks the smaller child; on a tie the right child is taken.
                if (rightChild < count && !COMP(leftChild, rightChild))
                    bestDescendant = rightChild;
                else
                    bestDescendant = leftChild;

                // if we have found our correct node then exit the loop
                if (COMP(pos, bestDescendant))
                    break;
                // else swap
                Hypothesis temp = hypoList[pos];
                hypoList[pos] = hypoList[bestDescendant];
                hypoList[bestDescendant] = temp;
                pos = bestDescendant;
            }
        }

        private void BubbleUp(int n)
        {
            int pos = n;
            int parent = (pos - 1) / 2;
            while (pos > 0 && !COMP(parent, pos))
            {
                Hypothesis temp = hypoList[pos];
                hypoList[pos] = hypoList[parent];
                hypoList[parent] = temp;
                pos = parent;
                // Example: from index 4 the parent is 1, then 0. At the root, C# integer division
                // gives (0 - 1) / 2 == 0, and pos > 0 ends the loop.
                parent = (parent - 1) / 2;
            }
        }
    }
}
