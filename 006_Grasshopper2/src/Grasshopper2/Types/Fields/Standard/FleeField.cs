/*
 * Produces a vector field that pushes points away from a set of shapes, with a strength given by a
 * falloff function of the distance to each shape; the scalar value is that vector's length. The
 * shapes, their projection and the nearest-shape search come from the base class.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Types.Functions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-3b2e-4dce-a283-5315cb5b29c6")]
  public class FleeField : ShapeField
  {
    public FleeField(Function falloff, bool nearestOnly, IPear[] shapes)
      : base(shapes)
    {
      // A null falloff is replaced by the Function that the number 1 converts to.
      Falloff = falloff ?? 1;
      NearestOnly = nearestOnly;
    }

    #region IO

    public FleeField(IReader reader)
      : base(reader)
    {
      Falloff = reader.Storable<Function>("Falloff");
      NearestOnly = reader.Boolean("NearestOnly");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("Falloff", Falloff);
      writer.Boolean("NearestOnly", NearestOnly);
    }

    #endregion

    public override FieldType Type => FieldType.Vector;
    public override string Name => "Flee";

    public Function Falloff { get; }
    public bool NearestOnly { get; }

    public override double ScalarAt(Point3d point)
    {
      var vector = VectorAt(point);
      return vector.Length;
    }

    public override Vector3d VectorAt(Point3d point)
    {
      // Only the closest shape counts here. A query point lying exactly on that shape gives a zero
      // offset that cannot be unitized, so the result is zero.
      if (NearestOnly)
      {
        var index = NearestShape(point, out var pt, out _);
        if (index < 0)
          return Vector3d.Zero;

        var dist = pt.DistanceTo(point);
        var v = point - pt;
        return v.Unitize() ? v * Falloff.Y(dist) : Vector3d.Zero;
      }

      // Otherwise each shape whose projection is valid adds its own away-pointing vector, so the
      // influences of nearby shapes add up.
      var fleeVector = Vector3d.Zero;
      for (var i = 0; i < Count; i++)
      {
        var (pt, _) = Project(i, point);
        if (!pt.IsValid)
          continue;

        var v = point - pt;
        v.Unitize();

        fleeVector += v * Falloff.Y(pt.DistanceTo(point));
      }

      return fleeVector;
    }
  }
}
