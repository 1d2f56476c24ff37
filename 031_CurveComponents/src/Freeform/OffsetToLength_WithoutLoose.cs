namespace CurveComponents.Freeform;

using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;

/// <summary>
/// A component which allows for offsetting a curve until a given length is reached.
/// </summary>
[IoId("00000000-2ad2-484a-bb2d-1b8c71dd247e")]
[Author("ObleDor")]
[Obsolete]
public sealed class OffsetToLength_WithoutLoose : Component, IPinCushion
{
  /// <summary>
  /// Initializes a new instance of the <see cref="OffsetToLength_WithoutLoose" /> class.
  /// </summary>
  public OffsetToLength_WithoutLoose()
    : base(new Nomen("Offset To Length",
                     "Offset a closed curve until a given length is reached.",
                     "Curve",
                     "Freeform",
                     5,
                     Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="OffsetToLength_WithoutLoose" /> class.
  /// </summary>
  /// <param name="reader">Reader with which to read archived data.</param>
  public OffsetToLength_WithoutLoose(IReader reader)
    : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // Inputs and outputs are still declared so that old files keep their wiring. The values are
    // never read.
    var defaultLine = new Polyline(new[]
    {
      new Point3d(0, 0, 0),
      new Point3d(0, 1, 0),
      new Point3d(1, 1, 0),
    });

    inputs.AddCurve("Curve", "Cr", "Curve to offset.", Access.Item, Requirement.MustExist).Set(defaultLine);
    inputs.AddNumber("Length", "Ln", "Target length.", Access.Item, Requirement.MustExist).Set(3.0);
    inputs.AddPlane("Plane", "Pl", "Optional offset plane.", Access.Item, Requirement.MayBeMissing);
    inputs.AddEnum<CurveOffsetCornerStyle>("Corner Style", "Cs",
      "Styling applied to kinky curve corners.",
      CurveOffsetCornerStyle.Sharp,
      Access.Item,
      Requirement.MustExist);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Curve", "Cr", "Offset curve.", Access.Item);
    outputs.AddNumber("Distance", "Di",
      "Offset distance used to obtain result.", Access.Item);
  }

  /// <inheritdoc />
  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
      yield return AngularTolerancePin.Id;
    }
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Processing always errors out, so old files load but give no result until the component is
    // replaced.
    access.AddError("Obsolete Component",
                    "This component has been replaced with a newer one, please update your file.");
  }
}
