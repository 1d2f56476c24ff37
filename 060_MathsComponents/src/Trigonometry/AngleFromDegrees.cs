/*
 * Turns one number of degrees into an angle value, and stops without setting the output if the
 * input is missing.
 */
#region Headers

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

#endregion

namespace MathsComponents.Trigonometry;

/// <summary>
///   <para>This component generates an angle in degrees.</para>
/// </summary>
[IoId("00000000-F423-4FFE-AAF2-D1B8A024B445"), Author("ObleDor")]
public sealed class AngleFromDegrees : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public AngleFromDegrees()
    : base(new Nomen("Angle Degrees", "Create an angle using degrees.", "Maths", "Trig", 0,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public AngleFromDegrees(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The slider runs from −360 to 360, with 90 as its default.
    inputs.AddNumber("Degrees", "Dg", "Degrees for the angle.", new UiNumber(0, 90, -360, 360));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Angle", "φ", "Angle based on degrees.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out double v))
      return;
    // Process does no clamping, so wired-in numbers outside the slider range reach
    // Angle.FromDegrees as they are.
    access.SetItem(0, Angle.FromDegrees(v));
  }
}
