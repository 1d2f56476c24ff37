/*
 * Represents a point of the hyperbolic plane in the hyperboloid model, where X and Y are free and
 * T is derived so that T² − X² − Y² = 1 with T ≥ 1. Distances use the Minkowski product, and the
 * Poincaré conversions go to and from the unit disc or a Rhino circle. Transformations are boosts
 * along x, y or any direction. Dilate and Rotate use RapidityOf to find the boost that carries the
 * origin to the centre. They undo that boost, act about the origin, and redo it.
 */
using Grasshopper2;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace VectorComponents.Hyperbolic
{
    public readonly struct HyPoint
    {
        public HyPoint(double x, double y)
        {
            X = x;
            Y = y;
            // Deriving T here keeps every constructed point on the upper sheet; the origin has T =
            // 1.
            T = System.Math.Sqrt(1 + X * X + Y * Y);
        }

        public double X { get; }
        public double Y { get; }
        public double T { get; }

        public double DistanceTo(HyPoint other)
        {
            // The Minkowski product of two points on the sheet is at least 1, and its acosh is the
            // hyperbolic distance.
            return Maths.Acosh(T * other.T - X * other.X - Y * other.Y);
        }

        /// <summary>
        /// Uses plain X and Y differences from this point; if a or b coincides with it, the
        /// division is 0/0 and the result is NaN.
        /// </summary>
        public double AngleBetween(HyPoint a, HyPoint b)
        {
            double ax = a.X - X;
            double ay = a.Y - Y;
            double bx = b.X - X;
            double by = b.Y - Y;

            double cross = ax * bx + ay * by;
            double am = System.Math.Sqrt(ax * ax + ay * ay);
            double bm = System.Math.Sqrt(bx * bx + by * by);
            return System.Math.Acos(cross / (am * bm));
        }

        public double DotProduct(HyPoint other)
        {
            return X * other.X + Y * other.Y;
        }

        #region Poincaré disc model conversions

        public Point2d ToPoincareDisc()
        {
            // https://en.wikipedia.org/wiki/Poincar%C3%A9_disk_model
            double iv = 1.0 / (T + 1.0);
            return new Point2d(X * iv, Y * iv);
        }

        public Point3d ToPoincareDisc(Circle disc)
        {
            Point3d p = ToPoincareDisc().To3d();
            p *= disc.Radius;
            p.Transform(Transform.PlaneToPlane(Plane.WorldXY, disc.Plane));
            return p;
        }

        public static HyPoint FromPoincareDisc(Point2d point)
        {
            double cx = point.X;
            double cy = point.Y;

            // Inverse of the projection: 0.414 gives div ≈ 0.828 and x ≈ 1.0 again. Points on or
            // outside the unit circle are rejected.
            double div = 1 - (cx * cx + cy * cy);
            if (div <= 0) throw new System.ArgumentException("Point lies on or beyond the Poincaré disc.");

            double x = 2 * cx / div;
            double y = 2 * cy / div;
            return new HyPoint(x, y);
        }

        #endregion

        #region Transformations

        public HyPoint TranslateX(double dx)
        {
            double cx = Maths.Cosh(dx);

            // A boost in the x–t plane with T recomputed by the constructor; from the origin it
            // gives x = sinh dx and T = cosh dx, so DistanceTo(Origin) returns dx.
            return new HyPoint(
                x: Maths.Sinh(dx) * T + cx * X,
                y: Y
            );
        }

        public HyPoint TranslateY(double dy)
        {
            double cy = Maths.Cosh(dy);

            double y = Maths.Sinh(dy) * T + cy * Y;

            return new HyPoint(
                x: X,
                y: y
            );
        }

        public HyPoint Translate(double dx, double dy)
        {
            // Axis-aligned moves use the single-axis boosts, and a zero move returns this point
            // itself.
            if (dx.Equals(0)) return dy.Equals(0) ? this : TranslateY(dy);
            if (dy.Equals(0)) return TranslateX(dx);

            double d = System.Math.Sqrt(dx * dx + dy * dy);

            if (System.Math.Abs(d) < 1e-12) return this;

            double ux = dx / d;
            double uy = dy / d;

            double cd = Maths.Cosh(d);
            double sd = Maths.Sinh(d);

            // Boost of rapidity d along (ux, uy): only the component along that direction changes,
            // by (cosh d − 1) times its projection plus sinh d times T.
            double along = (cd - 1) * (ux * X + uy * Y) + sd * T;
            double x = X + along * ux;
            double y = Y + along * uy;

            return new HyPoint(x, y);
        }

        private static void RapidityOf(HyPoint p, out double rx, out double ry)
        {
            double r = System.Math.Sqrt(p.X * p.X + p.Y * p.Y);
            // log(r + T) equals asinh r, the rapidity that carries the origin to p; its ratio to r
            // tends to 1 as r nears 0, which the fallback uses.
            double s = r < 1e-12 ? 1.0 : System.Math.Log(r + p.T) / r;
            rx = s * p.X;
            ry = s * p.Y;
        }

        public HyPoint Dilate(HyPoint centre, double factor)
        {
            RapidityOf(centre, out double rx, out double ry);
            // Translating by the negated rapidity moves the centre to the origin.
            HyPoint relative = Translate(-rx, -ry);
            double x = factor * relative.X;
            double y = factor * relative.Y;
            HyPoint scaled = new HyPoint(x, y);
            return scaled.Translate(rx, ry);
        }

        public HyPoint Rotate(HyPoint centre, double angle)
        {
            // Rotation is done about the origin after moving the centre there, then the point is
            // translated back to the centre.
            RapidityOf(centre, out double rx, out double ry);
            HyPoint relative = Translate(-rx, -ry);
            var cos = System.Math.Cos(angle);
            var sin = System.Math.Sin(angle);
            // A Euclidean rotation of X and Y fixes the origin and leaves T unchanged.
            double x = relative.X * cos - relative.Y * sin;
            double y = relative.X * sin + relative.Y * cos;
            return new HyPoint(x, y).Translate(rx, ry);
        }

        #endregion

        public static HyPoint Origin { get; } = new HyPoint(0, 0);
    }
}
