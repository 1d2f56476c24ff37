/*
 * Leaf node of the spatial tree: it stores integer indices into the owning tree and reads their
 * coordinates through Tree.Coordinates whenever it measures or tests an item. AddItem and
 * RemoveItem return the node that stands in this leaf's place: this, the result of CreateNode once
 * the leaf overflows, or null once it is empty. Searches first test distance bounds for the whole
 * region so that the leaf can be skipped, and only then measure each stored item. Region queries
 * add every index at once when the region lies wholly inside the query shape.
 */
using System;
using System.Collections.Generic;
using Rhino.Display;
using Rhino.Geometry;
using Color = System.Drawing.Color;

namespace Grasshopper2.Geometry.SpatialTree
{
    sealed class EndNode : Node
    {
        /// <summary>
        /// Indices into the owning tree's items, not coordinates; nothing here filters out
        /// duplicates.
        /// </summary>
        readonly List<int> _indices;

        internal EndNode(ISpatialTree tree, OrthogonalBox region, IEnumerable<int> indices) : base(tree, region)
        {
            // Capacity is preset to the tree's Threshold, the count a leaf may hold before AddItem
            // passes its contents to CreateNode; a null indices argument gives an empty leaf.
            _indices = new List<int>(tree.Threshold);
            if (indices != null) _indices.AddRange(indices);
        }

        #region Adding & Removing

        internal override Node AddItem(int index, Locus point)
        {
            // The index is always stored first. The leaf keeps it while the count stays at or
            // below Threshold, or when the region is singular, so a singular leaf can grow past
            // Threshold. With Threshold 8, the ninth add in a non-singular region passes all nine
            // indices to CreateNode and returns that result instead of this.
            _indices.Add(index);
            if (_indices.Count <= Tree.Threshold || Region.IsSingular) return this;

            return CreateNode(Tree, Region, _indices.ToArray());
        }
        internal override Node RemoveItem(int index, Locus point)
        {
            // List.Remove drops only the first matching entry and does nothing if the index is
            // absent; the point argument is not used.
            _indices.Remove(index);
            // An empty leaf returns null to signal that it no longer holds anything.
            if (_indices.Count == 0) return null;

            return this;
        }
        /// <summary>
        /// Shifts every stored index at or above index by amount, so {2, 5, 9} with
        /// IncrementIndices(5, 3) becomes {2, 8, 12}.
        /// </summary>
        internal override void IncrementIndices(int index, int amount)
        {
            for (int i = 0; i < _indices.Count; i++)
            {
                if (_indices[i] >= index) _indices[i] += amount;
            }
        }
        /// <summary>
        /// Mirror of IncrementIndices: {2, 5, 9} with DecrementIndices(5, 1) becomes {2, 4, 8}. An
        /// entry equal to index is shifted as well.
        /// </summary>
        internal override void DecrementIndices(int index, int amount)
        {
            for (int i = 0; i < _indices.Count; i++)
            {
                if (_indices[i] >= index) _indices[i] -= amount;
            }
        }
        /// <summary>
        /// An empty leaf returns null; otherwise spare list capacity is released and
        /// SetOptimizedRegion receives the bounds that Tree.Bounds reports for the stored items.
        /// </summary>
        internal override Node Optimize()
        {
            if (_indices.Count == 0) return null;

            _indices.TrimExcess();
            SetOptimizedRegion(Tree.Bounds(_indices));
            return this;
        }

        #endregion

        #region Visualization

        /// <summary>
        /// Outlines the leaf's region as a forest-green box with thickness 1; viewport is not used.
        /// </summary>
        internal override void Draw(DisplayPipeline pipeline, RhinoViewport viewport)
        {
            BoundingBox box = new BoundingBox(Region.X0, Region.Y0, Region.Z0, Region.X1, Region.Y1, Region.Z1);
            pipeline.DrawBox(box, Color.ForestGreen, 1);
        }

        #endregion

        #region Traversal

        internal override int IndexCount => _indices.Count;

        internal override int IndexAt(int index) => _indices[index];

        internal override void CollectIndices(List<int> indices) => indices.AddRange(_indices);

        /// <summary>
        /// A leaf has no child nodes, so NodeAt always throws.
        /// </summary>
        internal override int NodeCount => 0;

        internal override Node NodeAt(int index) => throw new IndexOutOfRangeException("NodeAt(int) is never allowed on leaf nodes.");

        #endregion

        #region Search

        /// <summary>
        /// Single-result search by squared distance. lo and hi bound the quadrance from locus to
        /// the region, and if they fail ValidateNearMetrics against the range and the current best,
        /// no item is measured. Each item then goes through the same check with lo and hi both
        /// equal to its own quadrance; a passing item replaces result, which the caller sees
        /// through ref.
        /// </summary>
        internal override void NearSearch(Locus locus, double minQuadrance, double maxQuadrance, ref NearResult result)
        {
            Region.QuadranceToPoint(locus, out double lo, out double hi);

            if (!ValidateNearMetrics(lo, hi, minQuadrance, maxQuadrance, result._metric)) return;

            foreach (int index in _indices)
            {
                Locus alpha = Tree.Coordinates(index);
                double distance = locus.QuadranceTo(alpha);
                if (ValidateNearMetrics(distance, distance, minQuadrance, maxQuadrance, result._metric))
                    result = new NearResult(distance, index);
            }
        }
        /// <summary>
        /// Pool version of the search above. The bar passed to ValidateNearMetrics is
        /// LargestMetric, the worst metric still kept, which stays double.MaxValue while any slot
        /// is empty.
        /// </summary>
        internal override void NearSearch(Locus locus, double minQuadrance, double maxQuadrance, NearResults results)
        {
            Region.QuadranceToPoint(locus, out double lo, out double hi);

            if (!ValidateNearMetrics(lo, hi, minQuadrance, maxQuadrance, results.LargestMetric)) return;

            foreach (int index in _indices)
            {
                Locus alpha = Tree.Coordinates(index);
                double distance = locus.QuadranceTo(alpha);
                if (ValidateNearMetrics(distance, distance, minQuadrance, maxQuadrance,
                        results.LargestMetric)) results.Insert(new NearResult(distance, index));
            }
        }
        /// <summary>
        /// Line version: QuadranceToLine bounds the region, and LinearSegment.QuadranceTo measures
        /// each item against the closest point on the unbounded line, since ClosestPoint does not
        /// clamp its parameter.
        /// </summary>
        internal override void NearSearch(LinearSegment line, double minQuadrance, double maxQuadrance, ref NearResult result)
        {
            Region.QuadranceToLine(line, out double lo, out double hi);

            if (!ValidateNearMetrics(lo, hi, minQuadrance, maxQuadrance, result._metric)) return;

            foreach (int index in _indices)
            {
                Locus alpha = Tree.Coordinates(index);
                double distance = line.QuadranceTo(alpha);
                if (ValidateNearMetrics(distance, distance, minQuadrance, maxQuadrance, result._metric))
                    result = new NearResult(distance, index);
            }
        }
        /// <summary>
        /// Pool version of the line search, with LargestMetric as the bar.
        /// </summary>
        internal override void NearSearch(LinearSegment line, double minQuadrance, double maxQuadrance, NearResults results)
        {
            Region.QuadranceToLine(line, out double lo, out double hi);

            if (!ValidateNearMetrics(lo, hi, minQuadrance, maxQuadrance, results.LargestMetric)) return;

            foreach (int index in _indices)
            {
                Locus alpha = Tree.Coordinates(index);
                double distance = line.QuadranceTo(alpha);
                if (ValidateNearMetrics(distance, distance, minQuadrance, maxQuadrance,
                        results.LargestMetric)) results.Insert(new NearResult(distance, index));
            }
        }
        /// <summary>
        /// Generic version: regionDelegate supplies lo and hi for the region and locusDelegate the
        /// value for each item. Pruning only works when the region bounds enclose every item value
        /// the locusDelegate can return.
        /// </summary>
        internal override void NearSearch(RegionDistance regionDelegate, LocusDistance locusDelegate,
            double minDistance, double maxDistance, ref NearResult result)
        {
            regionDelegate.Invoke(Region, out double lo, out double hi);

            if (!ValidateNearMetrics(lo, hi, minDistance, maxDistance, result._metric)) return;

            foreach (int index in _indices)
            {
                Locus alpha = Tree.Coordinates(index);
                double distance = locusDelegate.Invoke(alpha);
                if (ValidateNearMetrics(distance, distance, minDistance, maxDistance, result._metric))
                    result = new NearResult(distance, index);
            }
        }
        /// <summary>
        /// Pool version of the delegate search.
        /// </summary>
        internal override void NearSearch(RegionDistance regionDelegate, LocusDistance locusDelegate,
            double minDistance, double maxDistance, NearResults results)
        {
            regionDelegate.Invoke(Region, out double lo, out double hi);

            if (!ValidateNearMetrics(lo, hi, minDistance, maxDistance, results.LargestMetric)) return;

            foreach (int index in _indices)
            {
                Locus alpha = Tree.Coordinates(index);
                double distance = locusDelegate.Invoke(alpha);
                if (ValidateNearMetrics(distance, distance, minDistance, maxDistance, results.LargestMetric))
                    results.Insert(new NearResult(distance, index));
            }
        }

        /// <summary>
        /// Search for the farthest item, so the current best only grows and starts at
        /// double.MinValue in an empty FarResult.
        /// </summary>
        internal override void FarSearch(Locus locus, double minQuadrance, double maxQuadrance, ref FarResult result)
        {
            Region.QuadranceToPoint(locus, out double lo, out double hi);

            if (lo > maxQuadrance) return;
            if (hi < minQuadrance) return;
            // The leaf is skipped when its nearest possible quadrance lo exceeds maxQuadrance,
            // when its farthest possible quadrance hi is below minQuadrance, or when hi cannot
            // beat the best; with a best of 25 and hi 16, no item here can be farther.
            if (hi <= result._metric) return;

            foreach (int index in _indices)
            {
                Locus alpha = Tree.Coordinates(index);
                double distance = locus.QuadranceTo(alpha);
                // Individual items are checked against min and max as well as against the
                // current best, so an item outside the range never wins.
                if (distance >= minQuadrance && distance <= maxQuadrance && distance > result._metric)
                    result = new FarResult(distance, index);
            }
        }
        internal override void FarSearch(Locus locus, double minQuadrance, double maxQuadrance, FarResults results)
        {
            Region.QuadranceToPoint(locus, out double lo, out double hi);

            if (lo > maxQuadrance) return;
            if (hi < minQuadrance) return;
            // SmallestMetric is the weakest entry kept in the pool and stays double.MinValue while
            // any slot is empty, so the leaf is skipped only when its farthest possible item could
            // not displace that entry.
            if (hi <= results.SmallestMetric) return;

            foreach (int index in _indices)
            {
                Locus alpha = Tree.Coordinates(index);
                double distance = locus.QuadranceTo(alpha);
                // Insert itself rejects items that do not beat the weakest kept result, so only
                // the range is tested here.
                if (distance >= minQuadrance && distance <= maxQuadrance)
                    results.Insert(new FarResult(distance, index));
            }
        }
        #endregion

        #region Region search
        /// <summary>
        /// Inside adds every stored index without measuring, Outside adds none, and Intersecting
        /// tests each item against the ball.
        /// </summary>
        internal override void FindInBall(SphericalBall ball, List<int> indices)
        {
            RegionRelation relation = RelationWithBall(ball);
            switch (relation)
            {
                case RegionRelation.Inside:
                    indices.AddRange(_indices);
                    return;
                case RegionRelation.Outside:
                    return;
                case RegionRelation.Intersecting:
                {
                    foreach (int index in _indices)
                    {
                        Locus alpha = Tree.Coordinates(index);
                        if (ball.IsInside(alpha)) indices.Add(index);
                    }

                    break;
                }
            }
        }
        /// <summary>
        /// Same three-way split against a box; any other relation value throws.
        /// </summary>
        internal override void FindInBox(OrthogonalBox box, List<int> indices)
        {
            RegionRelation relation = RelationWithBox(box);
            switch (relation)
            {
                case RegionRelation.Inside:
                    indices.AddRange(_indices);
                    return;
                case RegionRelation.Outside:
                    return;
                case RegionRelation.Intersecting:
                {
                    foreach (int index in _indices)
                    {
                        Locus alpha = Tree.Coordinates(index);
                        if (box.IsInside(alpha)) indices.Add(index);
                    }

                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException($"Unrecogised region relation '{relation}'.");
            }
        }
        /// <summary>
        /// Keeps items on the non-negative side of the plane's normal, so points lying exactly on
        /// the plane are included.
        /// </summary>
        internal override void FindAboveSlice(InfinitePlane slice, List<int> indices)
        {
            RegionRelation relation = RelationWithSlice(slice);
            switch (relation)
            {
                case RegionRelation.Inside:
                    indices.AddRange(_indices);
                    return;
                case RegionRelation.Outside:
                    return;
                case RegionRelation.Intersecting:
                {
                    foreach (int index in _indices)
                    {
                        Locus alpha = Tree.Coordinates(index);
                        if (slice.DistanceToPoint(alpha) >= 0) indices.Add(index);
                    }

                    break;
                }
            }
        }
        /// <summary>
        /// regionDelegate is not consulted at leaf level; each stored index is passed with its
        /// coordinates to locusDelegate and kept when it returns true.
        /// </summary>
        internal override void FindCustom(Func<OrthogonalBox, TreeSearchInstruction> regionDelegate,
            Func<int, Locus, bool> locusDelegate, List<int> indices)
        {
            foreach (int index in _indices)
            {
                Locus alpha = Tree.Coordinates(index);
                if (locusDelegate.Invoke(index, alpha)) indices.Add(index);
            }
        }
        #endregion
    }
}
