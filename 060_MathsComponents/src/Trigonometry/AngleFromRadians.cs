/*
 * Turns one number of radians into an angle value, and stops without setting the output if the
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
///   <para>This component generates an angle using radians.</para>
/// </summary>
[IoId("00000000-D78A-4771-9C11-7FF4B7D3B668"), Author("ObleDor")]
public sealed class AngleFromRadians : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public AngleFromRadians()
    : base(new Nomen("Angle Radians", "Create an angle using radians.", "Maths", "Trig", 0,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public AngleFromRadians(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The default 1.5707963267949 is π/2, and the ±6.28 slider range stops just short of a full
    // turn in either direction.
    inputs.AddNumber("Radians", "Rd", "Radians for the angle.",
      new UiNumber(2, 1.5707963267949M, -6.28M, 6.28M));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Angle", "φ", "Angle based on radians.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out double v))
      return;
    // Process does no clamping, so wired-in values beyond ±6.28 reach Angle.FromRadians as they
    // are.
    access.SetItem(0, Angle.FromRadians(v));
  }
}
