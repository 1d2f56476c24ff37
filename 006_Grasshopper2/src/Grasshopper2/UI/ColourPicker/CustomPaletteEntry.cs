/*
 * Draws one cell of a custom palette grid, shaping its fill and outline from which of its eight
 * neighbours exist and are specified. A side counts as a gap when the neighbour is missing or both
 * cells are specified. Each gapped side is inset by 1, and a corner between two gapped sides gets
 * a radius of 2. An unspecified cell whose diagonal neighbour pattern qualifies gets a corner
 * value of -1 instead. With no corner values, a plain rectangle is filled; otherwise fill and
 * outline paths are built by SolveFill and SolveEdge. Specified cells get a small contrasting
 * circle marker.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.ColourPicker
{
  public class CustomPaletteEntry
  {
    public CustomPaletteEntry(int row, int column, global::Eto.Drawing.Color colour) : this(row, column, colour, true) { }

    internal CustomPaletteEntry(int row, int column, global::Eto.Drawing.Color colour, bool specified)
    {
      // Negative indices are rejected. No upper bound is checked here.
      if (row < 0)
        throw new ArgumentException("Row index may not be negative.");

      if (column < 0)
        throw new ArgumentException("Column index may not be negative.");

      Row          = row;
      Column       = column;
      Colour       = colour;
      IsSpecified  = specified;
    }

    public int Column { get; }

    public int Row { get; }

    public global::Eto.Drawing.Color Colour { get; }

    public bool IsSpecified { get; }

    internal void Draw(global::Eto.Drawing.Graphics graphics, global::Eto.Drawing.RectangleF bounds, CustomPaletteEntry[] neighbours)
    {
      // The neighbours array needs at least eight entries. Indices 3, 1, 4 and 6 are read as the
      // sides named up, right, down and left, and 0, 2, 7 and 5 as the corners between them. A
      // null entry counts as a gap.
      var gapsUp    = IsGap(this, neighbours[3]);
      var gapsRight = IsGap(this, neighbours[1]);
      var gapsDown  = IsGap(this, neighbours[4]);
      var gapsLeft  = IsGap(this, neighbours[6]);

      var starUp    = gapsUp     ? -1f : 0f;
      var starRight = gapsRight  ? -1f : 0f;
      var starDown  = gapsDown   ? -1f : 0f;
      var starLeft  = gapsLeft   ? -1f : 0f;

      // A corner between two gapped sides gets 2. For example, gaps above and to the right make
      // peakUpRight 2 while the other corners stay 0 unless set below.
      var peakUpRight   = gapsUp   & gapsRight  ? 2f : 0f;
      var peakRightDown = gapsRight& gapsDown   ? 2f : 0f;
      var peakDownLeft  = gapsDown & gapsLeft   ? 2f : 0f;
      var peakLeftUp    = gapsLeft & gapsUp     ? 2f : 0f;

      // Only corners still at 0 are considered, and a -1 here is only possible for unspecified
      // cells (see the four-argument IsGap).
      if (peakUpRight.Equals(0) && IsGap(this, neighbours[3], neighbours[0], neighbours[1]))
        peakUpRight = -1f;

      if (peakRightDown.Equals(0) && IsGap(this, neighbours[1], neighbours[2], neighbours[4]))
        peakRightDown = -1f;

      if (peakDownLeft.Equals(0)  && IsGap(this, neighbours[4], neighbours[7], neighbours[6]))
        peakDownLeft = -1f;

      if (peakLeftUp.Equals(0)    && IsGap(this, neighbours[6], neighbours[5], neighbours[3]))
        peakLeftUp = -1f;

      // The cheap rectangle path applies only when every corner value is 0. Any non-zero corner
      // switches to the path-based drawing below.
      if (peakLeftUp.Equals(0) && peakDownLeft.Equals(0) && peakUpRight.Equals(0) && peakRightDown.Equals(0))
      {
        var rect = bounds.AdjustSides(starUp, starRight, starDown, starLeft);
        graphics.FillRectangle(Colour, rect);

        if (gapsUp | gapsRight | gapsDown | gapsLeft)
        {
          using var pen = new global::Eto.Drawing.Pen(Colour.Darken(0.6f), 1.0f);
          if (gapsUp)
            graphics.DrawLine(pen, rect.TopLeft, rect.BottomLeft);

          if (gapsRight)
            graphics.DrawLine(pen, rect.TopLeft, rect.TopRight);

          if (gapsDown)
            graphics.DrawLine(pen, rect.TopRight, rect.BottomRight);

          if (gapsLeft)
            graphics.DrawLine(pen, rect.BottomLeft, rect.BottomRight);
        }
      }
      else
      {
        var fill = SolveFill(bounds, (starUp,starRight,starDown,starLeft), (peakUpRight,peakRightDown,peakDownLeft,peakLeftUp));
        if (fill is not null)
        {
          graphics.FillPath(Colour, fill);
          fill.Dispose();
        }

        var path = SolveEdge(bounds, (starUp,starRight,starDown,starLeft), (peakUpRight,peakRightDown,peakDownLeft,peakLeftUp));

        if (path is not null)
        {
          using var pen = new global::Eto.Drawing.Pen(Colour.Darken(0.6f), 1.0f);
          graphics.DrawPath(pen, path);
          path.Dispose();
        }
      }

      // Specified cells carry a 2-unit contrasting circle of radius 3 at the centre of the
      // untrimmed bounds.
      if (IsSpecified)
      {
        using var pen = new global::Eto.Drawing.Pen(Colour.Contrast(0.1f), 2.0f);
        graphics.DrawCircle(pen, new Grasshopper2.Eto.Drawing.CircleF(bounds.Center, 3.0f));
      }
    }

    /// <summary>
    /// A missing neighbour always gaps. Otherwise a gap exists only between two specified cells, so
    /// any unspecified cell merges with its neighbours.
    /// </summary>
    private static bool IsGap(CustomPaletteEntry cell, CustomPaletteEntry neighbour)
    {
      if (neighbour is null) return true;

      return cell.IsSpecified && neighbour.IsSpecified;
    }

    /// <summary>
    /// Applies only to unspecified cells with all three neighbours present. The middle argument is
    /// the diagonal, and it must be specified together with either side neighbour.
    /// </summary>
    private static bool IsGap(CustomPaletteEntry cell, CustomPaletteEntry a, CustomPaletteEntry b, CustomPaletteEntry c)
    {
      if (cell.IsSpecified)
        return false;

      if (a is null || b is null || c is null)
        return false;

      return (a.IsSpecified && b.IsSpecified) || (b.IsSpecified && c.IsSpecified);
    }

    private static global::Eto.Drawing.GraphicsPath SolveFill(global::Eto.Drawing.RectangleF bounds, (float one, float two, float three, float four) adjust, (float one, float two, float three, float four) radii)
    {
      bounds = bounds.AdjustSides(adjust.one, adjust.two, adjust.three, adjust.four);

      var path = new global::Eto.Drawing.GraphicsPath();

      // A zero first radius is replaced by a short line along the top, so the figure still starts
      // at the top-left corner before the other arcs are appended.
      if (radii.one.Equals(0))
        path.AddLine(bounds.TopLeft, bounds.TopLeft.Move(0.1f * bounds.Width, 0));

      else
        path.AddArcUpperLeft(bounds, radii.one, true);

      path.AddArcUpperRight(bounds, radii.two, true);
      path.AddArcLowerRight(bounds, radii.three, true);
      path.AddArcLowerLeft(bounds, radii.four, true);
      path.CloseFigure();

      return path;
    }

    private static global::Eto.Drawing.GraphicsPath SolveEdge(global::Eto.Drawing.RectangleF bounds, (float one, float two, float three, float four) adjust, (float one, float two, float three, float four) radii)
    {
      bounds = bounds.AdjustSides(adjust.one, adjust.two, adjust.three, adjust.four);

      var path = new global::Eto.Drawing.GraphicsPath();

      // Every segment after the first begins its own figure, so edges of non-gapped sides are left
      // out without the outline bridging across them.
      if (!radii.one.Equals(0))
        path.AddArcUpperLeft(bounds, radii.one, true);

      if (!adjust.two.Equals(0))
      {
        // Straight edges are trimmed by the absolute corner radii so they meet the arcs. With
        // radii 2 and 2, a top edge spans the width minus 4.
        var ta = bounds.TopLeft.Move(Math.Abs(radii.one), 0);
        var tb = bounds.TopRight.Move(-Math.Abs(radii.two), 0);

        path.StartFigure();
        path.AddLine(ta, tb);
      }

      if (!radii.two.Equals(0))
      {
        path.StartFigure();
        path.AddArcUpperRight(bounds, radii.two, true);
      }

      if (!adjust.three.Equals(0))
      {
        var ra = bounds.TopRight.Move(0, Math.Abs(radii.two));
        var rb = bounds.BottomRight.Move(0, -Math.Abs(radii.three));

        path.StartFigure();
        path.AddLine(ra, rb);
      }

      if (!radii.three.Equals(0))
      {
        path.StartFigure();
        path.AddArcLowerRight(bounds, radii.three, true);
      }

      if (!adjust.four.Equals(0))
      {
        var ba = bounds.BottomRight.Move(-Math.Abs(radii.three), 0);
        var bb = bounds.BottomLeft.Move(Math.Abs(radii.four), 0);

        path.StartFigure();
        path.AddLine(ba, bb);
      }

      if (!radii.four.Equals(0))
      {
        path.StartFigure();
        path.AddArcLowerLeft(bounds, radii.four, true);
      }

      if (!adjust.one.Equals(0))
      {
        var la = bounds.BottomLeft.Move(0, -Math.Abs(radii.four));
        var lb = bounds.TopLeft.Move(0, Math.Abs(radii.one));

        path.StartFigure();
        path.AddLine(la, lb);
      }

      return path;
    }
  }
}
