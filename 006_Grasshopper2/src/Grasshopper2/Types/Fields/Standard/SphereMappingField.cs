using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// A vector field that maps points into a sphere.
  /// </summary>
  [IoId("4B5051D2-113F-45DB-B485-ADCD5136D8D2")]
  public class SphereMappingField : VectorField
  {
    /// <summary>
    /// The cached origin of the mapping field.
    /// </summary>
    readonly Point3d _origin;

    /// <summary>
    /// The cached radius of the mapping function.
    /// </summary>
    readonly double _radius;

    /// <summary>
    /// The cached span of the mapping function.
    /// </summary>
    readonly double _span;

    /// <summary>
    /// The cached amplitude of the mapping function.
    /// </summary>
    readonly double _atan;

    /// <summary>Initialises a new spherical mapping field.</summary>
    /// <param name="sphere">The sphere which defines the mapping.</param>
    public SphereMappingField(Sphere sphere)
    {
      _origin = sphere.Center;
      // The radius is made positive so that a negative sphere radius still gives the same mapping.
      _radius = Math.Abs(sphere.Radius);
      // _atan·atan(d·_span) tends to _radius as d grows, so every point ends up inside the sphere;
      // at d = r the image lies at about 0.56·r.
      _span = 1 / (_radius * (0.5 * Math.PI));
      _atan = _radius * (2 / Math.PI);
    }

    /// <inheritdoc />
    public SphereMappingField(IReader reader)
    {
      _origin = reader.Point3d("_origin");
      _radius = reader.Number64("_radius");
      _span = reader.Number64("_span");
      _atan = reader.Number64("_atan");
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      writer.Point3d("_origin", _origin);
      writer.Number64("_radius", _radius);
      writer.Number64("_span", _span);
      writer.Number64("_atan", _atan);
    }

    #region methods
    /// <inheritdoc />
    public override string Name => "Spherical Mapping";

    /// <inheritdoc />
    public override Vector3d VectorAt(Point3d point)
    {
      var vector = point - _origin;
      var length = vector.Length;
      // The centre maps to itself, which avoids dividing by zero below.
      if (length.Equals(0)) return vector;
      if (_radius.Equals(0)) return vector;
      var arg = _atan * Math.Atan(length * _span);
      vector *= arg / length;
      // The field returns the displacement toward the mapped point, not the mapped point itself.
      vector = _origin + vector - point;
      return vector;
    }
    #endregion
  }
}
