/*
 * Maps colours to and from a unit cube for the L*a*b* model, with X = a*, Y = L*, Z = b* and W =
 * alpha, all clipped to 0 to 1. L* is scaled by 0.01, and a* and b* map from -100 to 100. The
 * picker texture is one slice, taken from a cache keyed by the current lightness, and changing the
 * filter empties that cache. Format, GetChannels and SetChannels convert between the cube and the
 * L*a*b* numbers.
 */
using System;

using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;

using Rhino.Geometry;

namespace Grasshopper2.UI.ColourPicker.Models
{
  public sealed class LabCube : AbstractColourCube
  {
    private static readonly Nomen _nomen =
      "Colour.Models.CIE L*a*b*//Chromatic Luminance, A-B opposition model." + Environment.NewLine +
      Environment.NewLine +
      "A human-centric colour model created by the International Commission on Illumination. " +
      "The L*a*b* space separates the brightness and hue of colours into orthogonal parameters. " +
      "However, unlike in the HSV, HSL, and H*SP spaces, the two non-luminance axes do not encode " +
      "saturation and hue, but rather the amount of mixing between colour opposites. The A axis blends " +
      "from green to red, while the B axis blends from blue to yellow." + Environment.NewLine +
      Environment.NewLine +
      "The L*a*b* space is generally considered to be the ideal space for digital graphics work.";

    private static readonly IIcon _icon = StandardIcons.ColourModelLab();

    private readonly LabCubeCache _cache = new LabCubeCache(64, 256, 2);

    public LabCube(Colour colour) : base(_nomen, ColourToPointStatic(colour), colour)
    { }

    /// <summary>
    /// For Coordinate (0.75, 0.5, 0.25) this gives "L*a*b*: 50, 50, -50".
    /// </summary>
    public override string Format => $"L*a*b*: {Coordinate.Y * 100:0}, {Coordinate.X * 200 - 100:0}, {Coordinate.Z * 200 - 100:0}";

    public override IIcon Icon => _icon;

    protected override IMultiResolutionTexture GetTexture() => _cache[(decimal)Coordinate.Y, TextureCacheAccess.QuickNowPrettyLater];

    public override NamedPalette Filter
    {
      get => _cache.Filter;
      set
      {
        // Only a different palette object empties the cache; assigning the same instance keeps the
        // cached textures.
        if (!ReferenceEquals(_cache.Filter, value))
        {
          _cache.Filter = value;
          _cache.Clear();
        }
      }
    }

    /// <summary>
    /// Static, because the base constructor call needs the point before the instance exists.
    /// Example: L 50, a -20, b 60 becomes (0.4, 0.5, 0.8); a* and b* beyond ±100 clip to the cube's
    /// faces.
    /// </summary>
    private static Point4d ColourToPointStatic(Colour colour)
    {
      colour = colour.WithSpace(Space.Lab);
      double l = colour[0];
      double A = colour[1];
      double B = colour[2];

      l *= 0.01;
      double a = ((A + 100) / 200.0);
      double b = ((B + 100) / 200.0);
      l = l.Clip(0, 1);
      a = a.Clip(0, 1);
      b = b.Clip(0, 1);
      return new Point4d(a, l, b, colour.Alpha.Clip(0,1));
    }
    protected override Point4d ToPoint(Colour colour) => ColourToPointStatic(colour);

    protected override Colour ToColour(Point4d point)
    {
      double L = point.Y.Clip(0, 1) * 100;
      double A = point.X.Clip(0, 1) * 200 - 100;
      double B = point.Z.Clip(0, 1) * 200 - 100;

      return Colour.FromLab(L, A, B, (float)point.W.Clip(0, 1));
    }

    public override void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
    {
      channel1 = new UiNumber(0, (decimal)Coordinate.Y * 100, 0, 100);
      channel2 = new UiNumber(0, (decimal)Coordinate.X * 200 - 100, -100, 100);
      channel3 = new UiNumber(0, (decimal)Coordinate.Z * 200 - 100, -100, 100);
    }

    public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
    {
      // These reverse the scaling in Format. Alpha is kept from the current coordinate, and the
      // state is only reassigned when the point actually changes.
      double l = (double)channel1.Value / 100;
      double a = ((double)channel2.Value + 100) / 200.0;
      double b = ((double)channel3.Value + 100) / 200.0;
      Maths.Clip(0.0, 1.0, ref l, ref a, ref b);

      var point = new Point4d(a, l, b, Coordinate.W.Clip(0, 1));
      if (point != Coordinate)
        AssignCubeState(point, ToColour(point));
    }
  }
}
