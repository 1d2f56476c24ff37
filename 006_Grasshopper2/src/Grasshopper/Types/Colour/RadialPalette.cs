/*
 * Gives colours for points in a disc, with hue from angle and a blend toward a central colour from
 * radius. The palette colours become a cyclic gradient that is sampled by angle. A cubic spline
 * then moves that colour toward Central by an amount that falls from 1 at the centre to 0 at
 * radius 1. ColourAt clamps a point into the disc and scales it to unit offsets.
 * ColourAtOrthogonal turns those offsets into an angle and radius for ColourAtRadial. Equality and
 * ordering come from a hash of Central and Palette only.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using MathNet.Numerics.Interpolation;

namespace Grasshopper.Types.Colour
{
  public sealed class RadialPalette : System.IComparable<RadialPalette>, System.IEquatable<RadialPalette>
  {
    private readonly int _hash;
    private RadialPalette(Color central, params Color[] palette)
      : this(central, palette, CreateGradient(palette)) { }
    private RadialPalette(Color central, Color[] palette, Gradient gradient)
    {
      this.Central = central;
      this.Palette = palette;
      this.Gradient = gradient;

      _hash = $"{(Color)Central} -> {string.Join(",", Palette)}".GetHashCode();
    }
    private static Gradient CreateGradient(Color[] palette)
    {
      // One more grip than colours, with offsets i/Length running from 0 to 1 inclusive; the
      // wrapped index keeps i == Length a valid palette index.
      var grips = new GradientGrip[palette.Length + 1];
      {
        for (var i = 0; i <= palette.Length; i++)
        {
          var index = Maths.Wrap(i, 0, palette.Length - 0);
          var offset = i / (double)palette.Length;
          grips[i] = new GradientGrip(offset, palette[index]);
        }
      }

      return new GripGradient(Progression.Cyclic, Space.Rgb, grips);
    }

    public static RadialPalette SpectralPalette => new RadialPalette(Colors.White, Colors.Crimson, Colors.Gold,
                                                                     Colors.YellowGreen, Colors.Teal, Colors.Blue, Colors.Purple);
    public static RadialPalette BrownPalette => new RadialPalette(Colors.White, Colors.Brown, Colors.RosyBrown, Colors.SandyBrown, Colors.Beige, Colors.Gray, Colors.Chocolate);

    public Color[] Palette { get; }
    public Color Central { get; }
    public Gradient Gradient { get; }

    /// <summary>
    /// Reuses Palette and Gradient as they are, and returns this when the colour is unchanged.
    /// </summary>
    public RadialPalette ModifyCentralColour(Color central)
    {
      if (central.Equals(Central))
        return this;

      return new RadialPalette(central, Palette, Gradient);
    }

    /// <summary>
    /// Spline through (0,1) and (1,0) with zero end slopes, so the blend eases in at the centre and
    /// out at the rim.
    /// </summary>
    private static readonly IInterpolation _radial = CubicSpline.InterpolateBoundariesSorted(new[] { 0.0, 1.0 }, new[] { 1.0, 0.0 },
                                                                                             SplineBoundaryCondition.FirstDerivative, 0.0,
                                                                                             SplineBoundaryCondition.FirstDerivative, 0.0);

    public Color ColourAtRadial(double angle, double radius)
    {
      var amount = _radial.Interpolate(radius);
      return Gradient.ColourAt(angle).MoveTo(Central, (float)amount, true);
    }

    public Color ColourAtOrthogonal(double dx, double dy)
    {
      // Turns the angle into a fraction of a full turn, so (0,1) gives 0.25 and (0,-1) gives
      // -0.25, which Wrap moves into the 0 to 1 range.
      var angle = 1.0 / (2.0 * System.Math.PI) * System.Math.Atan2(dy, dx);
      angle = Maths.Wrap(angle, 0.0, 1.0);
      angle = System.Math.Round(angle, 3);

      var radius = System.Math.Sqrt(dx * dx + dy * dy);
      return ColourAtRadial(angle, radius);
    }

    public Color ColourAt(PointF point, CircleF disc)
    {
      // Clamping keeps the radius at or below 1, inside the spline's defined span.
      point = disc.ClosestPointOnDisc(point);

      var dx = (point.X - disc.Centre.X) / disc.Radius;
      var dy = (point.Y - disc.Centre.Y) / disc.Radius;
      return ColourAtOrthogonal(dx, dy);
    }

    public int CompareTo(RadialPalette other)
    {
      if (other is null)
        return 1;

      // Palettes with different content but a colliding hash compare as equal; a null other sorts
      // first.
      return _hash.CompareTo(other._hash);
    }
    public bool Equals(RadialPalette other)
    {
      if (other is null)
        return false;

      return _hash.Equals(other._hash);
    }
  }
}
