/*
 * Scales uniformly about a point, with the factor taken from a field sampled at that point. The
 * transform output is written in every case. When a shape is present and the factor is zero, the
 * output is the pivot point itself instead of the transformed shape; any other factor transforms
 * the shape normally.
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
  [IoId("00000000-1dc4-420e-97e9-92781ac1e277")]
  [Author("ObleDor")]
  public sealed class Scale3D : Component
  {
    public Scale3D() : base(new Nomen("Scale 3D",
      "Create a dilation, or scaling transformation, which is equal " +
      "in all directions. If an input shape is provided, it will be scaled " +
      "accordingly.",
      "Transform", "Affine", 1, Rank.Vital))
    { }

    public Scale3D(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to scale.", Access.Item, Requirement.MayBeMissing);

      inputs.AddPoint("Point", "Pt",
        "Scaling origin point.").
        Set(Point3d.Origin);

      inputs.AddField("Factor", "Sf",
        "Uniform scaling factor towards or away from the origin.",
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
      access.GetItem(1, out Point3d origin);
      access.GetItem(2, out Field dilation);

      double factor = dilation.ScalarAt(origin);
      // With origin (1,0,0) and factor 2, the point (2,0,0) maps to (3,0,0); a negative factor
      // also reflects points through the pivot.
      var transform = Transform.Scale(origin, factor);
      access.SetItem(1, transform);

      if (shape)
      {
        // The comparison is exact, so a tiny nonzero factor takes the normal transform path.
        if (factor.Equals(0))
        {
          var assistant = TypeAssistantServer.FindByValue(a.Item);
          if (assistant?.ZupportsTransform == true)
            access.AddWarning("Zero scaling factor.",
            "The scaling factor at the pivot equals zero, and all shapes " +
            "reduce to points with zero scaling.");
          // The zero-factor result is the pivot wrapped with the input's metadata, so every shape
          // collapses to the same point whether or not the warning was added.
          access.SetPear(0, Garden.Pear(origin, a?.Meta));
        }
        else
        {
          access.SetPear(0, access.TryTransform(a, transform));
        }
      }
    }
  }
}
