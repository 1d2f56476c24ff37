using System;
using System.Runtime.InteropServices;
using Grasshopper2.Extensions;

namespace Eto.Drawing
{
    /// <summary>
    /// A disc (i. e. a circular loop) with single precision floating point coordinates.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct DiscF
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DiscF"/> struct.
        /// </summary>
        /// <param name="thickness">Distance from the apex to the 'back' of the disc.</param>
        public DiscF(CircleF apex, float thickness)
        {
            // A zero or negative radius is rejected, so every DiscF has a real apex.
            if (apex.Radius <= 0.0f)
            {
                throw new ArgumentException("Apex radius must be strictly positive.");
            }
            Apex = apex;
            // Negatives are lifted to zero and positives kept as they are.
            Thickness = Math.Max(thickness, 0.0f);
            // The clipped thickness extends only the bottom of the bounds, by that amount.
            Bounds = apex.Bounds.AdjustSides(0, 0, 0, Math.Max(thickness, 0.0f));
        }
        /// <value>
        /// The area of the apex.
        /// </value>
        public CircleF Apex { get; }

        /// <value>
        /// The thickness of the side of the disc.
        /// </value>
        public float Thickness { get; }

        /// <value>
        /// The bounding box of the disc.
        /// </value>
        public RectangleF Bounds { get; }

        /// <returns>Is a <see cref="PointF"/> over the disc (either side)?</returns>
        public bool Contains(PointF point)
        {
            // The bounds test is a cheap early exit before the circle tests.
            if (!Bounds.Contains(point, 0f))
                return false;
            // A point off the apex can still be on the lower face, found by moving it up by
            // Thickness and testing the apex.
            if (!Apex.Contains(point))
                return Apex.Contains(point.Move(0, -Thickness));
            return true;
        }

        /// <summary>
        /// Moves <c>this</c> by the two values.
        /// </summary>
        public DiscF Move(float dx, float dy)
        {
            // A new disc is built so the radius and thickness checks run again.
            var apex = new CircleF(Apex.Centre.Move(dx, dy), Apex.Radius);
            return new DiscF(apex, Thickness);
        }
        /// <summary>
        /// Moves <c>this</c> so that its <see cref="CircleF.Centre"/> matches <paramref name="centre"/>.
        /// </summary>
        public DiscF MoveTo(PointF centre)
        {
            var apexCentre = Apex.Centre;
            return Move(centre.X - apexCentre.X, centre.Y - apexCentre.Y);
        }

        /// <returns>
        /// The vertex at <paramref name="vertex"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="vertex"/> is out of range.</exception>
        public PointF VertexAt(DiscVertex vertex)
        {
            return vertex switch
            {
                DiscVertex.ApexCentre => Apex.Centre,
                DiscVertex.BottomCentre => Apex.Centre.Move(0, Thickness),
                DiscVertex.ApexRight => Apex.PointAt(0),
                DiscVertex.BottomRight => Apex.PointAt(0).Move(0, Thickness),
                DiscVertex.ApexLeft => Apex.PointAt(180),
                DiscVertex.BottomLeft => Apex.PointAt(180).Move(0, Thickness),
                _ => throw new ArgumentOutOfRangeException(nameof(vertex), vertex, null),
            };
        }

        /// <returns>
        /// A <see cref="GraphicsPath"/> spanning the entire disc (<see cref="Apex"/> and <see cref="EdgePath"/>).
        /// </returns>
        public GraphicsPath FormPath
        {
            get
            {
                var path = new GraphicsPath();
                // A flat disc is just the apex circle, with no side.
                if (Thickness.Equals(0.0f))
                {
                    path.AddCircle(Apex);
                    return path;
                }
                var apexLeft = VertexAt(DiscVertex.ApexLeft);
                var apexRight = VertexAt(DiscVertex.ApexRight);
                var bottomLeft = VertexAt(DiscVertex.BottomLeft);
                var bottomRight = VertexAt(DiscVertex.BottomRight);
                var bottomArcBounds = Apex.Bounds;
                // The upper half of the apex is traced first, from left to right.
                path.AddArc(bottomArcBounds, 180.0f, 180.0f);
                path.AddLine(apexRight, bottomRight);
                // The lower half is traced on the same circle moved down by Thickness, closing the
                // outline.
                bottomArcBounds = bottomArcBounds.Move(0.0f, Thickness);
                path.AddArc(bottomArcBounds, 0.0f, 180.0f);
                path.AddLine(bottomLeft, apexLeft);
                path.CloseFigure();
                return path;
            }
        }

        /// <returns>
        /// A <see cref="GraphicsPath"/> describing the apex of the disc.
        /// </returns>
        public GraphicsPath ApexPath
        {
            get
            {
                var path = new GraphicsPath();
                path.AddCircle(Apex);
                return path;
            }
        }

        /// <returns>
        /// A <see cref="GraphicsPath"/> describing the side of the disc.
        /// </returns>
        public GraphicsPath SidePath
        {
            get
            {
                var path = new GraphicsPath();
                if (Thickness <= 0.0f)
                {
                    return path;
                }
                var apexLeft = VertexAt(DiscVertex.ApexLeft);
                var apexRight = VertexAt(DiscVertex.ApexRight);
                var bottomLeft = VertexAt(DiscVertex.BottomLeft);
                var bottomRight = VertexAt(DiscVertex.BottomRight);
                var bottomArcBounds = Apex.Bounds;
                // The first arc is swept backwards, from the left over the bottom to the right, so
                // the side lies between the apex bottom and the moved bottom.
                path.AddArc(bottomArcBounds, 180.0f, -180.0f);
                path.AddLine(apexRight, bottomRight);
                bottomArcBounds = bottomArcBounds.Move(0.0f, Thickness);
                path.AddArc(bottomArcBounds, 0.0f, 180.0f);
                path.AddLine(bottomLeft, apexLeft);
                path.CloseFigure();
                return path;
            }
        }

        /// <returns>
        /// A <see cref="GraphicsPath"/> describing the bottom half-circle of the apex of the disc.
        /// </returns>
        public GraphicsPath EdgePath
        {
            get
            {
                var path = new GraphicsPath();
                if (Thickness <= 0.0f)
                {
                    return path;
                }
                var bottomArcBounds = Apex.Bounds;
                // This is the lower half of the apex only; a flat disc has no visible edge and
                // gets an empty path.
                path.AddArc(bottomArcBounds, 0.0f, 180.0f);
                return path;
            }
        }
    }
}
