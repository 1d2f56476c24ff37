/*
 * Turns a count of whole and partial turns into an angle, and stops without setting the output if
 * the input is missing.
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
///   <para>This component generates an angle using number of turns.</para>
/// </summary>
[IoId("00000000-c9b7-40a1-bef7-e7243db4f40a"), Author("ObleDor")]
public sealed class AngleFromTurns : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public AngleFromTurns()
    : base(new Nomen("Angle Turns", "Create an angle out of a number of full turns.", "Maths", "Trig", 0,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public AngleFromTurns(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The slider spans −2 to 2 turns, with a quarter turn as the default.
    inputs.AddNumber("Turns", "Tr", "Number of whole and partial turns.",
      new UiNumber(3, 0.25M, -2, 2));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Angle", "φ", "Angle based on turns.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out double v))
      return;
    // Process does no clamping, so wired-in values outside ±2 turns reach Angle.FromTurns as they
    // are.
    access.SetItem(0, Angle.FromTurns(v));
  }
}
