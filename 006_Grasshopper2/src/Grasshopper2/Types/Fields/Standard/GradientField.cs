/*
 * Computes the gradient of another field as a vector field. It either calls a scalar field's own
 * analytical gradient or samples the field at four points around the query. The mode is fixed in
 * the constructor and stored together with the radius, so a field read back keeps the mode it was
 * written with.
 */
using System;
using System.Reflection;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-92c4-4fd5-8d7b-e04db035c340")]
  public class GradientField : DerivedField
  {
    private readonly bool IsAnalytical;
    public GradientField(Field underlying, double radius) :
      base(underlying)
    {
      // Reflection tells whether the runtime type overrides AnalyticalGradientAt(Point3d): an
      // override has a different declaring type from its base definition.
      if (underlying is ScalarField scalarField)
      {
        var methodInfo = scalarField.GetType().GetMethod("AnalyticalGradientAt",
          BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
          new[] {typeof(Point3d)}, null);
        IsAnalytical = methodInfo != null &&
                       methodInfo.GetBaseDefinition().DeclaringType != methodInfo.DeclaringType;
      }
      else
        IsAnalytical = false;

      // An analytical field has no sampling radius, which is stored as NaN; otherwise the radius
      // is kept within 1e-12 to 1000.
      Radius = IsAnalytical ? double.NaN : radius.Clip(1.0e-12, 1000);
    }

    public static double DefaultRadius => 1e-4;

    #region IO

    public GradientField(IReader reader)
      : base(reader)
    {
      Radius = reader.Number64("Radius");
      IReader b = reader;
      Name name = "IsAnalytical";
      var booleanTypeAssistant = new Grasshopper2.Types.Assistants.BooleanTypeAssistant();
      booleanTypeAssistant.Read(b, name, out IsAnalytical);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Number64("Radius", Radius);
      IWriter b = writer;
      Name name = "IsAnalytical";
      var isAnalytical = IsAnalytical;
      var booleanTypeAssistant = new Grasshopper2.Types.Assistants.BooleanTypeAssistant();
      booleanTypeAssistant.Write(b, name, isAnalytical);
    }

    #endregion

    public double Radius { get; }

    public override FieldType Type => FieldType.Vector;

    public override string Name
    {
      get
      {
        if (!IsAnalytical)
          return "Numerical " + '▽' + '(' + Underlying.Name + ')';
        return "Analytical " + '▽' + '(' + Underlying.Name + ')';
      }
    }

    public override double ScalarAt(Point3d point)
    {
      var vector = VectorAt(point);
      return vector.Length;
    }

    public override Vector3d VectorAt(Point3d point)
    {
      if (IsAnalytical && Underlying is ScalarField scalarField)
        return scalarField.AnalyticalGradientAt(point);

      // These offsets are alternate corners of a cube of half-size Radius. They sum to zero and
      // the cross products of their components cancel, so the weighted sum times 0.25/Radius² is
      // exact for linear fields. For f = 2x, each corner adds 2·Radius² to the x term; four of
      // them times 0.25/Radius² give 2.
      var v1 = new Vector3d(Radius, -Radius, -Radius);
      var v2 = new Vector3d(-Radius, -Radius, Radius);
      var v3 = new Vector3d(-Radius, Radius, -Radius);
      var v4 = new Vector3d(Radius, Radius, Radius);

      var grad =
        new Vector3d(v1 * Underlying.ScalarAt(point + v1) +
                     v2 * Underlying.ScalarAt(point + v2) +
                     v3 * Underlying.ScalarAt(point + v3) +
                     v4 * Underlying.ScalarAt(point + v4)) * (0.25 / (Radius * Radius));

      return grad;
    }
  }
}
