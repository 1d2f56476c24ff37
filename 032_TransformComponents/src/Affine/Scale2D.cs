/*
 * Scales by one factor in the X and Y directions of a plane, leaves its Z direction untouched, and
 * pivots at the plane origin. The factor field is sampled at that origin, so a spatially varying
 * field contributes only its value there. A zero factor still builds and applies the transform,
 * but adds a warning for shapes whose type assistant reports ZupportsTransform.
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
  [IoId("00000000-d53b-4750-a884-bdfe10e1d26f")]
  [Author("ObleDor")]
  public sealed class Scale2D : Component
  {
    public Scale2D() : base(new Nomen("Scale 2D",
      "Create two-dimensional dilation, or scaling transformation. " +
      "If an input shape is provided, it will be scaled accordingly.",
      "Transform", "Affine", 1, Rank.Important))
    { }

    public Scale2D(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh",
        "Optional shape to scale.", Access.Item, Requirement.MayBeMissing);

      inputs.AddPlane("Plane", "Pl",
        "Scaling origin plane.").
        Set(Plane.WorldXY);

      inputs.AddField("Factor", "Sf", "Uniform scaling factor in " +
        "the origin plane X and Y directions.", new UiNumber(2, 2, 0.1M, 5));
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
      access.GetItem(2, out Field dilation);

      double factor = dilation.ScalarAt(origin.Origin);

      // A Z factor of 1 keeps heights above the plane: with factor 2, a point at plane coordinates
      // (1, 1, 3) goes to (2, 2, 3).
      var transform = Transform.Scale(origin, factor, factor, 1);
      access.SetItem(1, transform);

      if (shape)
      {
        if (factor.Equals(0))
        {
          // Looks up the type assistant for the shape's value to decide whether the warning
          // applies to it.
          var assistant = TypeAssistantServer.FindByValue(a.Item);
          if (assistant?.ZupportsTransform == true)
            access.AddWarning("Zero scaling factor.",
              "The scaling factor at the plane origin equals zero, which " +
              "may make certain shapes invalid.");
        }

        access.SetPear(0, access.TryTransform(a, transform));
      }
    }
  }
}
