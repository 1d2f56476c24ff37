using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// Defines a clipping field with a boolean on/off value over a region.
  /// </summary>
  [IoId("16FFCECF-F170-4BD1-80E5-D1E5DC081C04")]
  public class SphereClippingField : AbstractClippingField
  {
    /// <summary>
    /// The cached center points of the individual spheres.
    /// </summary>
    readonly Point3d[] _points;

    /// <summary>
    /// The cached squared radii of the individual regions.
    /// </summary>
    readonly double[] _radii2;

    /// <summary>
    /// The cached total bounding box.
    /// </summary>
    readonly BoundingBox _bounds;

    /// <summary>Initialises a new clipping field.</summary>
    /// <param name="field">The field to mask.</param>
    /// <param name="region">The region mask definition.</param>
    /// <param name="invert">The inversion flag.</param>
    public SphereClippingField(Field field, Sphere region, bool invert)
    : base(field, invert)
    {
      // A single sphere's own box serves as the bounds, so no loop is needed.
      _points = [region.Center];
      _radii2 = [region.Radius * region.Radius];
      _bounds = region.BoundingBox;
    }

    /// <summary>Initialises a new clipping field.</summary>
    /// <param name="field">The field to mask.</param>
    /// <param name="regions">The individual region mask definitions.</param>
    /// <param name="invert">The inversion flag.</param>
    public SphereClippingField(Field field, IEnumerable<Sphere> regions, bool invert)
    : base(field, invert)
    {
      // The input is enumerated once into an array, and an empty set is rejected so the bounds
      // below are never left at their MaxValue and MinValue start values.
      var arr = regions.ToArrayUnsafe();
      if (arr.Length == 0) throw new ArgumentException("At least a single region is required.");

      _points = new Point3d[arr.Length];
      _radii2 = new double[arr.Length];

      var minX = double.MaxValue;
      var maxX = double.MinValue;
      var minY = double.MaxValue;
      var maxY = double.MinValue;
      var minZ = double.MaxValue;
      var maxZ = double.MinValue;

      // Massage the geometry into evaluation-ready members and bounds.
      for (var i = 0; i < arr.Length; i++)
      {
        var center = arr[i].Center;
        var radius = arr[i].Radius;
        _points[i] = center;
        // Squared radii are stored so the containment test can compare squared distances without a
        // square root.
        _radii2[i] = radius * radius;
        // The bounds are grown by each centre plus or minus its radius, which encloses every
        // sphere.
        minX = Math.Min(minX, center.X - radius);
        maxX = Math.Max(maxX, center.X + radius);
        minY = Math.Min(minY, center.Y - radius);
        maxY = Math.Max(maxY, center.Y + radius);
        minZ = Math.Min(minZ, center.Z - radius);
        maxZ = Math.Max(maxZ, center.Z + radius);
      }

      _bounds = new BoundingBox(minX, minY, minZ, maxX, maxY, maxZ);
    }

    /// <inheritdoc />
    public SphereClippingField(IReader reader)
    : base(reader)
    {
      _points = reader.Point3dArray("_points");
      _radii2 = reader.Number64Array("_radii2");
      _bounds = reader.BoundingBox("_bounds");
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Point3dArray("_points", _points);
      writer.Number64Array("_radii2", _radii2);
      writer.BoundingBox("_bounds", _bounds);
    }

    /// <inheritdoc />
    public override string Name => "Sphere Clip";

    /// <inheritdoc />
    protected override bool IsInside(Point3d point)
    {
      // Test outer bounds.
      if (!_bounds.Contains(point)) return false;

      // Test against individual members.
      for (var i = 0; i < _points.Length; i++)
      {
        var r2 = _points[i].DistanceToSquared(point);
        // The first sphere that contains the point is enough, so overlapping spheres are not
        // counted twice.
        if (r2 <= _radii2[i]) return true;
      }

      // No hit.
      return false;
    }
  }
}
