/*
 * Sums contributions from point charges. Each point adds its charge times a falloff function of
 * its distance to the query point, as a scalar or as a vector pointing away from it. Charges
 * default to 1 and the falloff to a reciprocal function. The points are fixed once the field is
 * built, while TryModify parses modifier text into a new field with a uniform charge and/or a new
 * falloff.
 */
using P = Grasshopper2.Parsing;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Types.Fields.Standard;

[IoId("00000000-0298-48c3-9ab6-522a4956eb63")]
public class PointChargeField : Field
{
  private readonly Point3d[] _points;
  private readonly double[] _charges;
  private readonly Functions.Function _falloff;

  /// <summary>
  /// Both arguments are optional and each accepts several aliases. Their order sets the indices
  /// args[0] and args[1] used in TryModify.
  /// </summary>
  private static readonly P.ArgumentSyntax[] _syntax =
  {
      P.ArgumentSyntax.Optional("point charge", "charge", "q"),
      P.ArgumentSyntax.Optional("charge falloff", "falloff", "fn", "f")
  };

  public PointChargeField(IEnumerable<Point3d> points, Functions.Function falloff = null)
    : this(points, null, falloff)
  { }

  public PointChargeField(IEnumerable<Point3d> points, IEnumerable<double> charges, Functions.Function falloff = null)
  {
    if (points is null)
      throw new ArgumentNullException(nameof(points));

    _points = points.ToArray();
    if (_points.Length == 0)
      throw new ArgumentException("At least a single point is needed.");

    if (charges != null)
    {
      _charges = charges.ToArray();

      // An empty charge list is allowed with any number of points, because it falls through to the
      // default charges below.
      if(_charges.Length != 0 && _points.Length != _charges.Length)
        throw new ArgumentException("An equal number of points and charges is required.");
    }

    // Null or empty charges become 1.0 per point. For example, three points with no charges give
    // {1, 1, 1}.
    if(_charges is null || _charges.Length == 0)
    {
      _charges = new double[_points.Length];
      _charges.SetAll(1.0);
    }

    if (falloff is null)
      falloff = new Functions.Standard.ReciprocalFunction(0, 0, 2);

    _falloff = falloff;
  }

  /// <summary>
  /// Goes through the main constructor, so stored data is validated and defaulted again, the same
  /// as direct input.
  /// </summary>
  public PointChargeField (GrasshopperIO.IReader reader)
    : this
      (
        reader.Point3dArray("_points"),
        reader.Number64Array("_charges"),
        reader.Storable<Functions.Function>("_falloff")
      )
  { }

  public override void Store(GrasshopperIO.IWriter writer)
  {
    writer.Point3dArray("_points", _points);
    writer.Number64Array("_charges", _charges);
    writer.Storable("_falloff", _falloff);
  }

  public override FieldType Type => FieldType.Both;

  public override string Name => "Point Charge";

  /// <summary>
  /// Returns the shared charge, or NaN once any charge differs. For example, {2, 2, 2} gives 2 and
  /// {1, 3} gives NaN, which Format shows as "varies".
  /// </summary>
  private double UniformCharge
  {
    get
    {
      var test = _charges[0];
      for(var i = 1; i < _charges.Length; i++)
        if (_charges[i] != test)
          return double.NaN;

      return test;
    }
  }

  public override string Format()
  {
    var uniform = UniformCharge;
    var falloff = Falloffs.Notation(_falloff);
    var charge = double.IsNaN(uniform)
      ? "varies"
      : NumberFormat.Honest.Modify(maximumDecimals: 5).Format(uniform);

    // The falloff part is left out when Falloffs.Notation returns null.
    return falloff is null
      ? $"{FormatLabel} charge:{charge}"
      : $"{FormatLabel} charge:{charge} falloff:{falloff}";
  }

  public override string ToString() => Format();

  public override P.Result<Field> TryModify(string text)
  {
    if (!Parsing.Interpret.Bind<Field>(ModifierArguments(text), _syntax, out var args, out var error))
      return error;

    var charges = _charges;
    var falloff = _falloff;

    // A "varies" value is skipped, so the current charges stay as they are. That lets Format
    // output be parsed back without losing mixed charges.
    if(args[0] != null && !IsVaries(args[0].Value))
    {
      var charge = P.Interpret.Number(args[0].Value);
      // On a parse failure the error is returned with this unchanged field as its value.
      if (!charge.Success)
        return charge.WithValue<Field>(this);

      charges = new double[_points.Length];
      charges.SetAll(charge.Value);
    }

    if (args[1] != null)
    {
      var syntheticMods = Falloffs.Parse(args[1].Value);
      if (!syntheticMods.Success)
        return syntheticMods.WithValue<Field>(this);

      falloff = syntheticMods.Value;
    }

    // Points are reused, and charges or falloff that were not given keep their current values.
    return P.Result<Field>.Succeed(new PointChargeField(_points, charges, falloff), text, 0, int.MaxValue);
  }

  /// <summary>
  /// True only when the fragment body is a single word equal to "varies", ignoring case.
  /// </summary>
  private static bool IsVaries(P.Fragments view)
  {
    var a = view.Body;
    if (a.Length == 1 && a[0] is P.WordFragment w)
      return w.Is("varies", StringComparison.InvariantCultureIgnoreCase);

    return false;
  }

  public override double ScalarAt(Point3d point)
  {
    var sum = 0.0;
    for(var i = _points.Length - 1; i >= 0; i--)
    {
      var distance = _points[i].DistanceTo(point);
      var falloff = _falloff.Y(distance);
      sum += falloff * _charges[i];
    }

    return sum;
  }

  public override Vector3d VectorAt(Point3d point)
  {
    var sum = Vector3d.Zero;
    for(var i = _points.Length - 1; i >= 0; i--)
    {
      var direction = point - _points[i];
      var falloff = _falloff.Y(direction.Length);
      // A zero falloff is skipped. So is a point on top of a charge, because Unitize fails on a
      // zero-length vector. For example, a charge of 2 at the origin and a point at (3,0,0) with
      // f(3)=k gives (2k,0,0).
      if (!falloff.Equals(0.0) && direction.Unitize())
        sum +=  falloff * _charges[i] * direction;
    }

    return sum;
  }
}
