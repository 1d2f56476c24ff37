/*
 * Rebuilds a curve with a requested number of control points and degree, then reports how far the
 * result strays from the input. When no degree is given, it falls back to the input curve's own
 * degree, and any degree is clamped to the range 1 through 11. A failed rebuild is an error, while
 * a failed deviation measurement only yields NaN.
 */
namespace CurveComponents.Freeform;

using Grasshopper2.Extensions;

/// <summary>
/// A component which allows for rebuilding a curve with a specific number of
/// control points.
/// </summary>
[IoId("00000000-e5f2-4bb2-bc90-f5612ea46648")]
[Author("ObleDor")]
public sealed class RebuildCurve : Component
{
  /// <summary>
  /// Initializes a new instance of the <see cref="RebuildCurve" /> class.
  /// </summary>
  public RebuildCurve()
    : base(new Nomen("Rebuild Curve",
                     "Rebuild a curve with a specific number of control points.",
                     "Curve",
                     "Freeform",
                     30,
                     Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="RebuildCurve" /> class.
  /// </summary>
  /// <param name="reader">Reader with which to read archived data.</param>
  public RebuildCurve(IReader reader)
    : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cu", "Curve to rebuild.", Access.Item, Requirement.MustExist)
          .Set(new Circle(Plane.WorldXY, 1.0));
    // The point count goes straight into Rebuild; Process does no range check of its own.
    inputs.AddInteger("Point Count", "Pn",
      "Number of control points for rebuilding.", new UiInteger(6, 2, 200), Access.Item, Requirement.MustExist);

    inputs.AddInteger("Degree", "Dg", "Optional curve degree override.",
      new UiInteger(3, 1, 11), Access.Item, Requirement.MayBeMissing);
    inputs.AddBoolean("Keep Tangents", "Tn",
            "Retain the tangents at the curve ends.",
            ("Keep", "Keep the end-tangents from the input curve."),
            ("Ignore", "Ignore the end-tangents from the input curve."),
            Access.Item,
            Requirement.MustExist)
          .Set(true);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Curve", "Cr", "Rebuilt curve.", Access.Item);
    outputs.AddNumber("Deviation", "Dv",
             "Maximum deviation between the original and the rebuilt curve.",
             Access.Item);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var input, out var assistant);
    access.GetItem<int>(1, out var count);
    access.GetItem<bool>(3, out var keepTangents);

    // The degree input may be missing. In that case int.MinValue marks it, since that value can
    // never be a valid degree.
    if (!access.GetItem(2, out int degree))
      degree = int.MinValue;

    var curve = assistant.ConvertToRhinoCurve(input);
    if (curve is null)
    {
      access.AddError("Invalid curve type.",
                      "Input curve could not be converted to a valid Rhino curve.");
      return;
    }

    // Without an override, the rebuilt curve keeps the degree of the converted input, so a degree
    // 5 input stays degree 5.
    if (degree == int.MinValue)
      degree = curve.Degree;
    // An out-of-range degree, whether given or inherited, is clamped rather than rejected, with a
    // warning: 14 becomes 11 and 0 becomes 1.
    if (degree is < 1 or > 11)
    {
      access.AddWarning("Invalid curve degree.",
                        "Curve degrees are only valid between 1 and 11.");
      degree = degree.Clip(1, 11);
    }

    // The property pattern catches a null result from Rebuild and binds a non-null one to rebuilt.
    if (curve.Rebuild(count, degree, keepTangents) is not { } rebuilt)
    {
      access.AddError("Rebuild failure.",
                      "Rebuild operation failed to produce a result.");
      return;
    }

    // Make an effort to measure the deviation.
    if (!Curve.GetDistancesBetweenCurves(curve,
                                         rebuilt,
                                         1e-6,
                                         out var devA,
                                         out var _,
                                         out _,
                                         out _,
                                         out _,
                                         out _))
    {
      // Only the maximum distance is kept from the measurement at tolerance 1e-6. If the
      // measurement fails, NaN is reported and the rebuilt curve is still output.
      devA = double.NaN;
    }

    // Both outputs are set on every path that reaches here, including the one where the deviation
    // is NaN.
    access.SetItem(0, rebuilt);
    access.SetItem(1, devA);
  }
}
