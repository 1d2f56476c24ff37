/*
 * Vector field assembled from three component fields. Each is evaluated as a scalar at the point
 * and placed in X, Y and Z, and VectorField makes the result's length its scalar value.
 */
using System.Diagnostics.CodeAnalysis;

using Rhino.Geometry;

using Grasshopper2.Types.Fields;
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-bb74-49ef-bf1f-d89b3ffe2d6b")]
  public class CartesianField : VectorField
  {
    public CartesianField(Field x, Field y, Field z)
    {
      // A missing component becomes a constant zero field through the implicit double conversion,
      // so evaluation needs no null checks.
      this.X = x ?? (Field)0d;
      this.Y = y ?? (Field)0d;
      this.Z = z ?? (Field)0d;
    }

    public CartesianField(IReader reader)
    {
      this.X = reader.Storable<Field>("X");
      this.Y = reader.Storable<Field>("Y");
      this.Z = reader.Storable<Field>("Z");
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("X", this.X);
      writer.Storable("Y", this.Y);
      writer.Storable("Z", this.Z);
    }

    public override string Name => "Cartesian";

    public Field X { get; }
    public Field Y { get; }
    public Field Z { get; }

    public override Vector3d VectorAt(Point3d point)
    {
      // A vector-valued component contributes its ScalarAt, which for a VectorField is the
      // vector's length.
      var x = this.X.ScalarAt(point);
      var y = this.Y.ScalarAt(point);
      var z = this.Z.ScalarAt(point);
      return new Vector3d(x, y, z);
    }
  }
}
