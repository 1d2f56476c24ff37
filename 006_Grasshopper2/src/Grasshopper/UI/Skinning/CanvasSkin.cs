/*
 * Holds an immutable set of colours, a grid skin, a shadow size and a background noise amount for
 * a canvas, and paints a canvas area with them. Every instance passes through the public
 * constructor, which makes foreground and background opaque, turns negative shadow sizes into zero
 * and passes the noise through Clip(0, 1); the With methods, Interpolate and the reader
 * constructor all build new instances that way. DrawCanvas paints in a fixed order: filled regions
 * first, then grid lines, then the zero-level axis lines, so each layer sits over the one before.
 * Store and the reader constructor use the same key constants, so stored skins read back field for
 * field.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Flex;
using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  public sealed class CanvasSkin : IStorable
  {
    /// <summary>
    /// Store writes each value under one of these keys and the reader constructor reads it back
    /// under the same key, so changing one string leaves values saved under the old key unread.
    /// </summary>
    private const string IoGridKey = "grid";
    private const string IoEdgeKey = "edge";
    private const string IoNoiseKey = "noise";
    private const string IoShadowKey = "shadow";
    private const string IoForegroundKey = "fore";
    private const string IoBackgroundKey = "back";
    private const string IoShadowSizeKey = "shadowsize";

    /// <summary>
    /// All four presets share a shadow size of 24 and a noise of 0.03; they differ only in grid
    /// skin, colours and shadow alpha.
    /// </summary>
    public static readonly CanvasSkin DefaultDocumentLit = new CanvasSkin(
      GridSkin.DefaultDocumentLit,
      OpenColor.Flat2, OpenColor.Flat4,
      OpenColor.Flat9, Colors.Black.WithA(0.2f), 24, 0.03f);
    public static readonly CanvasSkin DefaultDocumentDim = new CanvasSkin(
      GridSkin.DefaultDocumentDim,
      OpenColor.Flat8, OpenColor.Flat8,
      OpenColor.Flat4, Colors.Black.WithA(0.3f), 24, 0.03f);
    public static readonly CanvasSkin DefaultClusterLit = new CanvasSkin(
      GridSkin.DefaultClusterLit,
      OpenColor.Blue3, OpenColor.Blue5,
      OpenColor.Blue9, Colors.Black.WithA(0.2f), 24, 0.03f);
    public static readonly CanvasSkin DefaultClusterDim = new CanvasSkin(
      GridSkin.DefaultClusterDim,
      OpenColor.Blue7, OpenColor.Blue8,
      OpenColor.Blue9, Colors.Black.WithA(0.5f), 24, 0.03f);

    public CanvasSkin(GridSkin gridSkin, Color foreground, Color background, Color edge, Color shadow,
      int shadowSize, float backgroundNoise)
    {
      GridSkin = gridSkin ?? throw new ArgumentNullException(nameof(gridSkin));
      // Only foreground and background lose their alpha; edge and shadow keep theirs, and a fully
      // transparent edge turns off edge drawing entirely.
      Foreground = new Color(foreground) {A = 1};
      Background = new Color(background) {A = 1};
      Edge = edge;
      Shadow = shadow;
      ShadowSize = Math.Max(0, shadowSize);
      BackgroundNoise = backgroundNoise.Clip(0, 1);
    }

    public GridSkin GridSkin { get; }
    public Color Foreground { get; }
    public Color Background { get; }
    public float BackgroundNoise { get; }
    public Color Edge { get; }
    public Color Shadow { get; }
    public int ShadowSize { get; }

    /// <summary>
    /// Each With method copies every value except the ones it replaces and goes back through the
    /// constructor, so replacements are normalised the same way.
    /// </summary>
    public CanvasSkin WithEdge(Color edge)
    {
      return new CanvasSkin(GridSkin, Foreground, Background, edge, Shadow, ShadowSize, BackgroundNoise);
    }

    public CanvasSkin WithGrid(GridSkin grid)
    {
      return new CanvasSkin(grid, Foreground, Background, Edge, Shadow, ShadowSize, BackgroundNoise);
    }

    public CanvasSkin WithForeground(Color foreground)
    {
      return new CanvasSkin(GridSkin, foreground, Background, Edge, Shadow, ShadowSize, BackgroundNoise);
    }

    /// <summary>
    /// Replaces the noise amount together with the background colour.
    /// </summary>
    public CanvasSkin WithBackground(Color background, float noise)
    {
      return new CanvasSkin(GridSkin, Foreground, background, Edge, Shadow, ShadowSize, noise);
    }

    public CanvasSkin WithShadow(Color shadow, int size)
    {
      return new CanvasSkin(GridSkin, Foreground, Background, Edge, shadow, size, BackgroundNoise);
    }

    /// <summary>
    /// Factors of exactly 0 or 1 return an existing instance rather than a copy; any other factor
    /// blends every member, colours through MoveTo and the grid through GridSkin.Interpolate.
    /// </summary>
    public CanvasSkin Interpolate(CanvasSkin other, float factor)
    {
      if (factor.Equals(0))
      {
        return this;
      }
      if (factor.Equals(1))
      {
        return other;
      }

      var complement = 1 - factor;
      var grid = GridSkin.Interpolate(other.GridSkin, factor);
      var fore = Foreground.MoveTo(other.Foreground, factor, true);
      var back = Background.MoveTo(other.Background, factor, true);
      var edge = Edge.MoveTo(other.Edge, factor, true);
      var shadow = Shadow.MoveTo(other.Shadow, factor, true);
      // The cast truncates: sizes 24 and 11 at factor 0.5 give 17.5, stored as 17.
      var shadowSize = (int) (complement * ShadowSize + factor * other.ShadowSize);
      var backgroundNoise = (complement * BackgroundNoise + factor * other.BackgroundNoise);
      return new CanvasSkin(grid, fore, back, edge, shadow, shadowSize, backgroundNoise);
    }

    public void DrawCanvas(Graphics graphics, Projection projection, RectangleF bounds, float minorFade, float majorFade)
    {
      DrawCanvasRegions(graphics, bounds);
      DrawCanvasGrid(graphics, bounds, minorFade, majorFade);
      DrawCanvasEdge(graphics, projection, bounds);
    }

    /// <summary>
    /// The document area is the quadrant where x and y are both non-negative. Bounds entirely
    /// inside it get only the foreground; otherwise the background and noise are painted, then any
    /// overlap with the quadrant is filled with the foreground and given an outside shadow.
    /// </summary>
    private void DrawCanvasRegions(Graphics graphics, RectangleF bounds)
    {
      if (bounds.Left >= 0 && bounds.Top >= 0)
      {
        graphics.FillRectangle(Foreground, bounds);
        return;
      }

      graphics.FillRectangle(Background, bounds);
      // Noise at or below 0.001 is skipped.
      if (BackgroundNoise > 0.001f)
      {
        graphics.AddNoise(NoiseFlavour.Monochrome, BackgroundNoise, bounds);
      }

      // Bounds ending at or before zero on either axis cannot reach the non-negative quadrant.
      if (bounds.Right <= 0 || bounds.Bottom <= 0)
      {
        return;
      }

      var left = Math.Max(0, bounds.Left);
      var top = Math.Max(0, bounds.Top);
      // Right and bottom never fall inside the view: with Left = -50 and Width = 200, Right is 150
      // but right becomes 200.
      var right = Math.Max(bounds.Width, bounds.Right);
      var bottom = Math.Max(bounds.Height, bounds.Bottom);
      var exteriorBounds = RectangleF.FromSides(left, top, right, bottom);
      graphics.FillRectangle(Foreground, exteriorBounds);
      graphics.DrawOutsideShadow(exteriorBounds, ShadowSize, Shadow);
    }

    /// <summary>
    /// Each pen takes its grid colour's alpha scaled by the matching fade; when both fades are at
    /// or below zero no lines are drawn.
    /// </summary>
    private void DrawCanvasGrid(Graphics graphics, RectangleF bounds, float minorFade, float majorFade)
    {
      if (minorFade <= 0 && majorFade <= 0)
      {
        return;
      }

      /* Include downlevel divisions in the local bounds. */
      var minorPen = new Pen(new Color(GridSkin.ThinColour, GridSkin.ThinColour.A * minorFade), 1);
      var majorPen = new Pen(new Color(GridSkin.ThickColour, GridSkin.ThickColour.A * majorFade), 1);
      // Starts one cell before the first visible cell: Left = -130 with a cell width of 50 gives
      // floor(-2.6) - 1 = -4, so the first line is at x = -200.
      var columnOffset = (int) Math.Floor(bounds.Left / GridSkin.Cell.Width) - 1;
      var rowOffset = (int) Math.Floor(bounds.Top / GridSkin.Cell.Height) - 1;
      float left = bounds.Left, right = bounds.Right, top = bounds.Top, bottom = bounds.Bottom;
      // At most 1000 lines are drawn per direction; the loop stops at the first line past the
      // right edge.
      for (int i = columnOffset; i < columnOffset + 1000; i++)
      {
        float x = GridSkin.Cell.Width * i;
        if (x > right)
          break;
        // A negative frequency draws every line thin, zero draws every line thick, and a positive
        // n makes each column whose index is a multiple of n thick; with n = 5, columns -5, 0 and
        // 5 are thick.
        if (GridSkin.HorizontalFrequency < 0)
        {
          graphics.DrawLine(minorPen, x, top,
            x, bottom);
        }
        else if (GridSkin.HorizontalFrequency == 0)
        {
          graphics.DrawLine(majorPen, x, top,
            x, bottom);
        }
        else if (i % GridSkin.HorizontalFrequency == 0)
        {
          graphics.DrawLine(majorPen, x, top,
            x, bottom);
        }
        else
        {
          graphics.DrawLine(minorPen, x, top,
            x, bottom);
        }
      }
      // Rows follow the same thin and thick rule, driven by VerticalFrequency.
      for (int i = rowOffset; i < rowOffset + 1000; i++)
      {
        float y = GridSkin.Cell.Height * i;
        if (y > bottom)
          break;

        if (GridSkin.VerticalFrequency < 0)
        {
          graphics.DrawLine(minorPen, left, y,
            right, y);
        }
        else if (GridSkin.VerticalFrequency == 0)
        {
          graphics.DrawLine(majorPen, left, y,
            right, y);
        }
        else if (i % GridSkin.VerticalFrequency == 0)
        {
          graphics.DrawLine(majorPen, left, y,
            right, y);
        }
        else
        {
          graphics.DrawLine(minorPen, left, y,
            right, y);
        }
      }
      minorPen.Dispose();
      majorPen.Dispose();
    }

    /// <summary>
    /// Draws the x = 0 and y = 0 axes only where they cross the bounds, and only along the document
    /// side of the other axis; the pen width comes from projection.ZoomInverse.
    /// </summary>
    private void DrawCanvasEdge(Graphics graphics, Projection projection, RectangleF bounds)
    {
      if (Edge.A <= 0)
      {
        return;
      }

      // clipY holds when y = 0 lies strictly between top and bottom; with Left = -40 the x-axis
      // runs from 0 to Right.
      bool clipY = bounds.Top < 0 && bounds.Bottom > 0;
      bool clipX = bounds.Left < 0 && bounds.Right > 0;
      using (var pen = new Pen(Edge, projection.ZoomInverse))
      {
        pen.LineCap = PenLineCap.Square;
        if (clipY)
        {
          /* Zero-level x-axis. */
          float from = Math.Max(0, bounds.Left);
          float to = bounds.Right;
          graphics.DrawLine(pen, from, 0, to, 0);
        }
        if (clipX)
        {
          /* Zero-level y-axis. */
          float from = Math.Max(0, bounds.Top);
          float to = bounds.Bottom;
          graphics.DrawLine(pen, 0, from, 0, to);
        }
      }
    }

    #region I/O

    void IStorable.Store(IWriter writer)
    {
      writer.EtoColor(IoForegroundKey, Foreground);
      writer.EtoColor(IoBackgroundKey, Background);
      writer.EtoColor(IoEdgeKey, Edge);
      writer.EtoColor(IoShadowKey, Shadow);
      writer.Integer32(IoShadowSizeKey, ShadowSize);
      writer.Number32(IoNoiseKey, BackgroundNoise);
      writer.Storable(IoGridKey, GridSkin);
    }

    /// <summary>
    /// Reads values by the same keys and hands them to the public constructor, so loaded values get
    /// the same normalisation.
    /// </summary>
    private CanvasSkin(IReader reader)
      : this(reader.Storable<GridSkin>(IoGridKey),
        reader.EtoColor(IoForegroundKey),
        reader.EtoColor(IoBackgroundKey),
        reader.EtoColor(IoEdgeKey),
        reader.EtoColor(IoShadowKey),
        reader.Integer32(IoShadowSizeKey),
        reader.Number32(IoNoiseKey))
    {
    }

    #endregion
  }
}
