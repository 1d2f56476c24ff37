using System;
using System.Runtime.InteropServices;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Eto.Drawing
{
    /// <summary>
    /// A circle with single precision floating point coordinates.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CircleF : IComparable<CircleF>, IEquatable<CircleF>
    {
        #region Construction

        /// <summary>
        /// Initialises a new instance of the <see cref="CircleF"/> struct.
        /// </summary>
        /// <param name="centre">Centre of circle.</param>
        /// <param name="radius">Radius of circle. The value will be made not negative.</param>
        public CircleF(PointF centre, float radius)
        {
            // Assigning default first lets the struct constructor set the auto-properties through
            // their setters.
            this = default;
            Centre = centre;
            // A negative radius is mirrored, not rejected: -3 becomes 3. NaN stays NaN, which is
            // how Unset keeps its radius unset.
            Radius = Math.Abs(radius);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CircleF"/> struct.
        /// </summary>
        /// <param name="centreX">Centre X.</param>
        /// <param name="centreY">Centre Y.</param>
        /// <param name="radius">Radius.</param>
        public CircleF(float centreX, float centreY, float radius)
            : this(new PointF(centreX, centreY), radius)
        { }

        /// <returns>
        /// Inscribed circle of <paramref name="rectangle"/> (which is centred on the rectangle and radius equal to half the width or height of the
        /// rectangle, whichever is smaller). Radius will always be non-negative.
        /// <para>Runs in constant time.</para>
        /// </returns>
        public static CircleF InscribedCircle(RectangleF rectangle)
        {
            // Abs on both sides lets a rectangle with negative width or height still give a
            // non-negative radius; a 10 by 4 rectangle gives radius 2.
            var r = 0.5f * Math.Min(Math.Abs(rectangle.Height), Math.Abs(rectangle.Width));
            return new CircleF(rectangle.Centre(), r);
        }

        /// <returns>
        /// Circumscribed circle of <paramref name="rectangle"/> (which is centred on the rectangle and the radius equal to the half the
        /// length of its diagonals). Radius will always be non-negative.
        /// <para>Runs in constant time.</para>
        /// </returns>
        public static CircleF CircumscribedCircle(RectangleF rectangle)
        {
            // Half the diagonal is the distance from the centre to any corner: a 6 by 8 rectangle
            // gives radius 5.
            return new CircleF(rectangle.Centre(), rectangle.Centre().Distance(rectangle.TopLeft));
        }

        /// <returns>Circle through the two points, with origin at the midpoint.</returns>
        public static CircleF ThroughPoints(PointF p0, PointF p1)
        {
            // The midpoint is the centre and half the span is the radius, so p0 (0,0) and p1 (4,0)
            // give centre (2,0) and radius 2.
            return new CircleF(0.5f * p0 + 0.5f * p1, 0.5f * p0.Distance(p1));
        }

        /// <returns>Circle through the three points (which have to be distinct), or, if the points are colinear, <see cref="Unset"/>.</returns>
        public static CircleF ThroughPoints(PointF p0, PointF p1, PointF p2)
        {
            // The three-point construction is done in 3D with z set to zero, so the result lies in
            // world XY.
            var circle = new Circle(p0.To3d(), p1.To3d(), p2.To3d());
            // Colinear or repeated points give an invalid circle, which is reported as Unset
            // rather than as an exception.
            if (!circle.IsValid)
            {
                return Unset;
            }
            return new CircleF(circle.Center.ToPointF(), (float)circle.Radius);
        }

        /// <value>
        /// Empty circle (origin 0,0, radius 0). Equal to the <c>default</c> of <see cref="CircleF"/>.
        /// <para>Runs in constant time.</para>
        /// </value>
        public static CircleF Empty => new CircleF(PointF.Empty, 0.0f);
        /// <value>
        /// An unset circle - one that has one or more of its values set to <see cref="float.NaN"/>.
        /// <para>Runs in constant time.</para>
        /// </value>
        public static CircleF Unset => new CircleF(new PointF(float.NaN, float.NaN), float.NaN);

        /// <returns>
        /// A <see cref="System.String"/> that represents the circle. Example:<br/>
        /// <c>0.12345,0.12345 (1.23456)</c>
        /// </returns>
        public override string ToString()
        {
            return Centre + " (" + Radius + ")";
        }

        /// <summary>
        /// Implicitly converts <paramref name="circle"/> to a <see cref="RectangleF"/> bounding box.
        /// <para>Runs in constant time.</para>
        /// </summary>
        public static implicit operator RectangleF(CircleF circle)
        {
            // Abs guards against a radius that was set negative through the mutable property after
            // construction.
            PointF center = circle.Centre;
            float radius = Math.Abs(circle.Radius);
            var left = center.X - radius;
            var right = center.X + radius;
            var bottom = center.Y - radius;
            var top = center.Y + radius;
            // FromSides gets left, bottom, right, top; with centre (5,5) and radius 2 the box
            // spans 3 to 7 on both axes.
            return RectangleF.FromSides(left, bottom, right, top);
        }
        /// <summary>
        /// Implicitly converts <paramref name="circle"/> to <see cref="Rhino.Geometry.Circle"/>. The circle plane will be aligned to world XY.
        /// <para>Runs in constant time.</para>
        /// </summary>
        public static implicit operator Circle(CircleF circle)
        {
            return new Circle(circle.Centre.To3d(), circle.Radius);
        }
        /// <summary>
        /// Implicitly converts <paramref name="circle"/> to  <see cref="CircleF"/>.
        /// <para>Runs in constant time.</para>
        /// </summary>
        public static implicit operator CircleF(Circle circle)
        {
            // Only the plane origin and the radius are kept; any tilt of the plane is dropped and
            // the radius is narrowed to float.
            return new CircleF(circle.Plane.Origin.ToPointF(), (float)circle.Radius);
        }

        #endregion

        #region Properties

        /// <value>
        /// The centre of the circle.
        /// This value is mutable.
        /// </value>
        public PointF Centre { get; set; }

        /// <value>
        /// The radius (from the centre to the boundary of the circle) of the circle.
        /// This value is mutable.
        /// </value>
        public float Radius { get; set; }
        /// <summary>
        /// The bounding box of the circle.
        /// <para>Runs in constant time.</para>
        /// </summary>
        public RectangleF Bounds => RectangleF.FromCenter(Centre, new SizeF(2.0f * Radius, 2.0f * Radius));

        /// <value>
        /// The area enclosed by the circle.
        /// <para>Runs in constant time.</para>
        /// </value>
        public float Area => (float)Math.PI * Radius * Radius;
        /// <value>
        /// The circumference of the circle.
        /// <para>Runs in constant time.</para>
        /// </value>
        public float Circumference => 2.0f * (float)Math.PI * Radius;
        /// <value>
        /// The equation of the circle.
        /// <para>Runs in constant time.</para>
        /// </value>
        public CircleEquation Equation => new CircleEquation(Centre.X, Centre.Y, Radius);

        /// <value>
        /// Is the circle empty (<see cref="Radius"/> equals zero)?
        /// </value>
        public bool IsEmpty => Radius.Equals(0.0f);
        /// <value>
        /// Is any part of the circle <seealso cref="float.NaN"/>?
        /// </value>
        public bool IsUnset => float.IsNaN(Radius) || float.IsNaN(Centre.X) || float.IsNaN(Centre.Y);

        #endregion

        /// <summary>
        /// Grows the radius by amount, or shrinks it if amount is negative, stopping at zero:
        /// radius 3 offset by -5 gives radius 0, not -2.
        /// </summary>
        public CircleF Offset(float amount)
        {
            var radius = Math.Max(Radius + amount, 0);
            return new CircleF(Centre, radius);
        }

        /// <summary>
        /// Calculates the point on the circle with the given <paramref name="angle"/> (measured counter-clockwise from positive x-axis, i.e.
        /// so that <c>0°, 90°, 180°, 270°</c> measure the rightmost point, top, leftmost, and bottom, respectively.
        /// <para>Runs in constant time.</para>
        /// </summary>
        /// <param name="angle">Angle, in degrees from the positive x-axis.</param>
        /// <returns><see cref="PointF"/> on the edge of the circle.</returns>
        public PointF PointAt(float angle)
        {
            // Degrees to radians, since Math.Cos and Math.Sin take radians; 90 becomes about
            // 1.5708.
            angle *= 0.017453292f;
            var x = Centre.X + Radius * (float)Math.Cos(angle);
            var y = Centre.Y + Radius * (float)Math.Sin(angle);
            return new PointF(x, y);
        }
        /// <param name="angle">Angle, in degrees from the positive x-axis.</param>
        /// <param name="radius">Radius in terms of a percentage of the circle small radius, i.e. <c>0.5</c> is a radius half of <see cref="Radius"/>.</param>
        public PointF PointIn(float angle, float radius)
        {
            // Degrees to radians; radius here is a fraction of Radius, so 0.5 on a circle of
            // radius 10 lands 5 from the centre.
            angle *= 0.017453292f;
            var x = Centre.X + Radius * radius * (float)Math.Cos(angle);
            var y = Centre.Y + Radius * radius * (float)Math.Sin(angle);
            return new PointF(x, y);
        }

        /// <summary>
        /// Does the circle contain the <paramref name="point"/> (either interior or edge)?
        /// <para>Runs in constant time.</para>
        /// </summary>
        public bool Contains(PointF point)
        {
            // The edge counts as inside because the test is less-than-or-equal.
            return Centre.Distance(point) <= Radius;
        }

        /// <summary>
        /// Finds the closest point on the outline of the circle to <paramref name="point"/>.
        /// <para>Runs in constant time.</para>
        /// </summary>
        public PointF ClosestPointOnEdge(PointF point)
        {
            // When point equals Centre the direction is zero-length, so the result rests on what
            // Unitize returns for a zero vector.
            var v = Centre.SizeTo(point).Unitize();
            v *= Radius;
            return Centre + v;
        }
        /// <summary>
        /// Finds the closest point to <paramref name="point"/> on the disc (circle, interior).
        /// <para>Runs in constant time.</para>
        /// </summary>
        public PointF ClosestPointOnDisc(PointF point)
        {
            // Points inside or on the disc come back unchanged; only outside points are projected
            // to the edge.
            if (point.Distance(Centre) <= Radius)
            {
                return point;
            }
            return ClosestPointOnEdge(point);
        }

        /// <returns>
        /// Distance from <paramref name="point"/> to the edge (boundary) of the circle.
        /// <para>Runs in constant time.</para>
        /// </returns>
        public float DistanceToEdge(PointF point)
        {
            // Symmetric: with radius 5, points at distance 3 and 7 from the centre are both 2 from
            // the edge.
            return Math.Abs(point.Distance(Centre) - Radius);
        }
        /// <returns>
        /// Distance from <paramref name="point"/> to the disc (interior including the edge) of the circle,
        /// or zero if <paramref name="point"/> lies in the disc.
        /// <para>Runs in constant time.</para>
        /// </returns>
        public float DistanceToDisc(PointF point)
        {
            // Negative means inside, so inside points return zero and only outside points return
            // their gap.
            var distSigned = point.Distance(Centre) - Radius;
            if (distSigned <= 0f)
            {
                return 0f;
            }
            return Math.Abs(distSigned);
        }

        /// <param name="deviation">Maximum distance between the circle edge and division polygon.</param>
        public PointF[] Divide(double deviation)
        {
            // A zero radius would divide by zero in the Acos step, so a closed polygon of four
            // points, all at the centre, is returned.
            if (Radius.Equals(0f))
            {
                return new[] { PointAt(0), PointAt(90), PointAt(270), PointAt(0) };
            }
            // The floor avoids a zero deviation, where Acos(1) would give a zero step angle and an
            // infinite segment count.
            deviation = Math.Max(deviation, 1e-12);
            // The ceiling keeps the Acos argument at 0.5 or more, so the step is at most 60
            // degrees and there are at least 6 segments.
            deviation = Math.Min(deviation, 0.5 * Radius);
            // This is half the angle whose chord sags by deviation; radius 10 with deviation 0.5
            // gives about 0.318 rad, so n is floor(19.8) = 19.
            double angle = Math.Acos((Radius - deviation) / Radius);
            int n = (int)Math.Floor(2.0 * Math.PI / angle);
            var points = new PointF[n + 1];
            for (int i = 0; i < n; i++)
            {
                angle = 2.0 * Math.PI * i / n;
                points[i] = PointAt((float)(angle * (180.0 / Math.PI)));
            }
            // The last point repeats the first to close the polygon, so the array holds n + 1
            // points.
            points[n] = points[0];
            return points;
        }

        /// <returns>
        /// Relation between circle <paramref name="a"/> and circle <paramref name="b"/> (are the intersecting, disjoint, is one inside the other...).
        /// <para>Runs in constant time.</para>
        /// </returns>
        public static ShapeRelation Relation(CircleF a, CircleF b)
        {
            float distCentreDelta = a.Centre.Distance(b.Centre);
            float radiusDelta = a.Radius - b.Radius;
            // Concentric circles are handled first; the strict tests below would not catch equal
            // centres with equal radii.
            if (distCentreDelta < 1e-16)
            {
                if (Math.Abs(radiusDelta) < 1e-16)
                {
                    return ShapeRelation.Coincident;
                }
                if (radiusDelta < 0f)
                {
                    return ShapeRelation.AInsideB;
                }
                return ShapeRelation.BInsideA;
            }
            // One circle is inside the other when the centre gap is less than the radius
            // difference: a r5 and b r2 four apart gives 4 < 3, false, so they are not nested.
            if (distCentreDelta < radiusDelta)
            {
                return ShapeRelation.BInsideA;
            }
            if (distCentreDelta < -radiusDelta)
            {
                return ShapeRelation.AInsideB;
            }
            // Circles that touch at one point from outside satisfy neither test and are reported
            // as Intersecting.
            if (distCentreDelta > a.Radius + b.Radius)
            {
                return ShapeRelation.Disjoint;
            }
            return ShapeRelation.Intersecting;
        }
        /// <returns>
        /// Relation between circle <paramref name="a"/> and rectangle <paramref name="b"/> (are the intersecting, disjoint, is one inside the other...).
        /// This function is less optimised than the two-circle analogous implementation of <see cref="Relation(CircleF,CircleF)"/> and more expensive,
        /// but practically usually <paramref name="a"/>'s dimensions will be comparable to those of <paramref name="b"/>.
        /// </returns>
        public static ShapeRelation Relation(CircleF a, RectangleF b)
        {
            // A distance of zero to the nearest point of the rectangle means the centre lies
            // within it.
            var distClosest = a.Centre.Distance(b.ClosestPointIn(a.Centre));
            // If even the nearest point of the rectangle is beyond the radius, nothing overlaps.
            if (distClosest > a.Radius)
            {
                return ShapeRelation.Disjoint;
            }
            // Despite its name, distFurthest is the distance to the closest point on the rectangle
            // outline, which differs from distClosest when the centre is inside.
            var distFurthest = a.Centre.Distance(b.ClosestPointOn(a.Centre));
            var distDiagonal = a.Centre.Distance(b.FurthestPoint(a.Centre));
            // If the nearest outline point is inside the circle, the outline reaches into the
            // circle; whether the far corner does too decides containment.
            if (distFurthest < a.Radius)
            {
                if (distDiagonal < a.Radius)
                {
                    return ShapeRelation.BInsideA;
                }
                return ShapeRelation.Intersecting;
            }
            // The circle is inside the rectangle only when its centre is inside and every outline
            // point stays farther than the radius.
            if (b.Contains(a.Centre, 0f) && distFurthest > a.Radius)
            {
                return ShapeRelation.AInsideB;
            }
            return ShapeRelation.BInsideA;
        }
        #region IComparable<CircleF>

        /// <summary>
        /// Clumsy sorting of circles, compares <see cref="Centre"/> X, then <see cref="Centre"/> Y and lastly <see cref="Radius"/>.
        /// </summary>
        public int CompareTo(CircleF other)
        {
            int result;
            // Ordering is lexicographic: X first, Y breaks ties, Radius is last.
            result = Centre.X.CompareTo(other.Centre.X);
            if (result != 0)
            {
                return result;
            }
            result = Centre.Y.CompareTo(other.Centre.Y);
            if (result != 0)
            {
                return result;
            }
            return Radius.CompareTo(other.Radius);
        }

        #endregion
        #region IEquatable<CircleF>

        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// True if <see cref="Centre"/> and <see cref="Radius"/> are equal.
        /// <para>Runs in constant time.</para>
        /// </returns>
        public bool Equals(CircleF other)
        {
            // Float Equals is used, which treats NaN as equal to NaN, so two Unset circles compare
            // equal.
            if (!Centre.Equals(other.Centre))
            {
                return false;
            }
            return Radius.Equals(other.Radius);
        }

        #endregion
    }

    /// <summary>
    /// Implicit circle of the form <c>(x - h)² + (y - k)² - r² = 0</c>.
    /// </summary>
    public readonly struct CircleEquation
    {
        /// <summary>
        /// The squared radius is stored so Evaluate needs no square root.
        /// </summary>
        private readonly float _h, _k, _r2;

        /// <param name="x">X of the circle center.</param>
        /// <param name="y">Y of the circle center.</param>
        /// <param name="radius">Radius of the circle.</param>
        public CircleEquation(float x, float y, float radius)
        {
            _h = x;
            _k = y;
            _r2 = radius * radius;
        }

        /// <returns>The value of the circle equation.</returns>
        public float Evaluate(float x, float y)
        {
            var dx = x - _h;
            var dy = y - _k;
            // Negative inside, zero on the circle, positive outside: centre (0,0) r 2 at (1,0)
            // gives 1 - 4 = -3.
            return dx * dx + dy * dy - _r2;
        }

        /// <summary>
        /// The radius is rebuilt from the stored square, so the sign of the original radius does
        /// not show.
        /// </summary>
        public override string ToString() => string.Format(
            "(x-{0:0.00})² + (y-{1:0.00})² - {2:0.00}² = 0",
            _h,
            _k,
            Math.Sqrt(_r2)
        );
    }
}
