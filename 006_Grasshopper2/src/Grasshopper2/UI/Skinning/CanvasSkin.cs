/*
 * Describes and paints the canvas backdrop as an immutable bundle of a grid skin, foreground,
 * background and edge colours and a noise amount, which can be copied with one part replaced,
 * blended toward another skin, and stored or rebuilt through IStorable. DrawCanvas paints in a
 * fixed order: regions first, then grid lines, then the edge, so each layer lies over the one
 * before. Region painting treats the quadrant right of x = 0 and below y = 0 as foreground and
 * everything else as background, with shadows along the border between them.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using GrasshopperIO;
using System;

namespace Grasshopper2.UI.Skinning
{
  public sealed class CanvasSkin : IStorable
  {
    /// <summary>
    /// DefaultLit and DefaultDim share the black edge and 0.03 noise and differ only in grid skin
    /// and fill colours.
    /// </summary>
    public static readonly CanvasSkin DefaultLit = new CanvasSkin(
      gridSkin: GridSkin.DefaultRegularLit,
      foreground: Color.FromRgb(0XEFEFEF),
      background: Color.FromRgb(0XDFDFDF),
      edge: Colors.Black,
      backgroundNoise: 0.03f);

    public static readonly CanvasSkin DefaultDim = new CanvasSkin(
      gridSkin: GridSkin.DefaultRegularDim,
      foreground: Color.FromRgb(0X585858),
      background: Color.FromRgb(0X4B4B4B),
      edge: Colors.Black,
      backgroundNoise: 0.03f);

    /// <summary>
    /// A null grid skin throws. Foreground and Background are rebuilt with alpha 1, so they are
    /// always opaque, while Edge keeps its alpha, which DrawCanvasEdge checks. Noise is clipped
    /// into 0..1, so 1.5 becomes 1.
    /// </summary>
    public CanvasSkin(GridSkin gridSkin, Color foreground, Color background, Color edge, float backgroundNoise)
    {
      GridSkin = gridSkin ?? throw new ArgumentNullException(nameof(gridSkin));
      Foreground = new Color(foreground, 1f);
      Background = new Color(background, 1f);
      Edge = edge;
      BackgroundNoise = backgroundNoise.Clip(0, 1);
    }

    public GridSkin GridSkin { get; }
    public Color Foreground { get; }
    public Color Background { get; }
    public float BackgroundNoise { get; }
    public Color Edge { get; }

    /// <summary>
    /// Each With method goes back through the constructor, so the opacity and clipping rules apply
    /// again and shared instances such as DefaultLit are left untouched.
    /// </summary>
    public CanvasSkin WithEdge(Color edge) => new CanvasSkin(GridSkin, Foreground, Background, edge, BackgroundNoise);
    public CanvasSkin WithGrid(GridSkin grid) => new CanvasSkin(grid, Foreground, Background, Edge, BackgroundNoise);
    public CanvasSkin WithForeground(Color foreground) => new CanvasSkin(GridSkin, foreground, Background, Edge, BackgroundNoise);
    public CanvasSkin WithBackground(Color background, float noise) => new CanvasSkin(GridSkin, Foreground, background, Edge, noise);

    public CanvasSkin Interpolate(CanvasSkin other, float factor)
    {
      // A factor of exactly 0 or 1 returns the existing instance itself rather than a copy.
      if (factor.Equals(0)) return this;
      if (factor.Equals(1)) return other;
      var rFactor = 1 - factor;

      var gridLines = GridSkin.Interpolate(other.GridSkin, factor);
      var fore = Foreground.MoveTo(other.Foreground, factor, true);
      var back = Background.MoveTo(other.Background, factor, true);
      var edge = Edge.MoveTo(other.Edge, factor, true);
      // Noise is a straight linear blend, then clipped by the constructor; for example factor 0.25
      // between 0.03 and 0.07 gives 0.75 × 0.03 + 0.25 × 0.07 = 0.04.
      var noise = rFactor * BackgroundNoise + factor * other.BackgroundNoise;

      return new CanvasSkin(gridLines, fore, back, edge, noise);
    }

    public void DrawCanvas(Graphics graphics, Projection projection, RectangleF bounds, float minorFade, float majorFade)
    {
      DrawCanvasRegions(graphics, bounds);
      DrawCanvasGrid(graphics, bounds, minorFade, majorFade);
      DrawCanvasEdge(graphics, projection, bounds);
    }

    /// <summary>
    /// When the view lies wholly in the positive quadrant only the foreground is filled. Otherwise
    /// the background and noise cover the whole view first and the foreground is laid over its
    /// positive part.
    /// </summary>
    private void DrawCanvasRegions(Graphics graphics, RectangleF bounds)
    {
      // Common simple case, which avoids shadows and stuff.
      if (bounds.Left >= 0 && bounds.Top >= 0)
      {
        graphics.FillRectangle(Foreground, bounds);
        return;
      }

      // First use the background to fill all the visible area.
      graphics.FillRectangle(Background, bounds);
      if (BackgroundNoise > 0.001f)
        graphics.AddNoise(NoiseFlavour.Monochrome, BackgroundNoise, bounds);

      // Add front (Only applies to top and left)
      const int tolerance = 96;
      // A view lying 96 or more units past the negative side of either axis gets no foreground or
      // shadows; for example Right = -100 returns here.
      if (bounds.Right <= -tolerance || bounds.Bottom <= -tolerance) return;

      var l = Math.Max(0, bounds.Left);
      var t = Math.Max(0, bounds.Top);
      // With a negative Left, Right is less than Width, so r becomes Width and the foreground
      // rectangle reaches past the view's right side; Left -50 and Width 200 give Right 150 and r
      // 200.
      var r = Math.Max(bounds.Width, bounds.Right);
      var b = Math.Max(bounds.Height, bounds.Bottom);
      var foreBounds = RectangleF.FromSides(l, t, r, b);
      graphics.FillRectangle(Foreground, foreBounds);

      // Next apply negative insets
      var smooth = graphics.AntiAlias;
      // Anti-aliasing is switched off for the shadows and restored at the end, so the caller's
      // setting is left as it was.
      graphics.AntiAlias = false;
      var topBorder = bounds.Top < 0 && bounds.Bottom > -(tolerance);
      var leftBorder = bounds.Left < 0 && bounds.Right > -(tolerance);
      if (topBorder)
      {
        // The top shadow strip runs from y = -100 to 0 and is shaded on its bottom edge, directly
        // above the foreground.
        var insetSide = RectangleF.FromSides(foreBounds.Left, -100, bounds.Right, 0);
        graphics.DrawInsideShadow(insetSide, ShadowEdge.Bottom, ShadowSize.Long);
      }
      if (leftBorder)
      {
        var insetSide = RectangleF.FromSides(-100, foreBounds.Top, 0, bounds.Bottom);
        graphics.DrawInsideShadow(insetSide, ShadowEdge.Right, ShadowSize.Long);
      }
      // The corner shadow at the origin is added only when both borders are visible.
      if (topBorder && leftBorder)
        graphics.DrawCornerShadow(PointF.Empty, ShadowCorner.TopLeft, ShadowSize.Long);
      graphics.AntiAlias = smooth;
    }

    /// <summary>
    /// The fade factors scale the grid colours' alpha; when both are zero or less nothing is drawn.
    /// </summary>
    private void DrawCanvasGrid(Graphics graphics, RectangleF bounds, float minorFade, float majorFade)
    {
      if (minorFade <= 0 && majorFade <= 0)
        return;

      using (var thinPen = new Pen(new Color(GridSkin.ThinColour, GridSkin.ThinColour.A * minorFade), 1))
      using (var thickPen = new Pen(new Color(GridSkin.ThickColour, GridSkin.ThickColour.A * majorFade), 1))
      {
        // Drawing starts one cell before the first visible one; Left -35 with cell width 20 gives
        // floor(-1.75) - 1 = -3, so the first line sits at x = -60. Each loop stops at 1000 lines.
        var startX = (int)Math.Floor(bounds.Left / GridSkin.Cell.Width) - 1;
        var startY = (int)Math.Floor(bounds.Top / GridSkin.Cell.Height) - 1;
        var l = bounds.Left;
        var r = bounds.Right;
        var t = bounds.Top;
        var b = bounds.Bottom;

        for (int i = startX; i < startX + 1000; i++)
        {
          var x = GridSkin.Cell.Width * i;
          if (x > r) break;

          // A negative frequency draws every line thin, zero draws every line thick, and a
          // positive n makes every nth index thick. With n = 5, indices -10, 0 and 5 are thick,
          // while -3 is thin because its remainder is -3.
          if (GridSkin.HorizontalFrequency < 0)
          {
            graphics.DrawLine(thinPen, x, t, x, b);
            continue;
          }
          if (GridSkin.HorizontalFrequency is 0)
          {
            graphics.DrawLine(thickPen, x, t, x, b);
            continue;
          }

          if (i % GridSkin.HorizontalFrequency is 0)
            graphics.DrawLine(thickPen, x, t, x, b);
          else
            graphics.DrawLine(thinPen, x, t, x, b);
        }

        for (int i = startY; i < startY + 1000; i++)
        {
          var y = GridSkin.Cell.Height * i;
          if (y > b) return;

          if (GridSkin.VerticalFrequency < 0)
          {
            graphics.DrawLine(thinPen, l, y, r, y);
            continue;
          }
          if (GridSkin.VerticalFrequency is 0)
          {
            graphics.DrawLine(thickPen, l, y, r, y);
            continue;
          }

          if (i % GridSkin.VerticalFrequency is 0)
            graphics.DrawLine(thickPen, l, y, r, y);
          else
            graphics.DrawLine(thinPen, l, y, r, y);
        }
      }
    }

    private void DrawCanvasEdge(Graphics graphics, Projection projection, RectangleF bounds)
    {
      // An edge alpha of zero or less skips the edge entirely.
      if (Edge.A <= 0)
        return;

      // The pen width follows projection.ZoomInverse. The lines follow only the non-negative
      // halves of the x and y axes, and each is drawn only when its axis crosses the view.
      using (var pen = new Pen(Edge, projection.ZoomInverse))
      {
        pen.LineCap = PenLineCap.Square;
        if (bounds.Top < 0 && bounds.Bottom > 0)
        {
          var l = Math.Max(0, bounds.Left);
          var r = bounds.Right;
          graphics.DrawLine(pen, l, 0, r, 0);
        }
        if (bounds.Left < 0 && bounds.Right > 0)
        {
          var t = Math.Max(0, bounds.Top);
          var b = bounds.Bottom;
          graphics.DrawLine(pen, 0, t, 0, b);
        }
      }
    }

    /// <summary>
    /// Values are written under the short keys below. The reading constructor reads the same keys
    /// and goes through the public constructor, so loaded values get the same opacity and clipping
    /// treatment.
    /// </summary>
    void IStorable.Store(IWriter writer)
    {
      writer.EtoColor(IoForegroundKey, Foreground);
      writer.EtoColor(IoBackgroundKey, Background);
      writer.EtoColor(IoEdgeKey, Edge);
      writer.Number32(IoNoiseKey, BackgroundNoise);
      writer.Storable(IoGridKey, GridSkin);
    }

    const string IoGridKey = "grid";
    const string IoEdgeKey = "edge";
    const string IoNoiseKey = "noise";
    const string IoForegroundKey = "fore";
    const string IoBackgroundKey = "back";
    private CanvasSkin(IReader reader) : this(
      gridSkin: reader.Storable<GridSkin>(IoGridKey),
       foreground: reader.EtoColor(IoForegroundKey),
       background: reader.EtoColor(IoBackgroundKey),
       edge: reader.EtoColor(IoEdgeKey),
       backgroundNoise: reader.Number32(IoNoiseKey))
    { }
  }
}
