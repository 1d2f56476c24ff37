using GrasshopperIO;
using System;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
  [IoId("00000000-f283-4ba5-bd48-4e96237cd122")]
  public class SignField : DerivedField
  {
    public SignField(Field underlying) : base(underlying) { }
    public SignField(IReader reader) : base(reader) { }
    
    public override FieldType Type => Underlying.Type;
    public override string Name => "Sign(" + Underlying.Name + ")";

    /// <summary>
    /// Math.Sign gives -1, 0 or 1, and zero input stays zero. NaN is passed through, as Math.Sign throws on it.
    /// </summary>
    public override double ScalarAt(Point3d point) => SignOf(Underlying.ScalarAt(point));

    private static double SignOf(double value) => double.IsNaN(value) ? double.NaN : Math.Sign(value);

    /// <summary>
    /// Each component is signed independently, so the result is not unit length. For example, (-3,
    /// 0, 2) becomes (-1, 0, 1).
    /// </summary>
    public override Vector3d VectorAt(Point3d point)
    {
      var val = Underlying.VectorAt(point);
      return new Vector3d(SignOf(val.X), SignOf(val.Y), SignOf(val.Z));
    }
  }
}
