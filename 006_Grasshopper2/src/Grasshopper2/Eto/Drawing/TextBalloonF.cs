/*
 * Lays out wrapped text inside a rounded balloon whose spike points at a given tip, then draws it.
 * Create measures the lines, places the box on one of four sides of the tip and builds the outline
 * once. Draw fills that outline and paints each line or separator at its precomputed box,
 * optionally scaled about the tip.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Skinning;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.Eto.Drawing
{
  public class TextBalloonF : IDisposable
  {
    /// <summary>
    /// Blank sections are skipped, and a null line with a 3-unit-high box separates consecutive
    /// non-blank ones. Width is the widest line and height the sum of all boxes, so lines of 40×12
    /// and 60×12 in two sections give 60 by 27 and an outer box of 66 by 29.
    /// </summary>
    public static TextBalloonF Create(Font font, PointF tip, int side, float maximumWidth, params string[] content)
    {
      var lines = new List<string>();
      var sizes = new List<SizeF>();
      float width = 0f;
      float height = 0f;
      foreach (var section in content)
      {
        if (!string.IsNullOrWhiteSpace(section))
        {
          if (lines.Count > 0)
          {
            lines.Add(null);
            sizes.Add(new SizeF(0f, 3f));
            height += 3f;
          }
          foreach (string line in Prose.BreakWordsIntoLines(section, font, maximumWidth))
          {
            var size = font.MeasureString(line);
            width = Math.Max(width, size.Width);
            height += size.Height;
            lines.Add(line);
            sizes.Add(size);
          }
        }
      }
      var outerBounds = CreateBounds(tip, side, width + 6f, height + 2f);
      var innerBounds = outerBounds.AdjustSides(-3f, -1f);
      var boxes = new RectangleF[sizes.Count];
      // Text starts at the inner left edge, so for south or north balloons it is centred on the
      // tip.
      float x = innerBounds.X;
      float y = outerBounds.Y + 1f - 1f;
      for (int i = 0; i < sizes.Count; i++)
      {
        boxes[i] = new RectangleF(new PointF(x, y), sizes[i]);
        y += sizes[i].Height;
      }
      return new TextBalloonF(font, lines.ToArray(), boxes, tip, outerBounds, innerBounds, CreateOutline(outerBounds, side));
    }

    /// <summary>
    /// Side 0 puts the box below the tip, 1 above it, 2 to its left and 3 to its right, each 5
    /// units away to match the spike length in CreateOutline. Any other side throws.
    /// </summary>
    private static RectangleF CreateBounds(PointF tip, int side, float width, float height)
    {
      switch (side)
      {
        case 0: return new RectangleF(tip.X - 0.5f * width, tip.Y + 5f, width, height); // south
        case 1: return new RectangleF(tip.X - 0.5f * width, tip.Y - height - 5f, width, height); // north
        case 2: return new RectangleF(tip.X - width - 5f, tip.Y - 0.5f * height, width, height); // west
        case 3: return new RectangleF(tip.X + 5f, tip.Y - 0.5f * height, width, height); // east
        default: throw new ArgumentException("Invalid balloon side argument: " + side);
      }
    }

    /// <summary>
    /// Walks the four rounded corners in turn and inserts the spike on the edge facing the tip, so
    /// its apex lands on the tip. For side 0, MiddleTop is 5 below the tip, and moving it up by 5
    /// reaches it.
    /// </summary>
    private static GraphicsPath CreateOutline(RectangleF bounds, int side)
    {
      var path = new GraphicsPath();
      const int spike = 5;
      path.AddArcUpperLeft(bounds, 5f, true);
      if (side == 0) // south
      {
        PointF point = bounds.MiddleTop;
        path.AddLines(point.Move(-spike, 0), point.Move(0, -spike), point.Move(spike, 0));
      }
      path.AddArcUpperRight(bounds, 5f, true);
      if (side == 2) // west
      {
        PointF point = bounds.MiddleRight;
        path.AddLines(point.Move(0, -spike), point.Move(spike, 0), point.Move(0, spike));
      }
      path.AddArcLowerRight(bounds, 5f, true);
      if (side == 1) // north
      {
        PointF point = bounds.MiddleBottom;
        path.AddLines(point.Move(spike, 0), point.Move(0, spike), point.Move(-spike, 0));
      }
      path.AddArcLowerLeft(bounds, 5f, true);
      if (side == 3) // east
      {
        PointF point = bounds.MiddleLeft;
        path.AddLines(point.Move(0, spike), point.Move(-spike, 0), point.Move(0, -spike));
      }
      path.CloseFigure();
      return path;
    }

    public string[] Lines { get; }
    private Font Font { get; }
    private RectangleF[] Boxes { get; }
    public PointF Tip { get; }
    public RectangleF OuterBounds { get; }
    public RectangleF InnerBounds { get; }
    public GraphicsPath Outline { get; }

    private TextBalloonF(Font font, string[] lines, RectangleF[] boxes, PointF tip, RectangleF outerBounds, RectangleF innerBounds, GraphicsPath outline)
    {
      Font = font;
      Lines = lines;
      Boxes = boxes;
      Tip = tip;
      Outline = outline;
      InnerBounds = innerBounds;
      OuterBounds = outerBounds;
    }

    /// <summary>
    /// Only the outline path is disposed; the font passed to Create is not.
    /// </summary>
    public void Dispose()
    {
      Outline?.Dispose();
    }

    /// <summary>
    /// Scales below 0.001 draw nothing. Other non-unit scales apply about the tip, so the spike
    /// stays anchored while the body resizes, and the saved transform is restored at the end.
    /// </summary>
    public void Draw(Graphics graphics, Shade shade, float scale = 1f)
    {
      if (scale < 0.001f)
        return;

      IDisposable state = null;
      if (!scale.Equals(1.0f))
      {
        state = graphics.SaveTransformState();
        graphics.MultiplyTransform(Matrix.FromScaleAt(new SizeF(scale, scale), Tip));
      }
      graphics.FillPath(shade.Apex, Outline);
      for (int i = 0; i < Lines.Length; i++)
      {
        // Null lines are separators, drawn as a half-transparent rule across the inner width at
        // the middle of their 3-unit box.
        if (Lines[i] == null)
          graphics.DrawLine(shade.Text.WithA(0.5f), InnerBounds.Left, Boxes[i].MiddleY, InnerBounds.Right, Boxes[i].MiddleY);
        else
          graphics.DrawText(Font, shade.Text, Boxes[i].Location, Lines[i]);
      }
      state?.Dispose();
    }
  }
}
