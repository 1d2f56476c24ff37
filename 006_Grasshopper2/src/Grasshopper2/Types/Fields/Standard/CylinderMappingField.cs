using GrasshopperIO;
using Grasshopper2.Extensions;
using System;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// The <see cref="CylinderMappingField"/> mimics <see cref="PointMappingField"/>
  /// but uses a <see cref="Cylinder"/> to determine the mapping.
  /// </summary>
  [IoId("00000000-9ee2-4a3c-9bcd-a25344032ef3")]
  public class CylinderMappingField : VectorField
  {
    private readonly Line _axis;
    private readonly double _radius, _span, _atan;

    /// <summary>
    /// Construct a new <see cref="CylinderMappingField"/>.
    /// </summary>
    public CylinderMappingField(Cylinder cylinder)
    {
      // The axis line is 100 times the axis vector long. ClosestPoint is then called unlimited, so
      // it treats the line as infinite.
      _axis = new Line(cylinder.Center, 100 * cylinder.Axis);
      _radius = Math.Abs(cylinder.Radius);
      // For radius r, _span is 2/(πr) and _atan is 2r/π. Then _atan·atan(d·_span) grows like d
      // near the axis and approaches r as d gets large. Example with r=1 and d=1: length ≈
      // 0.637·atan(0.637) ≈ 0.36.
      _span = 1 / (_radius * 1.5707963267948966);
      _atan = _radius * 0.6366197723675814;
    }

    /// <summary>
    /// Encode <see cref="CylinderMappingField"/> into a file.
    /// </summary>
    public override void Store(IWriter writer)
    {
      writer.Line("_axis", _axis);
      writer.Number64("_radius", _radius);
      writer.Number64("_span", _span);
      writer.Number64("_atan", _atan);
    }

    /// <summary>
    /// Decode <see cref="CylinderMappingField"/> from a file.
    /// </summary>
    public CylinderMappingField(IReader reader)
    {
      _axis = reader.Line("_axis");
      _radius = reader.Number64("_radius");
      _span = reader.Number64("_span");
      _atan = reader.Number64("_atan");
    }

    /// <inheritdoc/>
    public override string Name => "Cylinder Mapping";

    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      Point3d closest = _axis.ClosestPoint(point, false);
      Vector3d vector = point - closest;
      double dist = vector.Length;
      // A point on the axis, or a zero radius, returns the zero or raw vector before the division
      // by dist.
      if (dist.Equals(0))
        return vector;
      if (_radius.Equals(0))
        return vector;
      double length = _atan * Math.Atan(dist * _span);

      vector *= (length / dist);
      // Returns the displacement from the point to its mapped position, not the mapped position
      // itself.
      vector = closest + vector - point;
      return vector;
    }
  }
}
