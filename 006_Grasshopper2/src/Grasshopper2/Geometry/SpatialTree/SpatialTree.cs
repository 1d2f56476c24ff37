using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Grasshopper2.Extensions;
using Rhino.Display;

namespace Grasshopper2.Geometry.SpatialTree
{
  /// <summary>
  /// A spatial tree is a client for octree nodes.
  /// </summary>
  public class SpatialTree<T> : ISpatialTree
  {
    /// <summary>
    /// Converts an item to its x, y and z coordinates. It is called once per item when the item is
    /// added, so later changes to an item's coordinates are not seen by the tree.
    /// </summary>
    private readonly Evaluate<T> _evaluator;
    /// <summary>
    /// A node holding more than this many items may be split into child nodes. The default is 50.
    /// </summary>
    private readonly int _threshold;
    /// <summary>
    /// This is only meaningful while _root is non-null. Once set, any edit throws the tree away
    /// instead of updating it in place.
    /// </summary>
    private bool _optimized;
    /// <summary>
    /// This is null when no tree has been built or the built tree has been invalidated. Every query
    /// rebuilds it lazily through BuildTree.
    /// </summary>
    private Node _root;

    private readonly List<TreeItem<T>> _items = new List<TreeItem<T>>();
    private readonly object _lock = new object();

    public SpatialTree(Evaluate<T> evaluator)
    {
      _evaluator = evaluator ?? throw new ArgumentNullException(nameof(evaluator));
      _threshold = 50;
    }

    public SpatialTree(Evaluate<T> evaluator, int threshold) : this(evaluator)
    {
      // The threshold must be at least 2.
      if (threshold < 2)
        throw new ArgumentException("threshold needs to be bigger than 1.");
      _threshold = threshold;
    }

    public void Difference(T a, T b, out double dx, out double dy, out double dz)
    {
      _evaluator(a, out double ax, out double ay, out double az);
      _evaluator(b, out double bx, out double by, out double bz);
      dx = ax - bx;
      dy = ay - by;
      dz = az - bz;
    }

    public double Quadrance(T a, T b)
    {
      Difference(a, b, out double dx, out double dy, out double dz);
      return dx * dx + dy * dy + dz * dz;
    }

    public double Distance(T a, T b) => Maths.QuadranceToDistance(Quadrance(a, b));

    private TreeItem<T> ToTreeItem(T item)
    {
      if (item is null)
      {
        // This throws NullReferenceException rather than ArgumentNullException, so callers
        // catching the latter will not see it.
        throw new NullReferenceException("Tree items may not be null.");
      }

      _evaluator(item, out double x, out double y, out double z);
      return new TreeItem<T>(item, x, y, z);
    }

    #region collection methods
    public int Count => _items.Count;

    public T this[int index] => _items[index].Item;

    public int IndexOf(T item)
    {
      // This is a linear scan using Equals, so it costs O(n). With duplicates it returns the first
      // match.
      for (int i = 0; i < Count; i++)
      {
        if (_items[i].Item.Equals(item))
          return i;
      }
      return -1;
    }

    public bool Contains(T item) => IndexOf(item) >= 0;

    public void Clear()
    {
      _items.Clear();
      _root = null;
      _optimized = false;
    }

    public void Add(T item)
    {
      // An optimized (sealed) hierarchy cannot take new items, so it is dropped here and rebuilt
      // on the next query.
      InvalidateOptimizedTree();
      TreeItem<T> treeItem = ToTreeItem(item);
      _items.Add(treeItem);
      // If no tree exists yet, the item is only stored in the list and will be indexed at the next
      // build.
      if (_root is null) return;

      // Nodes cannot grow their region. A point outside the root box forces a full rebuild instead
      // of an incremental insert.
      if (!_root.Region.IsInside(treeItem.Locus))
      {
        _root = null; // Invalid tree: Points are beyond the root domain.
        return;
      }

      // The new item's index is Count - 1 because it was appended to _items just above. AddItem
      // may return a different node, so its result replaces _root.
      _root = _root.AddItem(Count - 1, treeItem.Locus);
    }

    public void AddRange(IEnumerable<T> items)
    {
      if (items is null) return;
      foreach (T item in items)
      {
        Add(item);
      }
    }

    public void RemoveAt(int index)
    {
      // The locus must be read before the item is removed from the list, because the node uses it
      // to find the leaf holding the index.
      Locus locus = _items[index].Locus;
      InvalidateOptimizedTree();
      _items.RemoveAt(index);
      // Removal happens before renumbering. After it, every stored index above the removed one is
      // shifted down by 1; for example, removing 3 turns indices 4 and 5 into 3 and 4.
      _root?.RemoveItem(index, locus);
      _root?.DecrementIndices(index, 1);
    }

    /// <summary>
    /// This drops the index from the nodes but keeps the item in _items and does not renumber.
    /// Count is unchanged and the item stays reachable by index, but it no longer shows up in tree
    /// searches.
    /// </summary>
    public void ForgetAbout(int index)
    {
      Locus locus = _items[index].Locus;
      if (_root is null)
        BuildTree();
      _root?.RemoveItem(index, locus);
    }

    public T[] ToArray()
    {
      T[] items = new T[_items.Count];
      for (int i = 0; i < _items.Count; i++)
        items[i] = _items[i].Item;
      return items;
    }

    #endregion

    #region interface methods
    int ISpatialTree.Count => _items.Count;

    int ISpatialTree.Threshold => _threshold;

    #endregion

    #region region methods

    /// <summary>
    /// Computes the orthogonal bounds of all items in the tree.
    /// </summary>
    /// <returns>The bounding box.</returns>
    public OrthogonalBox Bounds() => Count == 0 ? OrthogonalBox.Unset : Bounds(0.MarchTo(Count));

    /// <summary>
    /// Computes the orthogonal bounds of a set of indexed items.
    /// </summary>
    /// <param name="indices">The item indices.</param>
    /// <returns>An orthogonal box.</returns>
    /// <exception cref="ArgumentNullException">Thrown if indices is null.</exception>
    /// <exception cref="ArgumentException">Thrown if no indices are supplied.</exception>
    public OrthogonalBox Bounds(IEnumerable<int> indices)
    {
      if (indices is null) throw new ArgumentNullException(nameof(indices));

      // The extremes start inverted so that the first index always replaces them. If no index is
      // visited, x0 stays at MaxValue, and that is the empty test below.
      double x0 = double.MaxValue;
      double x1 = double.MinValue;
      double y0 = double.MaxValue;
      double y1 = double.MinValue;
      double z0 = double.MaxValue;
      double z1 = double.MinValue;

      foreach (int index in indices)
      {
        var item = _items[index];
        x0 = Math.Min(x0, item.Locus.X);
        x1 = Math.Max(x1, item.Locus.X);
        y0 = Math.Min(y0, item.Locus.Y);
        y1 = Math.Max(y1, item.Locus.Y);
        z0 = Math.Min(z0, item.Locus.Z);
        z1 = Math.Max(z1, item.Locus.Z);
      }

      if (x0 == double.MaxValue)
        throw new ArgumentException("indices must contain at least one index.");

      return new OrthogonalBox(x0, y0, z0, x1, y1, z1);
    }

    Locus ISpatialTree.Mean(IEnumerable<int> indices)
    {
      if (indices is null) throw new ArgumentNullException(nameof(indices));

      // This is a running mean: centre += (p - centre) / n. For points 2, 4 and 9 it gives 2, then
      // 3, then 5, without summing large values that could overflow.
      int n = 1;
      Locus centre = Locus.Zero;
      foreach (int index in indices)
      {
        centre += (_items[index].Locus - centre) / n++;
      }

      // n starts at 1 and is post-incremented, so it is still 1 only when no index was supplied.
      if (n == 1)
        throw new ArgumentException("indices must contain at least one index");

      return centre;
    }
    #endregion

    #region interface methods
    Locus ISpatialTree.Coordinates(int index) => _items[index].Locus;

    #endregion

    #region public search methods
    /// <summary>
    /// Gets the index of the item closest to a given item.
    /// </summary>
    /// <param name="locus">Relative to this item.</param>
    /// <returns>The index of the nearest item.</returns>
    public int NearestItem(T locus)
    {
      _evaluator(locus, out double x, out double y, out double z);
      var nor = new Locus(x, y, z);
      // A minimum radius of -1 lets items at distance zero qualify, and a maximum of
      // double.MaxValue means there is no upper limit.
      return NearestItem(nor, -1.0, double.MaxValue);
    }

    /// <summary>
    /// Gets the index of the item closest to a locus.
    /// </summary>
    /// <param name="locus">Relative to this locus.</param>
    /// <returns>The index of the nearest item.</returns>
    public int NearestItem(Locus locus) => NearestItem(locus, -1.0, double.MaxValue);

    /// <summary>
    /// Gets the index of the item closest to a given item.
    /// </summary>
    /// <param name="locus">Relative to this item.</param>
    /// <param name="minSearchRadius">The minimum search radius.</param>
    /// <param name="maxSearchRadius">The maximum search radius.</param>
    /// <returns>The index of the nearest item.</returns>
    public int NearestItem(T locus, double minSearchRadius, double maxSearchRadius)
    {
      _evaluator(locus, out double x, out double y, out double z);
      var nor = new Locus(x, y, z);
      return NearestItem(nor, minSearchRadius, maxSearchRadius);
    }

    /// <summary>
    /// Gets the index of the item closest to a locus.
    /// </summary>
    /// <param name="locus">Relative to this locus.</param>
    /// <param name="minSearchRadius">The minimum search radius.</param>
    /// <param name="maxSearchRadius">The maximum search radius.</param>
    /// <returns>The index of the nearest item.</returns>
    public int NearestItem(Locus locus, double minSearchRadius, double maxSearchRadius)
    {
      // BuildTree can leave _root null only if CreateNodes returns null. The second check covers
      // that case and yields -1.
      if (_root is null)
        BuildTree();
      if (_root is null)
        return -1;

      // Radii are squared once here so the node search compares quadrances without square roots. A
      // negative radius becomes a positive quadrance only if DistanceToQuadrance squares its
      // input, so that conversion governs how -1 is treated.
      double minSearchQuadrance = Maths.DistanceToQuadrance(minSearchRadius);
      double maxSearchQuadrance = Maths.DistanceToQuadrance(maxSearchRadius);

      var result = new NearResult();
      _root.NearSearch(locus, minSearchQuadrance, maxSearchQuadrance, ref result);

      // If no item falls within the radius limits, this is whatever default NearResult holds.
      return result._index;
    }

    public int[] NearestItems(Locus locus, int count) => NearestItems(locus, count, -1.0, double.MaxValue);

    /// <summary>
    /// Gets the indices of the n items closest to a locus.
    /// </summary>
    /// <param name="locus">Relative to this locus</param>
    /// <param name="count">The number of results to obtain.</param>
    /// <param name="minSearchRadius">The minimum search radius.</param>
    /// <param name="maxSearchRadius">The maximum search radius.</param>
    /// <returns>The indices of the nearest items.</returns>
    public int[] NearestItems(Locus locus, int count, double minSearchRadius, double maxSearchRadius)
    {
      // A count larger than Count is not rejected. The result length then depends on NearResults.
      if (count < 0)
        throw new ArgumentException("count may not be a negative integer");
      if (count == 0)
        return new int[0];

      if (_root is null)
        BuildTree();
      if (_root is null)
        return new int[0];

      double minSearchQuadrance = Maths.DistanceToQuadrance(minSearchRadius);
      double maxSearchQuadrance = Maths.DistanceToQuadrance(maxSearchRadius);

      var results = new NearResults(count);
      _root.NearSearch(locus, minSearchQuadrance, maxSearchQuadrance, results);

      return results.Indices;
    }

    public int NearestItem(LinearSegment line) => NearestItem(line, -1.0, double.MaxValue);

    /// <summary>
    /// Gets the index of the item closest to a line segment.
    /// </summary>
    /// <param name="line">Relative to this line segment</param>
    /// <param name="minSearchRadius">The minimum search radius.</param>
    /// <param name="maxSearchRadius">The maximum search radius.</param>
    /// <returns>The index of the nearest item.</returns>
    public int NearestItem(LinearSegment line, double minSearchRadius, double maxSearchRadius)
    {
      if (_root is null)
        BuildTree();
      if (_root is null)
        return -1;

      double minSearchQuadrance = Maths.DistanceToQuadrance(minSearchRadius);
      double maxSearchQuadrance = Maths.DistanceToQuadrance(maxSearchRadius);

      var result = new NearResult();
      _root.NearSearch(line, minSearchQuadrance, maxSearchQuadrance, ref result);

      return result._index;
    }

    public int[] NearestItems(LinearSegment line, int count) => NearestItems(line, count, -1.0, double.MaxValue);

    /// <summary>
    /// Gets the indices of the n items closest to a line segment.
    /// </summary>
    /// <param name="line">Relative to this line segment</param>
    /// <param name="count">The number of results to obtain.</param>
    /// <param name="minSearchRadius">The minimum search radius.</param>
    /// <param name="maxSearchRadius">The maximum search radius.</param>
    /// <returns>The indices of the nearest items.</returns>
    public int[] NearestItems(LinearSegment line, int count, double minSearchRadius, double maxSearchRadius)
    {
      if (count < 0)
        throw new ArgumentException("count may not be a negative integer");
      if (count == 0)
        return new int[0];

      if (_root is null)
        BuildTree();
      if (_root is null)
        return new int[0];

      double minSearchQuadrance = Maths.DistanceToQuadrance(minSearchRadius);
      double maxSearchQuadrance = Maths.DistanceToQuadrance(maxSearchRadius);

      var results = new NearResults(count);
      _root.NearSearch(line, minSearchQuadrance, maxSearchQuadrance, results);

      return results.Indices;
    }

    public int NearestItem(RegionDistance regionDelegate, LocusDistance locusDelegate)
      => NearestItem(regionDelegate, locusDelegate, -1.0, double.MaxValue);

    /// <summary>
    /// Gets the index of the item closest to a delegate-defined shape.
    /// </summary>
    /// <param name="regionDelegate">The region delegate.</param>
    /// <param name="locusDelegate">The locus delegate.</param>
    /// <param name="minSearchRadius">The minimum search radius.</param>
    /// <param name="maxSearchRadius">The maximum search radius.</param>
    /// <returns>The index of the nearest item.</returns>
    public int NearestItem(RegionDistance regionDelegate, LocusDistance locusDelegate, double minSearchRadius,
      double maxSearchRadius)
    {
      if (regionDelegate is null)
        throw new ArgumentNullException(nameof(regionDelegate));
      if (locusDelegate is null)
        throw new ArgumentNullException(nameof(locusDelegate));

      if (_root is null)
        BuildTree();
      if (_root is null)
        return -1;

      var result = new NearResult();
      // Custom delegates receive the raw radii, not quadrances, because their distance measure is
      // defined by the caller.
      _root.NearSearch(regionDelegate, locusDelegate, minSearchRadius, maxSearchRadius, ref result);

      return result._index;
    }

    public int[] NearestItems(RegionDistance regionDelegate, LocusDistance locusDelegate, int count)
      => NearestItems(regionDelegate, locusDelegate, count, -1.0, double.MaxValue);

    /// <summary>
    /// Gets the indices of the n items closest to a delegate-defined shape.
    /// </summary>
    /// <param name="regionDelegate">The region delegate.</param>
    /// <param name="locusDelegate">The locus delegate.</param>
    /// <param name="count">The number of results to obtain.</param>
    /// <param name="minSearchRadius">The minimum search radius.</param>
    /// <param name="maxSearchRadius">The maximum search radius.</param>
    /// <returns>The indices of the nearest items.</returns>
    public int[] NearestItems(RegionDistance regionDelegate, LocusDistance locusDelegate, int count,
      double minSearchRadius,
      double maxSearchRadius)
    {
      if (regionDelegate is null)
        throw new ArgumentNullException(nameof(regionDelegate));
      if (locusDelegate is null)
        throw new ArgumentNullException(nameof(locusDelegate));
      if (count < 0)
        throw new ArgumentException("count may not be a negative integer");
      if (count == 0)
        return new int[0];

      if (_root is null)
        BuildTree();
      if (_root is null)
        return new int[0];

      var results = new NearResults(count);
      _root.NearSearch(regionDelegate, locusDelegate, minSearchRadius, maxSearchRadius, results);

      return results.Indices;
    }

    /// <summary>
    /// Gets the index of the item furthest from a locus.
    /// </summary>
    /// <param name="locus">Relative to this locus.</param>
    /// <returns>The index of the furthest item.</returns>
    public int FurthestItem(Locus locus) => FurthestItem(locus, -1.0, double.MaxValue);

    /// <summary>
    /// Gets the index of the item furthest from a locus.
    /// </summary>
    /// <param name="locus">Relative to this locus.</param>
    /// <param name="minSearchRadius">The minimum search radius.</param>
    /// <param name="maxSearchRadius">The maximum search radius.</param>
    /// <returns>The index of the furthest item.</returns>
    public int FurthestItem(Locus locus, double minSearchRadius, double maxSearchRadius)
    {
      if (_root is null)
        BuildTree();
      if (_root is null)
        return -1;

      double minSearchQuadrance = Maths.DistanceToQuadrance(minSearchRadius);
      double maxSearchQuadrance = Maths.DistanceToQuadrance(maxSearchRadius);

      var result = new FarResult();
      _root.FarSearch(locus, minSearchQuadrance, maxSearchQuadrance, ref result);

      return result._index;
    }

    public int[] FurthestItems(Locus locus, int count) => FurthestItems(locus, count, -1.0, double.MaxValue);

    /// <summary>
    /// Gets the indices of the n items furthest from a locus.
    /// </summary>
    /// <param name="locus">Relative to this locus.</param>
    /// <param name="count">The number of results to obtain.</param>
    /// <param name="minSearchRadius">The minimum search radius.</param>
    /// <param name="maxSearchRadius">The maximum search radius.</param>
    /// <returns>The indices of the furthest items.</returns>
    public int[] FurthestItems(Locus locus, int count, double minSearchRadius, double maxSearchRadius)
    {
      if (count < 0)
        throw new ArgumentException("count may not be a negative integer");
      if (count == 0)
        return new int[0];

      if (_root is null)
        BuildTree();
      if (_root is null)
        return new int[0];

      double minSearchQuadrance = Maths.DistanceToQuadrance(minSearchRadius);
      double maxSearchQuadrance = Maths.DistanceToQuadrance(maxSearchRadius);

      var results = new FarResults(count);
      _root.FarSearch(locus, minSearchQuadrance, maxSearchQuadrance, results);

      return results.Indices;
    }

    /// <summary>
    /// Finds the indices of the items which lie within a given spherical ball.
    /// </summary>
    /// <param name="sphere">The spherical ball.</param>
    /// <returns>An array of indices, which may be empty.</returns>
    public int[] FindInSphere(SphericalBall sphere)
    {
      var list = new List<int>();
      // Queries on an empty tree still build an empty EndNode, so the null-conditional below
      // normally runs.
      if (_root is null) BuildTree();
      _root?.FindInBall(sphere, list);

      return list.ToArray();
    }

    /// <summary>
    /// Finds the indices of the items which lie within a given box.
    /// </summary>
    /// <param name="box">The orthogonal box.</param>
    /// <returns>An array of indices, which may be empty.</returns>
    public int[] FindInBox(OrthogonalBox box)
    {
      var list = new List<int>();
      if (_root is null) BuildTree();
      _root?.FindInBox(box, list);

      return list.ToArray();
    }

    /// <summary>
    /// Finds the indices of the items which lie above a given infinite plane.
    /// </summary>
    /// <param name="slice">The infinite plane.</param>
    /// <returns>An array of indices, which may be empty.</returns>
    public int[] FindAbovePlane(InfinitePlane slice)
    {
      var list = new List<int>();
      if (_root is null) BuildTree();
      _root?.FindAboveSlice(slice, list);
      return list.ToArray();
    }

    /// <summary>
    /// Gets the indices of the items accepted by custom region and locus delegates.
    /// </summary>
    /// <param name="regionDelegate">The region delegate.</param>
    /// <param name="locusDelegate">The locus delegate.</param>
    /// <returns>The indices of the contained items.</returns>
    public int[] FindCustom(Func<OrthogonalBox, TreeSearchInstruction> regionDelegate,
      Func<int, Locus, bool> locusDelegate)
    {
      // Both delegates are checked before the tree is built, so a bad call does not trigger the
      // build cost.
      if (locusDelegate is null)
        throw new ArgumentNullException(nameof(locusDelegate));
      if (regionDelegate is null)
        throw new ArgumentNullException(nameof(regionDelegate));

      if (_root is null)
        BuildTree();

      var list = new List<int>();
      _root?.FindCustom(regionDelegate, locusDelegate, list);

      return list.ToArray();
    }

    #endregion

    #region optimization methods

    /// <summary>
    /// Creates the nodes needed for the space partition.
    /// </summary>
    public void BuildTree()
    {
      // The lock makes concurrent lazy builds safe among themselves. Add and RemoveAt do not take
      // it, so edits must not overlap with queries.
      lock (_lock)
      {
        // Another thread may have finished the build while this one waited for the lock.
        if (_root is not null)
          return;

        if (Count == 0)
        {
          // An empty tree gets an empty leaf with an unset region, so later Add calls to it fail
          // the IsInside test and trigger a rebuild.
          _root = new EndNode(this, OrthogonalBox.Unset, new int[0]);
          return;
        }

        _root = Node.CreateNodes(this);
      }
    }

    /// <summary>
    /// Gets a value indicating whether or not this tree is optimized.
    /// </summary>
    public bool Optimized
    {
      get
      {
        if (_root is null)
          return false;
        return _optimized;
      }
    }

    /// <summary>
    /// Seals the hierarchy for greater performance.
    /// </summary>
    public void Optimize()
    {
      lock (_lock)
      {
        if (Optimized)
          return;

        if (_root is null)
          BuildTree();
        if (_root is null)
          return;

        // Optimize may return a replacement node, so the returned node becomes the root.
        _root = _root.Optimize();
        _optimized = true;
      }
    }

    private void InvalidateOptimizedTree()
    {
      // A non-optimized tree is kept so that Add and RemoveAt can update it incrementally.
      if (!_optimized) return;
      _optimized = false;
      _root = null;
    }

    #endregion

    #region drawing methods

    /// <summary>
    /// Draws the current tree.
    /// </summary>
    public void Draw(DisplayPipeline pipeline, RhinoViewport viewport)
    {
      _root?.Draw(pipeline, viewport);
    }

    #endregion
  }
}
