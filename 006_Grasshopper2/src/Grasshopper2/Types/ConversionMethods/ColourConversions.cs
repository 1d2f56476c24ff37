using Eto.Drawing;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Types.ConversionMethods {

  /// <summary>
  /// Conversions into and out of colours and gradients.
  /// </summary>
  public class ColourConversions
  : ConversionRepository {

    // From booleans...

    /// <summary>Converts false to black, true to white.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Converts false to black, true to white.")]
    public static void Convert(bool from, out Colour.Colour to)
      => to = from ? global::Eto.Drawing.Colors.White : global::Eto.Drawing.Colors.Black;

    // From integers...

    /// <summary>Converts zero to black and everything else to white.</summary>
    [Merit(Merit.Weird)]
    [Explanation("Converts zero to black and everything else to white.")]
    public static void Convert(int from, out Colour.Colour to)
      => to = from == 0 ? Colour.Colour.FromRgb(0.0, 0.0, 0.0, 1F) : Colour.Colour.FromRgb(1.0, 1.0, 1.0, 1F);

    /// <summary>Converts zero to black and everything else to white.</summary>
    [Merit(Merit.Weird)]
    [Explanation("Converts zero to black and everything else to white.")]
    public static void Convert(System.Numerics.BigInteger from, out Colour.Colour to)
      => to = from == System.Numerics.BigInteger.Zero ?
              Colour.Colour.FromRgb(0.0, 0.0, 0.0, 1F) : Colour.Colour.FromRgb(1.0, 1.0, 1.0, 1F);


    // From floating point numbers...

    /// <summary>Maps the entire number line onto a black-to-white gradient.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Maps the entire number line onto a black-to-white gradient.")]
    public static void Convert(double from, out Colour.Colour to) {
      // NaN has no place on the number scale, so it gets a separate marker colour.
      if (double.IsNaN(from)) {
        to = OpenColor.Red8; return;
      }
      // The infinities are handled before the logistic step so that they map exactly to the ends
      // of the scale.
      if (double.IsNegativeInfinity(from)) {
        to = global::Eto.Drawing.Colors.Black; return;
      }
      if (double.IsPositiveInfinity(from)) {
        to = global::Eto.Drawing.Colors.White; return;
      }

      // The logistic maps any real number into (0, 1), for example 0 gives 0.5. The clip guards
      // the float cast and rounding at the ends.
      from = Extensions.FloatingPointExtensionMethods.Clip(Maths.Logistic(from), 0.0, 1.0);
      to = new global::Eto.Drawing.Color((float)from, (float)from, (float)from, 1.0F);
    }


    // From angles...

    /// <summary>Maps the angle to the hue channel of a color.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Maps the angle to the hue channel of a color.")]
    public static void Convert(Angle from, out Colour.Colour to) {
      // Wraps any angle into [0, 360); for example, -90 becomes 270 and 450 becomes 90.
      var hue = Maths.Wrap(from.Degrees, 0, 360);
      to = Colour.Colour.FromHsp(hue, 1.0, 0.5, 1.0F);
    }


    // From complex numbers...

    /// <summary>Maps complex argument to hue and modulus to saturation.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Maps complex argument to hue and modulus to saturation.")]
    public static void Convert(System.Numerics.Complex from, out Colour.Colour to) {
      // The phase is in (-pi, pi], and 57.29577951308232 turns it into degrees before it is
      // wrapped into [0, 360).
      var hue = Maths.Wrap(from.Phase * 57.29577951308232, 0, 360);
      // The magnitude is never negative, so saturation falls in [0.5, 1). Zero gives 0.5, and
      // large magnitudes come close to full saturation.
      var sat = Maths.Logistic(from.Magnitude);
      to = Colour.Colour.FromHsp(hue, sat, 0.5, 1.0F);
    }


    // From colours...

    /// <summary>Converts RGB color to general color representation.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts RGB color to general color representation.")]
    public static void Convert(global::Eto.Drawing.Color from, out Colour.Colour to)
      => to = Colour.Colour.FromEto(from);

    /// <summary>
    /// The explanation text is empty; ExplanationAttribute replaces only null, not empty.
    /// </summary>
    [Merit(Merit.Direct)]
    [Explanation("")]
    public static void Convert(Colour.Colour from, out global::Eto.Drawing.Color to)
      => to = from.ToEto();


    // From points and vectors...

    /// <summary>Maps (X,Y,Z) components from the range [-1,+1] onto (R,G,B) channels from 0 to 1.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Maps (X,Y,Z) components from the range [-1,+1] onto (R,G,B) channels from 0 to 1.")]
    public static void Convert(Rhino.Geometry.Vector3d from, out Colour.Colour to) {
      // Each component is mapped by x/2 + 0.5 and then clipped. For example, -1 gives 0, 0 gives
      // 0.5 and 1 gives 1, and any value of 1 or more gives 1.
      var r = Extensions.FloatingPointExtensionMethods.Clip(0.5 * from.X + 0.5, 0, 1);
      var g = Extensions.FloatingPointExtensionMethods.Clip(0.5 * from.Y + 0.5, 0, 1);
      var b = Extensions.FloatingPointExtensionMethods.Clip(0.5 * from.Z + 0.5, 0, 1);
      to = new global::Eto.Drawing.Color((float)r, (float)g, (float)b, 1.0F);
    }

    /// <summary>Maps the (X,Y,Z) components of the plane normal from the range [-1,+1] onto (R,G,B) channels from 0 to 1.</summary>
    [Merit(Merit.Strange)]
    [Explanation("Maps the (X,Y,Z) components of the plane normal from the range [-1,+1] onto (R,G,B) channels from 0 to 1.")]
    public static void Convert(Rhino.Geometry.Plane from, out Colour.Colour to)
      => Convert(from.Normal, out to);


    // From gradients...

    /// <summary>Extracts the average color of the gradient.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the average color of the gradient.")]
    public static void Convert(Colour.Gradient from, out Colour.Colour to) {
      // Averages the colour at 512 samples across the apparent domain. Each sample has weight
      // 1/512, so the sum is already the mean.
      float r = 0.0F, g = 0.0F, b = 0.0F;
      const int n = 512;
      const float ni = 1F / n;

      var (tMin, tMax) = from.ApparentDomain;
      foreach (var t in Extensions.FloatingPointExtensionMethods.ArrayTo(tMin, tMax, n))
        if (from.ColourAt(t) is var c) {
          r += ni * c.R; g += ni * c.G; b += ni * c.B;
        }

      // The result is clipped to [0, 1] per channel. The alpha channel is not averaged.
      to = new global::Eto.Drawing.Color(Extensions.FloatingPointExtensionMethods.Clip(r, 0.0F, 1.0F),
                                         Extensions.FloatingPointExtensionMethods.Clip(g, 0.0F, 1.0F),
                                         Extensions.FloatingPointExtensionMethods.Clip(b, 0.0F, 1.0F));
    }

    /// <summary>Creates a solid gradient from the color.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Creates a solid gradient from the color.")]
    public static void GradientFromColour(global::Eto.Drawing.Color from, out Colour.Gradient to)
      => to = Colour.Gradient.FromSolidColour(from);

    /// <summary>Creates a solid gradient from the color.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Creates a solid gradient from the color.")]
    public static void GradientFromColour(Colour.Colour from, out Colour.Gradient to)
      => to = Colour.Gradient.FromSolidColour(from);


    // From text...

    /// <summary>Parses gradient notation from the text.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Parses gradient notation from the text.")]
    public static void Convert(string from, out Colour.Gradient gradient) {
      // When parsing fails, the parser's error text is included in the message that is thrown.
      if (Colour.Gradient.TryParse(from) is var result && result.Success)
        gradient = result.Value;
      else
        throw CustomError(typeof(string), typeof(Colour.Gradient),
                          $"Invalid notation: {result.Error}");
    }
  }
}
