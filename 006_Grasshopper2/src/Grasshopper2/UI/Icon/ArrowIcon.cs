/*
 * Fills an arrow polygon pointing in one of eight compass directions, with a colour resolved from
 * the icon context at draw time. Two outlines on a 24-unit grid, a straight east arrow and a
 * diagonal north-east arrow, are mirrored or transposed to get the other directions. The result is
 * then mapped into a square fitted inside the frame.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon.Vector;
using System;

namespace Grasshopper2.UI.Icon
{
  internal sealed class ArrowIcon : AbstractIcon
  {
    public ArrowIcon(StandardIcons.ArrowDirection dir, Kel fill)
      : base(IconType.Code)
    {
      Colour = fill;
      Direction = dir;
    }

    StandardIcons.ArrowDirection Direction { get; }
    Kel Colour { get; }

    protected override void DrawInternal(IconContext context)
    {
      // Frames of one unit or less on either side paint nothing instead of a collapsed polygon.
      if (context.Frame.Width <= 1.0f || context.Frame.Height <= 1.0f)
        return;

      var colour = Colour.Resolve(context);
      var frame = context.Frame.ToInnerSquare();
      PointF[] points;
      switch (Direction)
      {
        case StandardIcons.ArrowDirection.N:
          points = ArrowStraight(frame, true, true);
          break;
        case StandardIcons.ArrowDirection.E:
          points = ArrowStraight(frame, false, false);
          break;
        case StandardIcons.ArrowDirection.S:
          points = ArrowStraight(frame, true, false);
          break;
        case StandardIcons.ArrowDirection.W:
          points = ArrowStraight(frame, false, true);
          break;
        case StandardIcons.ArrowDirection.NE:
          points = ArrowNorthEast(frame, false, false);
          break;
        case StandardIcons.ArrowDirection.SE:
          points = ArrowNorthEast(frame, true, true);
          break;
        case StandardIcons.ArrowDirection.SW:
          points = ArrowNorthEast(frame, true, false);
          break;
        case StandardIcons.ArrowDirection.NW:
          points = ArrowNorthEast(frame, false, true);
          break;
        default:
          // An undefined enum value throws here; AbstractIcon.Draw catches exceptions from
          // DrawInternal and paints its error overlay instead.
          throw new InvalidOperationException("Unknown arrow direction: " + Direction.ToString());
      }

      context.Context.Graphics.FillPolygon(colour, points);
    }

    /// <summary>
    /// The base outline has its tip at (21,12), pointing east. Flipping maps x to 24 - x and moves
    /// the tip to (3,12), west. Swapping x and y moves it to (12,21), south on a y-down surface.
    /// Both steps move it to (12,3), north.
    /// </summary>
    private PointF[] ArrowStraight(RectangleF box, bool rotate, bool flip)
    {
      // Setup points.
      var points = new PointF[7];
      points[0] = new PointF(3, 8);
      points[1] = new PointF(11, 8);
      points[2] = new PointF(11, 4);
      points[3] = new PointF(21, 12);
      points[4] = new PointF(11, 20);
      points[5] = new PointF(11, 16);
      points[6] = new PointF(3, 16);

      // Post-processing. The flip comes before the swap, so flip and rotate together give north.
      if (flip)
      {
        for (int i = 0; i < points.Length; i++)
          points[i] = new PointF(-points[i].X + 24, points[i].Y);
      }

      if (rotate)
      {
        for (int i = 0; i < points.Length; i++)
          points[i] = new PointF(points[i].Y, points[i].X);
      }

      // Scale and translate points into box
      float scale = 1.0f / 24.0f;
      // Grid coordinates are divided by 24 so each becomes a fraction of the box, which PointAt
      // then places; (12,12) lands at the box centre.
      for (int i = 0; i < points.Length; i++)
        points[i] = box.PointAt(scale * points[i].X, scale * points[i].Y);

      return points;
    }

    /// <summary>
    /// The tip sits at (19,5), north-east. Here the swap runs before the flip. The swap alone gives
    /// (5,19), south-west, and the flip alone gives (5,5), north-west. Swap then flip gives
    /// (19,19), south-east.
    /// </summary>
    private PointF[] ArrowNorthEast(RectangleF box, bool rotate, bool flip)
    {
      // Setup points.
      var points = new PointF[7];
      points[0] = new PointF(3, 16);
      points[1] = new PointF(9, 10);
      points[2] = new PointF(6, 7);
      points[3] = new PointF(19, 5);
      points[4] = new PointF(17, 18);
      points[5] = new PointF(14, 15);
      points[6] = new PointF(8, 21);

      // Post-processing.
      if (rotate)
      {
        for (int i = 0; i < points.Length; i++)
          points[i] = new PointF(points[i].Y, points[i].X);
      }

      if (flip)
      {
        for (int i = 0; i < points.Length; i++)
          points[i] = new PointF(-points[i].X + 24, points[i].Y);
      }

      // Scale and translate points into box
      float scale = 1.0f / 24.0f;
      for (int i = 0; i < points.Length; i++)
        points[i] = box.PointAt(scale * points[i].X, scale * points[i].Y);

      return points;
    }
  }
}
