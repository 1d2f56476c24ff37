/*
 * Produces a vector field that follows the directions reported by projecting onto guide shapes,
 * each scaled by a falloff of the distance to the projected point; the scalar value is the
 * vector's length. The guides, their projection and the nearest-guide search belong to the base
 * class.
 */
using System;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Data;
using Grasshopper2.Types.Functions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-9C64-4E70-9506-C2F5368BD019")]
  public class FlowField : ShapeField
  {
    /// <summary>
    /// A single guide is passed on with nearest-only set, so only that guide is ever consulted.
    /// </summary>
    public FlowField(IPear guide, Function falloff)
      : this(new[] {guide}, true, falloff)
    {
    }

    public FlowField(IPear[] guides, bool nearestOnly, Function falloff)
      : base(guides)
    {
      NearestOnly = nearestOnly;
      Falloff = falloff ?? 1;
    }

    #region IO

    public FlowField(IReader reader)
      : base(reader)
    {
      Falloff = reader.Storable<Function>("Falloff");
      NearestOnly = reader.Boolean("NearestOnly");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Boolean("NearestOnly", NearestOnly);
      writer.Storable("Falloff", Falloff);
    }

    #endregion

    public override FieldType Type => FieldType.Vector;
    public override string Name => "Curve Flow";
    public Function Falloff { get; }
    public bool NearestOnly { get; }

    public override double ScalarAt(Point3d point)
    {
      var vector = VectorAt(point);
      return vector.Length;
    }

    public override Vector3d VectorAt(Point3d point)
    {
      if (NearestOnly)
      {
        // The direction reported for the nearest guide is unitized before scaling, so its length
        // equals the falloff value; a direction that cannot be unitized yields zero.
        var index = NearestShape(point, out var pt, out var direction);
        if (index < 0)
          return Vector3d.Zero;
        return direction.Unitize() ? direction * Falloff.Y(pt.DistanceTo(point)) : Vector3d.Zero;
      }

      var flowVector = Vector3d.Zero;
      for (var i = 0; i < Count; i++)
      {
        var (pt, direction) = Project(i, point);
        // Here each direction is summed with the length the projection gives it, without
        // unitizing, and guides with an invalid direction are skipped.
        if (direction.IsValid)
          flowVector += direction * Falloff.Y(pt.DistanceTo(point));
      }

      return flowVector;
    }
  }
}
