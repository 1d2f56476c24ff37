/*
 * Resizes a shape uniformly about a point so that its area lands inside a range read from two
 * fields sampled at that point. The shape's type assistant supplies the area. The local Fail
 * handles shapes with no area metric, with an area that can't be measured or is NaN, or with zero
 * area that needs resizing: it reports an error and outputs the unchanged shape with an identity
 * transform. Shapes already in range pass through unchanged.
 */
using System;

using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Types;
using Grasshopper2.Data;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;

namespace TransformComponents.Affine
{
  [IoId("00000000-94c4-4f2b-86fa-f5d0fdc373e6")]
  [Author("ObleDor")]
  public sealed class ScaleToArea : Component
  {
    public ScaleToArea() : base(new Nomen("Scale To Area",
      "Resize a shape equally in all directions until its area falls within an allowed range. " +
      "This component assumes the area of a shape changes with the square of the scaling factor.",
      "Transform", "Affine", 1))
    { }

    public ScaleToArea(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Shape to resize.").
        Set(new Rhino.Geometry.Box(Plane.WorldXY,
              new Interval(1, 2), new Interval(1, 2), new Interval(0, 0.5)));

      inputs.AddPoint("Point", "Pt",
        "Scaling origin.").
        Set(Point3d.Origin);

      inputs.AddField("Minimum", "V-", "Smallest allowed area.",
        new UiNumber(2, 2, 0M, 100));

      inputs.AddField("Maximum", "V+", "Largest allowed area.",
        new UiNumber(2, 100, 0.1M, 1000));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shape", "Sh", "Resized shape.");
      outputs.AddTransform("Transformation", "Tr",
        "Scaling transformation.");
    }

    protected override void Process(IDataAccess access)
    {
      bool shape = access.GetIPearWithTypeAssistant(0, out var a, out var sa);

      access.GetItem(1, out Point3d origin);
      access.GetItem(2, out Field intervalFieldMin);
      access.GetItem(3, out Field intervalFieldMax);

      double compoundMin = intervalFieldMin.ScalarAt(origin);
      double compoundMax = intervalFieldMax.ScalarAt(origin);

      Maths.Sort(ref compoundMin, ref compoundMax);

      // This is the shared failure path. The error details are formatted with the shape input's
      // name, and both outputs still receive the unchanged shape and the identity transform.
      void Fail(string text, string details)
      {
        access.AddError(text, string.Format(details, access.NameIn(0)));
        access.SetPear(0, a);
        access.SetItem(1, Transform.Identity);
      }

      if (!sa.ZupportsArea)
      {
        Fail("Unsupported data type.", "The '{0}' input contains a value which is not associated with a known area metric.");
        return;
      }

      if (!sa.Area(a.Item, out var area) || double.IsNaN(area))
      {
        Fail("Unmeasurable data type.", "The '{0}' input contains a value whose area could not be measured.");
        return;
      }

      if (area < compoundMin)
      {
        // Zero area can't be scaled up to a positive minimum because the factor below would divide
        // by zero.
        if (area.Equals(0))
        {
          Fail("Zero area shape.", "Values with area zero cannot be resized.");
          return;
        }

        // Area grows with the square of the factor, so the factor is the square-root ratio: an
        // area of 0.5 with a minimum of 2 gives factor 2 and a new area of 2.
        double factor = Math.Sqrt(compoundMin) / Math.Sqrt(area);
        var transform = Transform.Scale(origin, factor);
        access.SetItem(1, transform);

        if (shape) 
          access.SetPear(0, access.TryTransform(a, transform));
      }
      else if (area > compoundMax)
      {
        // Zero area can only exceed the maximum here when that maximum is negative.
        if (area.Equals(0))
        {
          Fail("Zero area shape.", "Values with area zero cannot be resized.");
          return;
        }

        // This branch shrinks the shape to the upper bound: an area of 8 with a maximum of 2 gives
        // factor 0.5 and a new area of 2.
        double factor = Math.Sqrt(compoundMax) / Math.Sqrt(area);
        var transform = Transform.Scale(origin, factor);
        access.SetItem(1, transform);

        if (shape) 
          access.SetPear(0, access.TryTransform(a, transform));
      }
      else
      {
        access.SetPear(0, a);
        access.SetItem(1, Transform.Identity);
      }
    }
  }
}
