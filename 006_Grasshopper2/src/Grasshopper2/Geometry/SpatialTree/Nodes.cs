/*
 * Branch nodes of a spatial tree, each splitting its region into a fixed number of child cells
 * whose layout subclasses supply through RegionAt, NodeIndex and the two search-order methods. At
 * construction the child array is sized; DistributeIndices then buckets the tree's indices by
 * position and builds one child per non-empty bucket through Node.CreateNode, leaving empty cells
 * null. Edits, index shifts and searches descend into the children, skipping null slots, and store
 * whatever node a child's call returns, so children can be replaced or emptied to null. Searches
 * compare this node's region with the query before recursing, so whole subtrees can be pruned.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.SpatialTree
{
  /// <summary>
  /// A type of <see cref="Node"/> which contains more than one potential child <see cref="Node"/>.
  /// </summary>
  internal abstract class Nodes : Node
  {
    protected const double OneThirds = 1.0 / 3.0;
    protected const double TwoThirds = 2.0 / 3.0;
    /// <summary>
    /// Child slots indexed by the cell number from NodeIndex; a null slot means that cell currently
    /// holds nothing. The array length is fixed at NodeCount by the constructor.
    /// </summary>
    protected readonly Node[] _nodes;

    #region Property methods

    /// <summary>
    /// Returns the box of one child cell, used as the region of each child created by
    /// DistributeIndices or AddItem.
    /// </summary>
    internal abstract OrthogonalBox RegionAt(int childNodeIndex);

    #endregion

    #region constructor methods

    /// <summary>
    /// Initiates a new instance of the Nodes class.
    /// </summary>
    protected Nodes(ISpatialTree tree, OrthogonalBox region, int nodeCount)
      : base(tree, region)
    {
      this.NodeCount = nodeCount;
      _nodes = new Node[nodeCount];
    }

    /// <summary>
    /// Distributes an array of item indices to contained nodes based on the spatial position of each item.
    /// </summary>
    /// <param name="indices">The list of indices to distribute.</param>
    protected void DistributeIndices(int[] indices)
    {
      // Null or empty input leaves every child slot null.
      if (ArrayEx.IsNullOrEmpty(indices)) return;

      // One bucket per child cell, each pre-sized to the full index count so no bucket has to grow
      // while filling.
      List<int>[] buckets = new List<int>[this.NodeCount];
      for (int b = 0; b < buckets.Length; b++)
        buckets[b] = new List<int>(indices.Length);

      foreach (int index in indices)
      {
        Locus locus = this.Tree.Coordinates(index);
        // NodeIndex must return a value from 0 to NodeCount - 1, otherwise the bucket lookup
        // throws.
        int childIndex = this.NodeIndex(locus);
        buckets[childIndex].Add(index);
      }

      for (int n = 0; n < this.NodeCount; n++)
      {
        // Empty buckets are skipped so their slots stay null; CreateNode would return null for
        // them anyway.
        if (buckets[n].Count <= 0) continue;

        int[] array = buckets[n].ToArray();
        // CreateNode makes an end node when the bucket is at or below the tree's Threshold or the
        // cell region is singular, and otherwise recurses into another branch; for example, with a
        // threshold of 8, a bucket of 20 indices becomes a further branch.
        _nodes[n] = Node.CreateNode(this.Tree, this.RegionAt(n), array);
      }

    }
    #endregion

    #region methods

    /// <summary>
    /// Routes the point to its cell. An empty cell gets a fresh end node holding only this index;
    /// otherwise the child's return value replaces it, because a child may hand back a different
    /// node after adding. The branch itself is always returned.
    /// </summary>
    internal sealed override Node AddItem(int index, Locus point)
    {
      int nodeIndex = this.NodeIndex(point);

      if (_nodes[nodeIndex] == null)
        _nodes[nodeIndex] = new EndNode(this.Tree, this.RegionAt(nodeIndex), new[] { index });
      else
        _nodes[nodeIndex] = _nodes[nodeIndex].AddItem(index, point);

      return this;
    }
    internal sealed override Node RemoveItem(int index, Locus point)
    {
      int nodeIndex = this.NodeIndex(point);

      // If there's no node here, then we can't remove the index
      if (_nodes[nodeIndex] == null) return this;

      // Removal finds the cell from the locus position, so the locus must be the one the index was
      // added with or the index stays in place. The child's result replaces it, so a child that
      // empties leaves a null slot. This branch is still returned even with all slots null; only
      // Optimize reports it as empty.
      _nodes[nodeIndex] = _nodes[nodeIndex].RemoveItem(index, point);

      return this;
    }
    internal sealed override void IncrementIndices(int index, int amount)
    {
      foreach (Node node in _nodes)
        node?.IncrementIndices(index, amount);
    }
    internal sealed override void DecrementIndices(int index, int amount)
    {
      foreach (Node node in _nodes)
        node?.DecrementIndices(index, amount);
    }

    /// <summary>
    /// Appends depth-first in slot order; branches contribute nothing of their own.
    /// </summary>
    internal override void CollectIndices(List<int> indices)
    {
      foreach (Node node in _nodes)
        node?.CollectIndices(indices);

    }
    /// <summary>
    /// Optimizes each child first and stores its result, then sets this region to the union of the
    /// surviving children's regions, so the box can shrink to fit the contents. Returns null when
    /// no child survives, letting the caller clear its slot.
    /// </summary>
    internal sealed override Node Optimize()
    {
      OrthogonalBox region = OrthogonalBox.Unset;
      int refCount = 0;
      for (int n = 0; n < _nodes.Length; n++)
      {
        if (_nodes[n] == null) continue;

        this._nodes[n] = this._nodes[n].Optimize();

        if (this._nodes[n] == null) continue;

        region.Union(this._nodes[n].Region);
        refCount++;
      }

      // All contents were removed from this node.
      if (refCount == 0) return null;

      this.SetOptimizedRegion(region);
      return this;
    }

    internal sealed override int NodeCount { get; }
    internal sealed override Node NodeAt(int childNodeIndex)
    {
      return _nodes[childNodeIndex];
    }

    #region indexMembers
    /// <summary>
    /// Branches hold no indices directly; their indices live in end nodes below, so IndexCount is 0
    /// and IndexAt always throws.
    /// </summary>
    internal override int IndexCount => 0;
    internal override int IndexAt(int index) => throw new IndexOutOfRangeException("'IndexAt(int)' may not be called on twig-like nodes.");
    #endregion

    internal override void Draw(DisplayPipeline pipeline, RhinoViewport viewport)
    {
      if (this.NodeCount == 0)
      {
        BoundingBox boundingBox = new BoundingBox(this.Region.X0, this.Region.Y0, this.Region.Z0, this.Region.X1, this.Region.Y1, this.Region.Z1);
        pipeline.DrawBoxCorners(boundingBox, System.Drawing.Color.Orange, Region.SmallestDimension * 0.2, 3);
      }
      else
      {
        for (int n = 0; n < this.NodeCount; n++)
        {
          Node child = this.NodeAt(n);
          if (child is null) continue;

          child.Draw(pipeline, viewport);
        }
      }
    }
    /// <summary>
    /// Skips this subtree when its nearest quadrance to the point exceeds the best found so far or
    /// the allowed maximum, or its farthest is below the allowed minimum; for example, a region
    /// with nearest quadrance 4 is skipped once result._metric is 3. Children are visited in the
    /// order NearSearchOrder yields, and each visit may lower result._metric, which later siblings
    /// are checked against.
    /// </summary>
    internal override void NearSearch(Locus locus, double minQuadrance, double maxQuadrance, ref NearResult result)
    {
      this.Region.QuadranceToPoint(locus, out double minDistance, out double maxDistance);
      if (!this.ValidateNearMetrics(minDistance, maxDistance, minQuadrance, maxQuadrance, result._metric)) return;

      foreach (int n in this.NearSearchOrder(locus))
      {
        if (this._nodes[n] != null)
          this._nodes[n].NearSearch(locus, minQuadrance, maxQuadrance, ref result);
      }
    }
    internal override void NearSearch(Locus locus, double minQuadrance, double maxQuadrance, NearResults results)
    {
      this.Region.QuadranceToPoint(locus, out double minDistance, out double maxDistance);
      // For multiple results, pruning compares against LargestMetric, the worst metric still held
      // in the collection.
      if (!this.ValidateNearMetrics(minDistance, maxDistance, minQuadrance, maxQuadrance, results.LargestMetric)) return;

      foreach (int n in this.NearSearchOrder(locus))
      {
        if (this._nodes[n] != null)
          this._nodes[n].NearSearch(locus, minQuadrance, maxQuadrance, results);
      }
    }
    internal override void NearSearch(LinearSegment line, double minQuadrance, double maxQuadrance, ref NearResult result)
    {
      this.Region.QuadranceToLine(line, out double minDistance, out double maxDistance);
      if (!this.ValidateNearMetrics(minDistance, maxDistance, minQuadrance, maxQuadrance, result._metric)) return;

      // Line searches visit children in plain slot order rather than a point-based order.
      foreach (Node node in this._nodes)
        node?.NearSearch(line, minQuadrance, maxQuadrance, ref result);
    }
    internal override void NearSearch(LinearSegment line, double minQuadrance, double maxQuadrance, NearResults results)
    {
      this.Region.QuadranceToLine(line, out double minDistance, out double maxDistance);
      if (!this.ValidateNearMetrics(minDistance, maxDistance, minQuadrance, maxQuadrance, results.LargestMetric)) return;

      foreach (Node node in this._nodes)
        node?.NearSearch(line, minQuadrance, maxQuadrance, results);
    }
    internal override void NearSearch(RegionDistance regionDelegate, LocusDistance locusDelegate, double minDistance, double maxDistance, ref NearResult result)
    {
      // The metrics here are whatever regionDelegate computes, compared in the same units as
      // minDistance and maxDistance.
      regionDelegate.Invoke(this.Region, out double regionMinimum, out double regionMaximum);
      if (!this.ValidateNearMetrics(regionMinimum, regionMaximum, minDistance, maxDistance, result._metric)) return;

      foreach (Node node in this._nodes)
        node?.NearSearch(regionDelegate, locusDelegate, minDistance, maxDistance, ref result);
    }
    internal override void NearSearch(RegionDistance regionDelegate, LocusDistance locusDelegate, double minDistance, double maxDistance, NearResults results)
    {
      regionDelegate.Invoke(this.Region, out double regionMinimum, out double regionMaximum);
      if (!this.ValidateNearMetrics(regionMinimum, regionMaximum, minDistance, maxDistance, results.LargestMetric)) return;

      foreach (Node node in this._nodes)
        node?.NearSearch(regionDelegate, locusDelegate, minDistance, maxDistance, results);
    }
    internal override void FarSearch(Locus locus, double minQuadrance, double maxQuadrance, ref FarResult result)
    {
      this.Region.QuadranceToPoint(locus, out double minDistance, out double maxDistance);

      // The reverse of near pruning: skip regions entirely outside the allowed band, or whose
      // farthest quadrance is no larger than the best far result; for example, with result._metric
      // at 25, a region whose maximum is 20 is skipped.
      if (minDistance > maxQuadrance) return;
      if (maxDistance < minQuadrance) return;
      if (maxDistance <= result._metric) return;

      foreach (int n in this.FarSearchOrder(locus))
      {
        if (this._nodes[n] != null)
          this._nodes[n].FarSearch(locus, minQuadrance, maxQuadrance, ref result);
      }
    }
    internal override void FarSearch(Locus locus, double minQuadrance, double maxQuadrance, FarResults results)
    {
      this.Region.QuadranceToPoint(locus, out double minDistance, out double maxDistance);

      if (minDistance > maxQuadrance) return;
      if (maxDistance < minQuadrance) return;
      // For multiple far results, the bar is SmallestMetric, the weakest result still kept.
      if (maxDistance <= results.SmallestMetric) return;

      foreach (int n in this.FarSearchOrder(locus))
      {
        if (this._nodes[n] != null)
          this._nodes[n].FarSearch(locus, minQuadrance, maxQuadrance, results);
      }
    }
    internal override void FindInBall(SphericalBall ball, List<int> indices)
    {
      // Outside regions add nothing, fully inside regions add all their indices without testing
      // each point, and only intersecting regions recurse into children.
      RegionRelation relation = this.RelationWithBall(ball);
      switch (relation)
      {
        case RegionRelation.Outside: return;
        case RegionRelation.Inside: this.CollectIndices(indices); return;
        case RegionRelation.Intersecting:
          foreach (Node node in this._nodes)
            node?.FindInBall(ball, indices);

          return;
      }
    }
    internal override void FindInBox(OrthogonalBox box, List<int> indices)
    {
      // Same three-way pruning using RelationWithBox, where touching boundaries do not count as
      // Outside because separation must be strict.
      RegionRelation relation = this.RelationWithBox(box);
      switch (relation)
      {
        case RegionRelation.Outside: return;
        case RegionRelation.Inside: this.CollectIndices(indices); return;
        case RegionRelation.Intersecting:
          foreach (Node node in this._nodes)
            node?.FindInBox(box, indices);

          return;
      }
    }
    internal override void FindAboveSlice(InfinitePlane slice, List<int> indices)
    {
      // Inside here means every corner lies at or above the plane, so the whole subtree is taken
      // at once.
      RegionRelation relation = this.RelationWithSlice(slice);
      switch (relation)
      {
        case RegionRelation.Outside: return;
        case RegionRelation.Inside: this.CollectIndices(indices); return;
        case RegionRelation.Intersecting:
          foreach (Node node in this._nodes)
            node?.FindAboveSlice(slice, indices);

          return;
      }
    }
    internal override void FindCustom(System.Func<OrthogonalBox, TreeSearchInstruction> regionDelegate, System.Func<int, Locus, bool> locusDelegate, List<int> indices)
    {
      // Unlike the other Find methods, this never tests this node's own region; it asks
      // regionDelegate about each non-null child's region, and locusDelegate is only passed down
      // for end nodes to use.
      foreach (Node node in _nodes)
      {
        if (node is null) continue;

        OrthogonalBox box = node.Region;
        TreeSearchInstruction instruction = regionDelegate.Invoke(box);
        switch (instruction)
        {
          case TreeSearchInstruction.Reject: continue;
          case TreeSearchInstruction.Include: node.CollectIndices(indices); continue;
          case TreeSearchInstruction.Recurse: node.FindCustom(regionDelegate, locusDelegate, indices); continue;
          // Any instruction value outside the three handled cases throws.
          default: throw new ArgumentOutOfRangeException($"Unrecognised tree search instruction: " + instruction.ToString());
        }
      }
    }
    #endregion

    #region Abstract methods
    /// <summary>
    /// Maps a point to its child slot; it must agree with RegionAt and stay within range for
    /// DistributeIndices, AddItem and RemoveItem.
    /// </summary>
    internal abstract int NodeIndex(Locus point);
    /// <summary>
    /// Each slot number yielded is used directly to index _nodes, so both orders must stay within 0
    /// to NodeCount - 1.
    /// </summary>
    internal abstract System.Collections.Generic.IEnumerable<int> NearSearchOrder(Locus point);
    internal abstract System.Collections.Generic.IEnumerable<int> FarSearchOrder(Locus point);
    #endregion
  }
}
