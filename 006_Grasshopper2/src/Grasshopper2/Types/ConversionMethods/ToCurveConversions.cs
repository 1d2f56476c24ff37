using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using static Grasshopper2.Maths;
using System.Linq;

namespace Grasshopper2.Types.ConversionMethods;

/// <summary>
/// Supplies static conversion methods.
/// </summary>
public class ToCurveConversions : ConversionRepository
{
    internal const double CircularTolerance = 0.001;
    internal const double LinearTolerance = 0.000001;

    /// <summary>
    /// The arc spans a full turn of 2 pi radians, so circles convert to closed arcs.
    /// </summary>
    private static Arc ToArc(Circle c) => new Arc(c, 2.0 * (double)Math.PI);

    /// <summary>
    /// Convert a <see cref="Point2d"/> to an Arc.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates a circular unit arc centered on the 2D point.")]
    public static void Convert(Point2d from, out Arc to) //Point2d -> Arc
    {
        Convert(from, out Circle c);

        to = ToArc(c);
    }
    /// <summary>
    /// Convert a <see cref="Point3d"/> to an Arc.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates a circular unit arc centered on the point.")]
    public static void Convert(Point3d from, out Arc to) //Point3d -> Arc
    {
        Convert(from, out Circle c);

        to = ToArc(c);
    }
    /// <summary>
    /// Convert a <see cref="Plane"/> to an Arc.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates a circular unit arc oriented on the plane.")]
    public static void Convert(Plane from, out Arc to) //Plane -> Arc
    {
        Convert(from, out Circle c);

        to = ToArc(c);
    }
    /// <summary>
    /// Convert a <see cref="Circle"/> to an Arc.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Circles are converted to full arcs.")]
    public static void Convert(Circle from, out Arc to) //Circle -> Arc
    {
        to = ToArc(from);
    }
    /// <summary>
    /// Convert a <see cref="Sphere"/> to an Arc.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Extracts the equatorial circle of the sphere.")]
    public static void Convert(Sphere from, out Arc to) //Sphere -> Arc
    {
        Convert(from, out Circle c);

        to = ToArc(c);
    }
    /// <summary>
    /// Convert a <see cref="Tube"/> to an Arc.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the circular arc from the tube base.")]
    public static void Convert(Tube from, out Arc to) //Tube -> Arc
    {
        Convert(from, out Circle c);

        to = ToArc(c);
    }
    /// <summary>
    /// Convert a <see cref="Guid"/> to an Arc.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the arc of the referenced Rhino curve object.")]
    public static void Convert(Guid from, out Arc to) //Guid -> Arc
    {
        // The search stops at the first open document that contains the ID. If that object does
        // not fit, an error is thrown and later documents are not searched.
        foreach (var doc in Rhino.RhinoDoc.OpenDocuments())
        {
            var ro = doc.Objects.FindId(from);
            if (ro is not null)
            {
                // TryGetArc is called here without the CircularTolerance used by the Curve
                // overload.
                if (ro.Geometry is Curve c && c.TryGetArc(out to)) { return; }
                throw new ConversionException(typeof(Guid), typeof(Arc), "The object with the matching ID is not an arc curve object.");
            }
        }
        throw new ConversionException(typeof(Guid), typeof(Arc), "No object with a matching ID could be found in any of the open documents.");
    }
    /// <summary>
    /// Convert a <see cref="Curve"/> to an Arc.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Convert a circular curve into a proper arc.")]
    public static void Convert(Curve from, out Arc to) //Curve -> Arc
    {
        // A curve counts as an arc if it matches one within CircularTolerance (0.001).
        if (from.TryGetArc(out to, CircularTolerance)) { return; }
        throw new ConversionException(typeof(Curve), typeof(Arc), "Curve is not circular.");
    }

    /// <summary>
    /// Convert a <see cref="Point2d"/> to a Circle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates a unit circle centered on the 2D point.")]
    public static void Convert(Point2d from, out Circle to) //Point2d -> Circle
    {
        to = new Circle(from.To3d(), 1.0);
    }
    /// <summary>
    /// Convert a <see cref="Point3d"/> to a Circle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates a unit circle centered on the point.")]
    public static void Convert(Point3d from, out Circle to) //Point3d -> Circle
    {
        to = new Circle(from, 1.0);
    }
    /// <summary>
    /// Convert a <see cref="Plane"/> to a Circle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates a unit circle oriented on the plane.")]
    public static void Convert(Plane from, out Circle to) //Plane -> Circle
    {
        to = new Circle(from, 1.0);
    }
    /// <summary>
    /// Convert a <see cref="Guid"/> to a Circle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the circle of the referenced Rhino curve object.")]
    public static void Convert(Guid from, out Circle to) //Guid -> Circle
    {
        foreach (var doc in Rhino.RhinoDoc.OpenDocuments())
        {
            var ro = doc.Objects.FindId(from);
            if (ro is not null)
            {
                // This ID lookup uses the tighter LinearTolerance, while the Curve to Circle
                // conversion uses CircularTolerance.
                if (ro.Geometry is Curve c && c.TryGetCircle(out to, LinearTolerance)) { return; }
                throw new ConversionException(typeof(Guid), typeof(Circle), "The object with the matching ID is not a circular curve object.");
            }
        }
        throw new ConversionException(typeof(Guid), typeof(Circle), "No object with a matching ID could be found in any of the open documents.");
    }
    /// <summary>
    /// Convert an <see cref="Arc"/> to a Circle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts arcs which span a full turn into circles.")]
    public static void Convert(Arc from, out Circle to) //Arc -> Circle
    {
        // IsCircle holds only for an arc spanning a full turn. Partial arcs are rejected rather
        // than completed.
        if (from.IsCircle) { to = new Circle(from.Plane, from.Radius); return; }
        throw CustomError(typeof(Arc), typeof(Circle), "Only arcs which span a full turn can be converted into circles.");
    }
    /// <summary>
    /// Convert a <see cref="Curve"/> to a Circle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Convert circular curves to proper circles.")]
    public static void Convert(Curve from, out Circle to) //Curve -> Circle
    {
        // An arc found within CircularTolerance that spans a full turn gives the circle on the
        // same plane and radius.
        if (from.TryGetArc(out Arc a, CircularTolerance) && a.IsCircle)
        {
            to = new Circle(a.Plane, a.Radius);
            return;
        }

        if (from.TryGetCircle(out to, CircularTolerance)) { return; }

        throw new ConversionException(typeof(Curve), typeof(Circle), "Curve is not circular.");
    }
    /// <summary>
    /// Convert a <see cref="Sphere"/> to a Circle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Extracts the equator of the sphere.")]
    public static void Convert(Sphere from, out Circle to) //Sphere -> Circle
    {
        to = new Circle(from.EquatorialPlane, from.Radius);
    }
    /// <summary>
    /// Convert a <see cref="Tube"/> to a Circle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Extracts the circular cross-section from the tube base.")]
    public static void Convert(Tube from, out Circle to) //Tube -> Circle
    {
        // Edge(true, true) selects one end circle of the tube. Arc, Curve and other tube
        // conversions all reuse this choice.
        to = from.Edge(true, true);
    }

    /// <summary>
    /// Convert a <see cref="Guid"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Duplicates the referenced Rhino curve object.")]
    public static void Convert(Guid from, out Curve to) //Guid -> Curve
    {
        foreach (var doc in Rhino.RhinoDoc.OpenDocuments())
        {
            var ro = doc.Objects.FindId(from);
            if (ro is not null)
            {
                // The document geometry is duplicated, so edits to the result never touch the
                // object stored in the document.
                if (ro.Geometry is Curve c) { to = c.DuplicateCurve(); return; }
                throw new ConversionException(typeof(Guid), typeof(Curve), "The object with the matching ID is not a curve object.");
            }
        }
        throw new ConversionException(typeof(Guid), typeof(Curve), "No object with a matching ID could be found in any of the open documents.");
    }
    /// <summary>
    /// Convert a <see cref="Line"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts the line into a curve representation.")]
    public static void Convert(Line from, out Curve to) //Line -> Curve
    {
        // The domain is reset to 0 to 1, so curve parameters match normalised positions along the
        // line.
        to = Remap(new LineCurve(from), new Interval(0.0, 1.0));
    }
    /// <summary>
    /// Convert a <see cref="Rectangle3d"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts the rectangle into a curve representation.")]
    public static void Convert(Rectangle3d from, out Curve to) //Rectangle3d -> Curve
    {
        Convert(from.ToPolyline(), out to);
    }
    /// <summary>
    /// Convert a <see cref="Triangle"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts the triangle into a curve representation.")]
    public static void Convert(Triangle from, out Curve to) //Triangle -> Curve
    {
        Convert(from.ToPolyline(), out to);
    }
    /// <summary>
    /// Convert a <see cref="Polyline"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts the polyline into a curve representation.")]
    public static void Convert(Polyline from, out Curve to) //Polyline -> Curve
    {
        // The domain is set to run from 0 to the segment count. For example, a closed rectangle
        // polyline of five points gives [0, 4].
        to = Remap(new PolylineCurve(from), new Interval(0.0, from.SegmentCount));
    }
    /// <summary>
    /// Convert a <see cref="Circle"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts the circle into a curve representation.")]
    public static void Convert(Circle from, out Curve to) //Circle -> Curve
    {
        // The domain is the angle in radians, from 0 to 2 pi.
        to = Remap(new ArcCurve(from), new Interval(0.0, 2.0 * Math.PI));
    }
    /// <summary>
    /// Convert an <see cref="Arc"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts the arc into a curve representation.")]
    public static void Convert(Arc from, out Curve to) //Arc -> Curve
    {
        // The arc's own angle domain is reused, so parameters equal angles in the arc's plane.
        to = Remap(new ArcCurve(from), from.AngleDomain);
    }
    /// <summary>
    /// Convert a <see cref="Sphere"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the equatorial curve of the sphere.")]
    public static void Convert(Sphere from, out Curve to) //Sphere -> Curve
    {
        Convert(from, out Circle c); Convert(c, out to);
    }
    /// <summary>
    /// Convert a <see cref="Tube"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the base circle curve of the tube.")]
    public static void Convert(Tube from, out Curve to) //Tube -> Curve
    {
        Convert(from, out Circle c); Convert(c, out to);
    }
    /// <summary>
    /// Convert a <see cref="Box"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the base outline curve of the box.")]
    public static void Convert(Box from, out Curve to) //Box -> Curve
    {
        Convert(from, out Rectangle3d r); Convert(r, out to);
    }
    /// <summary>
    /// Convert a <see cref="Surface"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the edge curves of the surface.")]
    public static void Convert(Surface from, out Curve to) //Surface -> Curve
    {
        // A surface closed in both directions has no boundary at all. One that is open in any
        // direction still contributes all four iso curves along its domain limits, and the filter
        // below removes the unusable ones.
        bool openu = !from.IsClosed(0), openv = !from.IsClosed(1);
        if (!openu && !openv) { throw CustomError(typeof(Surface), typeof(Curve), "The shape has no edges to be extracted."); }
        var crvs = new List<Curve>(4) { from.IsoCurve(0, from.Domain(1).Min), from.IsoCurve(0, from.Domain(1).Max), from.IsoCurve(1, from.Domain(0).Min), from.IsoCurve(1, from.Domain(0).Max) };
        RemoveUnusableCurves(crvs);
        if (crvs.Count == 0) { throw CustomError(typeof(Surface), typeof(Curve), "The shape has no edges to be extracted."); }
        if (crvs.Count == 1) { to = crvs[0]; return; }
        // More than one remaining edge is joined, and the results are appended into a single
        // PolyCurve.
        var pc = new PolyCurve();
        foreach (var c in Curve.JoinCurves(crvs)) { pc.AppendSegment(c); }
        to = pc;
    }
    /// <summary>
    /// Convert a <see cref="Brep"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the naked edge curves of the boundary representation.")]
    public static void Convert(Brep from, out Curve to) //Brep -> Curve
    {
        // A single-face Brep is handled as its underlying surface so that its edges come from iso
        // curves.
        if (from.IsSurface) { Convert(from.Surfaces[0], out to); return; }
        // Solid shapes have no naked edges, so they fall through to the no-edges error below.
        if (!from.IsSolid)
        {
            var crvs = new List<Curve>();
            foreach (var edge in from.Edges)
            {
                // An edge with exactly one adjacent face is a naked edge. Interior edges shared by
                // two faces are skipped.
                if (edge.AdjacentFaces().Length == 1) { crvs.Add(edge.DuplicateCurve()); }
            }
            RemoveUnusableCurves(crvs);
            if (crvs.Count == 0) { throw CustomError(typeof(Brep), typeof(Curve), "The shape has no edges to be extracted."); }
            if (crvs.Count == 1) { to = crvs[0]; return; }
            // The naked edges must join into exactly one curve. Several separate loops, such as a
            // surface with a hole, raise an error instead of picking one.
            var cs = Curve.JoinCurves(crvs);
            if (cs.Length == 1) { to = cs[0]; return; }
            throw CustomError(typeof(Brep), typeof(Curve), "The shape has multiple naked loops.");
        }
        throw CustomError(typeof(Brep), typeof(Curve), "The shape has no edges to be extracted.");
    }
    /// <summary>
    /// Convert a <see cref="SubD"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the naked edge curves of the subdivision surface.")]
    public static void Convert(SubD from, out Curve to) //SubD -> Curve
    {
        if (!from.IsSolid)
        {
            var crvs = new List<Curve>();
            foreach (var edge in from.Edges)
            {
                // Only edges with a single face are boundary edges. These are converted to NURBS
                // and then joined the same way as Brep edges.
                if (edge.FaceCount == 1) { crvs.Add(edge.ToNurbsCurve(true)); }
            }
            RemoveUnusableCurves(crvs);
            if (crvs.Count == 0) { throw CustomError(typeof(SubD), typeof(Curve), "The shape has no edges to be extracted."); }
            if (crvs.Count == 1) { to = crvs[0]; return; }
            var cs = Curve.JoinCurves(crvs);
            if (cs.Length == 1) { to = cs[0]; return; }
            throw CustomError(typeof(SubD), typeof(Curve), "The shape has multiple naked loops.");
        }
        throw CustomError(typeof(SubD), typeof(Curve), "The shape has no edges to be extracted.");
    }
    /// <summary>
    /// Convert a <see cref="Mesh"/> to a Curve.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the naked edges of the mesh.")]
    public static void Convert(Mesh from, out Curve to) //Mesh -> Curve
    {
        if (!from.IsSolid)
        {
            // Exactly one naked-edge polyline is accepted. None, or more than one loop, raises an
            // error.
            var pls = from.GetNakedEdges();
            if (pls is null || pls.Length == 0) { throw CustomError(typeof(Mesh), typeof(Curve), "The shape has no edges to be extracted."); }
            if (pls.Length == 1) { to = new PolylineCurve(pls[0]); return; }
            throw CustomError(typeof(Mesh), typeof(Curve), "The shape has multiple naked loops.");
        }
        throw CustomError(typeof(Mesh), typeof(Curve), "The shape has no edges to be extracted.");
    }
    /// <summary>
    /// This changes the curve passed in and returns the same instance. Callers pass newly built
    /// curves.
    /// </summary>
    private static Curve Remap(Curve curve, Interval domain)
    {
        curve.Domain = domain; return curve;
    }

    private static void RemoveUnusableCurves(IList<Curve> curves)
    {
        // The loop runs backwards so RemoveAt does not shift curves that have not yet been
        // inspected. The list is changed in place, and it can end up empty.
        for (int i = curves.Count - 1; i >= 0; i--)
        {
            if (curves[i] is null) { curves.RemoveAt(i); continue; }
            if (!curves[i].IsValid) { curves.RemoveAt(i); continue; }
            // Curves shorter than 1e-12 are dropped, which removes iso curves that collapse to a
            // point, such as at a surface pole.
            if (curves[i].GetLength() < 1e-12) { curves.RemoveAt(i); }
        }
    }

    /// <summary>
    /// Convert a <see cref="Vector3d"/> to a Line.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Creates a line from the origin along the vector direction.")]
    public static void Convert(Vector3d from, out Line to) //Vector3d -> Line
    {
        to = new Line(Point3d.Origin, from);
    }
    /// <summary>
    /// Convert a <see cref="Point2d"/> to a Line.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Creates a line from the origin to the point.")]
    public static void Convert(Point2d from, out Line to) //Point2d -> Line
    {
        Convert(from.To3d(), out to);
    }
    /// <summary>
    /// Convert a <see cref="Point3d"/> to a Line.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Creates a line from the origin to the point.")]
    public static void Convert(Point3d from, out Line to) //Point3d -> Line
    {
        to = new Line(Point3d.Origin, from);
    }
    /// <summary>
    /// Convert a <see cref="Guid"/> to a Line.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates a line representation of the referenced Rhino curve object, if it is linear.")]
    public static void Convert(Guid from, out Line to) //Guid -> Line
    {
        foreach (var doc in Rhino.RhinoDoc.OpenDocuments())
        {
            var ro = doc.Objects.FindId(from);
            if (ro is not null)
            {
                if (ro.Geometry is Curve c && c.IsLinear())
                {
                    // Only the endpoints are kept, so the line has the same length and direction
                    // as the curve.
                    to = new Line(c.PointAtStart, c.PointAtEnd);
                    return;
                }
                throw new ConversionException(typeof(Guid), typeof(Line), "The object with the matching ID is not a linear curve object.");
            }
        }
        throw new ConversionException(typeof(Guid), typeof(Line), "No object with a matching ID could be found in any of the open documents.");
    }
    /// <summary>
    /// Fits a <see cref="Line"/> to a collection of points.
    /// </summary>
    public static Line FitLine(IEnumerable<Point3d> points)
    {
        var ap = points.ToArrayUnsafe();
        // An empty sequence throws, while a single point, or a set the fit cannot handle, returns
        // a zero-length line at the first point.
        if (ap.Length == 0) { throw new ArgumentException("At least a single point is required for line fitting."); }
        if (ap.Length == 1) { return new Line(ap[0], ap[0]); }

        if (!Line.TryFitLineToPoints(ap, out Line l)) { return new Line(ap[0], ap[0]); }

        // The fitted line from TryFitLineToPoints has no meaningful extent. Its parameters are
        // widened to the smallest and largest projections of the input points, so the result spans
        // exactly the data. For example, projections of -2, 0.5 and 3 give a line from PointAt(-2)
        // to PointAt(3).
        var tMin = new MinimumSearch<double>();
        var tMax = new MaximumSearch<double>();
        foreach (Point3d p in ap)
        {
            var t = l.ClosestParameter(p);
            tMin.Consider(t, t); tMax.Consider(t, t);
        }
        return new Line(l.PointAt((double)tMin), l.PointAt((double)tMax));
    }
    /// <summary>
    /// Convert a <see cref="Polyline"/> to a Line.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts polylines which trace a single straight path into lines.")]
    public static void Convert(Polyline from, out Line to) //Polyline -> Line
    {
        if (TryGetLine(from, out to)) { return; }

        throw CustomError(typeof(Polyline), typeof(Line), "Only polylines which trace a single straight path can be converted into lines.");
    }
    /// <summary>
    /// Convert a <see cref="Curve"/> to a Line.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts linear curves into lines.")]
    public static void Convert(Curve from, out Line to) //Curve -> Line
    {
        // LinearTolerance (1e-6) is much tighter than CircularTolerance (0.001), so nearly
        // straight curves are not treated as lines.
        if (from.IsLinear(LinearTolerance))
        {
            to = new Line(from.PointAtStart, from.PointAtEnd);
            return;
        }

        throw CustomError(typeof(Curve), typeof(Line), "Only linear curves can be converted into lines.");
    }
    internal static bool TryGetLine(Polyline polyline, out Line line)
    {
        // Fewer than two points cannot define a direction, so this returns false rather than
        // building a degenerate line.
        line = default; if (polyline.Count < 2) { return false; }

        var start = polyline.First;
        var v = polyline.Last - start;
        double len2 = v.SquareLength;
        // Start and end closer than 1e-6 give no usable direction to project onto, which also
        // rejects closed polylines.
        if (len2 < 1e-12) { return false; }

        double t0 = 0.0;
        for (int i = 1; i < polyline.Count - 1; i++)
        {
            // This is the projection parameter of an inner point along start to end: 0 at the
            // start and 1 at the end. For example, a point halfway along gives t = 0.5.
            var t = ((polyline[i] - start) * v) / len2;
            // Parameters must never decrease and must stay at or below 1, so a polyline that
            // doubles back along the same line is rejected even when every point lies on it. For
            // example, t values 0.3 then 0.2 fail.
            if (t < t0 || t > 1.0) { return false; }

            var p = start + v * t;
            // Each inner point must lie within LinearTolerance of the straight path. Only the
            // interior points are tested, because the endpoints define the path.
            if (p.DistanceTo(polyline[i]) > LinearTolerance) { return false; }

            t0 = t;
        }

        line = new Line(start, polyline.Last);
        return true;
    }

    /// <summary>
    /// Convert a <see cref="Rectangle3d"/> to a Polyline.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts the rectangle edges into a polyline boundary.")]
    public static void Convert(Rectangle3d from, out Polyline to) //Rectangle3d -> Polyline
    {
        to = from.ToPolyline();
    }
    /// <summary>
    /// Convert a <see cref="Guid"/> to a Polyline.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the polyline of the referenced Rhino curve object.")]
    public static void Convert(Guid from, out Polyline to) //Guid -> Polyline
    {
        foreach (var doc in Rhino.RhinoDoc.OpenDocuments())
        {
            var ro = doc.Objects.FindId(from);
            if (ro is not null)
            {
                if (ro.Geometry is Curve c && c.TryGetPolyline(out to)) { return; }
                throw new ConversionException(typeof(Guid), typeof(Polyline), "The object with the matching ID is not a polyline curve object.");
            }
        }
        throw new ConversionException(typeof(Guid), typeof(Polyline), "No object with a matching ID could be found in any of the open documents.");
    }
    /// <summary>
    /// Convert a <see cref="Triangle"/> to a Polyline.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts the triangle into a polyline boundary.")]
    public static void Convert(Triangle from, out Polyline to) //Triangle -> Polyline
    {
        to = from.ToPolyline();
    }
    /// <summary>
    /// Convert a <see cref="Line"/> to a Polyline.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts the line into a single-segment polyline.")]
    public static void Convert(Line from, out Polyline to) //Line -> Polyline
    {
        to = new Polyline(new Point3d[] { from.From, from.To });
    }
    /// <summary>
    /// Convert a <see cref="Circle"/> to a Polyline.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Creates a polyline approximation of the circle.")]
    public static void Convert(Circle from, out Polyline to) //Circle -> Polyline
    {
        Convert(from.ToNurbsCurve(), out to);
    }
    /// <summary>
    /// Convert an <see cref="Arc"/> to a Polyline.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Creates a polyline approximation of the arc.")]
    public static void Convert(Arc from, out Polyline to) //Arc -> Polyline
    {
        Convert(from.ToNurbsCurve(), out to);
    }
    /// <summary>
    /// Convert a <see cref="Curve"/> to a Polyline.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Creates a polyline approximation of the curve.")]
    public static void Convert(Curve from, out Polyline to) //Curve -> Polyline
    {
        // Curves that already are exact polylines are returned without approximation.
        if (from.TryGetPolyline(out to)) { return; }

        // The polyline approximation uses a maximum angle of 5 degrees (pi/36) between segments
        // and a tolerance of 0.1. The 0.0 and infinity arguments place no minimum or maximum limit
        // on segment length.
        var pl = from.ToPolyline(0.1, Math.PI / 36.0, 0.0, double.PositiveInfinity);
        if (pl is null) { throw CustomError(typeof(Curve), typeof(Polyline), "Curve could not be converted to a polyline."); }
        to = pl.ToPolyline();
    }
    /// <summary>
    /// Convert a <see cref="Line"/> to a Rectangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates the aligned bounding rectangle containing the line.")]
    public static void Convert(Line from, out Rectangle3d to) //Line -> Rectangle3d
    {
        // The direction serves as the plane's X axis and any perpendicular as its Y axis. The
        // rectangle has the line's length and zero width.
        var pl = new Plane(from.From, from.Direction, from.Direction.CreatePerpendicular());
        to = new Rectangle3d(pl, new Interval(0, from.Length), new Interval(0, 0));
    }
    /// <summary>
    /// Convert an <see cref="Arc"/> to a Rectangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates the aligned bounding rectangle containing the arc.")]
    public static void Convert(Arc from, out Rectangle3d to) //Arc -> Rectangle3d
    {
        var arc = from;
        // Arc is a struct, so this moves a copy into world XY. In that frame the box's X and Y
        // extents are the arc's coordinates in its own plane, and they are reused as intervals on
        // the original plane.
        arc.Transform(Transform.PlaneToPlane(from.Plane, Plane.WorldXY));
        var bb = arc.BoundingBox();
        to = new Rectangle3d(from.Plane, new Interval(bb.Min.X, bb.Max.X), new Interval(bb.Min.Y, bb.Max.Y));
    }
    /// <summary>
    /// Convert a <see cref="Circle"/> to a Rectangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Creates the aligned bounding rectangle containing the circle.")]
    public static void Convert(Circle from, out Rectangle3d to) //Circle -> Rectangle3d
    {
        // A circle's tight box in its own plane is a square of side 2r centred on the plane
        // origin. For example, r = 2 gives intervals [-2, 2] in both directions.
        to = new Rectangle3d(from.Plane, new Interval(-from.Radius, from.Radius), new Interval(-from.Radius, from.Radius));
    }
    /// <summary>
    /// Convert a <see cref="Guid"/> to a Rectangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the rectangle of the referenced Rhino curve object.")]
    public static void Convert(Guid from, out Rectangle3d to) //Guid -> Rectangle3d
    {
        foreach (var doc in Rhino.RhinoDoc.OpenDocuments())
        {
            var ro = doc.Objects.FindId(from);
            if (ro is not null)
            {
                // The curve must be an exact polyline and must also pass the rectangle test.
                // Failing either gives the same "not rectangular" error.
                if (ro.Geometry is Curve c && c.TryGetPolyline(out var pl) && TryGetRectangle(pl, out to)) { return; }
                throw new ConversionException(typeof(Guid), typeof(Rectangle3d), "The object with the matching ID is not a rectangular curve object.");
            }
        }
        throw new ConversionException(typeof(Guid), typeof(Rectangle3d), "No object with a matching ID could be found in any of the open documents.");
    }

    internal static bool TryGetRectangle(Polyline polyline, out Rectangle3d rectangle)
    {
        rectangle = default;
        // A rectangle needs exactly five points with the last equal to the first, meaning four
        // edges. Anything else is rejected before any angle is measured.
        if (!polyline.IsClosed) { return false; }
        if (polyline.Count != 5) { return false; }

        // Two consecutive edges are treated as square when the dot product of their unit
        // directions is at most sin(0.0001), about 0.0001. That is the cosine of an angle within
        // roughly 0.0001 radians of 90 degrees.
        double sinOrth = Math.Sin(0.0001);
        for (int i = 0; i < 4; i++)
        {
            var v1 = polyline[i + 1] - polyline[i];
            // The modulo wraps the corner index and relies on the closed polyline repeating its
            // first point at index 4. For i = 2 this takes point 0 minus point 3, and for i = 3 it
            // takes point 1 minus point 4, which closes the last corner.
            var v2 = polyline[(i + 2) % 4] - polyline[i + 1];

            // Unitize fails on zero-length edges, so repeated points reject the shape instead of
            // producing a meaningless angle test.
            if (!v1.Unitize() || !v2.Unitize()) { return false; }

            if (Math.Abs(v1 * v2) > sinOrth) { return false; }
        }

        // The plane's X axis runs from point 0 to point 1 and its Y axis from point 0 to point 3.
        // The two intervals are the edge lengths, so the rectangle starts at the plane origin.
        var o = polyline[0];
        var a = polyline[1];
        var b = polyline[3];
        var pl = new Plane(o, a - o, b - o);
        rectangle = new Rectangle3d(pl, new Interval(0, o.DistanceTo(a)), new Interval(0, o.DistanceTo(b)));

        return true;
    }
    /// <summary>
    /// Convert a <see cref="Polyline"/> to a Rectangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts rectangular polylines into rectangles.")]
    public static void Convert(Polyline from, out Rectangle3d to) //Polyline -> Rectangle3d
    {
        if (TryGetRectangle(from, out to)) { return; }
        throw CustomError(typeof(Polyline), typeof(Rectangle3d), "Only closed polylines with four right-angled corners can be converted into rectangles.");
    }

    /// <summary>
    /// Convert a <see cref="Curve"/> to a Rectangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Converts rectangular curves into rectangles, and straight, circular and arc-shaped curves into their aligned bounding rectangles.")]
    public static void Convert(Curve from, out Rectangle3d to) //Curve -> Rectangle3d
    {
        // The shape is recognised once and then dispatched by its runtime type. A Triangle result
        // falls through to the error.
        object o = RecogniseShape(from);

        if (o is Rectangle3d r) { to = r; return; }

        if (o is Line l) { Convert(l, out to); return; }

        if (o is Circle circ) { Convert(circ, out to); return; }

        if (o is Arc arc) { Convert(arc, out to); return; }

        throw CustomError(typeof(Curve), typeof(Rectangle3d), "Only rectangular, straight, circular and arc-shaped curves can be converted into rectangles.");
    }
    /// <summary>
    /// Convert a <see cref="Box"/> to a Rectangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the base rectangle of the box.")]
    public static void Convert(Box from, out Rectangle3d to) //Box -> Rectangle3d
    {
        // The box's own X and Y intervals are used on its plane, so the result is the box's bottom
        // face and Z is ignored.
        to = new Rectangle3d(from.Plane, from.X, from.Y);
    }

    /// <summary>
    /// Convert a <see cref="Region"/> to a Curve.
    /// </summary>
    /// <param name="region">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Extracts the outer boundary curve of the region.")]
    public static void Convert(Region region, out Curve to) //Region -> Curve
    {
        // A region with one outer boundary returns that boundary only, and inner boundaries are
        // ignored. Regions with any other outer count fail.
        if (region.OuterCount == 1) { to = region.ToCurve(0); return; }
        throw CustomError(typeof(Region), typeof(Curve), "Only regions with a single outer boundary can be converted to curves.");
    }

    /// <summary>
    /// Convert a <see cref="Guid"/> to a Triangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the triangle of the referenced Rhino curve object.")]
    public static void Convert(Guid from, out Triangle to) //Guid -> Triangle
    {
        foreach (var doc in Rhino.RhinoDoc.OpenDocuments())
        {
            var ro = doc.Objects.FindId(from);
            if (ro is not null)
            {
                // Any polyline is passed on, and a polyline that is not triangular then fails
                // inside the Polyline overload with that overload's message.
                if (ro.Geometry is Curve c && c.TryGetPolyline(out var pl)) { Convert(pl, out to); return; }
                throw new ConversionException(typeof(Guid), typeof(Triangle), "The object with the matching ID is not a triangular curve object.");
            }
        }
        throw new ConversionException(typeof(Guid), typeof(Triangle), "No object with a matching ID could be found in any of the open documents.");
    }
    /// <summary>
    /// Convert a <see cref="Polyline"/> to a Triangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts triangular polylines into triangle geometry.")]
    public static void Convert(Polyline from, out Triangle to) //Polyline -> Triangle
    {
        if (!TryGetTriangle(from, out to))
        {
            throw CustomError(typeof(Polyline), typeof(Triangle), "Only polylines with three corners can be converted into triangles.");
        }
    }

    internal static bool TryGetTriangle(Polyline polyline, out Triangle triangle)
    {
        // Either a closed polyline of four points (three edges plus a repeated start) or an open
        // polyline of three points is taken as a triangle. No collinearity check is made.
        if (polyline.IsClosed && polyline.Count == 4 || !polyline.IsClosed && polyline.Count == 3)
        {
            triangle = new Triangle(polyline[0], polyline[1], polyline[2]);
            return true;
        }

        triangle = default; return false;
    }

    internal static object RecogniseShape(Curve curve)
    {
        // Linearity is tested first, so a straight polyline is reported as a Line rather than
        // passed to the polyline tests.
        if (curve.IsLinear(LinearTolerance)) { return new Line(curve.PointAtStart, curve.PointAtEnd); }

        // Once a curve is a polyline, only rectangle and triangle are tried. A polyline never
        // reaches the circle or arc tests, and a polyline of any other shape returns null.
        if (curve.TryGetPolyline(out var pl))
        {
            if (TryGetRectangle(pl, out Rectangle3d rect)) { return rect; }
            if (TryGetTriangle(pl, out Triangle tri)) { return tri; }

            return null;
        }

        // Circle is tried before Arc, so a closed circular curve comes back as a Circle rather
        // than as a full-turn Arc.
        if (curve.TryGetCircle(out Circle circ, CircularTolerance)) { return circ; }

        if (curve.TryGetArc(out Arc arc, CircularTolerance)) { return arc; }

        return null;
    }
    /// <summary>
    /// Convert a <see cref="Curve"/> to a Triangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Direct)]
    [Explanation("Converts triangular curves into triangle geometry.")]
    public static void Convert(Curve from, out Triangle to) //Curve -> Triangle
    {
        if (from.TryGetPolyline(out var pl)) { Convert(pl, out to); return; }

        throw CustomError(typeof(Curve), typeof(Triangle), "Only triangular curves can be converted to triangles.");
    }

    /// <summary>
    /// Convert a <see cref="ViewportInfo"/> to a Rectangle.
    /// </summary>
    /// <param name="from">Input.</param>
    /// <param name="to">Output.</param>
    [Merit(Merit.Fair)]
    [Explanation("Get the target frame of the view.")]
    public static void Convert(Rhino.DocObjects.ViewportInfo from, out Rectangle3d to) //ViewportInfo -> Rectangle3d
    {
        // The near plane's orientation is kept and its origin is moved to the camera target. The
        // frame corners at the target distance are then projected onto that plane, and their
        // minimum and maximum parameters bound the rectangle.
        var pl = from.FrustumNearPlane;
        pl.Origin = from.TargetPoint;
        var corners = from.GetFramePlaneCorners(from.TargetDistance(true));
        double umin = double.PositiveInfinity, umax = double.NegativeInfinity, vmin = double.PositiveInfinity, vmax = double.NegativeInfinity;
        for (int i = 0; i < corners.Length; i++)
        {
            pl.ClosestParameter(corners[i], out var u, out var v);
            umin = Math.Min(umin, u); umax = Math.Max(umax, u);
            vmin = Math.Min(vmin, v); vmax = Math.Max(vmax, v);
        }
        to = new Rectangle3d(pl, new Interval(umin, umax), new Interval(vmin, vmax));
    }
}
