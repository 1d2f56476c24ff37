using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// A <see cref="DistanceField"/> computes the distance to a set of shapes and then
  /// rectifies that value via a parameterised falloff function.
  /// </summary>
  [IoId("00000000-3b11-446b-8d90-c64fa8ca199d")]
  public class DistanceField : ShapeField
  {
    /// <summary>
    /// Construct a new <see cref="DistanceField"/>.
    /// </summary>
    public DistanceField(Function? falloff, bool nearestOnly, IPear[] shapes)
      : base(shapes)
    {
      // With no falloff given, a reciprocal function with parameters (-1, 0, 1) is used.
      Falloff = falloff ?? new ReciprocalFunction(-1, 0, 1);
      NearestOnly = nearestOnly;
    }

    /// <summary>
    /// Encode <see cref="DistanceField"/> into a file.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("Falloff", Falloff);
      writer.Boolean("NearestOnly", NearestOnly);
    }

    /// <summary>
    /// Decode <see cref="DistanceField"/> from a file.
    /// </summary>
    public DistanceField(IReader reader)
      : base(reader)
    {
      // Base shapes are decoded first, by base(reader), matching the order in Store.
      Falloff = reader.Storable<Function>("Falloff");
      NearestOnly = reader.Boolean("NearestOnly");
    }
    
    /// <inheritdoc/>
    public override FieldType Type => FieldType.Scalar;

    /// <inheritdoc/>
    public override string Name => "Distance";
    
    /// <summary>
    /// The curve used to shape the field.
    /// </summary>
    public Function Falloff { get; }

    /// <summary>
    /// True if this distance field takes the nearest shape, otherwise it sums all shapes.
    /// </summary>
    public bool NearestOnly { get; }

    /// <inheritdoc/>
    public override string Format()
    {
      string? f = Falloffs.Notation(Falloff);
      return f == null
          ? FormatLabel
          : $"{FormatLabel} falloff:{f}";
    }
    
    /// <inheritdoc/>
    public override string ToString() => Format();

    /// <inheritdoc/>
    public override Result<Field> TryModify(string text)
    {
      if (!Interpret.Bind(ModifierArguments(text), _syntax, out Argument[] a, out Result<Field> fail))
        return fail;

      Function falloff = Falloff;

      if (a[0] != null)
      {
        Result<Function> result = Falloffs.Parse(a[0].Value);
        if (!result.Success)
          return result.WithValue<Field>(this);
        falloff = result.Value;
      }

      // NearestOnly and the shapes carry over unchanged. Only the falloff can be changed through
      // the modifier text.
      return Result<Field>.Succeed(new DistanceField(falloff, NearestOnly, Shapes), text);
    }

    private static readonly ArgumentSyntax[] _syntax =
    {
      ArgumentSyntax.Optional("distance falloff", "falloff", "fn", "f"),
    };

    /// <inheritdoc/>
    public override double ScalarAt(Point3d point)
    {
      if (NearestOnly)
      {
        int i = NearestShape(point, out double d);
        // A negative index means no shape was found, so the sample is NaN.
        if (i < 0)
          return double.NaN;
        return Falloff.Y(d);
      }

      // In sum mode, a shape whose distance or falloff is NaN is skipped. With no valid shapes the
      // result is 0, not NaN.
      double r = 0;
      for (int i = 0; i < Count; i++)
      {
        double d = Distance(i, point);
        if (double.IsNaN(d))
          continue;
        d = Falloff.Y(d);
        if (double.IsNaN(d))
          continue;
        r += d;
      }
      return r;
    }

    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      return new Vector3d(0, 0, ScalarAt(point));
    }
  }
}
