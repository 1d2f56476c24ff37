#region Headers

using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

#endregion

namespace MathsComponents.Trigonometry;

/// <summary>
///   <para>This component calculates the intrinsic mean and extrinsic mean of a collection of angles.</para>
/// </summary>
/// <remarks>This problem is called "The problem of averaging angles".</remarks>
[IoId("00000000-6e00-4453-8a48-6055067709dd"), Author("ObleDor")]
public sealed class MeanAngle : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public MeanAngle()
    : base(new Nomen("Mean Angle", "Compute the average of a collection of angles.", "Maths", "Trig", 10,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public MeanAngle(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddAngle("Angles", "An", "Angles to average.", Access.Twig);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddAngle("Intrinsic Mean", "In", "Intrinsic mean angle.", Access.Item);
    outputs.AddAngle("Extrinsic Mean", "Ex", "Extrinsic mean angle.", Access.Item);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    _ = access.GetTwig(0, out Twig<Angle> angles);
    // Null entries are dropped, so a list of only nulls counts as empty.
    Angle[] vals = angles.NonNullItems.ToArray();
    if (vals.Length == 0)
    {
      access.AddError($"The '{access.NameIn(0)}' input contains no valid angles.",
        "At least a single valid angle is required for an angle average.");
      return;
    }

    // A single angle is its own intrinsic mean; the extrinsic output is left unset in this case.
    if (vals.Length == 1)
    {
      access.SetItem(0, vals[0]);
      return;
    }

    // The intrinsic mean is taken on the circle itself, the extrinsic one by averaging in the
    // plane, so the two can differ for widely spread angles.
    Angle im = Angle.IntrinsicMean(vals);
    Angle em = Angle.ExtrinsicMean(vals);
    access.SetItem(0, im);
    access.SetItem(1, em);
  }
}
