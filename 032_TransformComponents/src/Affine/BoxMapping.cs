/*
 * Builds an affine transformation that carries one box onto another and can apply it to a shape.
 * Process reads the optional shape and both boxes, and stops with no output when either box is
 * invalid. A flat source box is reported as an error. Otherwise it scales about the source centre
 * by per-axis size ratios, then moves that frame onto the target frame. The transformation always
 * goes to the second output, and the transformed shape goes to the first only when a shape
 * arrived.
 */
using Grasshopper2.Components;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace TransformComponents.Affine
{
  /// <summary>
  /// Build a transformation mapping between two boxes.
  /// </summary>
  [IoId("00000000-ec20-42a6-95c8-1855bc898bc4")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class BoxMapping : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="BoxMapping"/> component.
    /// </summary>
    public BoxMapping()
      : base(new Nomen("Box Mapping", "Transform a shape using source and target reference boxes. The specifics of the transformation are encoded by the differences between the boxes. If an input shape is provided, it will be transformed accordingly.", "Transform", "Affine", 5, Rank.Obscure))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="BoxMapping"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public BoxMapping(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to transform.", requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);
      inputs.AddBox("Source", "Sb", "Box representing the initial state.");
      inputs.AddBox("Target", "Tb", "Box representing the final state.");
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shape", "Sh", "Transformed shape.");
      outputs.AddTransform("Transformation", "Tr", "Transformation consisting of the translation, dilation and rotation required to go from the source to the target box.");
    }
    
    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      bool shapeProvided = access.GetIPear(0, out var shape);
      access.GetItem(1, out Box source);
      access.GetItem(2, out Box target);

      if (!source.IsValid)
        return;

      if (!target.IsValid)
        return;

      // Box volume is zero whenever any axis extent is zero, so returning here keeps the three
      // ratios below from dividing by zero.
      if (source.Volume == 0.0)
      {
        access.AddError("Degenerate source box.", "The '" + access.NameIn(1) + "' input contains a box with zero volume.");
        return;
      }

      var sourcePlane = source.Plane;
      var targetPlane = target.Plane;

      // Moving both origins to the box centres makes the scale pivot on the source centre and
      // makes the two centres coincide after the plane-to-plane step.
      sourcePlane.Origin = source.Center;
      targetPlane.Origin = target.Center;

      // Each factor is the ratio of target to source extent; a source X interval of [-1,1] and a
      // target of [-3,3] give dx = 6 / 2 = 3.
      var dx = target.X.Length / source.X.Length;
      var dy = target.Y.Length / source.Y.Length;
      var dz = target.Z.Length / source.Z.Length;

      var transformationScale = Transform.Scale(sourcePlane, dx, dy, dz);
      // RhinoCommon applies the right-hand factor first, so the shape is resized in the source
      // frame before being reoriented and moved into the target frame.
      var transformation = Transform.PlaneToPlane(sourcePlane, targetPlane) * transformationScale;

      access.SetItem(1, transformation);

      if(shapeProvided)
        access.SetPear(0, access.TryTransform(shape, transformation));
    }
  }
}
