/*
 * Builds an angle from whole degrees, arc-minutes and arc-seconds. The three integers go straight
 * to Angle.FromSeximal.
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
///   <para>This component generates an angle using seximal degrees.</para>
/// </summary>
[IoId("00000000-6fe8-4341-9643-8c43012189e0"), Author("ObleDor")]
public sealed class AngleFromSeximalDegrees : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public AngleFromSeximalDegrees()
    : base(new Nomen("Angle Seximal", "Create an angle using seximal degrees.", "Maths", "Trig", 0,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public AngleFromSeximalDegrees(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The defaults of 15, 30 and 6 describe 15° 30′ 6″. The minutes and seconds sliders each span
    // 0 to 60.
    inputs.AddInteger("Degrees", "D", "Number of whole degrees for the angle.", new UiInteger(15, 0, 360));
    inputs.AddInteger("Minutes", "M", "Number of arc-minutes for the angle.", new UiInteger(30, 0, 60));
    inputs.AddInteger("Seconds", "S", "Number of arc-seconds for the angle.", new UiInteger(6, 0, 60));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Angle", "φ", "Generated angle.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // The GetItem results are ignored, so all three integers are passed on even when an input has
    // no data. No range check runs in this component.
    _ = access.GetItem(0, out int d);
    _ = access.GetItem(1, out int m);
    _ = access.GetItem(2, out int s);

    access.SetItem(0, Angle.FromSeximal(d, m, s));
  }
}
