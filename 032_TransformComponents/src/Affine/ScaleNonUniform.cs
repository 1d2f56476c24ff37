/*
 * Scales independently along the X, Y and Z axes of a plane, pivoting at its origin, with each
 * factor read from its own field. The transform is always output. A supplied shape collapses to
 * the plane origin only when all three factors are exactly zero. Any other mix, including one or
 * two zeros, goes through the transform, which can flatten the shape onto a plane or line without
 * a warning.
 */
using System;

using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;

namespace TransformComponents.Affine
{
  [IoId("00000000-0284-499c-a3a4-c092f603a5e1")]
  [Author("ObleDor")]
  public sealed class ScaleNonUniform : Component
  {
    public ScaleNonUniform() : base(new Nomen("Scale Non-uniform",
      "Create a dilation, or scaling transformation, using different " +
      "factors in the X, Y, and Z directions. If an input shape is provided, " +
      "it will be scaled accordingly.",
      "Transform", "Affine", 1))
    { }

    public ScaleNonUniform(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh",
        "Optional shape to scale.", Access.Item, Requirement.MayBeMissing);

      inputs.AddPlane("Plane", "Pl",
        "Plane specifying the origin and axis directions of the " +
        "scaling transformation.").
        Set(Plane.WorldXY);

      inputs.AddField("Factor X", "Fx", "Scaling factor in plane X direction.",
        new UiNumber(2, 1, 0.1M, 5));

      inputs.AddField("Factor Y", "Fy", "Scaling factor in plane Y direction.",
        new UiNumber(2, 1, 0.1M, 5));

      inputs.AddField("Factor Z", "Fz", "Scaling factor in plane Z direction.",
        new UiNumber(2, 1, 0.1M, 5));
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

      access.GetItem(1, out Plane origin);
      access.GetItem(2, out Field dilationX);
      access.GetItem(3, out Field dilationY);
      access.GetItem(4, out Field dilationZ);

      // All three fields are sampled at the same pivot, so each factor is a single constant for
      // this shape.
      double factorX = dilationX.ScalarAt(origin.Origin);
      double factorY = dilationY.ScalarAt(origin.Origin);
      double factorZ = dilationZ.ScalarAt(origin.Origin);

      // Factors apply in plane coordinates: on World XY with factors 2, 1 and 0, the point (1, 1,
      // 1) maps to (2, 1, 0).
      var transform = Transform.Scale(origin, factorX, factorY, factorZ);
      access.SetItem(1, transform);

      if (shape) 
      {
        // Exact equality is used, so a factor such as 1e-12 still takes the transform branch.
        if (factorX.Equals(0) && factorY.Equals(0) && factorZ.Equals(0))
        {
          var assistant = TypeAssistantServer.FindByValue(a.Item);
          if (assistant?.ZupportsTransform == true)
            access.AddWarning("Zero scaling factor.",
              "The scaling factor at the pivot equals zero, and all shapes " +
              "reduce to points with zero scaling.");
          // The origin point replaces the shape and carries the input's metadata.
          access.SetPear(0, Garden.Pear(origin.Origin, a?.Meta));
        }
        else
        {
          access.SetPear(0, access.TryTransform(a, transform));
        }
      }
    }
  }
}
