using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace TransformComponents.Quaternions
{
  /// <summary>
  /// Unitise a quaternion so that the sum of its squared imaginary parts equals one.
  /// </summary>
  [IoId("00000000-3d89-4b0f-b988-a2034b26d2e8")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class UnitiseQuaternion : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="UnitiseQuaternion"/> component.
    /// </summary>
    public UnitiseQuaternion()
      : base(new Nomen("Unitise Quaternion", "Unitise a quaternion so that $A²+B²+C²+D²$ equals $1$.", "Transform", "IJK", 2, Rank.Obscure))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="UnitiseQuaternion"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public UnitiseQuaternion(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      var quaternionParameter = inputs.AddTransform("Quaternion", "Q", "Quaternion to unitise.");
      quaternionParameter.Set(new Quaternion(1.0, 2.0, 3.0, 4.0).ToTransform());
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTransform("Quaternion", "Q̂", "Unitised quaternion.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      access.GetQuaternion(0, out var quaternion);

      // Unitize returns false when the quaternion has no length to divide by, so the input is
      // never rescaled in that case.
      if (!quaternion.Unitize())
      {
        // A zero quaternion and an invalid one get separate messages; if Unitize fails for any
        // other reason no error is reported, but the input still passes through.
        if (quaternion.IsZero)
          access.AddError("Zero Quaternion", "The '" + access.NameIn(0) + "' input contains a zero-quaternion which cannot be unitised.");
        else if (!quaternion.IsValid)
          access.AddError("Invalid Quaternion", "The '" + access.NameIn(0) + "' input contains a invalid quaternion which cannot be unitised.");

        // The original transform is read again and passed through unchanged, so downstream
        // components still receive a value when unitising fails.
        access.GetItem(0, out Transform q);
        access.SetItem(0, q);
        return;
      }

      // Only a successfully unitised quaternion reaches this line.
      access.SetItem(0, quaternion.ToTransform());
    }
  }
}
