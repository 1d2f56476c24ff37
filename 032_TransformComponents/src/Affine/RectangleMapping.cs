/*
 * Maps a shape from a source rectangle onto a target rectangle. It first stretches the shape in
 * the source rectangle's own axes, then carries the source frame onto the target frame. Invalid
 * rectangles end processing with no outputs set. A source with zero area is reported as an error,
 * since its side lengths are the divisors of the ratios below.
 */
using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Types;
using Rhino.Geometry.Collections;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace TransformComponents.Affine
{
  [IoId("00000000-3be4-47d6-97af-817fe21ceb6a")]
  [Author("ObleDor")]
  public sealed class RectangleMapping : Component
  {
    public RectangleMapping() : base(new Nomen("Rectangle Mapping", 
      "Transform a shape using source and target reference rectangles. The " +
      "specifics of the transformation are encoded by the differences between " +
      "the rectangles.",
      "Transform", "Affine", 5))
    { }

    public RectangleMapping(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh",
        "Optional shape to transform.", Access.Item, Requirement.MayBeMissing);

      inputs.AddRectangle("Source", "Sr", 
        "Rectangle representing the initial state.");

      inputs.AddRectangle("Target", "Tr",
        "Rectangle representing the final state.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shape", "Sh", "Transformed shape.");

      outputs.AddTransform("Transformation", "Tr",
        "Transformation consisting of the translation, dilation " +
        "and rotation required to go from the source to the target " +
        "rectangle.");
    }

    protected override void Process(IDataAccess access)
    {
      bool shape = access.GetIPear(0, out var a);
      access.GetItem(1, out Rectangle3d source);
      access.GetItem(2, out Rectangle3d target);

      // Invalid rectangles return silently, leaving both outputs unset.
      if (!source.IsValid) return;
      if (!target.IsValid) return;

      if (source.Area == 0d)
      {
        access.AddError("Degenerate source rectangle.",
          $"The '{access.NameIn(1)}' input contains a rectangle with zero area.");
        return;
      }

      var planeSource = source.Plane;
      var planeTarget = target.Plane;
      // Both frames are moved to the rectangle centres, so the scaling pivots about the source
      // centre and that centre lands on the target centre rather than on the corner origins.
      planeSource.Origin = source.Center;
      planeTarget.Origin = target.Center;

      // For a 2 by 4 source and a 6 by 2 target, rX is 3 and rY is 0.5; the Z factor is left at 1.
      double rX = target.X.Length / source.X.Length;
      double rY = target.Y.Length / source.Y.Length;

      var dilation = Transform.Scale(planeSource, rX, rY, 1);

      // In a transform product the right operand applies first, so the shape is scaled in the
      // source frame before being carried onto the target plane.
      var transform = Transform.PlaneToPlane(planeSource, planeTarget) * dilation;
      access.SetItem(1, transform);

      if (shape)
        access.SetPear(0, access.TryTransform(a, transform));
    }
  }
}
