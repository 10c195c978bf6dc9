/*
 * Bounded array heaps of IHeapItem objects ordered by Score, where index m has children 2m+1 and
 * 2m+2. MinHeap keeps the lowest score at the root. Once full, it lets a newcomer replace the root
 * only when the newcomer is not lower, so it retains the highest scores seen. MaxHeap redeclares
 * COMP, BubbleUp, TrickleDown and Update instead of overriding them, so each call binds to the
 * version in the class that declares the caller. MinMaxHeap alternates min and max layers so both
 * the lowest and the highest score can be read and removed, and its Update collapses items sharing
 * a Translation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// count is a short, so it can track at most 32767 items.
    /// </summary>
    public class MinHeap<T> where T : class, IHeapItem, new()
    {
        protected T[] elemList;
        protected short count;
        protected int capacity;
        public MinHeap(int capacity)
        {
            this.capacity = capacity;
            this.elemList = new T[capacity];
            this.count = 0;
        }
        /// <summary>
        /// A fresh array drops the references to the old items.
        /// </summary>
        public void Clear()
        {
            elemList = new T[capacity];
            this.count = 0;
        }
        /// <summary>
        /// Strict comparison: equal scores count as not lower, which makes BubbleUp swap on ties
        /// and TrickleDown prefer the second child on ties.
        /// </summary>
        protected bool COMP(int i, int j)
        {
            return elemList[i].Score < elemList[j].Score;
        }
        //ElemList[0] is the worst! not the best!
        public void Update(T t)
        {
            if (count < capacity)
            {
                elemList[count] = t;
                BubbleUp(count);
                count++;
                return;
            }
            //replace worst
            if (t.Score < elemList[0].Score)
                return;
            elemList[0] = t;
            TrickleDown(0);
        }
        /// <summary>
        /// Moves the item at n toward its smaller child until the item is strictly lower than that
        /// child or has no children; the bound on count keeps reads inside the live part of the
        /// array.
        /// </summary>
        protected void TrickleDown(int n)
        {
            int i = n;
            while (2 * i + 1 < count)
            {
                int child1, child2, next;
                child1 = 2 * i + 1;
                child2 = 2 * i + 2;
                if (child2 < count && !COMP(child1, child2))
                {
                    next = child2;
                }
                else
                {
                    next = child1;
                }
                if (COMP(i, next))
                {
                    break;
                }
                T temp = elemList[i];
                elemList[i] = elemList[next];
                elemList[next] = temp;
                i = next;
            }
            //       [0]
            //       /  \           n=0
            //      [1]   [2]
            //     /     /  \   
            //    [3]   [4]  [5]
            //   /  \  /        n=1
            //  [6] [7][8]      
        }
        /// <summary>
        /// k is the parent (i - 1) / 2; the loop climbs while the parent is not strictly lower and
        /// stops once i reaches 0.
        /// </summary>
        protected void BubbleUp(int n)
        {
            int i = n;
            int k = (i - 1) / 2;
            { 
                while (i > 0 && !COMP(k, i))
                {
                    T temp = elemList[i];
                    elemList[i] = elemList[k];
                    elemList[k] = temp;
                    i = k;
                    k = (k - 1) / 2;
                }
            }
        }
    }
    /// <summary>
    /// Same array layout as MinHeap, with COMP reversed so that the methods declared here put the
    /// highest score at the root.
    /// </summary>
    public class MaxHeap<T> : MinHeap<T> where T : class, IHeapItem, new()
    {
        /// <summary>
        /// Drops to the smallest score inserted while the heap is filling; later root replacements
        /// do not change it.
        /// </summary>
        protected float worstScore = float.MaxValue;
        public MaxHeap(int size)
            : base(size)
        {
        }
        /// <summary>
        /// Hides MinHeap.COMP rather than overriding it: methods inherited from MinHeap still use
        /// the lower-first rule, and only methods declared in MaxHeap use this one.
        /// </summary>
        protected bool COMP(int i, int j)
        {
            return elemList[i].Score > elemList[j].Score;
        }
        protected void Update(T t)
        {
            if (count < capacity)
            {
                elemList[count] = t;
                BubbleUp(count);
                count++;
                if (t.Score < worstScore)
                    worstScore = t.Score;
                return;
            }
            //replace worst
            if (t.Score < elemList[0].Score)
                return;
            elemList[0] = t;
            TrickleDown(0);
        }
        /// <summary>
        /// Climbs while the parent is not strictly greater, so with this COMP the largest score
        /// rises to index 0.
        /// </summary>
        protected void BubbleUp(int n)
        {
            int i = n;
            int k = (i - 1) / 2;
            {
                while (i > 0 && !COMP(k, i))
                {
                    T temp = elemList[i];
                    elemList[i] = elemList[k];
                    elemList[k] = temp;
                    i = k;
                    k = (k - 1) / 2;
                }
            }
        }
        /// <summary>
        /// Picks the larger child (the second one on ties) and stops once the item is strictly
        /// greater than it.
        /// </summary>
        protected void TrickleDown(int n)
        {
            int i = n;
            while (2 * i + 1 < count)
            {
                int child1, child2, next;
                child1 = 2 * i + 1;
                child2 = 2 * i + 2;
                if (child2 < count && !COMP(child1, child2))
                {
                    next = child2;
                }
                else
                {
                    next = child1;
                }
                if (COMP(i, next))
                {
                    break;
                }
                T temp = elemList[i];
                elemList[i] = elemList[next];
                elemList[next] = temp;
                i = next;
            }
            //       [0]
            //       /  \           n=0
            //      [1]   [2]
            //     /     /  \   
            //    [3]   [4]  [5]
            //   /  \  /        n=1
            //  [6] [7][8]      
        }
        /// <summary>
        /// Returns the root and moves the last item into its place. The vacated slot is cleared so
        /// no stale reference stays, and the moved item sinks through MaxHeap's TrickleDown. An
        /// empty heap throws.
        /// </summary>
        public T Pop()
        {
            if (count == 0)
                throw new Exception("Try to Pop an empty heap");
            //m---->(2m+1,2m+2)
            T res = elemList[0];
            elemList[0] = elemList[count-1];
            elemList[(--count)] = default(T);
            TrickleDown(0);
            return res;
        }
    }
    /// <summary>
    /// Nodes at even depth (min layers) are no larger than their descendants and nodes at odd depth
    /// (max layers) are no smaller, so the minimum sits at index 0 and the maximum at index 1 or 2.
    /// </summary>
    public class MinMaxHeap<T> : MaxHeap<T> where T : class, IHeapItem, new()
    {
        #region Data_Member
        /// <summary>
        /// Computed once per index, since the layer depends only on position.
        /// </summary>
        bool[] isMaxLayer;
        #endregion

        #region Constructor
        /// <summary>
        /// 创建指定大小的空最小或最大堆
        /// </summary>
        /// <param name="size">建立的堆的大小</param>
        public MinMaxHeap(int size)
            : base(size)
        {
            isMaxLayer = new bool[size];
            PrecomputeIsOddLayer();
        }
        #endregion

        #region ToString
        /// <summary>
        /// 以字符串形式输出堆的元素
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < count; i++)
                s.Append(elemList[i]);
            return s.ToString();
        }
        #endregion

        #region 插入建堆的辅助函数
        /// <summary>
        /// Depth is floor(log2(i + 1)). Index 0 is depth 0 (min), indexes 1-2 are depth 1 (max),
        /// 3-6 are depth 2 (min) and 7-14 are depth 3 (max).
        /// </summary>
        public void PrecomputeIsOddLayer()
        {
            for (int i = 0; i < capacity; ++i)
                if ((int)Math.Log(i + 1, 2) % 2 == 1)
                    //层数从0开始
                    isMaxLayer[i] = true;
                else
                    isMaxLayer[i] = false;
        }
        /// <summary>
        /// 返回以pos为根下的max两层中最大的数
        ///                pos
        ///             ____|____
        ///            /         \
        ///           *           *
        ///        /    \      /    \
        ///       *     ...   *      ...
        ///               \   |   /  
        ///             max MaxKey in This Section
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int GetMaxChildAndGrandChild(int pos)
        {
            int id = pos;
            float maxScore = float.MinValue;
            //二叉树的孩子
            int childId = 2 * pos + 1;
            int cnt = 0;
            while(childId < count && cnt < 2)
            {
                if (elemList[childId].Score > maxScore)
                {
                    id = childId;
                    maxScore = elemList[childId].Score;
                }
                childId++;
                cnt++;
            }
            //二叉树的孙子
            childId = 4 * pos + 3;
            cnt = 0;
            while (childId < count && cnt < 4)
            {
                if (elemList[childId].Score > maxScore)
                {
                    id = childId;
                    maxScore = elemList[childId].Score;
                }
                childId++;
                cnt++;
            }
            return id;
        }
        //返回孩子较小的数
        public int GetMinChildAndGrandChild(int pos)
        {
            int id = pos;
            float minScore = float.MaxValue;
            int childId = 2 * pos + 1;
            int cnt = 0;
            while (childId < count && cnt < 2)
            {
                if (elemList[childId].Score < minScore)
                {
                    id = childId;
                    minScore = elemList[childId].Score;
                }
                childId++;
                cnt++;
            }

            childId = 4 * pos + 3;
            cnt = 0;
            while (childId < count && cnt < 4)
            {
                if (elemList[childId].Score < minScore)
                {
                    id = childId;
                    minScore = elemList[childId].Score;
                }
                childId++;
                cnt++;
            }
            return id;
        }
        /// <summary>
        /// 将位置i上的t上移至layer=[odd]上
        /// </summary>
        /// <param name="i"></param>
        /// <param name="t"></param>
        protected void SelectUpMaxLayer(int i, T t)
        {
            //i:当前位置 t:当前数 
            int parentId = (i + 1 >> 2) - 1; //完全二叉树找出祖父
            while (parentId >= 0)
            {
                if (t.Score > elemList[parentId].Score)
                {
                    elemList[i] = elemList[parentId];
                    i = parentId;
                    parentId = (parentId + 1 >> 2) - 1;
                }
                else
                    break;
            }
            elemList[i] = t;
        }
        /// <summary>
        /// Mirror for min layers: climbs while t is strictly lower than its grandparent.
        /// </summary>
        protected void SelectUpMinLayer(int i, T t)
        {
            //i:当前位置 t:当前数 
            int parentId = (i + 1 >> 2) - 1; //完全二叉树找出祖父
            while (parentId >= 0)
            {
                if (t.Score < elemList[parentId].Score)
                {
                    elemList[i] = elemList[parentId];
                    i = parentId;
                    parentId = (parentId + 1 >> 2) - 1;
                }
                else
                    break;
            }
            elemList[i] = t;
        }
        /// <summary>
        /// 向指定大小和两种类型的空堆中插入值
        /// </summary>
        /// <param name="t"></param>
        public void Insert(T t)
        {
            if (count == capacity)
                throw new Exception("The heap is full!");
            elemList[count] = t;
            // For the first item count is 0, and -1 >> 1 stays -1, so the method returns without
            // any comparison.
            int parentIndex = count - 1 >> 1;
            count++;
            if (parentIndex < 0)
                return;
            if (isMaxLayer[parentIndex])
            {
                //先放在最后的元素 大于 双亲
                if (elemList[count - 1].Score > elemList[parentIndex].Score)
                {
                    // The parent moves down into the new slot, leaving its own slot as the start
                    // of t's climb.
                    elemList[count - 1] = elemList[parentIndex];
                    SelectUpMaxLayer(parentIndex, t);
                }
                else
                    SelectUpMinLayer(count - 1, t);
            }
            else
            {
                //先放在最后的元素 小于 双亲
                if (elemList[count - 1].Score < elemList[parentIndex].Score)
                {
                    elemList[count - 1] = elemList[parentIndex];
                    SelectUpMinLayer(parentIndex, t);
                }
                else
                    SelectUpMaxLayer(count - 1, t);
            }
        }
        #endregion

        #region 取最值算法
        /// <summary>
        /// 获取最大堆或者最小堆中的最大元素
        /// </summary>
        /// <returns>最大堆或是最小堆中的最大元素</returns>
        public T GetMaxElement()
        {
            if (count == 0)
                throw new Exception("No element");
            if (count == 1)
                return elemList[0];
            else if (count == 2)
                return elemList[1];
            else
                return elemList[1].Score > elemList[2].Score ? elemList[1] : elemList[2];
        }
        /// <summary>
        /// 获取最大堆或者最小堆中的最小元素
        /// </summary>
        /// <returns>最大堆或是最小堆中最小元素</returns>
        public T GetMinElement()
        {
            if (count == 0)
                throw new Exception("No element");
            return elemList[0];
        }

        /// <summary>
        /// 取或最大堆或者最小堆中删除最小元素
        /// </summary>
        /// <returns>最大堆中最小元素</returns>
        public T PopMinElement()
        {
            if (count == 0)
                throw new Exception("No element");
            T min = elemList[0];
            T t = elemList[--count];
            elemList[count] = default(T);
            AdjustFromMinLevel(t, 0); //移动最小数

            return min;
        }
        /// <summary>
        /// 获取或最大堆或者最小堆中的最大元素,并删除
        /// </summary>
        /// <returns>最大或是最小堆中的最大元素</returns>
        public T PopMaxElement()
        {
            if (count == 0)
                throw new Exception("No element");
            int id = -1;
            if (count == 1)
                id = 0;
            else if (count == 2)
                id = 1;
            else
                id = elemList[1].Score > elemList[2].Score ? 1 : 2;
            T max = elemList[id];
            T t = elemList[--count];
            elemList[count] = default(T);
            AdjustFromMaxLevel(t, id);

            return max;
        }
        #endregion

        #region 重构堆

        /// <summary>
        /// 调整堆 从最小层开始
        /// </summary>
        /// <param name="t">当前数</param>
        /// <param name="pos">当前位置</param>
        public void AdjustFromMinLevel(T t, int pos)
        {
            if (count == 0)
                return;
            int middle = (count >> 1) - 1; //中间标记key层中间的位置:表示当key按顺序存储时，key的最大个数。在这个位置上面的层都是key
            int parentId = pos; //表示当前需要处理的数的位置：每次当下一次调整和当前存在交换时，位置会有改变
            int child;
            while (parentId <= middle)
            {
                child = GetMinChildAndGrandChild(parentId);//当前位置的子孙中最小数
                if (t.Score <= elemList[child].Score)
                    break; //当前数据小于于minValue的数,退出循环(这样parentId停止改变)，t可以插入该位置
                elemList[parentId] = elemList[child];//否则，前面指向minValue
                if (child > 2 * parentId + 2)
                {
                    //如果孙子中较小的数
                    parentId = child;//parentId会改变
                    // (child + 1 >> 1) - 1 is the grandchild's own parent: child 5 gives 2.
                    int parent = (child + 1 >> 1) - 1;    //parent为现在的孙子节点,根据条件的判断而确定是否继续向下调整
                    if (t.Score > elemList[parent].Score)
                    {
                        T temp=elemList[parent];
                        elemList[parent] = t;
                        t = temp;
                    }
                }
                else
                {
                    //如果孩子中较小的数
                    parentId = child;//parentId会改变
                    break;
                }
            }
            elemList[parentId] = t;//填充"空穴"
        }
        /// <summary>
        /// 调整堆 从最大层开始
        /// </summary>
        /// <param name="t">当前数</param>
        /// <param name="pos">当前位置</param>
        public void AdjustFromMaxLevel(T t, int pos)
        {
            if (count == 0)
                return;
            int middle = (count >> 1) - 1; //中间标记key层中间的位置:表示当key按顺序存储时，key的最大个数。在这个位置上面的层都是key
            int parentId = pos; //表示当前需要处理的数的位置：每次当下一次调整和当前存在交换时，位置会有改变
            int child;
            while (parentId <= middle)
            {
                child = GetMaxChildAndGrandChild(parentId);//当前位置的子孙中最大数
                if (t.Score >= elemList[child].Score)
                    break; //当前数据不小于maxValue的数,退出循环(这样parentId停止改变)，t可以插入该位置
                elemList[parentId] = elemList[child];//否则，前面指向maxValue
                if (child > 2 * parentId + 2)
                {
                    //如果孙子中较大的数
                    parentId = child;//parentId会改变
                    int parent = (child + 1 >> 1) - 1;    //parent为现在的孙子节点,根据条件的判断而确定是否继续向下调整
                    if (t.Score < elemList[parent].Score)
                    {
                        T temp = elemList[parent];
                        elemList[parent] = t;
                        t = temp;
                    }
                }
                else
                {
                    //如果孩子中较大的数
                    parentId = child;//parentId会改变
                    break;
                }
            }
            elemList[parentId] = t;//填充"空穴"
        }

        /// <summary>
        /// Chooses the direction from the layer of pos, so t must suit that layer.
        /// </summary>
        public void Adjust(T t, int pos)
        {
            if (count == 0)
                return;
            if (isMaxLayer[pos])
                AdjustFromMaxLevel(t, pos);
            else
                AdjustFromMinLevel(t, pos);
        }

        /// <summary>
        /// 升序堆排序
        /// </summary>
        public List<T> HeapAscendingSort()
        {
            List<T> t = new List<T>();
            while (count > 0)
                t.Add(PopMinElement());
            return t;
        }

        /// <summary>
        /// 降序堆排序
        /// </summary>
        public List<T> HeapDescendingSort()
        {
            List<T> t = new List<T>();
            while (count > 0)
                t.Add(PopMaxElement());
            return t;
        }

        #endregion

        /// <summary>
        /// Keeps at most one item per Translation. Example: with capacity 2 holding scores 3 and 6
        /// under different translations, a new item scoring 5 under a third translation finds no
        /// match, evicts 3 and is inserted, while a new item scoring 2 is dropped at once. If an
        /// item with the same translation already has an equal or higher score, the old item is
        /// kept. The scan over the items is linear.
        /// </summary>
        public void Update(T t)
        {
            // A full heap ignores anything below its minimum before searching, so such an item
            // never reaches the scan.
            if (count == capacity && t.Score < elemList[0].Score)
                return;

            for (int i = 0; i < count; ++i)
            {
                if (elemList[i].Translation != t.Translation)
                    continue;
                if (elemList[i].Score < t.Score)
                {
                    // The score rises, which may move the item up or down: rebuild the heap.
                    elemList[i] = t;
                    // The live items are copied out first because the reinsertion loop writes over
                    // elemList from index 0.
                    T[] items = elemList.Take(count).ToArray();
                    count = 0;
                    foreach (T item in items) Insert(item);
                }
                return;
            }
            // Room is made only for a new translation, by evicting the current minimum.
            if (count == capacity)
                PopMinElement();
            Insert(t);
        }
    }
}
