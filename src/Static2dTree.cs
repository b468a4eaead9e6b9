/*
 * Builds a flat, preorder array of kd-tree nodes over a caller's 2D point array and answers
 * k-nearest-neighbour queries against it. BuildTree works through cells with an explicit stack. It
 * splits each cell with SlidingMidpointPartition, which can fall back to StandardPartition, until
 * the cell holds at most maxInLeaf points. Along the way it sorts the points and a parallel index
 * mapping in place, so every leaf owns one contiguous range. KnnSmallN then runs a best-first
 * search over a priority queue of nodes keyed by squared-distance lower bounds, updating those
 * bounds per split from stored per-axis offsets and scanning leaf points into a fixed result
 * array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

/// Class for storing 2D points in a kd-tree that doesn't allow for incremental
/// building, only batch building, but can be queried faster by ignoring
/// parameter verification. That is, the query methods assume that their
/// parameter are good.
///
/// This implementation is based on the Standard kd-tree algorithm,
/// but instead of using a single count for subdivision it uses an off vector
/// per element in the priority queue (combines the Standard algorithm with
/// incremental distance computation). This means that the priority queue is
/// a bit bigger (2d++), but reduces the number of points that need to be
/// checked because their cell does not improve the closest points found so far.
/// In addition to that the Sliding Midpoint splitting strategy is used.
public class Static2dTree {
  [DebuggerDisplayAttribute("({_0}, {_1})")]
  public struct Point {
    public float _0, _1;
    public Point(float dim0, float dim1) {
      _0 = dim0;
      _1 = dim1;
    }

    /// <summary>
    /// Index 0 selects _0; every other index, including out-of-range ones, selects _1.
    /// </summary>
    public float this[int index] {
      get { return index == 0 ? _0 : _1; }
      set {
        if (index == 0)
          _0 = value;
        else
          _1 = value;
      }
    }
    
    public override string ToString() {
      return String.Format("({0}, {1})", _0, _1);
    }
  }

  /// <summary>
  /// Bounding box of the actual data, set by BuildTree; KnnSmallN seeds its first distance bound
  /// from it.
  /// </summary>
  public Point m_low;
  public Point m_high;
  
  /// <summary>
  /// Nodes in preorder: an inner node's leq child is the next element, and its greater child sits
  /// GChildOffset elements later.
  /// </summary>
  private Node[] m_nodes;
  /// <summary>
  /// The same array that was passed to BuildTree, reordered by the build; Result.Index values index
  /// into it.
  /// </summary>
  public Point[] m_data;

  /// <summary>
  /// Instances come only from BuildTree, which fills every field.
  /// </summary>
  protected Static2dTree() {
  }

  /// <summary>
  /// Index is a position in m_data after reordering, so map it through outMapping to get the
  /// caller's original index; Dist2 is the squared Euclidean distance to the query center.
  /// </summary>
  public struct Result {
    public int Index;
    public float Dist2;
  };

  /// <summary>
  /// Value of the 4-bit dimension field that marks a leaf; it also serves as the 0b1111 mask for
  /// that field.
  /// </summary>
  private const int kSplitDimInvalid = 15;
  
  private struct Node {
    /// <summary>
    /// Overlays the two 4-byte payloads in one slot: inner nodes read it as the cut value, leaves
    /// as the start of their point range.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct CutValOrPointIndex {
      [FieldOffset(0)]
      public float m_cut_val;
      [FieldOffset(0)]
      public int m_first_pt_idx;
    }

    // Contains both the split dimension (lowest 4 bits) and
    // 28 bits of data:
    // * number of elements for leaf
    // * offset for gChild for inner node
    public uint m_cutDim_varData;

    public CutValOrPointIndex m_Var2; // either the cut_val or the pt index

    public bool IsLeaf {
      get { return CutDim == kSplitDimInvalid; }
    }

    public float CutVal {
      get { return m_Var2.m_cut_val; }
    }

    public int CutDim {
      get {
        // Masks the low 4 bits, so a leaf yields 15 and an inner node yields 0 or 1.
        return (int) (m_cutDim_varData & kSplitDimInvalid);
      }
    }

    /// <summary>
    /// Always 1 because the builder emits the leq child directly after its parent.
    /// </summary>
    public int LeqChildOffset {
      get { return 1; }
    }

    /// <summary>
    /// Relative index of the greater child, patched in by BuildTree once that child is emitted; in
    /// a leaf the same bits hold PointCount.
    /// </summary>
    public int GChildOffset {
      get { return (int)VarData; }
    }

    public bool HasPoints {
      get { return PointCount > 0; }
    }

    public int FirstPoint {
      get { return m_Var2.m_first_pt_idx; }
    }

    public int PointCount {
      get { return (int) VarData; }
    }

    public void SetGChildOffset(int offset) {
      VarData = (uint)offset;
    }

    /// <summary>
    /// Writing VarData first is harmless because its setter keeps the low 4 bits; e.g. start 7 and
    /// count 5 give m_cutDim_varData = (5 &lt;&lt; 4) | 15 = 95.
    /// </summary>
    public void InitLeaf(int start = 0, int count = 0) {
      VarData = (uint)count;
      m_Var2.m_first_pt_idx = start;
      m_cutDim_varData = (m_cutDim_varData & ~(uint)kSplitDimInvalid) | kSplitDimInvalid;
    }

    public void InitInner(int cutdim, float cutval) {
      // Only the low 4 bits change, so a greater-child offset written before or after this call
      // survives.
      m_cutDim_varData = (m_cutDim_varData & ~(uint)kSplitDimInvalid) | ((uint)cutdim & kSplitDimInvalid);
      m_Var2.m_cut_val = cutval;
    }

    /// <summary>
    /// Upper 28 bits of m_cutDim_varData; the setter keeps the dimension bits and shifts the value
    /// left by 4, so values of 2^28 or more lose their top bits.
    /// </summary>
    private uint VarData {
      get { return m_cutDim_varData >> 4; }
      set { m_cutDim_varData = (kSplitDimInvalid & m_cutDim_varData)
                               | (value << 4); }
    }
  }

  /// <summary>
  /// Returns how many results were written, which is k unless the search meets fewer points;
  /// outResults needs at least k slots and is left unsorted. The queue is only scratch space and is
  /// cleared on entry, so one instance can be reused across calls.
  /// </summary>
  public int KnnSmallN(Point center, FloatPriorityQueue<PQElem> queue, int k,
                       Result[] outResults) {
    queue.Clear();
    PQElem topOfQueueElement;
    // Node 0 is the root; compute_off_d2 fills its off vector.
    PQElem queueElement; queueElement.nodeIndex = 0;

    // kn_max_d is the SQUARED distance of the furtest object we've got so far
    float kn_max_d = float.MaxValue;
    int knn = 0, maxIndex = 0;
    // Seeds the search with the root, keyed by the squared distance from center to the whole data
    // box, which is 0 when center lies inside it.
    float dist2 = compute_off_d2(center, this.m_low, this.m_high,
                                 out queueElement.off);
    queue.Enqueue(dist2, queueElement);
    while (queue.Count > 0) {
      dist2 = queue.PeekMinUnchecked(out queueElement);
      queue.DequeueUnchecked();
      var nodeIndex = queueElement.nodeIndex;
      // The search relies on the queue yielding the smallest bound first: once k results exist and
      // that bound is no closer than the current worst result, every remaining cell is too far.
      if (dist2 >= kn_max_d && k == knn) {
        break;
      }
      Node cur_node = this.m_nodes[nodeIndex];
      // Descends to a leaf along the center's side of each cut, queuing each far child with a
      // bound updated along the cut axis only.
      while (!cur_node.IsLeaf) {
        var cutDim = cur_node.CutDim;
        var coord = cutDim == 0 ? center._0 : center._1;
        var cutVal = cur_node.CutVal;
        var cutOff = coord - cutVal;
        var off = cutDim == 0 ? queueElement.off._0 : queueElement.off._1;
        // Swaps this axis's old offset for the distance to the cut plane. Example: dist2 1, off 0
        // on axis 0, center x 3, cut 5 give cutOff -2, and the far child is queued with 1 - 0 + 4
        // = 5.
        var dist2New = dist2 - off * off + cutOff * cutOff;
        // A zero or negative cutOff puts the center on the leq side, so the next node (+1) is near
        // and the greater child is far; otherwise the roles swap.
        if (cutOff <= 0) {
          topOfQueueElement = new PQElem(cur_node.GChildOffset + nodeIndex,
                                         queueElement.off);
          // The queued child inherits the parent's offsets with only the cut axis overwritten; the
          // sign of cutOff does not matter because only its square is used.
          if (cutDim == 0)
            topOfQueueElement.off._0 = cutOff;
          else
            topOfQueueElement.off._1 = cutOff;
          queue.Enqueue(dist2New, topOfQueueElement);
          nodeIndex += cur_node.LeqChildOffset;
        } else {
          topOfQueueElement = new PQElem(cur_node.LeqChildOffset + nodeIndex,
                                         queueElement.off);
          if (cutDim == 0)
            topOfQueueElement.off._0 = cutOff;
          else
            topOfQueueElement.off._1 = cutOff;
          queue.Enqueue(dist2New, topOfQueueElement);
          nodeIndex += cur_node.GChildOffset;
        }
        cur_node = this.m_nodes[nodeIndex];
      }
      
      // Leaf points occupy the contiguous range [FirstPoint, FirstPoint + PointCount) of m_data.
      int idxStart = cur_node.FirstPoint;
      int end = idxStart + cur_node.PointCount;
      for (; idxStart < end; idxStart++) {
        var pt = this.m_data[idxStart];
        var x = (center._0 - pt._0);
        var y = (center._1 - pt._1);
        var d2 = x * x + y * y;
        // Until k results exist, every point is appended and kn_max_d tracks the largest distance
        // so far; the first point always sets it because its own slot is the one compared.
        if (knn < k) {
          outResults[knn] = new Result()
          {
            Dist2 = d2,
            Index = idxStart
          };
          if (outResults[maxIndex].Dist2 <= d2) {
            maxIndex = knn;
            kn_max_d = d2;
          }
          ++knn;
        } else if (d2 < kn_max_d) {
          outResults[maxIndex] = new Result()
          {
            Dist2 = d2,
            Index = idxStart
          };
          maxIndex = 0;
          kn_max_d = outResults[0].Dist2;
          for (int i = 1; i < k; ++i) {
            if (outResults[i].Dist2 > kn_max_d) {
              maxIndex = i;
              kn_max_d = outResults[i].Dist2;
            }
          }
        }
      }
    }
    return knn;
  }
  
  [DebuggerDisplayAttribute("{nodeIndex}: {off}")]
  public struct PQElem {
    /// <summary>
    /// nodeIndex is a position in m_nodes; off holds, per axis, the gap between the query center
    /// and that node's cell, and the queue key is the sum of their squares.
    /// </summary>
    public int nodeIndex;
    public Point off;
    public PQElem(int n, Point off) {
      nodeIndex = n;
      this.off = off;
    }
  }

  /// <summary>
  /// Per axis, the gap is 0 inside the box and the distance to the nearer face outside it; returns
  /// the squared distance to the box. Example: p (0, 5) and box (1, 1)-(3, 3) give off (1, 2) and
  /// 5.
  /// </summary>
  private static float compute_off_d2(Point p, Point bbLow, Point bbHigh,
                                      out Point off) {
    if (p._0 >= bbLow._0 && p._0 <= bbHigh._0) {
      off._0 = 0;
    } else if (p._0 < bbLow._0) {
      off._0 = (bbLow._0 - p._0);
    } else {
      off._0 = p._0 - bbHigh._0;
    }

    if (p._1 >= bbLow._1 && p._1 <= bbHigh._1) {
      off._1 = 0;
    } else if (p._1 < bbLow._1) {
      off._1 = (bbLow._1 - p._1);
    } else {
      off._1 = p._1 - bbHigh._1;
    }
    return off._0 * off._0 + off._1 * off._1;
  }

  /// <summary>
  /// Reorders points in place and applies the same moves to outMapping, which starts as the
  /// identity, so afterwards outMapping[i] is the original index of the point now at i. The tree
  /// keeps this very array as m_data. An empty array yields one empty leaf, and more than maxInLeaf
  /// coincident points make the build throw from StandardPartition.
  /// </summary>
  public static Static2dTree BuildTree(Point[] points, int maxInLeaf,
                                       int[] outMapping) {
    if (maxInLeaf < 1)
      throw new ArgumentOutOfRangeException("maxInLeaf");
    if (points == null)
      throw new ArgumentException("points");
    if (outMapping == null || outMapping.Length != points.Length)
      throw new ArgumentException("outMapping");
    for (int i = 0; i < outMapping.Length; i++)
      outMapping[i] = i;
    return BuildTree(points, outMapping, maxInLeaf);
  }
  
  /// <summary>
  /// Pushes the right cell before the left so the left is popped next and lands at parent + 1. Only
  /// right cells carry ParentIndex, so the parent's GChildOffset is patched when the right cell is
  /// finally popped after the whole left subtree.
  /// </summary>
  private static Static2dTree BuildTree(Point[] points, int[] indices,
                                        int maxInLeaf) {
    var tree = new Static2dTree();
    var stack = new Stack<Cell>();
    var nodeList = new List<Node>();
    Cell current;
    compute_aabb(points, 0, points.Length, out tree.m_low, out tree.m_high);

    // The root cell spans all points with the data box and has no parent (-1).
    current = new Cell(0, points.Length, tree.m_low, tree.m_high, -1);
    stack.Push(current);

    float cutDelta;
    int dim;
    while (stack.Count > 0) {
      var curCell = stack.Pop();
      var curNodeIdx = nodeList.Count;
      if (curCell.ParentIndex >= 0) {
        // Node is a struct, so the parent is copied out, patched and written back; changing only
        // the copy would be lost.
        var parent = nodeList[curCell.ParentIndex];
        parent.SetGChildOffset(curNodeIdx - curCell.ParentIndex);
        nodeList[curCell.ParentIndex] = parent;
      }
      var curNode = new Node();
      if (curCell.end - curCell.start > maxInLeaf) {
        // perform partitioning
        var newIdx = SlidingMidpointPartition.Instance.partition(ref curCell,
          points, indices, out dim, out cutDelta);
        curNode.InitInner(dim, cutDelta);

        // process right cell
        current = new Cell(newIdx, curCell.end, curCell.low, curCell.high,
                           curNodeIdx);
        // The right cell's box starts at the cut and the left's ends there, so child midpoints
        // come from the narrowed box rather than from the points.
        current.low[dim] = cutDelta;
        stack.Push(current);

        // process left cell
        current = new Cell(curCell.start, newIdx, curCell.low, curCell.high,
                           -1);
        current.high[dim] = cutDelta;
        stack.Push(current);
      } else {
        int start = curCell.start;
        int count = (curCell.end - curCell.start);
        curNode.InitLeaf(start, count);
      }
      nodeList.Add(curNode);
    }
    tree.m_data = points;
    tree.m_nodes = nodeList.ToArray();
    return tree;
  }

  /// <summary>
  /// [start, end) is the cell's range in the sorted arrays, low/high is its box from the cuts
  /// above, and ParentIndex is the node whose greater child it becomes, or -1.
  /// </summary>
  [DebuggerDisplayAttribute("[{start}, {end}) l={low} h={high} p={ParentIndex}")]
  struct Cell {
    public int start;
    public int end;
    public Point low;
    public Point high;
    public int ParentIndex;

    public Cell(int start, int end, Point low, Point high, int parentIndex) {
      this.start = start;
      this.end = end;
      this.low = low;
      this.high = high;
      ParentIndex = parentIndex;
    }
  }

  /// <summary>
  /// An empty range leaves low at float.MaxValue and high at float.MinValue, an inverted box.
  /// </summary>
  private static void compute_aabb(Point[] points, int begin, int end,
                                   out Point low, out Point high) {
    low._0 = low._1 = float.MaxValue;
    high._0 = high._1 = float.MinValue;
    for (int i = begin; i < end; i++) {
      var coords = points[i];
      if (coords._0 < low._0) low._0 = coords._0;
      if (coords._0 > high._0) high._0 = coords._0;
      if (coords._1 < low._1) low._1 = coords._1;
      if (coords._1 > high._1) high._1 = coords._1;
    }
  }

  /// <summary>
  /// Returns the axis with the larger extent; ties go to axis 1.
  /// </summary>
  private static int max_delta_index(Point high, Point low) {
    int result;
    if (high._0 - low._0 > high._1 - low._1)
      result = 0;
    else
      result = 1;
    return result;
  }
  
  /// <summary>
  /// Implementations sort the cell's range along one axis and return the split index i: [start, i)
  /// goes to the leq child and [i, end) to the greater child, with cutVal on cutDim.
  /// </summary>
  interface Partitioner {
    int partition(ref Cell cell, Point[] data,
                  int[] indices, out int cutDim, out float cutVal);
  }

  /// <summary>
  /// Orders points by a single coordinate using float.CompareTo; Zero and One are shared because
  /// the axis is its only state.
  /// </summary>
  private sealed class DimCompare : IComparer<Point> {
    private int dim;

    public static readonly DimCompare Zero = new DimCompare { dim =  0 };
    public static readonly DimCompare One  = new DimCompare { dim =  1 };

    public int Compare(Point x, Point y) {
      if (dim == 0)
        return x._0.CompareTo(y._0);
      else
        return x._1.CompareTo(y._1);
    }
  }

  private sealed class StandardPartition : Partitioner {
    public static readonly StandardPartition Instance = new StandardPartition();
    
    /// <summary>
    /// Median split on the axis of widest actual extent, recomputed from the points rather than the
    /// cell box. All copies of the median stay on one side; if every value equals the median, the
    /// range cannot be split and it throws.
    /// </summary>
    public int partition(ref Cell c, Point[] points, int[] indices,
                         out int dim, out float val) {
      Point low, high;
      compute_aabb(points, c.start, c.end, out low, out high);
      dim = max_delta_index(high, low);
      // 1. sort vector by largest extent
      DimCompare comp = dim == 0 ? DimCompare.Zero : DimCompare.One;
      int count = (c.end - c.start);
      // Lower median: count 4 gives start + 1, count 5 gives start + 2.
      int mid = c.start + count / 2 - (count%2==0?1:0);
      // Sorting both arrays by the same keys keeps indices aligned with points, which is how
      // outMapping follows the reorder.
      Array.Sort(points, indices, 
                 c.start,
                 count,
                 comp);
      // 2. find "center" in that vector
      var middle = points[mid];
      int i = mid + 1;

      // Finds the first index past mid whose coordinate differs, so every copy of the median lands
      // in the left range.
      for (; i < c.end && comp.Compare(points[i], middle) == 0; i++) {
      }
      if (i < c.end) {
        val = middle[dim];
      } else {
        // Nothing larger follows mid, so scan down instead, put every copy of the median in the
        // right range and cut at the next smaller value.
        i = mid;
        for (; i - 1 >= c.start && comp.Compare(points[i-1], middle) == 0; i--) {
        }
        if (i <= c.start)
          throw new Exception("point cluster");
        val = points[i - 1][dim];
      }
      return i;
    }
  }

  private sealed class SlidingMidpointPartition : Partitioner {
    public static readonly SlidingMidpointPartition Instance = new SlidingMidpointPartition();
    
    /// <summary>
    /// Cuts the cell box's wider axis at its midpoint. If every point lies on one side, the cut
    /// slides to the nearest point so neither child is empty; if even that fails, StandardPartition
    /// takes over.
    /// </summary>
    public int partition(ref Cell c, Point[] points, int[] indices,
                         out int dim, out float val) {
      dim = max_delta_index(c.high, c.low);
      // Example: a box with x from 0 to 10 and y from 0 to 4 gives dim 0 and val 5.
      val = (c.high[dim] + c.low[dim]) / 2f;
      DimCompare comp = dim == 0 ? DimCompare.Zero : DimCompare.One;

      int count = (c.end - c.start);
      // 1. call comp with (val, val), find idx point that is > middle
      Array.Sort(points, indices, c.start, count, comp);
      // Both coordinates are val, so the comparer reads it on either axis.
      Point middle = new Point(val, val);

      int i = c.start;
      // i stops at the first point whose coordinate exceeds val, so points equal to val go left.
      for (; i < c.end && comp.Compare(points[i], middle) <= 0; i++) {
      }

      // 2. if no point is in that range or all are
      // 2.1. find min/max
      // 2.2. if all in range does not happen, add to one of the cells
      //      and if one is empty we use standard partitioning
      if (i == c.start) {
        // all points are on one side
        middle = points[c.start];
        val = middle[dim];
        for (; i < c.end && comp.Compare(points[i], middle) == 0; i++) {
        }
      } else if (i == c.end) {
        i = c.end - 1;
        middle = points[i];
        for (; i - 1 >= c.start && comp.Compare(points[i - 1], middle) == 0; i--) {
        }
        if (i > c.start) {
          val = points[i - 1][dim];
        } else {
          i = c.end;
        }
      }
      // Reached only when every point in the range shares this coordinate; StandardPartition
      // recomputes the box from the points, so it picks the axis where they differ, or throws if
      // they coincide.
      if (i == c.start || i == c.end) {
        i = StandardPartition.Instance.partition(ref c, points, indices,
                                                 out dim, out val);
      }

      return i;
    }
  }
}
