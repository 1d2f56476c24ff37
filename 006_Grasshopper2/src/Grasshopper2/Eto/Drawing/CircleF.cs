/*
 * A mutable float circle that can be built from rectangles, two or three points, or a Rhino
 * circle. It converts to a RectangleF or a Rhino circle. Around this it offers point sampling in
 * degrees, distance and closest-point queries, polyline division and classification against
 * another circle or a rectangle. The constructors store the absolute radius, but the Radius setter
 * does not. Empty is a zero radius at the origin, and Unset is all NaN, which IsUnset detects.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Eto.Drawing
{
    public struct CircleF : IComparable<CircleF>, IEquatable<CircleF>
    {
        public CircleF(PointF centre, float radius)
        {
            Centre = centre;
            // A negative radius gives the same circle as its positive value.
            Radius = Math.Abs(radius);
        }

        public CircleF(float centreX, float centreY, float radius)
          : this(new PointF(centreX, centreY), radius)
        { }

        public static CircleF InscribedCircle(RectangleF rectangle)
        {
            // The shorter side decides: a 100×40 rectangle gives radius 20.
            float r = 0.5f * Math.Min(Math.Abs(rectangle.Height), Math.Abs(rectangle.Width));
            return new CircleF(rectangle.Centre(), r);
        }

        public static CircleF CircumscribedCircle(RectangleF rectangle)
        {
            // The radius is half the diagonal: a 30×40 rectangle gives 25.
            return new CircleF(rectangle.Centre(), rectangle.Centre().Distance(rectangle.TopLeft));
        }

        public static CircleF ThroughPoints(PointF p0, PointF p1)
        {
            // p0–p1 becomes the diameter: (0,0) and (4,0) give centre (2,0) and radius 2.
            return new CircleF(0.5f * p0 + 0.5f * p1, 0.5f * p0.Distance(p1));
        }

        public static CircleF ThroughPoints(PointF p0, PointF p1, PointF p2)
        {
            var circle = new Rhino.Geometry.Circle(p0.To3d(), p1.To3d(), p2.To3d());

            // When Rhino reports the circle invalid, Unset is returned, so callers should check
            // IsUnset.
            if (!circle.IsValid)
            {
                return Unset;
            }

            return new CircleF(circle.Center.ToPointF(), (float)circle.Radius);
        }

        public static CircleF Empty => new CircleF(PointF.Empty, 0);
        public static CircleF Unset => new CircleF(new PointF(float.NaN, float.NaN), float.NaN);

        public static implicit operator RectangleF(CircleF circle)
        {
            PointF centre = circle.Centre;
            // Abs is needed because a value set through the Radius property may be negative.
            float r = Math.Abs(circle.Radius);
            float left = centre.X - r;
            float right = centre.X + r;
            float top = centre.Y - r;
            float bottom = centre.Y + r;
            return RectangleF.FromSides(left, top, right, bottom);
        }

        public static implicit operator Rhino.Geometry.Circle(CircleF circle)
        {
            return new Rhino.Geometry.Circle(circle.Centre.To3d(), circle.Radius);
        }

        public static implicit operator CircleF(Rhino.Geometry.Circle circle)
        {
            return new CircleF((float)circle.Center.X, (float)circle.Center.Y, (float)circle.Radius);
        }

        public PointF Centre { get; set; }
        public float Radius { get; set; }

        public RectangleF Bounds => RectangleF.FromCenter(Centre, new SizeF(2 * Radius, 2 * Radius));
        public float Area => (float)Math.PI * Radius * Radius;
        public float Circumference => 2.0f * (float)Math.PI * Radius;
        public CircleEquation Equation => new CircleEquation(Centre.X, Centre.Y, Radius);

        public bool IsEmpty => Radius.Equals(0);

        public bool IsUnset
        {
            get
            {
                if (float.IsNaN(Radius))
                {
                    return true;
                }

                if (float.IsNaN(Centre.X) || float.IsNaN(Centre.Y))
                {
                    return true;
                }

                return false;
            }
        }

        public override string ToString()
        {
            return Centre.ToString() + " (" + Radius.ToString() + ")";
        }

        public CircleF Offset(float amount)
        {
            // Shrinking past zero stops at zero: radius 5 offset by −8 gives 0.
            float r = Math.Max(Radius + amount, 0f);
            return new CircleF(Centre, r);
        }

        public PointF PointAt(float angle)
        {
            // Converts degrees to radians (π/180).
            angle *= 0.017453292f;
            float x = Centre.X + Radius * (float)Math.Cos(angle);
            float y = Centre.Y + Radius * (float)Math.Sin(angle);
            return new PointF(x, y);
        }

        /// <summary>
        /// Here radius is a fraction of Radius: 0.5 lands halfway from the centre to the edge at
        /// that angle.
        /// </summary>
        public PointF PointIn(float angle, float radius)
        {
            angle *= 0.017453292f;
            float x = Centre.X + Radius * radius * (float)Math.Cos(angle);
            float y = Centre.Y + Radius * radius * (float)Math.Sin(angle);
            return new PointF(x, y);
        }

        public bool Contains(PointF point)
        {
            return Centre.Distance(point) <= Radius;
        }

        public PointF ClosestPointOnEdge(PointF point)
        {
            SizeF size = Centre.SizeTo(point).Unitize();
            size *= Radius;
            return Centre + size;
        }

        public PointF ClosestPointOnDisc(PointF point)
        {
            // Points inside or on the disc are returned unchanged.
            if (point.Distance(Centre) <= Radius)
            {
                return point;
            }
            return ClosestPointOnEdge(point);
        }

        public float DistanceToEdge(PointF point)
        {
            return Math.Abs(point.Distance(Centre) - Radius);
        }

        public float DistanceToDisc(PointF point)
        {
            // Points inside the disc have distance 0, unlike DistanceToEdge, which is measured
            // from the rim either way.
            float d = point.Distance(Centre) - Radius;
            if (d <= 0)
            {
                return 0f;
            }
            return Math.Abs(d);
        }

        public PointF[] Divide(double deviation)
        {
            if (Radius.Equals(0))
            {
                // With a zero radius, all four points sit on the centre, and the list is closed
                // like the general case.
                return new[] { PointAt(0), PointAt(90), PointAt(270), PointAt(0) };
            }

            // Deviation is held between 1e-12 and half the radius, so the cosine argument stays
            // between 0.5 and just under 1.
            deviation = Math.Max(deviation, 1e-12);
            deviation = Math.Min(deviation, 0.5 * Radius);

            // Example: radius 10 with deviation 0.5 gives acos(0.95) ≈ 0.3176 rad,
            // floor(6.283/0.3176) = 19 segments and 20 points. The largest deviation allowed gives
            // acos(0.5) = π/3, which is 6 segments.
            double dTheta = Math.Acos((Radius - deviation) / Radius);
            int segments = (int)Math.Floor(2 * Math.PI / dTheta);

            var points = new PointF[segments + 1];
            for (int i = 0; i < segments; i++)
            {
                dTheta = 2 * Math.PI * i / segments;
                points[i] = PointAt((float)(180 * dTheta / Math.PI));
            }
            // The last point repeats the first, which closes the polyline.
            points[segments] = points[0];

            return points;
        }

        public static ShapeRelation Relation(CircleF a, CircleF b)
        {
            float d = a.Centre.Distance(b.Centre);
            // r is positive when a is larger, so comparing the centre distance with r and −r tells
            // which circle, if either, fits inside the other.
            float r = a.Radius - b.Radius;

            if (d < 1e-16)
            {
                if (Math.Abs(r) < 1e-16)
                {
                    return ShapeRelation.Coincident;
                }

                // concentric
                if (r < 0f)
                {
                    return ShapeRelation.AInsideB;
                }

                return ShapeRelation.BInsideA;
            }

            // Example: a has radius 10, b has radius 3, and the centres are 5 apart, so r = 7; 5 <
            // 7 gives BInsideA. Touching cases (d equal to r, or to the sum of radii) fall through
            // to Intersecting.
            if (d < r)
            {
                return ShapeRelation.BInsideA;
            }

            if (d < -r)
            {
                return ShapeRelation.AInsideB;
            }

            if (d > a.Radius + b.Radius)
            {
                return ShapeRelation.Disjoint;
            }

            return ShapeRelation.Intersecting;
        }

        public static ShapeRelation Relation(CircleF a, RectangleF b)
        {
            // When the point ClosestPointIn returns for the centre lies beyond the radius, the
            // shapes do not overlap.
            if (a.Centre.Distance(b.ClosestPointIn(a.Centre)) > a.Radius)
            {
                return ShapeRelation.Disjoint;
            }

            // dNear and dFar measure from the centre to the nearest and furthest points of the
            // rectangle outline; together they tell whether the whole rectangle lies inside the
            // circle.
            float dNear = a.Centre.Distance(b.ClosestPointOn(a.Centre));
            float dFar = a.Centre.Distance(b.FurthestPoint(a.Centre));

            if (dNear < a.Radius)
            {
                if (dFar < a.Radius)
                {
                    return ShapeRelation.BInsideA;
                }

                return ShapeRelation.Intersecting;
            }

            // The circle is inside the rectangle only when its centre is in the rectangle and the
            // outline stays beyond the radius.
            if (b.Contains(a.Centre, 0f) && dNear > a.Radius)
            {
                return ShapeRelation.AInsideB;
            }

            return ShapeRelation.BInsideA;
        }

        /// <summary>
        /// Orders by centre X, then centre Y, then Radius.
        /// </summary>
        public int CompareTo(CircleF other)
        {
            int dx = Centre.X.CompareTo(other.Centre.X);
            if (dx != 0)
            {
                return dx;
            }

            int dy = Centre.Y.CompareTo(other.Centre.Y);
            if (dy != 0)
            {
                return dy;
            }

            return Radius.CompareTo(other.Radius);
        }

        /// <summary>
        /// Exact float comparison of centre and radius, with no tolerance.
        /// </summary>
        public bool Equals(CircleF other)
        {
            if (!Centre.Equals(other.Centre))
            {
                return false;
            }
            return Radius.Equals(other.Radius);
        }
    }
}
