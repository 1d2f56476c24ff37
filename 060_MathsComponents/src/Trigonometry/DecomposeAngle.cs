/*
 * Splits one angle into five numeric outputs: radians, degrees, turns, spread and grade. Each
 * output is read straight from the matching property of the angle type, with no arithmetic in this
 * component.
 */
#region Headers

using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

#endregion

namespace MathsComponents.Trigonometry;

/// <summary>
///   <para>This component decomposes an angle into various metrics.</para>
/// </summary>
[IoId("00000000-45AA-4F96-9FC0-A4C3B4A1CBE2"), Author("ObleDor")]
public sealed class DecomposeAngle : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public DecomposeAngle()
    : base(new Nomen("Decompose Angle", "Decompose an angle into various metrics.", "Maths", "Trig", 10,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public DecomposeAngle(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The default is π/2, a right angle.
    inputs.AddAngle("Angle", "φ", "Angle to decompose.")
      .Set(Angle.FromRadians(Math.PI / 2.0));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    // The order of the outputs fixes their indices 0 to 4, and the SetItem calls in Process rely
    // on that order.
    outputs.AddNumber("Radians", "Rd", "Angle expressed in Radians.");
    outputs.AddNumber("Degrees", "Dg", "Angle expressed in Degrees.");
    outputs.AddNumber("Turns", "Tu", "Angle expressed in full Turns.");
    outputs.AddNumber("Spread", "Sp", "Angle expressed as a rational Spread.");
    outputs.AddNumber("Grade", "Gr", "Angle expressed as a Grade percentage.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // The GetItem result is ignored, so all five outputs are filled even when the input has no
    // data.
    _ = access.GetItem(0, out Angle a);
    access.SetItem(0, a.Radians);
    access.SetItem(1, a.Degrees);
    access.SetItem(2, a.Turns);
    access.SetItem(3, a.Spread);
    access.SetItem(4, a.Grade);
  }
}
