/*
 * Exposes the per-channel interpolation curves of a grip-based gradient so they can be plotted or
 * evaluated elsewhere. The gradient's mapping is normalised first, then its three interpolators
 * are sampled across the apparent domain to find the overall y-range, which becomes the codomain
 * output. Each interpolator is output with a graph tint chosen by the gradient's colour space, so
 * plotted curves read as their channel. Gradients that are not grip gradients have no inspectable
 * interpolators and only produce an error.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace DisplayComponents.Gradients
{
  [IoId("00000000-4f31-4b6c-ba06-05e4913e60b7")]
  [Author("ObleDor")]
  public sealed class GradientFunctions : Component
  {
    public GradientFunctions()
    : base(new Nomen("Gradient Functions", "Extract the interpolation functions for each colour channel in a gradient.", "Display", "Gradient", 10, Rank.Normal))
    {
    }
    public GradientFunctions(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGradient("Gradient", "Gr", "Gradient to inspect.").Set(StandardGradients.Matter);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddFunction("First Interpolator", "F1", "Interpolation function for first colour channel.");
      outputs.AddFunction("Second Interpolator", "F2", "Interpolation function for second colour channel.");
      outputs.AddFunction("Third Interpolator", "F3", "Interpolation function for third colour channel.");
      outputs.AddInterval("Gradient Domain", "Dm", "Numeric domain within which the gradient is defined.");
      outputs.AddInterval("Gradient Codomain", "Cd", "Numeric codomain covering the y-range of the interpolation functions.");
      outputs.AddEnum<Space>("Colour Space", "Sp", "Gradient colour space.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Gradient gradient);

      if (gradient is GripGradient gg)
      {
        // Normalising before reading the interpolators makes the function outputs, the domain and
        // the codomain all describe the same mapping.
        gg = gg.NormaliseMapping();
        var interpolators = gg.Interpolators();

        var apparent_domain = gg.ApparentDomain;
        double min = double.PositiveInfinity, max = double.NegativeInfinity;
        // The codomain is estimated from samples across the apparent domain rather than solved
        // exactly, so a narrow peak or dip between samples can fall outside the reported interval.
        double[] points = apparent_domain.Item1.ArrayTo(apparent_domain.Item2, 1000);
        // The three channels share a single min and max, so the codomain covers all three curves
        // together rather than each one separately.
        for (int ci = 0; ci < 3; ci++)
        {
          // Checked once per channel, so a cancelled solution stops before sampling the next
          // curve.
          access.Solution.Token.ThrowIfCancellationRequested();
          foreach (double point in points)
          {
            double ycoord = interpolators[ci].Y(point);
            min = Math.Min(min, ycoord);
            max = Math.Max(max, ycoord);
          }
        }

        // Red, green and blue stay as the tints for any colour space the switch below does not
        // list.
        var colour1 = OpenColor.Red8;
        var colour2 = OpenColor.Green8;
        var colour3 = OpenColor.Blue8;
        switch (gg.Space)
        {
          case Space3.Cmy:
            colour1 = OpenColor.Cyan8;
            colour2 = OpenColor.Pink8;
            colour3 = OpenColor.Yellow9;
            break;
          case Space3.Hsl:
          case Space3.Hsv:
          case Space3.Hsp:
            colour1 = OpenColor.Indigo6;
            colour2 = OpenColor.Orange8;
            colour3 = OpenColor.Gray8;
            break;
          case Space3.Oklab:
          case Space3.Lab:
            colour1 = OpenColor.Gray9;
            colour2 = OpenColor.Red7;
            colour3 = OpenColor.Yellow9;
            break;
        }

        // The tint travels as metadata on the function item, and the function value itself is
        // unchanged.
        access.SetPear(0, Garden.Pear(interpolators[0], Grasshopper2.Data.Meta.MetaData.Empty.Add(Grasshopper2.Data.Meta.StandardNames.Display.GraphTint, colour1)));
        access.SetPear(1, Garden.Pear(interpolators[1], Grasshopper2.Data.Meta.MetaData.Empty.Add(Grasshopper2.Data.Meta.StandardNames.Display.GraphTint, colour2)));
        access.SetPear(2, Garden.Pear(interpolators[2], Grasshopper2.Data.Meta.MetaData.Empty.Add(Grasshopper2.Data.Meta.StandardNames.Display.GraphTint, colour3)));

        access.SetItem(3, new Interval(apparent_domain.Item1, apparent_domain.Item2));
        access.SetItem(4, new Interval(min, max));
        access.SetItem(5, gg.Space);
      }
      else
      {
        // Only an error is reported here, so every output of this component stays empty for such a
        // gradient.
        access.AddError("Incompatible Gradient Type.", $"The '{access.NameIn(0)}' input contains a gradient of type '{gradient.GetType().Format()}' whose interpolators cannot be inspected.");
      }
    }
  }
}
