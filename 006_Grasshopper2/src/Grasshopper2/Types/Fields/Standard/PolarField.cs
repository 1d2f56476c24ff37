/*
 * Builds vectors from spherical angles given by fields. XY is the angle in the XY plane measured
 * from the X axis, Z is the elevation above that plane, and M is the length. All three are sampled
 * at the same point, and values are read as degrees or radians depending on Degrees.
 */
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard;

[IoId("00000000-6d68-4330-85f7-bbf9fcfc8bb7")]
public class PolarField : VectorField
{
  public PolarField(Field xy, Field z, Field magnitude, bool degrees)
  {
    // Null inputs fall back to fields made from 0, 0 and 1, so a field built with no inputs gives
    // the unit X vector.
    XY = xy ?? 0.0;
    Z = z ?? 0.0;
    M = magnitude ?? 1.0;
    Degrees = degrees;
  }

  public PolarField(GrasshopperIO.IReader reader)
  {
    XY = reader.Storable<Field>(nameof(XY));
    M = reader.Storable<Field>(nameof(M));
    Z = reader.Storable<Field>(nameof(Z));
    Degrees = reader.Boolean(nameof(Degrees));
  }

  public override void Store(GrasshopperIO.IWriter writer)
  {
    writer.Storable(nameof(XY), XY);
    writer.Storable(nameof(M), M);
    writer.Storable(nameof(Z), Z);
    writer.Boolean(nameof(Degrees), Degrees);
  }

  public override string Name => "Polar";

  public bool Degrees { get; }
  public Field XY { get; }
  public Field Z { get; }
  public Field M { get; }

  public override Vector3d VectorAt(Point3d point)
  {
    var xy = XY.ScalarAt(point);
    var z = Z.ScalarAt(point);
    var m = M.ScalarAt(point);

    // For example, with Degrees set, xy=90, z=0 and m=2 give roughly (0, 2, 0).
    if(Degrees)
    {
      xy *= Maths.Degrees2Radians;
      z *= Maths.Degrees2Radians;
    }

    return new Vector3d
    (
      m * Math.Cos(xy) * Math.Cos(z),
      m * Math.Sin(xy) * Math.Cos(z),
      m * Math.Sin(z)
    );
  }
}
