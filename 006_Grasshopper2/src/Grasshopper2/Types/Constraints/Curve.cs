using Grasshopper2.Extensions;
using Point = Rhino.Geometry.Point3d;
using Vector = Rhino.Geometry.Vector3d;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// Contains the geometry for the edge of a geometric constraint graph.
/// Edge curves may be line segments, circles or circular arcs.
/// </summary>
public sealed class Curve {

    #region Static methods
    /// <summary>
    /// Creates a new line segment.
    /// </summary>
    /// <param name="a">Start point.</param>
    /// <param name="b">End point.</param>
    public static Curve CreateLine(Rhino.Geometry.Point2d a, Rhino.Geometry.Point2d b) =>
        new Curve(a, b, 0);

    /// <summary>
    /// Creates a new circle.
    /// </summary>
    /// <param name="centre">Centre point.</param>
    /// <param name="radius">Defining radius point.</param>
    public static Curve CreateCircle(Rhino.Geometry.Point2d centre, Rhino.Geometry.Point2d radius) =>
        new Curve(centre, radius, double.NaN);

    /// <summary>
    /// Creates a new circular arc.
    /// </summary>
    /// <param name="a">Start point.</param>
    /// <param name="b">End point.</param>
    /// <param name="bulge"><inheritdoc cref="ComputeArc" path="/param[@name='bulge']/node()"/></param>
    public static Curve CreateArc(Rhino.Geometry.Point2d a, Rhino.Geometry.Point2d b, double bulge) =>
        new Curve(a, b, bulge);

    /// <summary>
    /// Creates a new arc from three points through which it passes.
    /// </summary>
    /// <param name="a">Start point.</param>
    /// <param name="b">End point.</param>
    /// <param name="c">Any point on the arc between <paramref name="a"/> and <paramref name="b"/>.</param>
    public static Curve CreateArc(Rhino.Geometry.Point2d a, Rhino.Geometry.Point2d b, Rhino.Geometry.Point2d c) {
        // Coincident start and end points give a NaN bulge, so the result is a circle through
        // the start point with the interior point diametrically opposite.
        double bulge = ComputeBulgeFlexible(a, b, c);
        if (double.IsNaN(bulge)) {
            return CreateCircle(0.5 * a + 0.5 * c, a);
        }
        return new Curve(a, b, bulge);
    }

    /// <summary>
    /// Converts a Rhino line to a Grasshopper line.
    /// </summary>
    /// <param name="line">Rhino line to convert.</param>
    public static implicit operator Curve(Rhino.Geometry.Line line) =>
        new Curve(line.From.To2d(), line.To.To2d(), 0);

    /// <summary>
    /// Converts a Rhino circle to a Grasshopper circle.
    /// </summary>
    /// <param name="circle">Rhino circle to convert.</param>
    public static implicit operator Curve(Rhino.Geometry.Circle circle) =>
        new Curve(
            circle.Center.To2d(),
            circle.PointAt(0).To2d(),
            double.NaN);

    /// <summary>
    /// Converts a Rhino arc to a Grasshopper arc.
    /// </summary>
    /// <param name="arc">Rhino arc to convert.</param>
    public static implicit operator Curve(Rhino.Geometry.Arc arc) =>
        CreateArc(
            arc.StartPoint.To2d(),
            arc.EndPoint.To2d(),
            arc.MidPoint.To2d());

    #region Private Helpers
    /// <summary>
    /// Epsilon is used only for exact-degeneracy tests such as zero length or zero bulge, while
    /// Tolerance is the looser bound for comparing two measured values.
    /// </summary>
    internal const double Epsilon = 1e-32;
    internal const double Tolerance = 1e-12;

    internal static bool IsZero(double number) => Math.Abs(number) < Epsilon;

    internal static bool AreEqual(double a, double b) => Math.Abs(b - a) < Tolerance;

    /// <summary>
    /// <inheritdoc cref="ComputeBulge(Point2d, Point2d, Point2d)" path="/summary/node()"/>
    /// </summary>
    /// <param name="arc">Arc from which to extract the start, end and mid point.</param>

    public static double ComputeBulge(Rhino.Geometry.Arc arc) =>
        ComputeBulge(arc.StartPoint, arc.EndPoint, arc.MidPoint);

    /// <summary>
    /// Computes a number which represents the distance and direction from the midpoint of a line segment to an arc it.
    /// </summary>
    /// <param name="a">Start point.</param>
    /// <param name="b">End point.</param>
    /// <param name="m">Mid point.</param>
    /// <returns>The ratio of the distance between a chord and its arc, to the length of the chord.</returns>
    public static double ComputeBulge(Rhino.Geometry.Point2d a, Rhino.Geometry.Point2d b, Rhino.Geometry.Point2d m) =>
            ComputeBulge(a.To3d(), b.To3d(), m.To3d());

    /// <summary>
    /// Bulge is the perpendicular distance from m to the infinite chord line divided by the chord
    /// length, signed positive when m lies to the left of a to b. For a=(0,0), b=(2,0), m=(1,1)
    /// this gives 1/2 = 0.5.
    /// </summary>
    private static double ComputeBulge(Point a, Point b, Point m) {
        var line = new Rhino.Geometry.Line(a, b);
        double length = line.Length;
        // A zero-length chord has no direction, so NaN is returned instead of dividing by zero.
        if (length < Epsilon) {
            return double.NaN;
        }

        // Passing false measures against the infinite line, so a mid point beyond the chord ends
        // still yields its true offset.
        double distance = line.DistanceTo(m, false);
        double bulge = distance / length;

        // Near-zero ratios snap to exactly zero, so the constructor classifies the curve as a
        // line.
        if (bulge < Epsilon) {
            return 0;
        }

        // The sign comes from the Z of the cross product in the XY plane, and negative means m
        // lies to the right of the chord.
        if (Vector.CrossProduct(line.Direction, m - a).Z < 0)
            return -bulge;

        return bulge;
    }

    /// <summary>
    /// <inheritdoc cref="ComputeBulge(Point2d, Point2d, Point2d)"/>
    /// When the start and end points are coincident, defaults to unset.
    /// </summary>
    /// <returns>The ratio of the distance between a chord and its arc, to the length of the chord.</returns>
    public static double ComputeBulgeFlexible(Rhino.Geometry.Point2d a, Rhino.Geometry.Point2d b, Rhino.Geometry.Point2d interior) {
        double d = a.DistanceTo(b);
        if (d < Epsilon) {
            return double.NaN;
        }

        // The arc through a, interior and b supplies the true mid point, so any interior point of
        // the same arc gives the same bulge.
        var arc = new Rhino.Geometry.Arc(a.To3d(), interior.To3d(), b.To3d());
        return ComputeBulge(a.To3d(), b.To3d(), arc.MidPoint);
    }

    /// <summary>
    /// Calculates the mid point of an arc from its chord and bulge parameters.
    /// </summary>
    /// <param name="a">Start point.</param>
    /// <param name="b">End point.</param>
    /// <param name="bulge"><inheritdoc cref="ComputeArc" path="/param[@name='bulge']/node()"/></param>
    /// <returns>The mid point of the arc as defined by the specified chord and bulge.</returns>
    public static Rhino.Geometry.Point2d ComputeMidPoint(Rhino.Geometry.Point2d a, Rhino.Geometry.Point2d b, double bulge) {
        // A bulge of exactly zero returns the chord midpoint without building the perpendicular.
        Rhino.Geometry.Point2d m = 0.5 * a + 0.5 * b;
        if (bulge.Equals(0)) {
            return m;
        }

        // Rotating the chord a quarter turn counterclockwise gives a left-pointing vector of chord
        // length, so the offset is bulge times chord length. For a=(0,0), b=(2,0), bulge 0.5 the
        // result is (1,0)+0.5*(0,2)=(1,1).
        Rhino.Geometry.Vector2d d = b - a;
        d = new Rhino.Geometry.Vector2d(-d.Y, d.X);
        return m + (bulge * d);
    }

    /// <summary>
    /// Calculates the shortest rhino arc that spans the specified interval based on the
    /// defined bulge measure.
    /// </summary>
    /// <param name="a">Start point.</param>
    /// <param name="b">End point.</param>
    /// <param name="bulge">Most to the left or right the arc can curve away from the chord.</param>
    /// <returns>The shortest possible arc that spans the specified interval.</returns>
    public static Rhino.Geometry.Arc ComputeArc(Rhino.Geometry.Point2d a, Rhino.Geometry.Point2d b, double bulge) {
        // The three-point arc runs from a through the bulge mid point to b, which fixes both the
        // side and the sweep.
        Rhino.Geometry.Point2d m = ComputeMidPoint(a, b, bulge);
        return new Rhino.Geometry.Arc(a.To3d(), m.To3d(), b.To3d());
    }
    #endregion
    #endregion

    /// <summary>
    /// P selects the curve kind: NaN makes a circle where a is the centre and b a point on the rim,
    /// a value within Epsilon of zero makes a line, and anything else makes an arc.
    /// </summary>
    internal Curve(Rhino.Geometry.Point2d a, Rhino.Geometry.Point2d b, double p) {
        A = a;
        B = b;
        P = p;
        if (double.IsNaN(p)) {
            Type = EdgeType.Circle;
        }
        else if (IsZero(p)) {
            Type = EdgeType.Line;
        }
        else {
            // An arc needs distinct endpoints, because its mid point is offset along the chord
            // direction and a zero chord would collapse the arc.
            if (IsZero(A.DistanceTo(B))) {
                throw new ArgumentException("Arc curves may not have coincident start and end points.");
            }

            Type = EdgeType.Arc;
        }
    }

    #region Internal Properties
    /// <summary>
    /// Start point.
    /// </summary>
    internal readonly Rhino.Geometry.Point2d A;
    /// <summary>
    /// End point.
    /// </summary>
    internal readonly Rhino.Geometry.Point2d B;
    /// <summary>
    /// Proportional constraining parameter of the edge curve.
    /// The exact meaning depends on the task at hand. NaN encodes a circle.
    /// </summary>
    internal readonly double P;
    #endregion
    #region Public Properties
    /// <summary>
    /// Curve type. Lines, arcs or circles.
    /// </summary>
    public EdgeType Type { get; }
    /// <summary>
    /// Length measure of the curve.
    /// </summary>
    public double Length => Type switch {
        EdgeType.Arc => ToArc().Length,
        EdgeType.Line => A.DistanceTo(B),
        EdgeType.Circle => A.DistanceTo(B) * 2 * Math.PI,
        _ => double.NaN,
    };
    /// <summary>
    /// Constraint radius of the curve.
    /// </summary>
    public double Radius => Type switch {
        EdgeType.Arc => ToArc().Radius,
        EdgeType.Line => double.PositiveInfinity,
        EdgeType.Circle => A.DistanceTo(B),
        _ => double.NaN,
    };
    /// <summary>
    /// Constraint centre of the curve.
    /// </summary>
    public Rhino.Geometry.Point2d Centre => Type switch {
        EdgeType.Circle => A,
        EdgeType.Arc => ToArc().Center.To2d(),
        _ => Rhino.Geometry.Point2d.Unset
    };
    /// <summary>
    /// Bounding box.
    /// </summary>
    public Rhino.Geometry.BoundingBox Bounds => Type switch {
        EdgeType.Line => new Rhino.Geometry.BoundingBox(A.To3d(), B.To3d()),
        EdgeType.Circle => new Func<Rhino.Geometry.Point2d, Rhino.Geometry.Vector2d, Rhino.Geometry.BoundingBox>(
            (p, d) => new Rhino.Geometry.BoundingBox((p - d).To3d(), (p + d).To3d()))(
                A, new Rhino.Geometry.Vector2d(A.DistanceTo(B), A.DistanceTo(B))),
        EdgeType.Arc => ToArc().BoundingBox(),
        _ => Rhino.Geometry.BoundingBox.Empty
    };
    #endregion
    #region Private Methods
    /// <summary>
    /// The arc is rebuilt on every call, so Length, Radius, Centre and Bounds each recompute it.
    /// </summary>
    internal Rhino.Geometry.Arc ToArc() => ComputeArc(A, B, P);
    internal Rhino.Geometry.Line ToLine() => new Rhino.Geometry.Line(A.To3d(), B.To3d());
    internal Rhino.Geometry.Circle ToCircle() => new Rhino.Geometry.Circle(A.To3d(), A.DistanceTo(B));
    #endregion
    #region Public Methods
    /// <summary>
    /// Evaluates the curve at a normalised parameter.
    /// </summary>
    /// <param name="t">A parameter between zero and one.</param>
    /// <returns>
    /// The point on the curve at the specified parameter.
    /// </returns>
    public Rhino.Geometry.Point2d PointAt(double t) => Type switch {
        EdgeType.Line => (1 - t) * A + t * B,
        EdgeType.Circle => new(
            A.X + Radius * Math.Cos(t * 2 * Math.PI),
            A.Y + Radius * Math.Sin(t * 2 * Math.PI)),
        EdgeType.Arc => new Func<Rhino.Geometry.Arc, Rhino.Geometry.Point2d>(
            it => it.PointAt(it.AngleDomain.ParameterAt(t)).To2d())(ToArc()),
        _ => throw new InvalidOperationException("Unknown curve type.")
    };

    /// <summary>
    /// Inverse of <see cref="PointAt(double)"/>.
    /// </summary>
    /// <param name="point">A 2d point to project onto the curve.</param>
    /// <returns>A normalised parameter value between zero and one.</returns>
    public double ParameterAt(Rhino.Geometry.Point2d point) => Type switch {
        EdgeType.Line => ToLine().ClosestParameter(point.To3d()).Clip(0, 1),
        EdgeType.Circle => new Func<double, double>(
            it => it < 0 ? it + (2 * Math.PI) : it)(
            Math.Atan2(point.Y - A.Y, point.X - A.X)) / (2 * Math.PI),
        EdgeType.Arc => new Func<Rhino.Geometry.Arc, double, double>(
            (arc, par) => arc.AngleDomain.NormalizedParameterAt(par))(
            ToArc(), ToArc().ClosestParameter(new(point.X, point.Y, 0))),
        _ => throw new InvalidOperationException("Unknown curve type.")
    };

    /// <summary>
    /// Finds the closest point on the curve to the specified point.
    /// </summary>
    /// <param name="point">The point to be matched.</param>
    /// <returns>The point on the curve nearest to the point.</returns>
    public Rhino.Geometry.Point2d ClosestPoint(Rhino.Geometry.Point2d point) => Type switch {
        EdgeType.Line => ToLine().ClosestPoint(point.To3d(), true).To2d(),
        EdgeType.Circle => new Func<Rhino.Geometry.Vector2d, Rhino.Geometry.Point2d>(
            v => v.Unitize() ? A + Radius * v : B)(point - A),
        EdgeType.Arc => ToArc().ClosestPoint(point.To3d()).To2d(),
        _ => throw new InvalidOperationException("Unknown curve type."),
    };

    /// <summary>
    /// Averages a collection of compatible edge curves. Circle curves can only be averaged
    /// with other circle curves.
    /// </summary>
    /// <param name="curves">Input curves.</param>
    /// <returns>The average curve.</returns>
    public static Curve Average(params Curve[] curves) {
        // Null or empty input returns null rather than throwing.
        if (curves.IsNullOrEmpty()) {
            return null;
        }

        // A single curve is returned as the same instance, not a copy.
        if (curves.Length == 1) {
            return curves[0];
        }

        Rhino.Geometry.Point2d a = Rhino.Geometry.Point2d.Origin;
        Rhino.Geometry.Point2d b = Rhino.Geometry.Point2d.Origin;
        double p = 0;
        // Each curve is weighted equally, so u is the reciprocal of the count. With four curves u
        // is 0.25.
        double u = 1d / curves.Length;
        bool isCircle = curves[0].Type == EdgeType.Circle;
        for (int i = 0; i < curves.Length; ++i) {
            a += u * curves[i].A;
            b += u * curves[i].B;
            // For circles P is NaN, so the sum stays NaN and the result is again a circle. For
            // mixed lines and arcs the averaged bulge decides the kind, so two arcs with opposite
            // bulges average to a line.
            p += u * curves[i].P;
            // The first curve fixes whether the batch is circles, and every later curve must match
            // or an ArgumentException is thrown, even after partial accumulation.
            if (isCircle) {
                if (curves[i].Type != EdgeType.Circle) {
                    throw new ArgumentException("All curves must be of compatible type.");
                }
            }
            else {
                if (curves[i].Type == EdgeType.Circle) {
                    throw new ArgumentException("All curves must be of compatible type.");
                }
            }
        }

        return new Curve(a, b, p);
    }
    #endregion
}
