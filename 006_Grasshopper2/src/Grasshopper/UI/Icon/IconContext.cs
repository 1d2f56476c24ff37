using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using System;


namespace Grasshopper.UI.Icon
{
  /// <summary>
  /// Describes the rendering of an icon on a canvas.
  /// </summary>
  public sealed class IconContext
  {
    float _dx;
    float _dy;

    /// <summary>
    /// Scale starts at 1 with no offset, so Transform passes values through unchanged until
    /// SetupTransform is called.
    /// </summary>
    float _ds = 1.0f;

    public IconContext(Context context, RectangleF frame, Color background)
    {
      this.Frame = frame;
      this.Context = context ?? throw new ArgumentNullException(nameof(context));

      // The alpha is forced to fully opaque, so a translucent canvas colour never yields a
      // translucent background when special colours are resolved.
      this.Background = new Color(background.R, background.G, background.B, 1.0f);
      this.Filter = context.IconFilter;
      this.Palette = context.IconPalette;
    }

    public IconContext(Context context, RectangleF frame, Color background, IconPalette palette, Func<Color, Color> filter)
    {
      this.Frame = frame;
      this.Context = context ?? throw new ArgumentNullException(nameof(context));

      this.Background = new Color(background.R, background.G, background.B, 1.0f);
      this.Filter = filter;
      this.Palette = palette;
    }

    public Context Context { get; }

    public IconPalette Palette { get; }

    #region Filters 

    public Func<Color, Color> Filter { get; }

    #endregion

    public float Zoom => this.Context.Zoom;

    /// <summary>
    /// Gets the background colour of the host canvas.
    /// This value is not filtered.
    /// </summary>
    public Color Background { get; }

    /// <summary>
    /// Gets the frame on the canvas into which the icon is drawn.
    /// </summary>
    public RectangleF Frame { get; }

    /// <summary>
    /// Gets the minimum screen-space dimensions of the icon being rendered.
    /// </summary>
    public float FrameVisualSize => (float)System.Math.Min(this.Frame.Width * this.Zoom, this.Frame.Height * this.Zoom);

    #region Modification Methods

    /// <summary>
    /// Clones the current context and applies some new parameters.
    /// </summary>
    public IconContext Modify(RectangleF? newFrame = default, Color? newBackground = default)
    {
      var frame = this.Frame;
      if (newFrame.HasValue)
        frame = newFrame.Value;

      var bckg = this.Background;
      if (newBackground.HasValue)
        bckg = newBackground.Value;

      return new IconContext(this.Context, frame, bckg, this.Palette, this.Filter);
    }

    /// <summary>
    /// Clones the current context and sets a new palette.
    /// </summary>
    public IconContext WithPalette(IconPalette palette) => new IconContext(this.Context, this.Frame, this.Background, palette, this.Filter);

    /// <summary>
    /// Clones the current context and sets a new filter.
    /// </summary>
    public IconContext WithFilter(Func<Color, Color> filter) => new IconContext(this.Context, this.Frame, this.Background, this.Palette, filter);

    /// <summary>
    /// Clones the current context and sets a greyscale filter.
    /// </summary>
    public IconContext WithDisabledFilter() => this.WithFilter(c =>
    {
      // Luminance is mapped into the 0.2 to 0.8 band, so disabled icons lose their pure blacks and
      // whites and look flattened; alpha is kept.
      var g = c.GetLuminance(LuminanceMetric.YCbCrPhotometric).Map(0.2f, 0.8f);
      return new Color(g, g, g, c.A);
    });

    /// <summary>
    /// Clones the current context and sets a greyscale filter.
    /// </summary>
    public IconContext WithGreyscaleFilter() => this.WithFilter(c =>
    {
      var g = c.GetLuminance(LuminanceMetric.YCbCrPhotometric);
      return new Color(g, g, g, c.A);
    });

    /// <summary>
    /// Clones the current context and sets a filter that fades any icon into the provided background.
    /// </summary>
    public IconContext WithFadingFilter(Color background, float factor) => this.WithFilter(c => c.MoveTo(background, factor, additive: false));

    #endregion

    #region Transformations

    /// <summary>
    /// Initializes a spatial transformation matrix for the drawing context.
    /// This function should only be called by the <see cref="AbstractIcon"/>
    /// implementation.
    /// </summary>
    public void SetupTransform(SizeF iconSize)
    {
      // The icon is fitted inside the frame, and the scale comes from widths alone, which assumes
      // ToInnerRectangle keeps the aspect ratio. A 24x24 icon in a 48x48 frame gets scale 2.
      var best = this.Frame.ToInnerRectangle(iconSize);
      _dx = best.X;
      _dy = best.Y;
      _ds = best.Width / iconSize.Width;
    }
    public float Scaling => _ds;


    public float Transform(float value) => value * _ds;
    public PointF Transform(PointF value)
    {
      // Scaling comes first, then offsetting, so the offset is in canvas units and is never scaled
      // itself.
      value *= _ds;
      value.Offset(dx: _dx, dy: _dy);
      return value;
    }
    public PointF[] Transform(PointF[] values)
    {
      var result = new PointF[values.Length];
      for (int i = 0; i < values.Length; i++)
      {
        var value = values[i];
        value *= _ds;
        value.Offset(dx: _dx, dy: _dy);
        result[i] = value;
      }
      return result;
    }
    public SizeF Transform(SizeF value) => value * _ds;
    public RectangleF Transform(RectangleF value)
    {
      value *= _ds;
      value.Offset(dx: _dx, dy: _dy);
      return value;
    }
    public LineF Transform(LineF value)
    {
      var b = Transform(value.Start);
      var a = Transform(value.End);

      return new LineF(b, a);
    }
    public CircleF Transform(CircleF value)
    {
      var c = Transform(value.Centre);
      var r = Transform(value.Radius);

      return new CircleF(c, r);
    }
    public ArcF Transform(ArcF value)
    {
      var c = Transform(value.Centre);
      var r = Transform(value.Radius);

      // Start and sweep angles are left as they are, since uniform scaling and translation do not
      // change angles.
      return new ArcF(c, r, value.Start, value.Sweep);
    }
    public BezierF Transform(BezierF value)
    {
      var a = Transform(value.P0);
      var b = Transform(value.P1);
      var c = Transform(value.P2);
      var d = Transform(value.P3);

      return new BezierF(a, b, c, d);
    }
    public EllipseF Transform(EllipseF value)
    {
      var centre = Transform(value.Centre);
      var xp = Transform(value.QuadXPositive);
      var yp = Transform(value.QuadYPositive);

      // Both radii are measured after transformation from the centre to the quadrant points, and
      // the rotation comes from the angle to the positive-X quadrant, converted to degrees.
      float xr = (float)centre.Distance(xp);
      float yr = (float)centre.Distance(yp);

      float ans = (float)System.Math.Atan2(xp.Y - centre.Y, xp.X - centre.X);
      ans *= 180.0f / (float)System.Math.PI;

      return new EllipseF(centre, xr, yr, ans);
    }

    #endregion

    #region Colour Management

    public Color ResolveSpecialColour(SpecialColour specialColour)
    {
      // Special colours are resolved against the unfiltered background, and the filter is applied
      // only afterwards.
      var col = specialColour.Resolve(this.Background);

      if (this.Filter != null)
        col = this.Filter(col);

      return col;
    }

    public Color ResolveSpecialColour(Color colour)
    {
      // A colour that encodes a special code is resolved through the palette path; any other
      // colour is only filtered.
      var spc = colour.TryParseSpecialColour();
      if (spc != SpecialColour.None)
        return this.ResolveSpecialColour(spc);

      return this.Filter == null ? colour : this.Filter(colour);
    }

    /// <summary>
    /// The enum value becomes the raw ARGB integer, and TryParseSpecialColour reads it back.
    /// </summary>
    public static Color MakeSpecialColour(SpecialColour code) => Color.FromArgb((int)code);

    public static void AddSpecialColoursToMenu(MenuItemCollection menu, EventHandler<EventArgs> handler, SpecialColour current = SpecialColour.None)
    {
      foreach (var code in new SpecialColour[]
      {
        SpecialColour.Background,
        SpecialColour.BackgroundWeak,
        SpecialColour.Foreground,
        SpecialColour.ForegroundWeak,
        SpecialColour.ForegroundFirm,
        SpecialColour.ForegroundStark,
        SpecialColour.Unselected,
        SpecialColour.Selected,
        SpecialColour.Warning,
        SpecialColour.Error,
        SpecialColour.Shine,
        SpecialColour.Shade,
        SpecialColour.Bland,
      })
        menu.Add(Cmd.CreateCheck(code.UiName(), code.UiInfo(), code == current, handler, code));
    }

    #endregion
  }
}
