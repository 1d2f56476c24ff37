/*
 * Clipping base that puts a bounding-box reject and a result cache in front of a costly inside
 * test supplied by subclasses. Points outside the bounds never reach the test. All other points
 * are looked up by their exact coordinates; on a miss they are tested and the result is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard
{
  public abstract class CachedClippingField : AbstractClippingField
  {
    /// <summary>
    /// Once the cache holds this many results, it is cleared completely rather than trimmed.
    /// </summary>
    private const int MaximumCacheSize = 1000000;
    private readonly BoundingBox _bounds;
    protected abstract bool IsInsideExpensive(Point3d point);
    private readonly Dictionary<Point3d, bool> _cache = new Dictionary<Point3d, bool>();
    private readonly object _cacheLock = new object();
    protected CachedClippingField(Field field, bool invert, BoundingBox box) : base(field, invert)
    {
      _bounds = box;
    }

    protected CachedClippingField(IReader reader) : base(reader)
    {
      _bounds = reader.BoundingBox("_bounds");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.BoundingBox("_bounds", _bounds);
    }

    protected sealed override bool IsInside(Point3d point)
    {
      if (!_bounds.Contains(point))
        return false;

      lock (_cacheLock)
      {
        if (_cache.TryGetValue(point, out bool cachedResult))
          return cachedResult;
      }

      // The test runs outside the lock, so other threads are not blocked while it runs, but two
      // threads may test the same point at the same time.
      bool result = IsInsideExpensive(point);

      // Cache result.
      lock (_cacheLock)
      {
        if (_cache.Count >= MaximumCacheSize)
          _cache.Clear();

        _cache[point] = result;
      }

      return result;
    }
  }
}
