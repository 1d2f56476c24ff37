/*
 * Bundles what an icon needs to draw: the drawing context, the frame to fill, an opaque
 * background, a palette and an optional colour filter. Modify and the With methods return new
 * contexts that share the same drawing context. SetupTransform is the only mutating call; it sets
 * the scale and offset that the Transform overloads use to map icon-space geometry into the frame.
 * ResolveSpecialColour turns encoded special colours into palette colours and then applies the
 * filter.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.UI.Icon
{
  public sealed class IconContext
  {
    /// <summary>
    /// Palette and filter are taken from the drawing context itself.
    /// </summary>
    public IconContext(Eto.Drawing.Context context, RectangleF frame, Color background)
    : this(context, frame, background, context.IconPalette, context.IconFilter) { }

    public IconContext(Eto.Drawing.Context context, RectangleF frame, Color background, IconPalette palette, Func<Color, Color>? filter)
    {
      Frame = frame;
      // Alpha is forced to 1, so the stored background is always opaque, whatever alpha was
      // passed.
      Background = new Color(background.R, background.G, background.B, 1.0f);
      Context = context ?? throw new ArgumentNullException(nameof(context));
      Filter = filter;
      Palette = palette;
    }

    #region appearance management
    public Eto.Drawing.Context Context { get; }
    public IconPalette Palette { get; }
    public Func<Color, Color>? Filter { get; }
    public float Zoom => Context.Zoom;
    public Color Background { get; }
    public RectangleF Frame { get; }

    /// <summary>
    /// Uses the smaller side in screen units: a 24 by 32 frame at zoom 2 gives 48.
    /// </summary>
    public float FrameVisualSize => Math.Min(Frame.Width * Zoom, Frame.Height * Zoom);

    public IconContext Modify(RectangleF? newFrame = null, Color? newBackground = null)
    {
      RectangleF frame = Frame;
      if (newFrame is not null)
        frame = newFrame.Value;
      Color bg = Background;
      if (newBackground is not null)
        bg = newBackground.Value;

      // The new context does not carry over the transform set by SetupTransform, so SetupTransform
      // must be called on it again.
      return new IconContext(Context, frame, bg, Palette, Filter);
    }

    public IconContext WithPalette(IconPalette palette)
    {
      return new IconContext(Context, Frame, Background, palette, Filter);
    }

    public IconContext WithFilter(Func<Color, Color>? filter)
    {
      return new IconContext(Context, Frame, Background, Palette, filter);
    }

    public IconContext WithDisabledFilter()
    {
      return WithFilter((Color c) =>
      {
        ColorHSL hsl = new ColorHSL(c);
        hsl.S = 0.0f;
        // Lightness is squeezed towards mid-grey: L = 0 becomes 0.1, L = 1 becomes 0.9 and 0.5
        // stays, so disabled icons lose contrast as well as colour.
        hsl.L = 0.5f - 0.4f * (0.5f - hsl.L);
        return hsl.ToColor();
      });
    }

    public IconContext WithGreyscaleFilter()
    {
      return WithFilter((Color c) =>
      {
        float luminance = c.GetLuminance(LuminanceMetric.YCbCrPhotometric);
        return new Color(luminance, luminance, luminance, c.A);
      });
    }

    /// <summary>
    /// Fades an icon towards a certain background using a 'melting' factor.
    /// </summary>
    /// <param name="background">The colour to melt towards.</param>
    /// <param name="factor">The melting factor.</param>
    /// <returns>An icon context with a fading filter preset.</returns>
    public IconContext WithFadingFilter(Color background, float factor)
    {
      return WithFilter((Color c) =>
      {
        return c.MoveTo(background, factor);
      });
    }

    public void SetupTransform(SizeF iconSize)
    {
      var box = Frame.ToInnerRectangle(iconSize);
      _dx = box.X;
      _dy = box.Y;
      // The scale comes from widths only. With a 24 by 24 icon size and a fitted box of width 48
      // at (10,5), _ds is 2, and the icon point (12,12) maps to (34,29).
      _ds = box.Width / iconSize.Width;
    }

    /// <summary>
    /// Identity mapping until SetupTransform is called.
    /// </summary>
    private float _dx = 0;
    private float _dy = 0;
    private float _ds = 1.0f;

    public float Scaling => _ds;

    /// <summary>
    /// Lengths are scaled but never offset, as radii and widths need.
    /// </summary>
    public float Transform(float value)
    {
      return value * _ds;
    }

    public PointF Transform(PointF value)
    {
      value *= _ds;
      value.Offset(_dx, _dy);
      return value;
    }

    public PointF[] Transform(PointF[] values)
    {
      PointF[] result = new PointF[values.Length];
      for (int i = 0; i < values.Length; i++)
      {
        PointF value = values[i] * _ds;
        value.Offset(_dx, _dy);
        result[i] = value;
      }

      return result;
    }

    public SizeF Transform(SizeF value)
    {
      return value * _ds;
    }

    public RectangleF Transform(RectangleF value)
    {
      value *= _ds;
      value.Offset(_dx, _dy);
      return value;
    }

    public LineF Transform(LineF value)
    {
      PointF start = Transform(value.Start);
      PointF end = Transform(value.End);
      return new LineF(start, end);
    }

    public CircleF Transform(CircleF value)
    {
      PointF center = Transform(value.Centre);
      float radius = Transform(value.Radius);
      return new CircleF(center, radius);
    }

    public ArcF Transform(ArcF value)
    {
      PointF center = Transform(value.Centre);
      float radius = Transform(value.Radius);
      // Start and sweep angles are kept, since a uniform scale plus an offset does not turn the
      // arc.
      return new ArcF(center, radius, value.Start, value.Sweep);
    }

    public BezierF Transform(BezierF value)
    {
      PointF p0 = Transform(value.P0);
      PointF p1 = Transform(value.P1);
      PointF p2 = Transform(value.P2);
      PointF p3 = Transform(value.P3);
      return new BezierF(p0, p1, p2, p3);
    }

    public EllipseF Transform(EllipseF value)
    {
      // The ellipse is rebuilt from its mapped centre and quadrant points. The radii are the new
      // distances to those points, and the rotation is the angle of the x quadrant point,
      // converted from radians to degrees.
      var centre = Transform(value.Centre);
      var posx = Transform(value.QuadXPositive);
      var posy = Transform(value.QuadYPositive);
      var dx = centre.Distance(posx);
      var dy = centre.Distance(posy);
      var ang = (float)Math.Atan2(posx.Y - centre.Y, posx.X - centre.X);
      ang *= (180.0f / (float)Math.PI);
      return new EllipseF(centre, dx, dy, ang);
    }

    #endregion

    #region Special Colours

    public Color ResolveSpecialColour(SpecialColour specialColour)
    {
      Color colour = specialColour.Resolve(Background, Palette);
      if (Filter is not null)
        colour = Filter(colour);

      return colour;
    }

    public Color ResolveSpecialColour(Color colour)
    {
      // A colour carrying an encoded code, as made by MakeSpecialColour, resolves against
      // background and palette; any other colour only passes through the filter.
      SpecialColour specialColour = colour.TryParseSpecialColour();
      if (specialColour != SpecialColour.None)
        return ResolveSpecialColour(specialColour);

      if (Filter is not null)
        colour = Filter(colour);

      return colour;
    }

    public static Color MakeSpecialColour(SpecialColour code)
    {
      return Color.FromArgb((int)code);
    }

    public static void AddSpecialColoursToMenu(MenuItemCollection menu, EventHandler<EventArgs> handler, SpecialColour current = SpecialColour.None)
    {
      // None is not in this list, so with the default current value no entry is checked.
      var colours = new[]{
        SpecialColour.Background, SpecialColour.BackgroundWeak,
        SpecialColour.Foreground, SpecialColour.ForegroundWeak, SpecialColour.ForegroundFirm, SpecialColour.ForegroundStark,
        SpecialColour.Unselected, SpecialColour.Selected,
        SpecialColour.Warning, SpecialColour.Error,
        SpecialColour.Shine, SpecialColour.Shade, SpecialColour.Bland
      };

      foreach (var code in colours)
      {
        menu.Add(Cmd.CreateCheck(code.UiName(), code.UiInfo(), code == current, handler, code), 0);
      }
    }

    #endregion
  }
}
