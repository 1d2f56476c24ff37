/*
 * Builds a point inversion through a pinhole with an adjustable scale and can apply it to a shape.
 * The factor input is a field but is sampled once, at the pinhole, giving one scalar k. The matrix
 * then sends every point x to p - k(x - p). The transformation is written to the second output,
 * and the transformed shape is written to the first only when a shape was supplied.
 */
using Grasshopper2.Components;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace TransformComponents.Affine
{
  /// <summary>
  /// Build a camera obscura transformation.
  /// </summary>
  [IoId("00000000-64c7-4f83-9d8c-4a5b05288f02")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class CameraObscura : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="CameraObscura"/> component.
    /// </summary>
    public CameraObscura()
      : base(new Nomen("Camera Obscura", "Invert a shape through the pinhole point of a camera obscura. If an input shape is provided, it will be transformed accordingly.", "Transform", "Affine", 2, Rank.Obscure))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="CameraObscura"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public CameraObscura(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to mirror.", requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);

      var pParameter = inputs.AddPoint("Pinhole", "Ph", "Pinhole location for camera inversion.");
      pParameter.Set(Point3d.Origin);

      inputs.AddField("Factor", "Fc", "Scaling factor for the inverted projection.", new UiNumber(2, 1.0M, -5.0M, 5.0M));
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Inverted Shape", "Sh", "Shape with applied pinhole transformation.");
      outputs.AddTransform("Transformation", "Tr", "Pinhole camera transformation.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      bool shapeProvided = access.GetIPear(0, out var shape);
      access.GetItem(1, out Point3d pinhole);
      access.GetItem(2, out Field factor);
      
      // Only the field value at the pinhole is used, so how the field varies elsewhere has no
      // effect on the result.
      var factorScalar = factor.ScalarAt(pinhole);

      var transformation = Transform.Identity;

      // The diagonal -k and the translation column (1 + k)p together give x' = p - k(x - p). With
      // p = (1,0,0), k = 2 and x = (2,0,0), x' = -4 + 3 = -1 on X. A factor of -1 gives the
      // identity, and a factor of 0 collapses everything onto the pinhole.
      transformation.M00 = -factorScalar;
      transformation.M11 = -factorScalar;
      transformation.M22 = -factorScalar;
      transformation.M33 = 1.0;

      transformation.M03 = (1.0 + factorScalar) * pinhole.X;
      transformation.M13 = (1.0 + factorScalar) * pinhole.Y;
      transformation.M23 = (1.0 + factorScalar) * pinhole.Z;

      access.SetItem(1, transformation);

      if(shapeProvided)
        access.SetPear(0, access.TryTransform(shape, transformation));
    }
  }
}
