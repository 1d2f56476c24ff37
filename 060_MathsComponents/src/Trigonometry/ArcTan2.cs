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
///   <para>This component returns an arc-tangent using a two-argument function that considers the sign of its arguments.</para>
/// </summary>
/// <seealso cref="https://en.wikipedia.org/wiki/Atan2" />
[IoId("00000000-D0FA-44BB-8207-CDF6AF3BC880"), Author("ObleDor")]
public sealed class ArcTan2 : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public ArcTan2()
    : base(new Nomen("Binary Arctangent", "Compute the angle implied by a ratio of two distances.", "Maths",
      "Trig", 20,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public ArcTan2(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("Y difference", "Δy", "Y component of ratio.");
    inputs.AddNumber("X difference", "Δx", "X component of ratio.");
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Result", "An", "Angle associated with $Δy/Δx$ ratio.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Both differences must be present before any angle is produced.
    if (!access.GetItem(0, out double y))
      return;
    if (!access.GetItem(1, out double x))
      return;

    // Atan2 of zero and zero has no defined direction, so this case reports an error instead of
    // returning an angle.
    if (x.Equals(0) && y.Equals(0))
    {
      access.AddError("Invalid input", "The $Δx$ and $Δy$ arguments may not both be zero.");
      return;
    }

    // Arguments go in y then x order; the signs pick the quadrant, so (1, -1) gives three eighths
    // of a turn rather than minus one eighth.
    var rad = Math.Atan2(y, x);
    access.SetItem(0, Angle.FromRadians(rad));
  }
}
