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
///   <para>This component generates an angle using rational spread.</para>
/// </summary>
[IoId("00000000-6690-405D-BA02-252FDE72B394"), Author("ObleDor")]
public sealed class AngleFromSpread : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public AngleFromSpread()
    : base(new Nomen("Angle Spread", "Create an angle using rational spread.", "Maths", "Trig", 0,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public AngleFromSpread(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("Spread", "Sp", "Spread metric for the angle.").Set(0.5);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Angle", "φ", "Angle based on spread.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // An absent spread leaves the output empty.
    if (!access.GetItem(0, out double v))
      return;
    // The default spread is 0.5, handed to the angle type as it stands.
    access.SetItem(0, Angle.FromSpread(v));
  }
}
