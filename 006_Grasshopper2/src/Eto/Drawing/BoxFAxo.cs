/*
 * Draws an axonometric box inside a rectangle: the constructor places eight corners, offsetting
 * the receding faces by depth times the shorter side, and derives per-axis steps from them that
 * PointAt uses to map unit coordinates (x, y, z in 0..1) to screen points, which the slice methods
 * build on.
 */
using Grasshopper2.Extensions;
using System;

namespace Eto.Drawing
{
    public readonly struct BoxFAxo
    {
        readonly PointF[] _corners;
        readonly float _dxx; readonly float _dxy; readonly float _dyy; readonly float _dyz;

        public BoxFAxo(RectangleF bounds, float depth)
        {
            depth = depth.Clip(0.0f, 1.0f);

            _corners = SolveBoxCorners(bounds, depth);

            // Per unit x the point moves right by width minus D; per unit y it moves right D and
            // up D; _dyz is negative because up means smaller Y.
            _dxx = _corners[1].X - _corners[0].X;
            _dxy = _corners[3].X - _corners[0].X;
            _dyy = _corners[3].Y - _corners[0].Y;
            _dyz = _corners[4].Y - _corners[0].Y;

            Bounds = bounds;
            Depth = depth;
        }
        
        static PointF[] SolveBoxCorners(RectangleF bounds, float depth)
        {
            // Example: a 100 by 50 rectangle at the origin with depth 0.5 gives D = 25, so the
            // front face is 75 by 25.
            var D = depth * Math.Min(bounds.Width, bounds.Height);
            float
                l = bounds.Left, r = bounds.Right, t = bounds.Top, 
                b = bounds.Bottom;
            return new[]
            {
                new PointF(l,b), //0
                new PointF(r-D,b), //1
                new PointF(r,b-D), //2
                new PointF(l+D,b-D), //3

                new PointF(l,t+D), //4
                new PointF(r-D,t+D), //5
                new PointF(r,t), //6
                new PointF(l+D,t), //7
            };
        }

        public bool IsEmpty => Bounds.IsZero;

        public RectangleF Bounds { get; }
        public float Depth { get; }

        /// <summary>
        /// A default-constructed box has no corner array, so every index then gives PointF.Empty.
        /// </summary>
        public PointF this[int index] =>
            _corners == null ? PointF.Empty : _corners[index];
        
        public PointF PointAt(float x, float y, float z)
        {
            var p = Bounds.BottomLeft;
            p.X += (x * _dxx) + (y * _dxy);
            p.Y += (y * _dyy) + (z * _dyz);
            return p;
        }
        public PointF[] XSliceAt(float x) => new[]
        {
            PointAt(x, 0, 0),
            PointAt(x, 1, 0),
            PointAt(x, 1, 1),
            PointAt(x, 0, 1)
        };
        public RectangleF YSliceAt(float y) =>
            new RectangleF(PointAt(0, y, 1), new SizeF(_dxx, -_dyz));
        public PointF[] ZSliceAt(float z) => new[]
        {
            PointAt(0, 0, z),
            PointAt(1, 0, z),
            PointAt(1, 1, z),
            PointAt(0, 1, z)
        };

        

    }
}
