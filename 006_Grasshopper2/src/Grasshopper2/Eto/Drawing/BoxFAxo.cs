/*
 * Draws a box in oblique projection inside a rectangle: the front face fills the lower-left part,
 * and the back face is shifted right and up by a thickness taken from Depth times the shorter
 * side. The constructor solves the eight screen corners once and keeps four step lengths derived
 * from them. PointAt maps unit box coordinates (x across, y into depth, z up) onto the screen
 * using those steps, and the slice methods build faces from PointAt.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Eto.Drawing
{
    public readonly struct BoxFAxo
    {
        /// <summary>
        /// Eight corners: 0–3 form the bottom face (front-left, front-right, back-right, back-left)
        /// and 4–7 the top face in the same order; null in a default struct, which the indexer
        /// handles.
        /// </summary>
        private readonly PointF[] _corners;
        private readonly float _dxx;
        private readonly float _dxy;
        private readonly float _dyy;
        private readonly float _dyz;

        public BoxFAxo(RectangleF bounds, float depth)
        {
            depth = depth.Clip(0, 1);
            _corners = SolveBoxCorners(bounds, depth);
            // Example: bounds (0,0,100,60) with depth 0.5 gives thickness 30, so _dxx=70, _dxy=30,
            // _dyy=-30 and _dyz=-30.
            _dxx = _corners[1].X - _corners[0].X;
            _dxy = _corners[3].X - _corners[0].X;
            _dyy = _corners[3].Y - _corners[0].Y;
            _dyz = _corners[4].Y - _corners[0].Y;

            Bounds = bounds;
            Depth = depth;
        }

        private static PointF[] SolveBoxCorners(RectangleF bounds, float depth)
        {
            // Depth 0 gives thickness 0, so every face collapses onto the bounds rectangle.
            float thickness = depth * Math.Min(bounds.Width, bounds.Height);
            float left = bounds.Left;
            float right = bounds.Right;
            float top = bounds.Top;
            float bottom = bounds.Bottom;

            return new PointF[]
            {
                new PointF(left, bottom),
                new PointF(right - thickness, bottom),
                new PointF(right, bottom - thickness),
                new PointF(left + thickness, bottom - thickness),
                new PointF(left, top + thickness),
                new PointF(right - thickness, top + thickness),
                new PointF(right, top),
                new PointF(left + thickness, top),
            };
        }

        public bool IsEmpty => Bounds.IsZero;

        public RectangleF Bounds { get; }

        public float Depth { get; }

        public PointF this[int index] => _corners is not null ? _corners[index] : PointF.Empty;

        /// <summary>
        /// Y grows downward on screen, so the negative _dyy and _dyz make depth and height move up.
        /// With the numbers above, PointAt(1,1,1) = (0+70+30, 60-30-30) = (100,0), which is corner
        /// 6.
        /// </summary>
        public PointF PointAt(float x, float y, float z)
        {
            PointF point0 = Bounds.BottomLeft;
            point0.X += x * _dxx + y * _dxy;
            point0.Y += y * _dyy + z * _dyz;
            return point0;
        }

        public PointF[] XSliceAt(float x)
        {
            return new[] { PointAt(x, 0, 0), PointAt(x, 1, 0), PointAt(x, 1, 1), PointAt(x, 0, 1) };
        }

        /// <summary>
        /// Faces at a fixed y are axis-aligned in this projection, so a RectangleF is enough: its
        /// top-left is PointAt(0,y,1), and the negated _dyz gives it a positive height.
        /// </summary>
        public RectangleF YSliceAt(float y)
        {
            return new RectangleF(PointAt(0, y, 1), new SizeF(_dxx, -_dyz));
        }

        public PointF[] ZSliceAt(float z)
        {
            return new[] { PointAt(0, 0, z), PointAt(1, 0, z), PointAt(1, 1, z), PointAt(0, 1, z) };
        }
    }
}
