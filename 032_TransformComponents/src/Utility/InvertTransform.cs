using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

using GrasshopperIO;

namespace TransformComponents.Utility
{
  /// <summary>
  /// Component to invert a transformation.
  /// </summary>
  [IoId("00000000-a1e3-463a-bddd-5f2f685e128d")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class InvertTransform : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="InvertTransform"/> component.
    /// </summary>
    public InvertTransform()
      : base(new Nomen("Invert Transformation", "Create the inverse of a transformation, when possible.", "Transform", "Util", 1, Rank.Vital))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="InvertTransform"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public InvertTransform(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTransform("Transformation", "Tr", "Transformation to invert. This transformation must not involve projections onto planes, lines or points.");
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTransform("Transformation", "Tr", "Inverse transformation.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Rhino.Geometry.Transform transform);

      // Check for quaternions
      if (transform.IsQuaternion())
      {
        var q = transform.ToQuaternion();
        access.SetItem(0, q.Inverse.ToTransform());
        return;
      }
      else if(transform.TryGetInverse(out var inverse))
      {
        // Set output normally
        access.SetItem(0, inverse);
        return;
      }
      else
      {
        // Reaching this point means TryGetInverse failed, so the code only decides which error
        // message to show.
        if (!transform.IsValid)
          access.AddError("Invalid transform", "The '" + access.NameIn(0) + "' input contains an invalid transformation which cannot be inverted.");
        else
        {
          // Conservative approach to checking for projectional transforms
          // Turn a unit cube into a mesh
          var unitCube = Rhino.Geometry.Mesh.CreateFromBox(new Rhino.Geometry.BoundingBox(0, 0, 0, 1, 1, 1), 1, 1, 1);

          // Transform unit cube
          unitCube.Transform(transform);

          // Calculate volume of transformed unit cube
          var volume = Rhino.Geometry.VolumeMassProperties.Compute(unitCube).Volume;

          // The threshold 1e-12 is absolute. A valid transform that scales by 1e-4 along every
          // axis gives a volume of 1e-12 and is reported as a projection.
          if (volume < 1e-12)
            access.AddError("Projectional transform", "The '" + access.NameIn(0) + "' input contains a transformation with a projectional aspect.");
          else
            access.AddError("Non-invertible transform", "The '" + access.NameIn(0) + "' input contains a non-invertible transformation.");
        }

        // Revert to identity on error
        access.SetItem(0, Rhino.Geometry.Transform.Identity);
      }
    }
  }
}
