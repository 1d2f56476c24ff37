/*
 * Fills an arrow polygon pointing in one of eight directions. Two outlines on a 24-unit grid, one
 * pointing east and one pointing north-east, are swapped across the diagonal and mirrored to reach
 * the other directions, then scaled into the square that ToInnerSquare returns from the frame. The
 * fill colour is resolved against the icon context on every draw.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon.Vector;
using System;

namespace Grasshopper.UI.Icon
{
    internal sealed class ArrowIcon : AbstractIcon
    {
        public ArrowIcon(StandardIcons.ArrowDirection dir, Kel fill) : base(IconType.Code)
        {
            Colour = fill;
            Direction = dir;
        }

        private StandardIcons.ArrowDirection Direction { get; }
        private Kel Colour { get; }

        protected override void DrawInternal(IconContext context)
        {
            // A frame one unit or smaller in either dimension draws nothing.
            if (context.Frame.Width <= 1f || context.Frame.Height <= 1f)
                return;

            // The colour is resolved on each draw, so one arrow instance can take different
            // colours in different contexts.
            var fill = Colour.Resolve(context);
            var frame = context.Frame.ToInnerSquare();

            // An unknown direction throws. Draw in the base class catches that and shows the error
            // overlay.
            var points = 
            Direction switch
            {
                StandardIcons.ArrowDirection.N => ArrowStraight(frame, true, true),
                StandardIcons.ArrowDirection.E => ArrowStraight(frame, false, false),
                StandardIcons.ArrowDirection.S => ArrowStraight(frame, true, false),
                StandardIcons.ArrowDirection.W => ArrowStraight(frame, false, true),

                StandardIcons.ArrowDirection.NE => ArrowNorthEast(frame, false, false),
                StandardIcons.ArrowDirection.SE => ArrowNorthEast(frame, true, true),
                StandardIcons.ArrowDirection.SW => ArrowNorthEast(frame, true, false),
                StandardIcons.ArrowDirection.NW => ArrowNorthEast(frame, false, true),

                _ => throw new InvalidOperationException("Unknown arrow direction: " + Direction),
            };

            context.Context.Graphics.FillPolygon(fill, points);


        }

        /// <summary>
        /// The outline is defined on a 24x24 grid pointing east. rotate swaps X and Y (east becomes
        /// south) and flip mirrors X around 24 before any swap, then the points are scaled by 1/24 into the box.
        /// </summary>
        private PointF[] ArrowStraight(RectangleF box, bool rotate, bool flip)
        {
            // Seven-point outline centred on y 12: the shaft runs from x 3 to 11, and the head
            // runs from x 11 to its tip at (21,12).
            var cds = new PointF[]
            {
                new PointF( 3,  8),
                new PointF(11,  8),
                new PointF(11,  4),
                new PointF(21, 12),
                new PointF(11, 20),
                new PointF(11, 16),
                new PointF( 3, 16)
            };

            // Swapping coordinates mirrors across the diagonal, so the east arrow becomes a south
            // arrow; flipping before the swap as well gives north.
            if (flip)
                for (int i = 0; i < cds.Length; i++) cds[i] = new PointF(-cds[i].X + 24, cds[i].Y);
            if (rotate)
                for (int i = 0; i < cds.Length; i++) cds[i] = new PointF(cds[i].Y, cds[i].X);

            // Scaling by 1/24 turns grid units into fractions of the box for PointAt. For example,
            // the tip (21,12) becomes (0.875, 0.5).
            const float ar = 1.0f / 24f;
            for (int i = 0; i < cds.Length; i++)
                cds[i] = box.PointAt(ar * cds[i].X, ar * cds[i].Y);

            return cds;
        }

        private PointF[] ArrowNorthEast(RectangleF box, bool rotate, bool flip)
        {
            // Outline whose tip is at (19,5), the upper right of the grid.
            var cds = new PointF[]
            {
                new PointF( 3, 16),
                new PointF( 9, 10),
                new PointF( 6,  7),
                new PointF(19,  5),
                new PointF(17, 18),
                new PointF(14, 15),
                new PointF( 8, 21)
            };

            // Here the swap comes before the mirror, the reverse of ArrowStraight. The swap alone
            // gives south-west, the mirror alone gives north-west, and both give south-east. For
            // example, the tip (19,5) becomes (5,19) and then (19,19).
            if (rotate)
                for (int i = 0; i < cds.Length; i++) cds[i] = new PointF(cds[i].Y, cds[i].X);
            if (flip)
                for (int i = 0; i < cds.Length; i++) cds[i] = new PointF(-cds[i].X + 24, cds[i].Y);

            const float ar = 1.0f / 24f;
            for (int i = 0; i < cds.Length; i++)
                cds[i] = box.PointAt(ar * cds[i].X, ar * cds[i].Y);

            return cds;
        }

    }
}
