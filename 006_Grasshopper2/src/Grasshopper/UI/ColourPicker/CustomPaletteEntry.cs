/*
 * Represents one palette cell: a row, a column, a colour, and a flag saying whether it is a seed
 * or an interpolated fill. The palette calls Draw with the cell's eight neighbours in NW, N, NE,
 * W, E, SW, S, SE order. Draw compares the cell with its orthogonal neighbours to decide which
 * sides become gaps with a darkened edge. It rounds corners where two gap sides meet, opens some
 * diagonal corners, and marks seeds with a small circle.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using System;

namespace Grasshopper.UI.ColourPicker
{
    public class CustomPaletteEntry
    {
        #region Constructors

        /// <summary>
        /// Public construction always makes a specified entry; unspecified ones come only from the
        /// internal constructor.
        /// </summary>
        public CustomPaletteEntry(int row, int column, Color colour) : this(row, column, colour, true)
        {
        }
        internal CustomPaletteEntry(int row, int column, Color colour, bool specified)
        {
            if (row < 0)
                throw new ArgumentException("Row index may not be negative.");
            if (column < 0)
                throw new ArgumentException("Column index may not be negative.");
            Row = row;
            Column = column;
            Colour = colour;
            IsSpecified = specified;
        }

        #endregion

        #region Properties

        public int Column { get; }
        public int Row { get; }
        public Color Colour { get; }
        public bool IsSpecified { get; }

        #endregion

        #region Methods

        internal void Draw(Graphics graphics, RectangleF bounds, CustomPaletteEntry[] neighbours)
        {
            // Check which neighbours will be gaps.
            bool northWest = IsGap(this, neighbours[3]);
            // The flag names don't match their neighbours: northWest tests the west neighbour and
            // draws the left edge, northEast tests north (top), southEast tests east (right) and
            // southWest tests south (bottom).
            bool northEast = IsGap(this, neighbours[1]);
            bool southEast = IsGap(this, neighbours[4]);
            bool southWest = IsGap(this, neighbours[6]);

            // Make gaps fractionally smaller to create constant, soft edges.
            float north = northWest ? -1 : 0;
            float east = northEast ? -1 : 0;
            float south = southEast ? -1 : 0;
            float west = southWest ? -1 : 0;

            // Make certain gaps have smaller radii to allow for small "open" corners.
            float northWestRadius = (northWest & northEast) ? 2 : 0;
            // A radius of 2 goes to each corner where both adjoining sides are gaps, for example
            // the top-left when the west and north neighbours are both gaps.
            float northEastRadius = (northEast & southEast) ? 2 : 0;
            float southEastRadius = (southEast & southWest) ? 2 : 0;
            float southWestRadius = (southWest & northWest) ? 2 : 0;

            // Allow diagonal gaps to "open".
            if (northWestRadius.Equals(0) && IsGap(this, neighbours[3], neighbours[0], neighbours[1])) northWestRadius = -1;
            // Only an interpolated cell whose three neighbours around a corner are all on the grid
            // can open that corner. The -1 radius is non-zero, so it forces the path branch below.
            if (northEastRadius.Equals(0) && IsGap(this, neighbours[1], neighbours[2], neighbours[4])) northEastRadius = -1;
            if (southEastRadius.Equals(0) && IsGap(this, neighbours[4], neighbours[7], neighbours[6])) southEastRadius = -1;
            if (southWestRadius.Equals(0) && IsGap(this, neighbours[6], neighbours[5], neighbours[3])) southWestRadius = -1;

            // With no rounded or opened corners a plain rectangle is filled, and edge lines go
            // only on gap sides.
            if (southWestRadius.Equals(0) && southEastRadius.Equals(0) && northWestRadius.Equals(0) && northEastRadius.Equals(0))
            {
                // If no "special" adjusted corners, draw a simple rect.
                var area = bounds.AdjustSides(north, east, south, west);
                graphics.FillRectangle(Colour, area);

                if (northWest | northEast | southEast | southWest)
                {
                    // Draw a darkened edge line around the swatch to help it stand out a little.
                    using (var mdEdge = new Pen(Colour.Darken(0.6f), 1.0f))
                    {
                        if (northWest) graphics.DrawLine(mdEdge, area.TopLeft, area.BottomLeft);
                        if (northEast) graphics.DrawLine(mdEdge, area.TopLeft, area.TopRight);
                        if (southEast) graphics.DrawLine(mdEdge, area.TopRight, area.BottomRight);
                        if (southWest) graphics.DrawLine(mdEdge, area.BottomLeft, area.BottomRight);
                    }
                }
            }
            else
            {
                // Solve fill and edge paths.
                var fillPath = SolveFill(bounds, (north, east, south, west), (northWestRadius, northEastRadius, southEastRadius, southWestRadius));
                // GraphicsPath is disposable, so each path is disposed once drawn.
                if (fillPath is not null)
                {
                    graphics.FillPath(Colour, fillPath);
                    fillPath.Dispose();
                }

                // Draw a darkened edge line around the swatch to help it stand out a little.
                var edgePath = SolveEdge(bounds, (north, east, south, west), (northWestRadius, northEastRadius, southEastRadius, southWestRadius));
                if (edgePath is not null)
                {
                    using (var mdEdge = new Pen(Colour.Darken(0.6f), 1.0f))
                        graphics.DrawPath(mdEdge, edgePath);

                    edgePath.Dispose();
                }
            }

            // Draw a slightly contrasting circle to indicate "real" colours.
            if (IsSpecified)
            {
                // Seeds get a 3-pixel-radius circle at the centre in a contrasting 2-pixel pen.
                using (var edge = new Pen(Colour.Contrast(0.1f), 2.0f))
                    graphics.DrawCircle(edge, new CircleF(bounds.Center, 3.0f));
            }
        }

        /// <summary>
        /// Off-grid neighbours are always gaps, which gives the palette an outer border; otherwise
        /// a gap appears only between two seeds, so interpolated cells blend with whatever is next
        /// to them.
        /// </summary>
        private static bool IsGap(CustomPaletteEntry cell, CustomPaletteEntry neighbour)
        {
            if (neighbour == null)
                return true;

            return cell.IsSpecified && neighbour.IsSpecified;
        }
        /// <summary>
        /// A corner never opens for a seed or at the grid border; otherwise it opens when the
        /// diagonal b is a seed together with side a or side c.
        /// </summary>
        private static bool IsGap(CustomPaletteEntry cell, CustomPaletteEntry a, CustomPaletteEntry b, CustomPaletteEntry c)
        {
            if (cell.IsSpecified) return false;
            if (a == null || b == null || c == null) return false;

            return a.IsSpecified && b.IsSpecified || b.IsSpecified && c.IsSpecified;
        }

        /// <summary>
        /// Builds the closed fill outline. A zero top-left radius becomes a short top line of 10%
        /// of the width so the figure has a start point, while the other three corners always go
        /// through the arc helpers.
        /// </summary>
        private static GraphicsPath SolveFill(RectangleF bounds, (float, float, float, float) adjust, (float, float, float, float) radii)
        {
            bounds = bounds.AdjustSides(adjust.Item1, adjust.Item2, adjust.Item3, adjust.Item4);

            var path = new GraphicsPath();

            if (radii.Item1.Equals(0))
                path.AddLine(bounds.TopLeft, bounds.TopLeft.Move(0.1f * bounds.Width, 0.0f));
            else
                path.AddArcUpperLeft(bounds, radii.Item1, true);

            path.AddArcUpperRight(bounds, radii.Item2, true);
            path.AddArcLowerRight(bounds, radii.Item3, true);
            path.AddArcLowerLeft(bounds, radii.Item4, true);

            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Only gap sides get lines, each shortened by the absolute radius at both ends to meet the
        /// arcs; a 20-wide top with radius 2 at both corners runs from left + 2 to left + 18. Arcs
        /// appear wherever a radius is non-zero, including opened -1 corners.
        /// </summary>
        private static GraphicsPath SolveEdge(RectangleF bounds, (float, float, float, float) adjust, (float, float, float, float) radii)
        {
            bounds = bounds.AdjustSides(adjust.Item1, adjust.Item2, adjust.Item3, adjust.Item4);

            var path = new GraphicsPath();

            // We draw each segment (line or arc) as a part of a figure to allow fine control without
            // making the end user contend with an unclosed perimeter. Each figure has a start / end
            // "flush" with even length arcs; this allows us to only have to worry about the isolated
            // line segments between each corner.
            if (!radii.Item1.Equals(0)) path.AddArcUpperLeft(bounds, radii.Item1, true);

            if (!adjust.Item2.Equals(0))
            {
                path.StartFigure();
                var start = bounds.TopLeft.Move(Math.Abs(radii.Item1), 0.0f);
                var end = bounds.TopRight.Move(-Math.Abs(radii.Item2), 0.0f);
                path.AddLine(start, end);
            }

            if (!radii.Item2.Equals(0))
            {
                path.StartFigure();
                path.AddArcUpperRight(bounds, radii.Item2, true);
            }

            if (!adjust.Item3.Equals(0))
            {
                path.StartFigure();
                var start = bounds.TopRight.Move(0.0f, Math.Abs(radii.Item2));
                var end = bounds.BottomRight.Move(0.0f, -Math.Abs(radii.Item3));
                path.AddLine(start, end);
            }

            if (!radii.Item3.Equals(0))
            {
                path.StartFigure();
                path.AddArcLowerRight(bounds, radii.Item3, true);
            }

            if (!adjust.Item4.Equals(0))
            {
                path.StartFigure();
                var start = bounds.BottomRight.Move(-Math.Abs(radii.Item3), 0.0f);
                var end = bounds.BottomLeft.Move(Math.Abs(radii.Item4), 0.0f);
                path.AddLine(start, end);
            }

            if (!radii.Item4.Equals(0))
            {
                path.StartFigure();
                path.AddArcLowerLeft(bounds, radii.Item4, true);
            }

            if (!adjust.Item1.Equals(0))
            {
                path.StartFigure();
                var start = bounds.BottomLeft.Move(0.0f, -Math.Abs(radii.Item4));
                var end = bounds.TopLeft.Move(0.0f, Math.Abs(radii.Item1));
                path.AddLine(start, end);
            }

            return path;
        }

        #endregion
    }
}
