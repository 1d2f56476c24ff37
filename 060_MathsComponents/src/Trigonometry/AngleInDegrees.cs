/*
 * Re-expresses any incoming angle as a degree-kind angle. Angles that are already in degrees pass
 * through as they are.
 */
#region Headers

using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

#endregion

namespace MathsComponents.Trigonometry;

/// <summary>
///   <para>This component converts angles to degrees.</para>
/// </summary>
[IoId("00000000-b706-4112-b907-b6d6ee62ce46"), Author("ObleDor")]
public sealed class AngleInDegrees : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public AngleInDegrees()
    : base(new Nomen("Angle In Degrees", "Convert the unit system of an angle into degrees.", "Maths", "Trig", 10,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public AngleInDegrees(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The default is a quarter turn, a non-degree angle, so the default input takes the conversion
    // branch.
    inputs.AddAngle("Angle", "An", "Angle to convert.")
      .Set(Angle.FromTurns(0.25));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Angle", "Dg", "The angle in degrees.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    _ = access.GetItem(0, out Angle angle);
    // An angle whose Kind is already Degree is passed through untouched. Any other kind is rebuilt
    // from its Degrees value, so only the unit kind of the output changes.
    access.SetItem(0, angle.Kind == AngleKind.Degree
      ? angle
      : Angle.FromDegrees(angle.Degrees));
  }
}
