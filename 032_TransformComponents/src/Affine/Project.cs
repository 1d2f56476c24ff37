/*
 * Builds a planar projection transform from the plane input and always writes it to the transform
 * output. Only when a shape arrives on the optional first input does it also write that shape
 * mapped through the transform. Output 1 is set before the shape is handled, so a missing shape
 * still yields a usable transform.
 */
using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Types;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace TransformComponents.Affine
{
  [IoId("00000000-b8a4-42be-a0b0-d56e80b3e25b")]
  [Author("ObleDor")]
  public sealed class Project : Component
  {
    public Project() : base(new Nomen("Project",
      "Create a projection transformation onto a plane." +
      "If an input shape is provided, it will be transformed accordingly.",
      "Transform", "Affine", 2, Rank.Important))
    { }

    public Project(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh",
        "Optional shape to project.", Access.Item, Requirement.MayBeMissing);

      inputs.AddPlane("Plane", "Pl",
        "Projection plane.").
        Set(Plane.WorldXY);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Projected Shape", "Sh", "Shape with applied projection transformation.");

      outputs.AddTransform("Transformation", "Tr",
        "Projection transformation.");
    }

    protected override void Process(IDataAccess access)
    {
      bool shape = access.GetIPear(0, out var a);
      access.GetItem(1, out Plane plane);

      // Every point is flattened onto the plane along the plane's normal, so the result is not
      // invertible.
      var transform = Transform.PlanarProjection(plane);
      access.SetItem(1, transform);

      if (shape)
        access.SetPear(0, access.TryTransform(a, transform));
    }
  }
}
