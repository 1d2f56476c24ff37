using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.SpatialTree
{
  /// <summary>
  /// A node is an element of a <seealso cref="Grasshopper2.Geometry.SpatialTree"/>. A node may be thought of as though it were a cell
  /// in an array, that could be emptied or filled with any number of locii and that item could be recalled at any time.
  /// </summary>
  internal abstract class Node
  {
    #region fields

    /// <summary>
    /// Regions whose largest side is at or below this size are treated as a single point and are
    /// never split further.
    /// </summary>
    public const double Coincidence = 1e-64;

    #endregion

    #region properties

    public ISpatialTree Tree { get; }
    /// <summary>
    /// Starts as the region given at construction and is only replaced through SetOptimizedRegion,
    /// which shrinks it to the union of the child regions.
    /// </summary>
    public OrthogonalBox Region { get; private set; }

    #endregion

    #region methods

    /// <summary>
    /// Convenience method to optimise the region for this node. 
    /// </summary>
    /// <param name="region">The new optimised region for this node.</param>
    protected void SetOptimizedRegion(OrthogonalBox region)
    {
      this.Region = region;
    }

    /// <summary>
    /// Draws the contents (or region) of this node.
    /// </summary>
    /// <param name="pipeline"></param>
    /// <param name="viewport"></param>
    internal virtual void Draw(DisplayPipeline pipeline, RhinoViewport viewport)
    {
      // A node with no child slots draws its own region corners; a branch draws nothing itself and
      // defers to its non-empty children.
      if (this.NodeCount == 0)
      {
        BoundingBox boundingBox = new BoundingBox(this.Region.X0, this.Region.Y0, this.Region.Z0, this.Region.X1, this.Region.Y1, this.Region.Z1);
        pipeline.DrawBoxCorners(boundingBox, System.Drawing.Color.HotPink);
      }
      else
      {
        for (int n = 0; n < this.NodeCount; n++)
        {
          Node child = this.NodeAt(n);
          // Child slots stay null when no index fell into that part of space, so empty slots are
          // skipped.
          if (child == null) continue;

          child.Draw(pipeline, viewport);
        }
      }
    }

    /// <summary>
    /// Determines whether a region with the given distance metrics may contain results of interest to a near search.
    /// </summary>
    /// <param name="min">The minimum metric of the region.</param>
    /// <param name="max">The maximum metric of the region.</param>
    /// <param name="minimumAllowed">The minimum metric to search for.</param>
    /// <param name="maximumAllowed">The maximum metric to search for.</param>
    /// <param name="partialMinimum">The metric of the result found so far.</param>
    /// <returns>True if the region needs to be searched.</returns>
    protected bool ValidateNearMetrics(double min, double max, double minimumAllowed, double maximumAllowed, double partialMinimum)
    {
      // Pruning rule: skip the region if even its nearest point is farther than the best result so
      // far, lies beyond the search range, or if its farthest point is still short of the minimum.
      // Ties with the current best are still searched.
      if (min > partialMinimum) return false;
      if (min > maximumAllowed) return false;
      if (max < minimumAllowed) return false;
      return true;
    }

    /// <summary>
    /// Determines how the region of this node relates to a ball.
    /// </summary>
    /// <param name="ball">The ball to compare with.</param>
    /// <returns>The relationship between the region and the ball.</returns>
    protected RegionRelation RelationWithBall(SphericalBall ball)
    {
      // The sign convention is that a negative value lies inside the ball, so a positive minimum
      // means no part of the region reaches the ball and a non-positive maximum means all of it
      // lies within.
      this.Region.QuadranceToSphere(ball, out double minQuadrance, out double maxQuadrance);
      if (minQuadrance > 0.0) return RegionRelation.Outside;
      if (maxQuadrance <= 0.0) return RegionRelation.Inside;
      return RegionRelation.Intersecting;
    }

    /// <summary>
    /// Determines how the region of this node relates to the space above a slice.
    /// </summary>
    /// <param name="slice">The slice to compare with.</param>
    /// <returns>The relationship between the region and the space above the slice.</returns>
    protected RegionRelation RelationWithSlice(InfinitePlane slice)
    {
      bool above = false, below = false;
      // The box is convex, so if all eight corners are on one side of the plane then the whole box
      // is too; the loop exits as soon as corners on both sides have been seen.
      foreach (Locus corner in this.Region.Corners)
      {
        // A corner lying exactly on the plane counts as above, so a box touching the plane from
        // above is still Inside.
        if (slice.DistanceToPoint(corner) >= 0.0)
        {
          if (below) return RegionRelation.Intersecting;
          above = true;
        }
        else
        {
          if (above) return RegionRelation.Intersecting;
          below = true;
        }
      }

      if (above) return RegionRelation.Inside;
      if (below) return RegionRelation.Outside;
      // Only reached when the region yields no corners at all.
      throw new InvalidOperationException("Unhandled box/slice relationship case.");
    }

    /// <summary>
    /// Determines how the region of this node relates to a box.
    /// </summary>
    /// <param name="box">The box to compare with.</param>
    /// <returns>The relationship between the region and the box.</returns>
    protected RegionRelation RelationWithBox(OrthogonalBox box)
    {
      OrthogonalBox region = this.Region;
      // Separating-axis test on each axis; boxes that only touch at a face are not Outside,
      // because the comparisons are strict.
      if (region.X0 > box.X1 || region.X1 < box.X0) return RegionRelation.Outside;
      if (region.Y0 > box.Y1 || region.Y1 < box.Y0) return RegionRelation.Outside;
      if (region.Z0 > box.Z1 || region.Z1 < box.Z0) return RegionRelation.Outside;

      // Inside needs full containment on all three axes, edges included; any other overlap is
      // Intersecting.
      if (region.X0 >= box.X0 && region.X1 <= box.X1 &&
          region.Y0 >= box.Y0 && region.Y1 <= box.Y1 &&
          region.Z0 >= box.Z0 && region.Z1 <= box.Z1)
        return RegionRelation.Inside;

      return RegionRelation.Intersecting;
    }

    #endregion

    #region construction

    /// <summary>
    /// Initialises a new instance of the Node class.
    /// </summary>
    /// <param name="tree">The tree to which this node belongs.</param>
    /// <param name="region">The region of space occupied by this node.</param>
    internal Node(ISpatialTree tree, OrthogonalBox region)
    {
      this.Tree = tree ?? throw new ArgumentNullException(nameof(tree));
      this.Region = region;
    }

    /// <summary>
    /// Builds a series of branches and end-nodes in an <see cref="ISpatialTree"/> based on a list of indices.
    /// </summary>
    /// <param name="tree">The tree whose locii need to be spatially distributed throughout its nodes.</param>
    internal static Node CreateNodes(ISpatialTree tree)
    {
      // An empty tree still gets a root, an end node with an unset region and no indices, so
      // callers never receive null here.
      if (tree.Count == 0) return new EndNode(tree, OrthogonalBox.Unset, null);

      // We need to determine the region of space occupied by all indexed locii in the collection. Next we'll generate a
      // sequential collection of indices that refer to all indices in the collection.

      OrthogonalBox region = tree.Bounds();
      // The root starts with every index from 0 to Count - 1 and covers the bounds of all points,
      // so every point falls inside some child region.
      Node root = CreateNode(tree, region, Grasshopper2.Extensions.IntegerExtensionMethods.ArrayTo(0, tree.Count));

      return root;
    }

    /// <summary>
    /// Builds a single node for an instance of a <see cref="ISpatialTree"/> based on an array of indices.
    /// </summary>
    /// <param name="tree">The tree whose locii will be assigned to this node.</param>
    /// <param name="region">The region of space occupied by this node.</param>
    /// <param name="indices">The array of indices to include in this node.</param>
    /// <returns>The new node containing the indices specified. If an array of indices is null or empty, null is returned.</returns>
    internal static Node CreateNode(ISpatialTree tree, OrthogonalBox region, int[] indices)
    {
      // Returns null for no indices; a parent keeps a null slot for that part of space.
      if (indices.IsNullOrEmpty())
        return null;

      // Recursion stops when the index count is at or below the tree threshold, or when the region
      // has collapsed. This also prevents endless splitting when many points share one position.
      if (indices.Length <= tree.Threshold || region.IsSingular)
        return new EndNode(tree, region, indices.Duplicate());

#pragma warning disable format
      Node node;
      switch (Node.DetermineIdealNodeType(region))
      {
        // Unreachable in practice, since a region that reaches here is not singular and so has a
        // size above Coincidence.
        case NodeType.Leaf: throw new InvalidOperationException("The returned NodeType of DetermineIdealNodeType() should not be Leaf.");
        case NodeType.X: node = new NodeX(tree, region, indices); break;
        case NodeType.Y: node = new NodeY(tree, region, indices); break;
        case NodeType.Z: node = new NodeZ(tree, region, indices); break;
        case NodeType.Xy: node = new NodeXy(tree, region, indices); break;
        case NodeType.Xz: node = new NodeXz(tree, region, indices); break;
        case NodeType.Yz: node = new NodeYz(tree, region, indices); break;
        case NodeType.Xyz: node = new NodeXyz(tree, region, indices); break;
        default: throw new ArgumentOutOfRangeException($"Unrecognised node type '{Node.DetermineIdealNodeType(region)}'.");
      }
#pragma warning restore format

      return node;
    }

    /// <summary>
    /// Determines the type of <see cref="Node"/> required to most accurately describe this <paramref name="region"/>.
    /// </summary>
    /// <param name="region">The region (bounding box) to inspect.</param>
    /// <returns>The type of node required to most faithfully cover <paramref name="region"/>.</returns>
    internal static NodeType DetermineIdealNodeType(OrthogonalBox region)
    {
      double dx = region.XSize, dy = region.YSize, dz = region.ZSize;
      // The split type is chosen from the ratios of the side lengths, and √5 (about 2.236) is the
      // cut-off ratio.
      double max = Maths.Max(dx, dy, dz), min = Maths.Min(dx, dy, dz);

      if (max <= Node.Coincidence) return NodeType.Leaf;

      // When even the shortest and longest sides are within a factor of √5, the box is close to a
      // cube and is split along all three axes.
      if (WithinRange(min, max)) return NodeType.Xyz;

      // A side at least √5 times both other sides is split alone. Example: sizes 10, 3, 2 give 10
      // ≥ 6.71 and 10 ≥ 4.47, so the result is X.
      if (dx >= dy * Math.Sqrt(5) && dx >= dz * Math.Sqrt(5)) return NodeType.X;
      if (dy >= dx * Math.Sqrt(5) && dy >= dz * Math.Sqrt(5)) return NodeType.Y;
      if (dz >= dx * Math.Sqrt(5) && dz >= dy * Math.Sqrt(5)) return NodeType.Z;

      // Otherwise the two sides that are within √5 of each other are split together. Example:
      // sizes 10, 8, 1 give Xy.
      if (WithinRange(dx, dy)) return NodeType.Xy;
      if (WithinRange(dx, dz)) return NodeType.Xz;
      if (WithinRange(dy, dz)) return NodeType.Yz;

      // Fallback when no pair of sides is within range.
      return NodeType.Xyz;
    }
    private static bool WithinRange(double a, double b)
    {
      // True when the larger of the two values is strictly less than √5 times the smaller; equal
      // values always qualify unless both are zero.
      if (a < b)
        return (a * Math.Sqrt(5)) > b;

      return (b * Math.Sqrt(5)) > a;
    }
    #endregion

    #region Node members

    /// <summary>
    /// Adds a new locus to this node.
    /// </summary>
    /// <param name="index">The ordering index that will help us recall this locus again.</param>
    /// <param name="locus">The locus to add.</param>
    /// <returns>The node that contains the new locus. If the content of the node has fully bifurcated as a result of the call, a branch will be returned.</returns>
    internal abstract Node AddItem(int index, Locus locus);
    /// <summary>
    /// Removes a single locus from this node.
    /// </summary>
    /// <param name="index">The index of the locus to remove.</param>
    /// <param name="locus">The locus to remove. This method uses the locus position to find the right spatial bucket.</param>
    /// <returns>The instance of this node. If the node is empty after a successful call, null is returned.</returns>
    internal abstract Node RemoveItem(int index, Locus locus);
    /// <summary>
    /// Increments all indices above a specific index target. Increments happen on all indices equal to and greater than an index.
    /// </summary>
    /// <param name="index">The base index above which to increment.</param>
    /// <param name="amount">The amount by which to increment.</param>
    internal abstract void IncrementIndices(int index, int amount);
    /// <summary>
    /// Decrements all indices above a specific index target. Decrements happen on all indices equal to or greater than an index.
    /// </summary>
    /// <param name="index">The base index above which to decrement.</param>
    /// <param name="amount">The amount by which to decrement.</param>
    internal abstract void DecrementIndices(int index, int amount);
    /// <summary>
    /// Optimizes this node to fit tightly around its contents.
    /// </summary>
    internal abstract Node Optimize();

    /// <summary>
    /// Gets the number of indices in this node.
    /// </summary>
    internal abstract int IndexCount { get; }
    /// <summary>
    /// Gets the index at a particular offset always between 0 (inclusive)
    /// and the result of <see cref="IndexCount"/> (exclusive).
    /// </summary>
    /// <param name="index">The index of the index to retrieve.</param>
    /// <returns>The actual index at the specified offset.</returns>
    internal abstract int IndexAt(int index);
    /// <summary>
    /// Collects all indices in this node and includes them in the provided <paramref name="indices"/> collection.
    /// </summary>
    /// <param name="indices">The indices collection to gather all indices in.</param>
    internal abstract void CollectIndices(List<int> indices);
    /// <summary>
    /// Gets the number of allowed nodes that this node can hold.
    /// </summary>
    internal abstract int NodeCount { get; }
    /// <summary>
    /// Gets the node at a particular offset always between 0 (inclusive)
    /// and the result of <see cref="NodeCount"/> (exclusive).
    /// </summary>
    /// <param name="index">The index of the child node to retrieve.</param>
    /// <returns>The node at the specified offset.</returns>
    internal abstract Node NodeAt(int index);
    /// <summary>
    /// Executes a global near point search operation on the contents of this node.
    /// </summary>
    /// <param name="locus">The target locus.</param>
    /// <param name="minQuadrance">The minimum quadrance (distance squared) to space to search for.</param>
    /// <param name="maxQuadrance">The maximum quadrance (distance squared) to space to search for.</param>
    /// <param name="result">The result object to update as interesting points are discovered.</param>
    internal abstract void NearSearch(Locus locus, double minQuadrance, double maxQuadrance, ref NearResult result);
    /// <summary>
    /// Executes a global near point search operation on the contents of this node.
    /// </summary>
    /// <param name="locus">The target locus.</param>
    /// <param name="minQuadrance">The minimum quadrance (distance squared) to space to search for.</param>
    /// <param name="maxQuadrance">The maximum quadrance (distance squared) to space to search for.</param>
    /// <param name="results">The collection of results to update as interesting points are discovered.</param>
    internal abstract void NearSearch(Locus locus, double minQuadrance, double maxQuadrance, NearResults results);
    /// <summary>
    /// Executes a global near line search operation on the content of this node.
    /// </summary>
    /// <param name="line">The target line.</param>
    /// <param name="minQuadrance">The minimum quadrance (distance squared) to space to search for.</param>
    /// <param name="maxQuadrance">The maximum quadrance (distance squared) to space to search for.</param>
    /// <param name="result">The result object to update as interesting points are discovered.</param>
    internal abstract void NearSearch(LinearSegment line, double minQuadrance, double maxQuadrance, ref NearResult result);
    /// <summary>
    /// Executes a global near line search operation on the contents of this node.
    /// </summary>
    /// <param name="line">The target line.</param>
    /// <param name="minQuadrance">The minimum quadrance (distance squared) to space to search for.</param>
    /// <param name="maxQuadrance">The maximum quadrance (distance squared) to space to search for.</param>
    /// <param name="results">The collection of results to update as interesting lines are discovered.</param>
    internal abstract void NearSearch(LinearSegment line, double minQuadrance, double maxQuadrance, NearResults results);
    /// <summary>
    /// Executes a global near region search operation on the contents of this node.
    /// </summary>
    /// <param name="regionDelegate">The function that knows how to calculate the distance between an <see cref="OrthogonalBox"/> and this search parameter.</param>
    /// <param name="locusDelegate">The function that knows how to calculate the distance between a <see cref="Locus"/> and this search parameter.</param>
    /// <param name="minDistance">The minimum distance to this search parameter.</param>
    /// <param name="maxDistance">The maximum distance to this search parameter.</param>
    /// <param name="result">The result object to update as interesting lines are discovered.</param>
    internal abstract void NearSearch(RegionDistance regionDelegate, LocusDistance locusDelegate, double minDistance, double maxDistance, ref NearResult result);
    /// <summary>
    /// Executes a global near region search operation on the contents of this node.
    /// </summary>
    /// <param name="regionDelegate">The function that knows how to calculate the distance between an <see cref="OrthogonalBox"/> and this search parameter.</param>
    /// <param name="locusDelegate">The function that knows how to calculate the distance between a <see cref="Locus"/> and this search parameter.</param>
    /// <param name="minDistance">The minimum distance to this search parameter.</param>
    /// <param name="maxDistance">The maximum distance to this search parameter.</param>
    /// <param name="results">The collection of results to update as interesting lines are discovered.</param>
    internal abstract void NearSearch(RegionDistance regionDelegate, LocusDistance locusDelegate, double minDistance, double maxDistance, NearResults results);
    /// <summary>
    /// Executes a global far point search operation on the contents of this node.
    /// </summary>
    /// <param name="locus">The target locus.</param>
    /// <param name="minQuadrance">The minimum quadrance (distance squared) to space to search for.</param>
    /// <param name="maxQuadrance">The maximum quadrance (distance squared) to space to search for.</param>
    /// <param name="result">The result object to update as interesting points are discovered.</param>
    internal abstract void FarSearch(Locus locus, double minQuadrance, double maxQuadrance, ref FarResult result);
    /// <summary>
    /// Executes a global far point search operation on the contents of this node.
    /// </summary>
    /// <param name="locus">The target locus.</param>
    /// <param name="minQuadrance">The minimum quadrance (distance squared) to space to search for.</param>
    /// <param name="maxQuadrance">The maximum quadrance (distance squared) to space to search for.</param>
    /// <param name="results">The collection of results to update as interesting points are discovered.</param>
    internal abstract void FarSearch(Locus locus, double minQuadrance, double maxQuadrance, FarResults results);
    /// <summary>
    /// Finds all indices that are suitably proximate to a search parameter and includes them in a collection of indices.
    /// </summary>
    /// <param name="ball">The search parameter.</param>
    /// <param name="indices">The collection of indices to include in.</param>
    internal abstract void FindInBall(SphericalBall ball, List<int> indices);
    /// <summary>
    /// Finds all indices that intersect a search parameter and includes them in a collection of indices.
    /// </summary>
    /// <param name="box">The search parameter.</param>
    /// <param name="indices">The collection of indices to include in.</param>
    internal abstract void FindInBox(OrthogonalBox box, List<int> indices);
    /// <summary>
    /// Finds all indices that are above a particular infinite plane region and includes them in a collection of indices.
    /// </summary>
    /// <param name="slice">The search parameter.</param>
    /// <param name="indices">The collection of indices to include in.</param>
    internal abstract void FindAboveSlice(InfinitePlane slice, List<int> indices);
    /// <summary>
    /// Finds all indices whose <see cref="Locus"/> and/or <see cref="OrthogonalBox"/> validate a custom search function and includes them in a collection of indices.
    /// </summary>
    /// <param name="regionDelegate">The deciding function of whether to include indices of a node.</param>
    /// <param name="locusDelegate">The deciding function for whether to include a particular locus in the result set.</param>
    /// <param name="indices">The collection of indices to include in.</param>
    internal abstract void FindCustom(Func<OrthogonalBox, TreeSearchInstruction> regionDelegate, Func<int, Locus, bool> locusDelegate, List<int> indices);

    #endregion
  }
}
