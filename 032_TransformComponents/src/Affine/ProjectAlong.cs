/*
 * Builds a transform that moves points onto the plane along the direction input rather than along
 * the plane normal. It then publishes the transform and, if the optional shape is present, the
 * shape mapped through it. Inputs are read by index (0 shape, 1 plane, 2 direction); outputs are 0
 * shape and 1 transform.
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
  [IoId("00000000-d307-474f-9532-153fafbace90")]
  [Author("ObleDor")]
  public sealed class ProjectAlong : Component
  {
    public ProjectAlong() : base(new Nomen(
      "Project Along", 
      "Create a projection transformation onto a plane along a given direction. " +
      "If an input shape is provided, it will be transformed accordingly.",
      "Transform", "Affine", 2))
    { }

    public ProjectAlong(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh",
        "Optional shape to project.", Access.Item, Requirement.MayBeMissing);

      inputs.AddPlane("Plane", "Pl",
        "Projection plane.").
        Set(Plane.WorldXY);

      inputs.AddVector("Direction", "Dr",
        "Projection direction. Must not be parallel to the plane.").
        Set(new Vector3d(1, 0.5, -1));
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
      access.GetItem(2, out Vector3d direction);
      // A zero vector gives no direction to project along, so it is checked before the transform
      // is built.
      access.VerifyNonZeroVector(direction, "direction");

      var transform = Transform.ProjectAlong(plane, direction);
      access.SetItem(1, transform);

      if (shape)
        access.SetPear(0, access.TryTransform(a, transform));
    }
  }
}
