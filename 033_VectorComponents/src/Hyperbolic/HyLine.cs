using System;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace VectorComponents.Hyperbolic;

/// <summary>Represents a geodesic in hyperbolic space.</summary>
public readonly struct HyLine
{
    /// <summary>Constructs a <see cref="HyLine"/> from the start and end points, in the Poincaré half-plane model.</summary>
    /// <param name="a">The line start point.</param>
    /// <param name="b">The line end point.</param>
    public HyLine(HyPoint a, HyPoint b)
    {
        A = a;
        B = b;
    }

    /// <summary>Gets the line's start point.</summary>
    public HyPoint A { get; }

    /// <summary>Gets the line's end point.</summary>
    public HyPoint B { get; }

    /// <summary>Gets the line's length (may be infinite).</summary>
    public double Length => A.DistanceTo(B);

    /// <summary>Computes a <see cref="HyPoint"/> located at the given parameter along this <see cref="HyLine"/>.</summary>
    /// <param name="parameter">The parameter along the <see cref="HyLine"/>. Should lie in the range [0, 1].</param>
    /// <returns>The point located at the given parameter.</returns>
    public HyPoint PointAt(double parameter)
    {
        // Interpolation along the geodesic on the hyperboloid: the weights sinh((1-t)d) and
        // sinh(t d) over sinh(d), with d the distance between the endpoints.
        double d = A.DistanceTo(B);
        if (!(d > 1e-12))
            return A;

        double wa = Math.Sinh((1 - parameter) * d) / Math.Sinh(d);
        double wb = Math.Sinh(parameter * d) / Math.Sinh(d);
        double x = wa * A.X + wb * B.X;
        double y = wa * A.Y + wb * B.Y;
        return new HyPoint(x, y);
    }

    /// <summary>Computes the parameter along this line at which the specified point lies.</summary>
    /// <remarks>The specified point is not necessarily on the line.</remarks>
    /// <param name="point">The point to test against (in the Poincaré half-plane model).</param>
    /// <returns>The parameter of the point's closest location along the line.</returns>
    public double ClosestParameter(HyPoint point)
    {
        var diff = new HyPoint(B.X - A.X, B.Y - A.Y);
        var to = new HyPoint(point.X - A.X, point.Y - A.Y);
        double d = diff.DotProduct(diff);
        // Both endpoints coincide, so there is no direction to project onto.
        if (Math.Abs(d) < 1e-32)
        {
            return 0.5; // Degenerate line — just pick the midpoint parameter.
        }

        // Euclidean projection in half-plane coordinates. Values outside [0, 1] mean the point
        // lies beyond an endpoint.
        return to.DotProduct(diff) / d;
    }

    /// <summary>
    /// Translates this <see cref="HyLine"/> from the Poincaré half-plane model to the Poincaré disc model. Note that <see cref="HyLine"/>s do not correspond 1-to-1 between
    /// the different models. Depending on the geometry of the particular <see cref="HyLine"/>, you may get an infinite arc instead of a line or an infinite line instead of an arc.
    /// </summary>
    /// <param name="line">If the return value is <see cref="PoincareLine.Linelike"/>, the resulting <see cref="Line"/> is returned through this parameter.</param>
    /// <param name="arc">If the return value is <see cref="PoincareLine.Arclike"/>, the resulting <see cref="Arc"/> is returned through this parameter.</param>
    /// <returns>Returns a value indicating whether the resulting model is arclike or linelike.</returns>
    public PoincareLine ToPoincareDisc(out Line line, out Arc arc)
    {
        var start = A.ToPoincareDisc().To3d();
        var end = B.ToPoincareDisc().To3d();
        // Endpoints that meet in the disc give neither a line nor an arc, and both outputs are
        // Unset.
        if (start.DistanceTo(end) < 1e-16)
        {
            arc = Arc.Unset;
            line = Line.Unset;
            return PoincareLine.Pointlike;
        }

        // The midpoint is only used to decide between a line and an arc and to build the
        // three-point arc.
        var midpoint = PointAt(0.5).ToPoincareDisc().To3d();

        line = new Line(start, end);
        // A midpoint within 1e-9 of the chord counts as straight, which covers geodesics through
        // the disc centre.
        if (line.DistanceTo(midpoint, limitToFiniteSegment: true) < 1e-9)
        {
            arc = Arc.Unset;
            return PoincareLine.Linelike;
        }

        // The three-point arc passes through the start, the mapped midpoint and the end.
        arc = new Arc(start, midpoint, end);
        return PoincareLine.Arclike;
    }

    /// <summary>
    /// Translates a <see cref="HyLine"/> from the Poincaré half-plane model to the Poincaré disc model. Note that <see cref="HyLine"/>s do not correspond 1-to-1 between
    /// the different models. Depending on the geometry of the particular <see cref="HyLine"/>, you may get an infinite arc instead of a line or an infinite line instead of an arc.
    /// </summary>
    /// <param name="disc">The circle defining the limits of the Poincaré disc.</param>
    /// <param name="line">If the return value is <see cref="PoincareLine.Linelike"/>, the resulting <see cref="Line"/> is returned through this parameter.</param>
    /// <param name="arc">If the return value is <see cref="PoincareLine.Arclike"/>, the resulting <see cref="Arc"/> is returned through this parameter.</param>
    /// <returns>Returns a value indicating whether the resulting model is arclike or linelike.</returns>
    public PoincareLine ToPoincareDisc(Circle disc, out Line line, out Arc arc)
    {
        var model = ToPoincareDisc(out line, out arc);

        // The model output lives on the unit disc; scaling to the radius happens before moving
        // onto the disc plane.
        var scaleTransform = Transform.Scale(Point3d.Origin, disc.Radius);
        var planeTransform = Transform.PlaneToPlane(Plane.WorldXY, disc.Plane) * scaleTransform;

        line.Transform(planeTransform);
        // The Unset output is transformed as well; callers should go by the returned model.
        arc.Transform(planeTransform);

        return model;
    }

    /// <summary>
    /// Computes the intersection between this <see cref="HyLine"/> and the specified other <see cref="HyLine"/>.
    /// </summary>
    /// <param name="other">Another <see cref="HyLine"/>.</param>
    /// <param name="x">If there is an intersection, the intersection point is returned through this parameter.</param>
    /// <returns>True if there is an intersection; otherwise false.</returns>
    public bool IntersectWith(HyLine other, out HyPoint x)
    {
        x = default;

        // Intersection is done in the disc, where geodesics are lines or circle arcs, and the
        // result is mapped back afterwards.
        var modelA = ToPoincareDisc(out Line lineA, out Arc arcA);
        if (modelA == PoincareLine.Pointlike)
        {
            return false;
        }

        var modelB = other.ToPoincareDisc(out Line lineB, out Arc arcB);
        if (modelB == PoincareLine.Pointlike)
        {
            return false;
        }

        var intersectA = Point3d.Unset;
        var intersectB = Point3d.Unset;

        if (arcA.IsValid)
        {
            if (arcB.IsValid)
            {
                Intersection.ArcArc(arcA, arcB, out intersectA, out intersectB);
            }
            else
            {
                // The arc's plane origin is its centre, so the full circle is intersected; points
                // outside the arc are filtered by the parameter test below.
                Intersection.LineCircle(lineB, new Circle(arcA.Plane, arcA.Radius), out _, out intersectA, out _, out intersectB);
            }
        }
        else if (arcB.IsValid)
        {
            Intersection.LineCircle(lineA, new Circle(arcB.Plane, arcB.Radius), out _, out intersectA, out _, out intersectB);
        }
        else
        {
            if (Intersection.LineLine(lineA, lineB, out double lineParamA, out double lineParamB, 1e-12, true))
            {
                // Averaging the two closest points absorbs numerical gaps between nearly meeting
                // segments.
                intersectA = 0.5 * lineA.PointAt(lineParamA) + 0.5 * lineB.PointAt(lineParamB);
            }
        }

        // Candidate hits are checked against both segments in half-plane parameters; the first one
        // inside [0, 1] on both is returned.
        if (intersectA.IsValid)
        {
            x = HyPoint.FromPoincareDisc(intersectA.To2d());
            double paramA = ClosestParameter(x);
            double paramB = other.ClosestParameter(x);
            if (0 <= paramA && paramA <= 1 && 0 <= paramB && paramB <= 1)
            {
                return true;
            }
        }

        if (intersectB.IsValid)
        {
            x = HyPoint.FromPoincareDisc(intersectB.To2d());
            double paramA = ClosestParameter(x);
            double paramB = other.ClosestParameter(x);
            if (0 <= paramA && paramA <= 1 && 0 <= paramB && paramB <= 1)
            {
                return true;
            }
        }

        // When both candidates fail, x may still hold a rejected point and must not be used.
        return false;
    }
}
