/*
 * Turns a slope or grade value into an angle, and stops without setting the output if the input is
 * missing.
 */
#region Headers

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
///   <para>This component generates an angle using slope ratio.</para>
/// </summary>
[IoId("00000000-4987-4EA2-B5F6-4C2252B6D162"), Author("ObleDor")]
public sealed class AngleFromSlope : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public AngleFromSlope()
    : base(new Nomen("Angle Slope", "Create an angle using a slope or grade percentage.", "Maths", "Trig", 0,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public AngleFromSlope(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The default of 100 is handed to Angle.FromSlope as it stands. The description allows either
    // a slope ratio or a grade percentage, and this component does no scaling between them.
    inputs.AddNumber("Slope", "Sl", "Slope or grade for the angle.").Set(100.0);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Angle", "φ", "Angle based on slope.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out double v))
      return;
    access.SetItem(0, Angle.FromSlope(v));
  }
}
