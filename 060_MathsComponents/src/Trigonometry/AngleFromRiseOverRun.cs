/*
 * Builds a grade angle from a rise and a run. If either input is missing, Process stops before
 * setting the output, so both values are needed.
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
///   <para>This component generates an angle using rise over run ratio.</para>
/// </summary>
[IoId("00000000-7829-46E5-AA9E-B1A3B3F8FE94"), Author("ObleDor")]
public sealed class AngleFromRiseOverRun : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public AngleFromRiseOverRun()
    : base(new Nomen("Angle Rise/Run", "Create a grade angle using rise over run ratio.", "Maths", "Trig", 0,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public AngleFromRiseOverRun(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The defaults of 25 over 100 give a rise-to-run ratio of 0.25.
    inputs.AddNumber("Rise", "Ri", "Total rise of the slope.").Set(25.0);
    inputs.AddNumber("Run", "Ru", "Total run of the slope.").Set(100.0);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Angle", "φ", "Angle based on slope.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out double y))
      return;
    if (!access.GetItem(1, out double x))
      return;

    // Note the argument order: the run x goes first and the rise y second, which is the reverse of
    // the input order.
    access.SetItem(0, Angle.FromSlope(x, y));
  }
}
