/*
 * Creates a reflection in a plane and can apply it to a shape. Process reads the plane and asks
 * RhinoCommon for the mirror matrix. It writes the matrix to the second output, and writes the
 * reflected shape to the first only when a shape was supplied.
 */
using Grasshopper2.Components;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace TransformComponents.Affine
{
  /// <summary>
  /// Build a mirror transformation.
  /// </summary>
  [IoId("00000000-1c31-4624-97c3-6c04c6aac882")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class Mirror : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="Mirror"/> component.
    /// </summary>
    public Mirror()
      : base(new Nomen("Mirror", "Create a reflection transformation in a plane. If an input shape is provided, it will be transformed accordingly.", "Transform", "Affine", 2, Rank.Vital))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="Mirror"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public Mirror(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to mirror.", requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);

      var mirrorParameter = inputs.AddPlane("Mirror", "Mr", "Mirroring plane.");
      // The default world YZ plane reflects across X = 0, so a point (3,1,2) becomes (-3,1,2).
      mirrorParameter.Set(Plane.WorldYZ);
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Mirrored Shape", "Sh", "Shape with applied mirror transformation.");
      outputs.AddTransform("Transformation", "Tr", "Mirror transformation.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      bool shapeProvided = access.GetIPear(0, out var shape);
      access.GetItem(1, out Plane plane);

      var transformation = Transform.Mirror(plane);
      access.SetItem(1, transformation);
      
      // The transformation output is set before and regardless of this check, so a missing shape
      // still yields a usable matrix.
      if(shapeProvided)
        access.SetPear(0, access.TryTransform(shape, transformation));
    }
  }
}
