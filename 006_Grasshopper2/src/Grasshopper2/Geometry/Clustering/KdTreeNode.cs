using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using Grasshopper2.Types;
using static Grasshopper2.Types.Colour.StandardGradients;
using MathNet.Numerics.Statistics;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Grasshopper2.Geometry.Clustering
{
  /// <summary>
  /// Binary k-d tree node: a node holds either Indices (leaf) or one or two children, never both
  /// after construction.
  /// </summary>
  internal class KdTreeNode : IDimensional
  {
    /// <summary>
    /// The default capacity for k-d tree nodes.
    /// </summary>
    public const int NodeCapacity = 64;

    #region constructors

    /// <summary>
    /// Construct a root node, with default capacity and depth.
    /// </summary>

    public KdTreeNode(ISampleSet set) : this(set, set.ComputeBoundingBox(), IntegerExtensionMethods.ArrayTo(0, set.Count), NodeCapacity, 0, 12) { }

    /// <summary>
    /// Construct a root node with custom capacity and depth.
    /// </summary>

    public KdTreeNode(ISampleSet set, int maximumCount, int maximumDepth) : this(set, set.ComputeBoundingBox(), IntegerExtensionMethods.ArrayTo(0, set.Count), maximumCount, 0, maximumDepth) { }

    #endregion constructors

    #region private constructors

    /// <summary>
    /// Bounds passed in are the split half-box from the parent; they are replaced below by the
    /// tight box of the actual contents.
    /// </summary>
    private KdTreeNode(ISampleSet set, BoxN bounds, int[] indices, int capacity, int depth, int maximumDepth)
    {
      this.Depth = depth;
      this.Mean = double.NaN;
      this.LeftNode = null;
      this.RightNode = null;

      this.Bounds = bounds;

      // Three stop rules: few enough points, depth cap reached, or a box too thin to split
      // further; any one makes a leaf.
      if (indices.Length <= capacity || depth >= maximumDepth || (bounds.ShortestEdge < 1e-16))
      {
        //Indicate this is a leaf node.
        this.Indices = indices;
        // Leaf bounds are recomputed from the points so searches prune against the tight box, not
        // the larger split box.
        this.Bounds = set.ComputeBoundingBox(this.Indices);
        return;
      }

      //Split along a single dimension based on a scalar value,
      //such that half indices become children on one side,
      //and the other half children on the other side.
      int dimension = depth % set.Dimensionality;
      // The split value comes from ComputeAxisMean with 100 passed in, so it need not be the exact
      // mean of all indices.
      this.Mean = set.ComputeAxisMean(dimension, 100, indices);

      // Points equal to the mean go left, so every index lands in exactly one side and none is
      // lost or duplicated.
      DistributePoints(set, indices, dimension, this.Mean, out int[] left, out int[] right);
      int lel = left.Length;
      int rel = right.Length;

      //This can happen because #1 all the points are close together or far away,
      //and this means we cannot separate them using this algorithm, or #2 the
      //maximum allowed iterations has been exceeded.
      if (lel == 0 && rel == 0)
      {
        //Indicate this is a leaf node.
        this.Indices = indices;
        this.Bounds = set.ComputeBoundingBox(this.Indices);
        return;
      }

      //Split bounding box along arbitrary axis.
      bounds.Split(dimension, this.Mean, out BoxN leftBox, out BoxN rightBox);

      if (lel > 0)
      {
        this.LeftNode = new KdTreeNode(set, leftBox, left, capacity, depth + 1, maximumDepth);
      }

      if (rel > 0)
      {
        this.RightNode = new KdTreeNode(set, rightBox, right, capacity, depth + 1, maximumDepth);
      }


      // Only one child exists when every point fell on one side; that child then holds all of this
      // node's indices.
      if (this.LeftNode == null ^ this.RightNode == null)
      {
        //Eliminate duplicates of intermediate nodes.
        var other = this.LeftNode ?? this.RightNode;
        // A single leaf child is folded into this node so the tree has no pass-through node above
        // a leaf.
        if (other.IsLeaf)
        {
          // Mean is copied as NaN from the leaf, marking this node as a leaf as well.
          this.Mean = other.Mean;
          this.Bounds = other.Bounds;
          this.Indices = other.Indices;
          this.LeftNode = null;
          this.RightNode = null;
        }
        else
        {
          // A single non-leaf child is kept, but this node takes its tighter bounds for pruning.
          this.Bounds = other.Bounds;
        }
      }
      else if (this.LeftNode != null && this.RightNode != null)
      {
        // With two children the bounds become the union of both tight child boxes, which can be
        // smaller than the split box.
        Bounds = new BoxN(this.LeftNode.Bounds, this.RightNode.Bounds);
      }
    }

    #endregion private constructors

    #region private methods

    /// <summary>
    /// Output arrays start at full length and are trimmed afterwards, avoiding list growth; order
    /// of indices is preserved.
    /// </summary>
    private static void DistributePoints(ISampleSet set, int[] indices, int dimension, double split, out int[] left, out int[] right)
    {
      left = new int[indices.Length];
      right = new int[indices.Length];

      int nLeft = 0;
      int nRight = 0;
      foreach (int i in indices)
      {
        var pt = set.Point(i);
        if (pt[dimension] <= split)
        {
          left[nLeft++] = i;
        }
        else
        {
          right[nRight++] = i;
        }
      }

      Array.Resize(ref left, nLeft);
      Array.Resize(ref right, nRight);
    }

    #endregion private methods

    #region IDimensional

    /// <summary>
    /// Returns the dimensonality of this <see cref="KdTreeNode"/> which is
    /// the dimensionality of its <see cref="Bounds"/>.
    /// </summary>
    public int Dimensionality => Bounds.Dimensionality;

    /// <summary>
    /// Returns "k-d node".
    /// </summary>
    public string Description => "k-d node";

    #endregion IDimensional

    #region public properties

    /// <summary>
    /// Returns true if this is a leaf node, which has no children.
    /// </summary>
    public bool IsLeaf => LeftNode is null && RightNode is null;

    /// <summary>
    /// Returns the spatial bounds of the contents of this node.
    /// </summary>
    public BoxN Bounds { get; }

    /// <summary>
    /// Returns the 0-based hierarchical depth of this k-d tree node.
    /// </summary>
    public int Depth { get; }

    /// <summary>
    /// Returns the mean coordinate along the splitting axis of this node.
    /// </summary>
    public double Mean { get; }

    /// <summary>
    /// Returns the internal indices of the points in this node.
    /// </summary>
    internal int[] Indices { get; }

    /// <summary>
    /// Returns the number of items stored locally in this node.
    /// </summary>
    public int Count => (Indices is null) ? 0 : Indices.Length;

    /// <summary>
    /// Returns the number of child nodes incident with this node. This
    /// is a number between 0 and 2.
    /// </summary>
    public int ChildNodeCount
    {
      get
      {
        int count = 0;
        if (LeftNode != null)
          count++;
        if (RightNode != null)
          count++;
        return count;
      }
    }

    /// <summary>
    /// Returns the total internal node count for this part of the tree.
    /// </summary>
    public int TotalNodeCount
    {
      get
      {
        int totalNodeCount = 0;
        InternalNodeCount(ref totalNodeCount);
        return totalNodeCount;
      }
    }

    private void InternalNodeCount(ref int tally)
    {
      tally++;
      LeftNode?.InternalNodeCount(ref tally);
      RightNode?.InternalNodeCount(ref tally);
    }

    /// <summary>
    /// Returns the total leaf node count for this part of the tree.
    /// </summary>
    public int TotalLeafCount
    {
      get
      {
        int totalLeafCount = 0;
        InternalLeafCount(ref totalLeafCount);
        return totalLeafCount;
      }
    }

    private void InternalLeafCount(ref int tally)
    {
      if (IsLeaf)
      {
        tally++;
        return;
      }
      LeftNode?.InternalLeafCount(ref tally);
      RightNode?.InternalLeafCount(ref tally);
    }

    /// <summary>
    /// Gets the internal index for the item at a given index.
    /// </summary>
    public int this[int index] => Indices[index];

    /// <summary>
    /// Returns the left-hand child node for this node.
    /// </summary>
    public KdTreeNode LeftNode { get; }

    /// <summary>
    /// Returns the right-hand child node for this node.
    /// </summary>
    public KdTreeNode RightNode { get; }

    #endregion public properties

    #region internals methods

    /// <summary>
    /// Only nodes whose two children are both leaves yield an instruction; one instruction per such
    /// node, none for leaves.
    /// </summary>
    internal void ClassifyLeaves(KdLeafMergePrecedence precedence, List<MergeInstruction> instructions)
    {
      if (IsLeaf)
      {
        return;
      }

      bool leftLeaf = LeftNode != null && LeftNode.IsLeaf;
      bool rightLeaf = RightNode != null && RightNode.IsLeaf;
      if (leftLeaf && rightLeaf)
      {
        double key;

        //Since the merge instructions are sorted smallest to largest key,
        //the keys can be computed in such a way that an ascending sort
        //will prefer the desired precedence.
        switch (precedence)
        {
          case KdLeafMergePrecedence.Small:
            key = Math.Abs(LeftNode.Bounds.Volume + RightNode.Bounds.Volume);
            break;

          case KdLeafMergePrecedence.Large:
            key = -Math.Abs(LeftNode.Bounds.Volume + RightNode.Bounds.Volume);
            break;

          case KdLeafMergePrecedence.Empty:
            key = LeftNode.Count + RightNode.Count;
            break;

          case KdLeafMergePrecedence.Full:
            key = -(LeftNode.Count + RightNode.Count);
            break;

          // Key is the smaller-over-larger volume ratio in [0,1], so a sort puts the most lopsided
          // pairs first; e.g. volumes 2 and 8 give 0.25.
          case KdLeafMergePrecedence.UnbalancedVolume:
            double a = LeftNode.Bounds.Volume;
            double b = RightNode.Bounds.Volume;
            // Near-zero total volume gives key 0 instead of dividing by zero, so degenerate pairs
            // sort first.
            if ((a + b) < 1e-64)
            {
              key = 0;
            }
            else if (a < b)
            {
              key = a / b;
            }
            else
            {
              key = b / a;
            }
            break;

          case KdLeafMergePrecedence.UnbalancedOccupancy:
            int c = LeftNode.Count;
            int d = RightNode.Count;
            // Two empty leaves give key 0, which also avoids a zero division.
            if ((c + d) == 0)
            {
              key = 0;
            }
            else if (c < d)
            {
              key = (double)c / (double)d;
            }
            else
            {
              key = (double)d / (double)c;
            }
            break;

          default:
            throw new ArgumentOutOfRangeException($"Unrecognized leaf merging precedence: {precedence}");
        }

        instructions.Add(new MergeInstruction(this, key));
      }
    }

    public override string ToString()
    {
      if (IsLeaf)
      {
        return $"Leaf-node @ {Depth} with {Count} items.";
      }
      else
      {
        return $"Intermediate-node @ {Depth} with {ChildNodeCount} sub-nodes.";
      }
    }

    #region searches

    /// <summary>
    /// Finds the single nearest index; quadrance is squared distance, and min and max are squared
    /// bounds on it too.
    /// </summary>
    public void NearSearchSingular(PointN locus, double min, double max, HashSet<int> filter, ISampleSet set, ref int index, ref double quadrance)
    {
      // The whole node is skipped when even its furthest box point is closer than min, so no
      // contained point can qualify.
      if (min > 0)
      {
        var far = Bounds.FurthestPointOn(locus);
        if (locus.Quadrance(far) < min)
          return;
      }

      var nearby = Bounds.ClosestPointIn(locus);
      double q = locus.Quadrance(nearby);
      if (q > max)
        return;

      //Check if all nodes in this section is too far away.
      if (q > quadrance)
        return;

      //Here, the points in this section may still be too far away, but we've established
      //that at least one point in this section is NOT too far away, so we have to check them.
      if (Indices != null && Indices.Length != 0)
      {
        //Retrieve the relevant sets of points and find the ones that are closer.
        var sample = set.Points(Indices);
        var prc = new QuadranceProcess(locus);
        double[] quads = prc.Perform(sample);

        //Do a linear search; the number of items should by now be relatively small.
        for (int i = 0; i < Indices.Length; i++)
        {
          // Filtered indices are skipped here, not in the tree, so the same tree serves searches
          // that exclude points.
          if (filter.Contains(Indices[i]))
            continue;
          if (quads[i] < min || quads[i] > max)
            continue;

          // Strict less-than keeps the first found index on ties.
          if (quads[i] < quadrance)
          {
            quadrance = quads[i];
            index = Indices[i];
          }
        }

        return;
      }

      //We're not a leaf node, recurse into sub nodes.
      if (locus[Depth % locus.Dimensionality] < Mean)
      {
        LeftNode?.NearSearchSingular(locus, min, max, filter, set, ref index, ref quadrance);
        RightNode?.NearSearchSingular(locus, min, max, filter, set, ref index, ref quadrance);
      }
      else
      {
        RightNode?.NearSearchSingular(locus, min, max, filter, set, ref index, ref quadrance);
        LeftNode?.NearSearchSingular(locus, min, max, filter, set, ref index, ref quadrance);
      }
    }

    /// <summary>
    /// Same pruning as the single search, but against the worst of the kept results once the result
    /// set is full.
    /// </summary>
    public void NearSearchPlural(PointN locus, double min, double max, HashSet<int> filter, KdTreeSearchResults results)
    {
      if (min > 0)
      {
        var far = Bounds.FurthestPointOn(locus);
        if (locus.Quadrance(far) < min)
          return;
      }

      var nearby = Bounds.ClosestPointIn(locus);
      double q = locus.Quadrance(nearby);
      if (q > max)
        return;

      //Check if all nodes in this section is too far away.
      if (results.Count == results.Capacity && q > results.LargestQuadrance)
        return;

      //Here, the points in this section may still be too far away, but we've established
      //that at least one point in this section is NOT too far away, so we have to check them.
      if (Indices != null && Indices.Length != 0)
      {
        //Retrieve the relevant sets of points and find the ones that are closer.
        var indices = Indices.Duplicate();
        var sample = results.ParentSet.Points(indices);
        var prc = new QuadranceProcess(locus);
        var quads = prc.Perform(sample);
        // Sorting by distance lets AddResult mostly take its cheap append path.
        Array.Sort(quads, indices);

        //Do a linear search; the number of items should by now be relatively small.
        for (int i = 0; i < indices.Length; i++)
        {
          if (filter.Contains(indices[i]))
            continue;
          if (quads[i] < min || quads[i] > max)
            continue;

          results.AddResult(indices[i], quads[i]);
        }
        return;
      }

      //We're not a leaf node, recurse into sub nodes.
      if (locus[Depth % locus.Dimensionality] < Mean)
      {
        LeftNode?.NearSearchPlural(locus, min, max, filter, results);
        RightNode?.NearSearchPlural(locus, min, max, filter, results);
      }
      else
      {
        RightNode?.NearSearchPlural(locus, min, max, filter, results);
        LeftNode?.NearSearchPlural(locus, min, max, filter, results);
      }
    }

    private class QuadranceProcess : ParallelProcess<double, PointN>
    {
      private readonly PointN _locus;

      public QuadranceProcess(PointN locus)
      {
        _locus = locus;
      }

      protected override double Process(PointN data, CancellationToken token)
      {
        return data.Quadrance(_locus);
      }
    }

    #endregion searches

    #region debug routines

    /// <summary>
    /// Draws each node's box and leaf points in a Rhino document using only the first three
    /// coordinates; hue steps 0.1 per depth level.
    /// </summary>
    internal void AddToRhino(Rhino.RhinoDoc doc, ISampleSet set, List<Guid> ids)
    {
      if (this.Dimensionality < 3)
      {
        throw new InvalidOperationException("Only 3+ dimensional kd-trees can be added to a Rhino document.");
      }

      var pb = new Point3d(Bounds.Min[0], Bounds.Min[1], Bounds.Min[2]);
      var pc = new Point3d(Bounds.Max[0], Bounds.Max[1], Bounds.Max[2]);
      var bx = new BoundingBox(pb, pc);

      var attr = doc.CreateDefaultAttributes();
      attr.Name = ToString();
      // Each node gets its own new group so its box and point cloud select together.
      attr.AddToGroup(doc.Groups.Add());

      attr.ColorSource = ObjectColorSource.ColorFromObject;
      attr.ObjectColor = Hue.ColourAt(0.1 * Depth).ToGdi();
      ids.Add(doc.Objects.AddBrep(bx.ToBrep(), attr));

      if (Indices is not null && Indices.Length != 0)
      {
        var pts = new Point3d[Indices.Length];
        for (int i = 0; i < Indices.Length; i++)
        {
          var pt = set.Point(Indices[i]);
          var point = new Point3d(pt[0], pt[1], pt[2]);
          pts[i] = point;
        }

        ids.Add(doc.Objects.AddPointCloud(pts, attr));
      }

      LeftNode?.AddToRhino(doc, set, ids);
      RightNode?.AddToRhino(doc, set, ids);
    }

    #endregion debug routines

    #region primary traversals

    internal IEnumerable<KdTreeNode> Leaves
    {
      get
      {
        if (IsLeaf)
        {
          yield return this;
        }

        if (LeftNode != null)
        {
          if (LeftNode.IsLeaf)
          {
            yield return LeftNode;
          }
          else
          {
            foreach (var leaf in LeftNode.Leaves)
              yield return leaf;
          }
        }

        if (RightNode != null)
        {
          if (RightNode.IsLeaf)
          {
            yield return RightNode;
          }
          else
          {
            foreach (var leaf in RightNode.Leaves)
              yield return leaf;
          }
        }
      }
    }

    internal void AppendLeaves(List<KdTreeNode> nodes)
    {
      if (IsLeaf)
      {
        nodes.Add(this);
        return;
      }

      LeftNode?.AppendLeaves(nodes);
      RightNode?.AppendLeaves(nodes);
    }

    #endregion primary traversals

    #endregion internals methods

    #region internal classes

    /// <summary>
    /// Ordered by Key ascending; the keys above are signed so that ascending order yields the
    /// chosen precedence.
    /// </summary>
    internal class MergeInstruction : IComparable<MergeInstruction> //This is sorted first-to-last.
    {
      internal MergeInstruction(KdTreeNode node, double key)
      {
        Node = node;
        Key = key;
      }

      internal double Key { get; }
      internal KdTreeNode Node { get; }

      public int CompareTo(MergeInstruction other)
      {
        return Key.CompareTo(other.Key);
      }
    }

    #endregion internal classes
  }
}
