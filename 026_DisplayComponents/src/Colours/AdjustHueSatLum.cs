using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using static Grasshopper2.Maths;

namespace DisplayComponents.Colours
{
  /// <summary>
  /// The AdjustHueSatLum component allows users to adjust the hue, saturation, and luminance properties of a colour.
  /// </summary>
  [IoId("00000000-e5d1-4907-877e-8d7ee947f911"), Author("ObleDor")]
  public sealed class AdjustHueSatLum : Component
  {
    public AdjustHueSatLum() : base(new Nomen("Adjust HSL", "Modify the hue, saturation, and luminance properties of a colour.", "Display", "Colour", 10))
    { }

    public AdjustHueSatLum(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify the colour and the adjustments for hue, saturation, and luminance.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      var p = inputs.AddColour("Colour", "Cl", "Colour to adjust.");
      // The default input colour is Pink6 from the OpenColor palette.
      p.Set(OpenColor.Pink6);

      var p1 = inputs.AddAngle("Hue Delta", "ΔH", "Hue angle adjustment.");
      p1.Set(Angle.FromDegrees(0));

      // Saturation and luminance deltas are additive offsets. A result is clipped to [0,1], so
      // large deltas saturate instead of wrapping.
      inputs.AddNumber("Saturation Delta", "ΔS", "Saturation adjustment in the range $[-1,1]$.", new UiNumber(3, 0, -1, 1));
      inputs.AddNumber("Luminance Delta", "ΔL", "Luminance adjustment in the range $[-1,1]$.", new UiNumber(3, 0, -1, 1));
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the adjusted colour and the difference between the original and adjusted colour to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddColour("Colour", "Cl", "Adjusted colour.");
      outputs.AddNumber("Difference", "ΔE", "Difference between the original and the adjusted colour in the CIEΔE2000 metric.");
    }

    /// <summary>
    /// Processes the input data and sets the output based on the specified hue, saturation, and luminance adjustments.
    /// Converts the colour to the appropriate space if necessary, adjusts the channels, and calculates the difference between the original and adjusted colour.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Colour c);
      access.GetItem(1, out Angle hue);
      access.GetItem(2, out double sat);
      access.GetItem(3, out double lum);

      // The hue is reduced before the tests below, so for example a 360° input counts as no
      // change.
      hue = hue.Reduced;

      // If every delta is within tolerance, the colour passes through untouched and the distance
      // is exactly zero, which avoids any drift from a space round trip.
      if (System.Math.Abs(hue.Degrees) < 0.001 && System.Math.Abs(sat) < 0.00001 && System.Math.Abs(lum) < 0.00001)
      {
        access.SetItem(0, c);
        access.SetItem(1, 0.0);
        return;
      }

      var c_adjusted = c;

      // Hue-based spaces store hue, saturation and a lightness-like value in channels 0 to 2, so
      // they are adjusted in place without conversion.
      if (c.Space == Space.Hsp || c.Space == Space.Hsv || c.Space == Space.Hsl)
      {
        var h = c_adjusted[0]; var s = c_adjusted[1]; var l = c_adjusted[2];

        if (System.Math.Abs(hue.Degrees) > 0.001)
          h = Grasshopper2.Maths.Wrap(h + hue.Degrees, 0, 360);

        if (System.Math.Abs(sat) > 0.00001)
          s = (s + sat).Clip(0, 1);

        if (System.Math.Abs(lum) > 0.00001)
          l = (l + lum).Clip(0, 1);

        c_adjusted = c_adjusted.WithChannels(h, s, l);
      }
      else
      {
        // Other spaces are converted to HSP for the adjustment and then converted back to their
        // own space, so the output keeps the input's space.
        var clone = c_adjusted.WithSpace(Space.Hsp);

        var h = clone[0]; var s = clone[1]; var l = clone[2];

        if (System.Math.Abs(hue.Degrees) > 0.001)
          h = Grasshopper2.Maths.Wrap(h + hue.Degrees, 0, 360);

        if (System.Math.Abs(sat) > 0.00001)
          s = (s + sat).Clip(0, 1);

        if (System.Math.Abs(lum) > 0.00001)
          l = (l + lum).Clip(0, 1);

        c_adjusted = clone.WithChannels(h, s, l).WithSpace(c.Space);
      }

      access.SetItem(0, c_adjusted);
      // The distance is always measured with DeltaE2000 against the unadjusted input, so it
      // includes any gamut loss from the round trip.
      access.SetItem(1, Grasshopper2.Maths.Distance(ColourMetric.CieDeltaE2000, c.ToEto(), c_adjusted.ToEto()));
    }
  }
}
