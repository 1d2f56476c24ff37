/*
 * Scales along a single line, keeping the line's start point fixed and changing only distances
 * measured along the line's direction. The factor comes from a field sampled once at the start
 * point. The transform is always output, and the shape is transformed only when supplied.
 */
using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;

namespace TransformComponents.Affine
{
  [IoId("00000000-aad5-4ce0-94f8-57390506edbf")]
  [Author("ObleDor")]
  public sealed class Scale1D : Component
  {
    public Scale1D() : base(new Nomen("Scale 1D",
      "Create a dilation, or scaling transformation, in a single " +
      "direction. If an input shape is provided, it will be scaled " +
      "accordingly.",
      "Transform", "Affine", 1))
    { }

    public Scale1D(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to scale.", 
        Access.Item, Requirement.MayBeMissing);

      inputs.AddLine("Line", "Ln",
        "Scaling axis.").
        Set(new Line(0, 0, 0, 1, 1, 0));

      inputs.AddField("Factor", "Sf", 
        "Scaling factor along the axis, pinned at the axis start point.",
        new UiNumber(2, 2, 0.1M, 5));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shape", "Sh", "Scaled shape.");
      outputs.AddTransform("Transformation", "Tr", 
        "Scaling transformation.");
    }

    protected override void Process(IDataAccess access)
    {
      bool shape = access.GetIPear(0, out var a);
      access.GetItem(1, out Line axis);
      access.GetItem(2, out Field dilation);

      // The axis becomes a plane normal below, so a zero-length line has to be checked first.
      access.VerifyNonZeroVector(axis.Direction, "axis");

      double factor = dilation.ScalarAt(axis.From);

      // The plane's Z axis is the line direction, so scaling only Z stretches along the line. With
      // the default line from (0,0,0) to (1,1,0) and factor 2, the point (1,1,0) moves to (2,2,0),
      // while offsets perpendicular to the line stay unchanged.
      var transform = Transform.Scale(new Plane(axis.From, axis.Direction), 1, 1, factor);
      access.SetItem(1, transform);

      if (shape)
        access.SetPear(0, access.TryTransform(a, transform));
    }
  }
}
