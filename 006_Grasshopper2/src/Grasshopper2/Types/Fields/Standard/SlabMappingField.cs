using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// A vector field that maps points onto a step function, forming an infinite slab in the span axis.
  /// </summary>
  [IoId("FED00303-889F-4570-A179-8E6A8B8B3E0C")]
  public class SlabMappingField : VectorField
  {
    /// <summary>
    /// The cached evaluation plane.
    /// </summary>
    readonly Plane _plane;

    /// <summary>
    /// The cached thickness of the mapping slab.
    /// </summary>
    readonly double _thickness;

    /// <summary>
    /// The cached spanning period of the mapping function.
    /// </summary>
    readonly double _span;

    /// <summary>
    /// The cached amplitude of the mapping function.
    /// </summary>
    readonly double _atan;

    /// <summary>Initialises a new step mapping field.</summary>
    /// <param name="span">The span line which defines the mapping.</param>
    public SlabMappingField(Line span)
    {
      // The plane normal runs along the span, so the distance from the plane is measured along the
      // span axis, measured from the span's midpoint.
      _plane = new Plane(span.PointAt(0.5), span.UnitTangent);
      _thickness = 0.5 * span.Length;
      // With these constants atan(d·_span)·_atan tends to _thickness as d grows; for half the span
      // length h = 1, a point at d = 1 moves to about 0.41.
      _span = 1 / (_thickness * (0.5 * Math.PI));
      _atan = _thickness * (2 / Math.PI);
    }

    /// <inheritdoc />
    public SlabMappingField(IReader reader)
    {
      _plane = reader.Plane("_plane");
      _thickness = reader.Number64("_thickness");
      _span = reader.Number64("_span");
      _atan = reader.Number64("_atan");
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      writer.Plane("_plane", _plane);
      writer.Number64("_thickness", _thickness);
      writer.Number64("_span", _span);
      writer.Number64("_atan", _atan);
    }

    #region methods
    /// <inheritdoc />
    public override string Name => "Slab Mapping";

    /// <inheritdoc />
    public override Vector3d VectorAt(Point3d point)
    {
      var vector = Vector3d.Zero;
      // The closest point on the plane is the foot of the perpendicular, so the vector below is
      // purely the offset along the span axis.
      var plane = _plane.ClosestPoint(point);
      vector = point - plane;
      var length = vector.Length;
      if (length.Equals(0)) return vector;
      // A zero-length span would give an infinite _span, so points are returned unmapped in that
      // case.
      if (_thickness.Equals(0)) return vector;
      var arg = _atan * Math.Atan(length * _span);
      vector *= arg / length;
      // The result is the displacement from the input point to its compressed position, not the
      // compressed position itself.
      vector = plane + vector - point;
      return vector;
    }
    #endregion
  }
}
