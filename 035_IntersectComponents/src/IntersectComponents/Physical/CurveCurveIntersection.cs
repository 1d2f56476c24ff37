/*
 * Finds where two curves cross or overlap and outputs the count, the points, and the parameter of
 * each point on the first and on the second curve. A persisted toggle chooses between Rhino's
 * general curve intersector and shape-specific routines. Those routines classify each input with
 * CurveBroker and reduce triangles and rectangles to polylines. Each pairing overload fills three
 * parallel lists that Assign writes out. Arcs are handled by intersecting their full circles and
 * then keeping and remapping only the angles that lie on the arc. Near-identical circles get their
 * own coincidence handling.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.Intersections;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Physical;

[IoId("00000000-9380-4952-85d2-2895b72008ff")]
[Author("PatQuill")]
public sealed class CurveCurveIntersection : Component, IPinCushion
{
  /// <summary>
  /// Registers the component as "Curve-Curve" in the Intersect / Intersection category.
  /// </summary>
  public CurveCurveIntersection()
    : base(new Nomen("Curve-Curve", "Find the intersection points between two curves.",
        "Intersect", "Intersection", 1, Rank.Important))
  {
  }

  public CurveCurveIntersection(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    // The default circle (radius 2 at the origin) and the default line from (-0.5,-2) to (3,2)
    // cross twice. The line is x=-0.5+3.5t, y=-2+4t, which meets the circle near t≈0.013 and
    // t≈0.677, both inside [0,1]. A freshly placed component therefore reports Count 2 through the
    // circle/line path.
    inputs.AddCurve("First Curve", "C1", "First curve for intersection.").Set(new Circle(Plane.WorldXY, 2.0));
    inputs.AddCurve("Second Curve", "C2", "Second curve for intersection.").Set(new Line(-0.5, -2.0, 0, 3.0, 2.0, 0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // Count is a single item per iteration; the other three outputs are twigs whose entries line
    // up index by index.
    outputs.AddInteger("Count", "Nx", "Number of intersections found.");
    outputs.AddPoint("Point", "Pt", "All intersection points.", Access.Twig);
    outputs.AddCurveLocus("First Loci", "L1", "Loci of all intersections on the first curve.", Access.Twig);
    outputs.AddCurveLocus("Second Loci", "L2", "Loci of all intersections on the second curve.", Access.Twig);
  }

  /// <summary>
  /// Absolute tolerance is the only pin this component offers.
  /// </summary>
  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  public override void AppendToInputPanel(InputPanel panel)
  {
    base.AppendToInputPanel(panel);

    using (panel.BeginCategory("Intersector"))
    {
      // Two mutually exclusive choices are built here. Each callback acts only when its toggle
      // turns on, so switching one on never triggers the other's setter.
      var nomen0 = new Nomen("Specialised", "Lines, triangles, rectangles, polylines, circles and arcs use exact intersectors, which report overlaps only when the curves truly coincide.",
          "Intersector", "Intersector");
      var nomen1 = new Nomen("Rhino", "All curves use the standard Rhino intersector.",
          "Intersector", "Intersector");

      var radio0 = new RadioToggle(null, nomen0, !UseRhinoIntersector, b => { if (b) SetIntersector(false); })
      {
        OnColour = OpenColor.Orange6,
      };
      var radio1 = new RadioToggle(null, nomen1, UseRhinoIntersector, b => { if (b) SetIntersector(true); })
      {
        OnColour = OpenColor.Lime6,
      };

      panel.AddBar(false, radio0, radio1);
    }
  }

  /// <summary>
  /// Reads both curves as untyped objects so they can be classified into lines, circles, arcs and
  /// the rest before an intersector is picked.
  /// </summary>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out object crvA);
    access.GetItem(1, out object crvB);
    access.GetTolerance(out double tolerance);

    // The tolerance is passed by reference and made non-negative before use, because every accept
    // test below compares a distance against it.
    access.RectifyNonNegative(ref tolerance, "Tolerance");

    // In Rhino mode every shape goes through ToRhinoCurve and CurveCurve, even lines and circles.
    if (UseRhinoIntersector)
    {
      Process(access,
        ToRhinoCurve(crvA),
        ToRhinoCurve(crvB),
        tolerance);
      return;
    }

    // CastOrConvert returns the shape kind and fills the matching out variable. Each branch below
    // reads only the variable that matches its kind.
    var typeA = CurveBroker.CastOrConvert(crvA, out Line lnA, out Triangle trA, out Rectangle3d rcA, out Polyline plA, out Circle crcA, out Arc arcA, out Curve _);
    var typeB = CurveBroker.CastOrConvert(crvB, out Line lnB, out Triangle trB, out Rectangle3d rcB, out Polyline plB, out Circle crcB, out Arc arcB, out Curve _);

    // Triangle / rectangle conversion so we only have a limited set of pairings
    if (typeA == CurveType.Triangle)
    {
      // Folding triangles and rectangles into polylines means the dispatch below never needs
      // separate cases for them.
      typeA = CurveType.Polyline;
      plA = trA.ToPolyline();
    }

    if (typeA == CurveType.Rectangle)
    {
      typeA = CurveType.Polyline;
      plA = rcA.ToPolyline();
    }

    if (typeB == CurveType.Triangle)
    {
      typeB = CurveType.Polyline;
      plB = trB.ToPolyline();
    }

    if (typeB == CurveType.Rectangle)
    {
      typeB = CurveType.Polyline;
      plB = rcB.ToPolyline();
    }

    // Make lines and polylines equivalent, i.e. convert any single segment polyline to a line
    if (typeA == CurveType.Polyline && typeB == CurveType.Line)
    {
      // A line paired with a polyline becomes a two-point polyline so the pair reaches the
      // polyline/polyline routine.
      var polyline = new Polyline();
      polyline.Add(lnB.From);
      polyline.Add(lnB.To);
      plB = polyline;
      typeB = CurveType.Polyline;
    }

    if (typeA == CurveType.Line && typeB == CurveType.Polyline)
    {
      var polyline = new Polyline();
      polyline.Add(lnA.From);
      polyline.Add(lnA.To);
      plA = polyline;
      typeA = CurveType.Polyline;
    }

    // Handle the specialised cases
    if (typeA == CurveType.Line && typeB == CurveType.Line)
    {
      // Line/line also ends up in the polyline routine, so every pairing of straight shapes is
      // solved by PolylineIntersector.
      Process(access, lnA, lnB, tolerance);
    }

    else if (typeA == CurveType.Line && typeB == CurveType.Circle)
    {
      Process(access, lnA, crcB, tolerance);
    }

    else if (typeA == CurveType.Circle && typeB == CurveType.Line)
    {
      Process(access, crcA, lnB, tolerance);
    }

    else if (typeA == CurveType.Line && typeB == CurveType.Arc)
    {
      Process(access, lnA, arcB, tolerance);
    }

    else if (typeA == CurveType.Arc && typeB == CurveType.Line)
    {
      Process(access, arcA, lnB, tolerance);
    }

    else if (typeA == CurveType.Circle && typeB == CurveType.Circle)
    {
      Process(access, crcA, crcB, tolerance);
    }

    else if (typeA == CurveType.Arc && typeB == CurveType.Arc)
    {
      Process(access, arcA, arcB, tolerance);
    }

    else if (typeA == CurveType.Circle && typeB == CurveType.Arc)
    {
      // A circle becomes a full 2π arc so circle/arc pairs reuse the arc/arc routine; IsOnArc
      // accepts every angle on it because it is a circle.
      var arcC = new Arc(crcA, 2.0 * Math.PI);
      Process(access, arcC, arcB, tolerance);
    }

    else if (typeA == CurveType.Arc && typeB == CurveType.Circle)
    {
      var arcC = new Arc(crcB, 2.0 * Math.PI);
      Process(access, arcA, arcC, tolerance);
    }

    else if (typeA == CurveType.Polyline && typeB == CurveType.Polyline)
    {
      Process(access, plA, plB, tolerance);
    }

    else // fallback for the anything else and anything not covered above
    {
      // Pairings with no specialised routine land here, for example a polyline with a circle, or
      // any free-form curve.
      Process(access,
        ToRhinoCurve(crvA),
        ToRhinoCurve(crvB),
        tolerance);
    }
  }

  #region Curve focussed processing methods (normal curve focussed)

  /// <summary>
  /// Two-point polylines get the same overlap and seam handling as longer ones, with loci in [0,1]
  /// along each line.
  /// </summary>
  static void Process(IDataAccess access, Line a, Line b, double tolerance)
  {
    Process(access,
      new Polyline { a.From, a.To },
      new Polyline { b.From, b.To },
      tolerance);
  }

  /// <summary>
  /// Builds the three outputs one intersection at a time. The line parameter goes to the first loci
  /// and the circle angle to the second.
  /// </summary>
  static void Process(IDataAccess access, Line a, Circle b, double tolerance)
  {
    var pt = new Point3d[] { };
    var loc0 = new CurveLocus[] { };
    var loc1 = new CurveLocus[] { };

    foreach((double parA, double parB, Point3d pointX) in Intersect(a, b, tolerance))
    {
      pt = pt.Append(pointX);
      loc0 = loc0.Append(CurveLocus.FromParameter(parA));
      loc1 = loc1.Append(CurveLocus.FromParameter(parB));
    }

    Assign(access, pt, loc0, loc1);
  }

  static void Process(IDataAccess access, Circle a, Line b, double tolerance)
  {
    var pt = new Point3d[] { };
    var loc0 = new CurveLocus[] { };
    var loc1 = new CurveLocus[] { };

    // Intersect takes the line first and yields (line, circle). The names are swapped on
    // deconstruction so the circle's angle still lands in the first loci.
    foreach ((double paramB, double paramA, Point3d pointX) in Intersect(b, a, tolerance))
    {
      pt = pt.Append(pointX);
      loc0 = loc0.Append(CurveLocus.FromParameter(paramA));
      loc1 = loc1.Append(CurveLocus.FromParameter(paramB));
    }

    Assign(access, pt, loc0, loc1);
  }

  static void Process(IDataAccess access, Line a, Arc b, double tolerance)
  {
    var pt = new Point3d[] { };
    var loc0 = new CurveLocus[] { };
    var loc1 = new CurveLocus[] { };

    // Intersects with the arc's full circle, then keeps only the angles that fall inside the arc's
    // angle domain.
    var circ = new Circle(b.Plane, b.Radius);
    foreach ((var line, var arc, var point) in Intersect(a, circ, tolerance))
    {
      if (IsOnArc(b, arc))
      {
        pt = pt.Append(point);
        loc0 = loc0.Append(CurveLocus.FromParameter(line));
        // Circle angles are remapped into the arc's own angle domain. For example, an arc with
        // domain [-π/2, π/2] and circle angle 7π/4 gives -π/2 + Mod(9π/4, 2π) = -π/4.
        loc1 = loc1.Append(CurveLocus.FromParameter(ToArcParameter(b, arc)));
      }
    }

    Assign(access, pt, loc0, loc1);
  }

  static void Process(IDataAccess access, Arc a, Line b, double tolerance)
  {
    var pt = new Point3d[] { };
    var loc0 = new CurveLocus[] { };
    var loc1 = new CurveLocus[] { };

    var circ = new Circle(a.Plane, a.Radius);
    foreach ((var line, var arc, var point) in Intersect(b, circ, tolerance))
    {
      if (IsOnArc(a, arc))
      {
        pt = pt.Append(point);
        loc0 = loc0.Append(CurveLocus.FromParameter(ToArcParameter(a, arc)));
        loc1 = loc1.Append(CurveLocus.FromParameter(line));
      }
    }

    Assign(access, pt, loc0, loc1);
  }

  static void Process(IDataAccess access, Circle a, Circle b, double tolerance)
  {
    var pt = new Point3d[] { };
    var loc0 = new CurveLocus[] { };
    var loc1 = new CurveLocus[] { };

    // Workaround for CircleCircle mis-handling near identical circles.
    if (SameCircle(a, b, out var reversed, out var n))
    {
      // Coincident circles are reported as one full overlap: the same point twice, at angles 0 and
      // 2π on the first circle and at its closest angle on the second.
      var point = a.PointAt(0.0);
      var paramB = 0.0;
      b.ClosestParameter(point, out paramB);
      Assign(access, [point, point], [CurveLocus.FromParameter(0), CurveLocus.FromParameter(2 * Math.PI)], [CurveLocus.FromParameter(paramB), CurveLocus.FromParameter(paramB)]);
      return;
    }

    foreach ((var paramA, var paramB, var point) in Intersect(a, b, tolerance))
    {
      pt = pt.Append(point);
      loc0 = loc0.Append(CurveLocus.FromParameter(paramA));
      loc1 = loc1.Append(CurveLocus.FromParameter(paramB));
    }

    Assign(access, pt, loc0, loc1);
  }

  static void Process(IDataAccess access, Arc a, Arc b, double tolerance)
  {
    var pt = new Point3d[] { };
    var loc0 = new CurveLocus[] { };
    var loc1 = new CurveLocus[] { };

    // Both arcs are widened to circles so the circle routines can be reused; arc limits are
    // applied afterwards.
    var circA = new Circle(a.Plane, a.Radius);
    var circB = new Circle(b.Plane, b.Radius);

    if (SameCircle(circA, circB, out var reversed, out var noise))
    {
      ProcessCoincident(access, a, b, reversed, noise);
      return;
    }

    foreach ((var paramA, var paramB, var point) in Intersect(circA, circB, tolerance))
    {
      // A crossing counts only when its angle lies on both arcs.
      if (IsOnArc(a, paramA) && IsOnArc(b, paramB))
      {
        pt = pt.Append(point);
        loc0 = loc0.Append(CurveLocus.FromParameter(ToArcParameter(a, paramA)));
        loc1 = loc1.Append(CurveLocus.FromParameter(ToArcParameter(b, paramB)));
      }
    }

    Assign(access, pt, loc0, loc1);
  }

  /// <summary>
  /// Works out which angular stretches two arcs on the same circle share, measured in a's angle
  /// domain. Each stretch is reported by its endpoints, and a bare touch is reported as a single
  /// point.
  /// </summary>
  static void ProcessCoincident(IDataAccess access, Arc a, Arc b, bool reversed, double noise)
  {
    // Converts the length noise into an angle, because arc length divided by radius is an angle.
    var radius = noise / a.Radius;

    var aStart = a.AngleDomain.T0;
    var aEnd = aStart + a.Angle;

    // When the normals oppose, b runs the other way around the circle, so its end point is where
    // it starts in a's direction.
    var bPoint = reversed ? b.EndPoint : b.StartPoint;
    var bAngle = AngleInPlane(a.Plane, bPoint);
    // Maps b's start into [aStart, aStart+2π) so it can be compared directly with a's domain.
    var bStart = aStart + Mod(bAngle - aStart, 2.0 * Math.PI);

    var overlaps = new List<(double Start, double End)>(2);
    // b may run past aStart+2π, so a copy shifted back by 2π catches the part that wraps onto a's
    // start. For example, with a at [0,π] and b at [3π/2,5π/2], the unshifted copy gives nothing
    // and the shifted copy gives [0,π/2].
    foreach (var shift in new[] { 0.0, -2.0 * Math.PI })
    {
      var start = Math.Max(aStart, bStart + shift);
      var end = Math.Min(aEnd, bStart + shift + b.Angle);
      // Intervals that miss by up to the angular noise are still kept. They are clamped to zero
      // length and count as a touch.
      if (end >= start - radius)
        overlaps.Add((start, Math.Max(start, end)));
    }
    overlaps.Sort((x, y) => x.Start.CompareTo(y.Start));

    // When a is not a full circle, two pieces separated by no more than the noise are merged into
    // one overlap.
    if (overlaps.Count == 2 && a.Angle < 2.0 * Math.PI - radius && overlaps[1].Start - overlaps[0].End <= radius)
      overlaps = [(overlaps[0].Start, overlaps[1].End)];

    var pt = new List<Point3d>();
    var loc0 = new List<CurveLocus>();
    var loc1 = new List<CurveLocus>();

    // On a full circle, pieces touching both aStart and aEnd are a single overlap cut by a's seam.
    if (overlaps.Count == 2 && a.Angle >= 2.0 * Math.PI - radius && overlaps[0].Start <= aStart + radius && overlaps[1].End >= aEnd - radius)
    {
      // If the gap is within noise, b covers all of a, so the seam points aStart and aEnd are
      // reported. Otherwise the ends are the second piece's start and the first piece's end. For a
      // at [0,2π] and b at [3π/2,5π/2], that gives 3π/2 and π/2.
      if (overlaps[1].Start - overlaps[0].End <= radius)
      {
        MidCoincidence(aStart);
        MidCoincidence(aEnd);
      }
      else
      {
        MidCoincidence(overlaps[1].Start);
        MidCoincidence(overlaps[0].End);
      }
    }
    else
    {
      foreach (var (start, end) in overlaps)
      {
        MidCoincidence(start);
        // An overlap no longer than the noise is reported as a single touch point.
        if (end - start > radius)
          MidCoincidence(end);
      }
    }

    void MidCoincidence(double ta)
    {
      // Each point is evaluated on a, and its second locus comes from the closest parameter on b.
      var point = a.PointAt(ta);
      pt.Add(point);
      loc0.Add(CurveLocus.FromParameter(ta));
      loc1.Add(CurveLocus.FromParameter(b.ClosestParameter(point)));
    }

    Assign(access, pt.ToArray(), loc0.ToArray(), loc1.ToArray());
  }

  /// <summary>
  /// Turns the polyline intersector's events into points and loci. An overlap contributes its start
  /// and end; a crossing contributes one point.
  /// </summary>
  static void Process(IDataAccess access, Polyline a, Polyline b, double tolerance)
  {
    var intersections = PolylineIntersector.Intersect(a, b, tolerance);

    // Drop duplicates reported on either side of a seam.
    var overlaps = new List<PolylineIntersection>(intersections.Length);
    for (int n = 0; n < intersections.Length; n++)
    {
      // Consecutive events that IsSeamDuplicate pairs across a seam keep only the earlier one.
      if (n == 0 || !PolylineIntersector.IsSeamDuplicate(intersections[n - 1], intersections[n], a, b))
        overlaps.Add(intersections[n]);
    }

    // The first and last events can also meet across a closed polyline's seam, so that pair is
    // checked as well.
    if (overlaps.Count >= 2 && PolylineIntersector.IsSeamDuplicate(overlaps[0], overlaps[overlaps.Count - 1], a, b))
      overlaps.RemoveAt(overlaps.Count - 1);

    // When the first and last events are judged continuous across the seam, the loop below
    // suppresses the first event's start and the last event's end.
    var acrossSeam = overlaps.Count >= 2 && PolylineIntersector.ContinuesAcrossSeam(overlaps[0], overlaps[overlaps.Count - 1], a, b);

    var pt = new List<Point3d>(overlaps.Count);
    var loc0 = new List<CurveLocus>(overlaps.Count);
    var loc1 = new List<CurveLocus>(overlaps.Count);

    for (int n = 0; n < overlaps.Count; n++)
    {
      PolylineIntersection nx = overlaps[n];
      var skipStart = acrossSeam && n == 0;
      var skipEnd = acrossSeam && n == overlaps.Count - 1;

      // The same suppression applies between neighbouring events that ContinuesAcrossSecondSeam
      // links through the second polyline's seam.
      if (n > 0 && PolylineIntersector.ContinuesAcrossSecondSeam(overlaps[n - 1], nx, b))
        skipStart = true;
      if (n < overlaps.Count - 1 && PolylineIntersector.ContinuesAcrossSecondSeam(nx, overlaps[n + 1], b))
        skipEnd = true;

      // Each event adds its start point unless it was suppressed. Only overlaps add a second point
      // at their end.
      if (!skipStart)
        AddIntersection(nx.Start, nx.A.T0, nx.B.T0);
      if (nx.IsOverlap && !skipEnd)
        AddIntersection(nx.End, nx.A.T1, nx.B.T1);
    }

    void AddIntersection(Point3d point, double ta, double tb)
    {
      pt.Add(point);
      loc0.Add(CurveLocus.FromParameter(ta));
      loc1.Add(CurveLocus.FromParameter(tb));
    }

    Assign(access, pt.ToArray(), loc0.ToArray(), loc1.ToArray());
  }

  /// <summary>
  /// The general path: every event from Rhino's curve/curve intersector, plus a second entry at the
  /// end of each overlap.
  /// </summary>
  static void Process(IDataAccess access, Curve a, Curve b, double tolerance)
  {
    var pt = new Point3d[] { };
    var loc0 = new CurveLocus[] { };
    var loc1 = new CurveLocus[] { };

    foreach ((var paramA, var paramB, var point) in Intersect(a, b, tolerance))
    {
      pt = pt.Append(point);
      loc0 = loc0.Append(CurveLocus.FromParameter(paramA));
      loc1 = loc1.Append(CurveLocus.FromParameter(paramB));
    }

    Assign(access, pt, loc0, loc1);
  }

  #endregion

  #region Specialised curve intersection registry

  // Convert object to a non-specialised Rhino curve.
  static Curve ToRhinoCurve(object curve)
  {
    // Mirrors the classification in Process so both intersector modes see the same shapes.
    CurveType type = CurveBroker.CastOrConvert(curve, out Line lnA, out Triangle trA, out Rectangle3d rcA, out Polyline plA, out Circle crcA, out Arc arcA, out Curve _);

    // Triangle / rectangle conversion so we only have a limited set of pairings
    if (type == CurveType.Triangle)
    {
      type = CurveType.Polyline;
      plA = trA.ToPolyline();
    }

    if (type == CurveType.Rectangle)
    {
      type = CurveType.Polyline;
      plA = rcA.ToPolyline();
    }

    switch (type)
    {
      case CurveType.Line:
        var lineCurve = new LineCurve(lnA);
        // Each shape gets an explicit domain so loci from the Rhino path match the specialised
        // path. Lines use [0,1], polylines use vertex indices, circles use [0,2π], and arcs use
        // their angle domain.
        lineCurve.Domain = new Interval(0, 1);
        return lineCurve;
      case CurveType.Polyline:
        var polylineCurve = new PolylineCurve(plA);
        // A domain of [0, count-1] puts parameter k at vertex k; for example, 2.5 is halfway along
        // the third segment.
        polylineCurve.Domain = new Interval(0, plA.Count - 1);
        return polylineCurve;
      case CurveType.Circle:
        var circleCurve = new ArcCurve(crcA);
        circleCurve.Domain = new Interval(0, 2 * Math.PI);
        return circleCurve;
      case CurveType.Arc:
        var arcCurve = new ArcCurve(arcA);
        arcCurve.Domain = arcA.AngleDomain;
        return arcCurve;
      default:
        break;
    }

    // Shapes with no special case use CurveBroker's own conversion and keep that curve's domain.
    return CurveBroker.ToRhinoCurve(curve);
  }

  // Detects *near* identical circles, which CircleCircle does not handle reliably.
  static bool SameCircle(Circle a, Circle b, out bool reversed, out double noise)
  {
    const double DoubleQuantum = 2.2204460492503131E-16; // Math.Pow(2, -52)

    // The tolerance scales with the largest coordinate or radius involved. A centre at (100,0,0)
    // and radius 5 give size 100 and noise = 1024 × 2⁻⁵² × 100 ≈ 2.3e-11.
    var size = Math.Max(Math.Max(MaxAbs(a.Center), MaxAbs(b.Center)), Math.Max(a.Radius, b.Radius));
    // How close do the coordinates, radius and normals have to be to be considered identical.
    noise = 1024.0 * DoubleQuantum * size;
    // Opposite normals still describe the same circle, traversed the other way. The flag lets
    // ProcessCoincident flip b's direction.
    reversed = a.Normal * b.Normal < 0;

    // If the center coordinates vary by more than the noise the CircleCircleIntersection should be reliable.
    var center = a.Center.DistanceTo(b.Center);
    if (center > noise) return false;

    // Similarly, radius errors should be same size as coordinates considering how it is derived.
    // Radius lengths in a given unit should be no larger than coordinates in that unit.
    var len = Math.Abs(a.Radius - b.Radius);
    if (len > noise) return false;

    // Verify the normal vectors are parallel to within the noise, scaled by the radius.
    var cross = Vector3d.CrossProduct(a.Normal, b.Normal);
    // The cross product's length is the sine of the angle between the normals; multiplied by the
    // radius, it measures how far the rims tilt apart. Antiparallel normals give zero and pass.
    return cross.Length * a.Radius <= noise;
  }

  static double MaxAbs(Point3d p) => Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z)));

  // Angle of a point about a plane in radians.
  static double AngleInPlane(Plane plane, Point3d point)
  {
    // The u and v coordinates along the plane's axes give the polar angle through Atan2, in the
    // range (-π, π].
    plane.ClosestParameter(point, out double u, out double v);
    return Math.Atan2(v, u);
  }

  // Non-negative remainder of x modulo m.
  static double Mod(double x, double m)
  {
    // C#'s % keeps the sign of x, so a negative remainder is moved up by m. For example, Mod(-π/2,
    // 2π) = 3π/2.
    var remainder = x % m;
    return remainder < 0.0 ? remainder + m : remainder;
  }

  // Shift the angle to be within the domain range less than or equal to 2π.
  static double ToArcParameter(Arc arc, double angle)
  {
    // The result lies in [T0, T0+2π), which is where every angle on the arc falls because the arc
    // spans at most 2π.
    var t0 = arc.AngleDomain.T0;
    return t0 + Mod(angle - t0, 2.0 * Math.PI);
  }

  // Assign the count, points and loci to the outputs.
  static void Assign(IDataAccess access, Point3d[] points, CurveLocus[] locusA, CurveLocus[] locusB)
  {
    // The count is simply the number of points, and the three arrays are expected to have equal
    // length.
    access.SetItem(0, points.Length);
    access.SetTwig(1, Garden.TwigFromValues(points));
    access.SetTwig(2, Garden.TwigFromValues(locusA));
    access.SetTwig(3, Garden.TwigFromValues(locusB));
  }

  // Arc angle domains may be any range subject to arc.Angle <= 2π.
  public static bool IsOnArc(Arc arc, double t)
  {
    // Circles will not need IsOnArc test at all.
    if (arc.IsCircle)
      return true;

    // Tries t, then t shifted by 2π steps towards the domain. Each loop stops as soon as t
    // overshoots the far end, so it ends after a few steps. For example, 7π/4 with domain [-π/2,
    // π/2] becomes -π/4 and is accepted.
    if (arc.AngleDomain.IncludesParameter(t))
      return true;

    while (t < arc.AngleDomain.Min)
    {
      t += 2.0 * Math.PI;
      if (arc.AngleDomain.IncludesParameter(t))
        return true;

      if (t > arc.AngleDomain.Max)
        return false;
    }

    while (t > arc.AngleDomain.Max)
    {
      t -= 2.0 * Math.PI;
      if (arc.AngleDomain.IncludesParameter(t))
        return true;

      if (t < arc.AngleDomain.Min)
        return false;
    }

    return false;
  }

  #endregion

  #region Geometry intersection extension methods

  // Six different specialised intersection types are handled so we can return tuples.
  // Tuples for each curve intersection type are no more difficult to use than RhinoCommon API.

  public static IEnumerable<(double, double, Point3d)> Intersect(Line a, Line b, double tolerance)
  {
    // Intersects two line segments, clipping the parameters to the segments.
    if (Rhino.Geometry.Intersect.Intersection.LineLine(a, b, out double ta, out double tb, tolerance, false))
    {
      // LineLine is solved on the infinite lines, so the parameters are clipped back onto the
      // segments.
      ta = ta.Clip(0.0, 1.0);
      tb = tb.Clip(0.0, 1.0);
      var pt0 = a.PointAt(ta);
      var pt1 = b.PointAt(tb);

      // When a's parameter was clipped to an end, b's parameter is recomputed from that endpoint.
      // Without this, the two points would come from unrelated spots.
      if (ta == 0.0 || ta == 1.0)
      {
        tb = b.ClosestParameter(pt0).Clip(0.0, 1.0);
        pt1 = b.PointAt(tb);
      }

      if (tb == 0.0 || tb == 1.0)
      {
        ta = a.ClosestParameter(pt1).Clip(0.0, 1.0);
        pt0 = a.PointAt(ta);
      }

      // Keeps the hit only when the clipped points agree within tolerance, and returns their
      // midpoint. For example, a from (0,0) to (1,0) and b from (2,-1) to (2,1) clip to (1,0) and
      // (2,0), which are 1 apart and rejected.
      if (pt0.DistanceTo(pt1) <= tolerance)
        yield return (ta, tb, 0.5 * pt0 + 0.5 * pt1);
    }
  }

  public static IEnumerable<(double, double, Point3d)> Intersect(Line a, Circle b, double tolerance)
  {
    // A wrapper of Rhino.Geometry.Intersection.LineCircle(Line line, Circle circle, out double line_t0, out Point3d pointA, out double line_t1, out Point3d pointA2): Intersects a line and a circle.
    var et = Rhino.Geometry.Intersect.Intersection.LineCircle(a, b, out var ta0, out var pointA, out var ta1, out var pointA2);

    // Returns no hits when there is no intersection. LineCircle reports parameters on the infinite
    // line, so each one is checked against the segment range [0,1].
    if (et == LineCircleIntersection.None)
      yield break;

    if (ta0 >= 0 && ta0 <= 1)
    {
      b.ClosestParameter(pointA, out var tb);
      if (b.PointAt(tb).DistanceTo(a.PointAt(ta0)) <= tolerance)
        yield return (ta0, tb, pointA);
    }

    // The second point exists only for a Multiple result.
    if (et == LineCircleIntersection.Multiple && ta1 >= 0 && ta1 <= 1)
    {
      b.ClosestParameter(pointA2, out var tb);
      if (b.PointAt(tb).DistanceTo(a.PointAt(ta1)) <= tolerance)
        yield return (ta1, tb, pointA2);
    }
  }

  public static IEnumerable<(double, double, Point3d)> Intersect(Line a, Curve b, double tolerance)
  {
    // Intersects a line and any curve
    var cx = Rhino.Geometry.Intersect.Intersection.CurveLine(b, a, tolerance, 2.0 * tolerance);
    if (cx == null || cx.Count == 0)
      yield break;

    for (int n = 0; n < cx.Count; n++)
    {
      IntersectionEvent nx = cx[n];
      // CurveLine takes the curve first, so ParameterA belongs to b. The two are swapped so the
      // tuple is ordered (line, curve) like the other line overloads.
      var ta = nx.ParameterB;
      var tb = nx.ParameterA;
      yield return (ta, tb, 0.5 * a.PointAt(ta) + 0.5 * b.PointAt(tb));

      // An overlap produces a second entry at the overlap's end parameters, so both ends are
      // reported.
      if (nx.IsOverlap)
      {
        ta = nx.OverlapB.T1;
        tb = nx.OverlapA.T1;
        yield return (ta, tb, 0.5 * a.PointAt(ta) + 0.5 * b.PointAt(tb));
      }
    }
  }

  public static IEnumerable<(double, double, Point3d)> Intersect(Circle a, Circle b, double tolerance)
  {
    // A wrapper of Rhino.Geometry.Intersection.CircleCircle(Circle circleA, Circle circleB, out Point3d pointA, out Point3d pointA2): Intersects two circles in 3D.
    var circleCircleIntersection = Rhino.Geometry.Intersect.Intersection.CircleCircle(a, b, out Point3d pointA, out Point3d pointA2);

    // The parameters are found by projecting the reported point onto each circle, then checked
    // against the tolerance.
    if (circleCircleIntersection == CircleCircleIntersection.Single || circleCircleIntersection == CircleCircleIntersection.Multiple)
    {
      a.ClosestParameter(pointA, out var ta);
      b.ClosestParameter(pointA, out var tb);
      if (a.PointAt(ta).DistanceTo(b.PointAt(tb)) <= tolerance)
        yield return (ta, tb, pointA);
    }

    if (circleCircleIntersection == CircleCircleIntersection.Multiple)
    {
      a.ClosestParameter(pointA2, out var ta);
      b.ClosestParameter(pointA2, out var tb);
      if (a.PointAt(ta).DistanceTo(b.PointAt(tb)) <= tolerance)
        yield return (ta, tb, pointA2);
    }

    // An Overlap result yields one entry at angle 0 on both circles. Process avoids this branch
    // for near-identical circles by testing SameCircle first.
    if (circleCircleIntersection == CircleCircleIntersection.Overlap)
    {
      var ta = 0.0;
      var tb = 0.0;
      yield return (ta, tb, a.PointAt(ta));
    }
    yield break;
  }

  public static IEnumerable<(double, double, Point3d)> Intersect(Arc a, Arc b, double tolerance)
  {
    // A wrapper of Rhino.Geometry.Intersection.ArcArc(Arc arcA, Arc arcB, out Point3d pointA, out Point3d pointA2): Intersects two arcs in 3D.
    var arcArcIntersection = Rhino.Geometry.Intersect.Intersection.ArcArc(a, b, out Point3d pointA, out Point3d pointA2);

    // Same pattern as the circle overload, with ClosestParameter on the arcs themselves.
    if (arcArcIntersection == Rhino.Geometry.Intersect.ArcArcIntersection.Single || arcArcIntersection == Rhino.Geometry.Intersect.ArcArcIntersection.Multiple)
    {
      var ta = a.ClosestParameter(pointA);
      var tb = b.ClosestParameter(pointA);
      Point3d point = a.PointAt(ta);
      if (point.DistanceTo(b.PointAt(tb)) <= tolerance)
        yield return (ta, tb, pointA);
    }

    if (arcArcIntersection == Rhino.Geometry.Intersect.ArcArcIntersection.Multiple)
    {
      var ta = a.ClosestParameter(pointA2);
      var tb = b.ClosestParameter(pointA2);
      Point3d point = a.PointAt(ta);
      if (point.DistanceTo(b.PointAt(tb)) <= tolerance)
        yield return (ta, tb, pointA2);
    }

    // An arc overlap likewise yields one entry at parameter 0 on both arcs and stops there.
    if (arcArcIntersection == Rhino.Geometry.Intersect.ArcArcIntersection.Overlap)
    {
      var ta = 0.0;
      var tb = 0.0;
      yield return (ta, tb, a.PointAt(ta));
      yield break;
    }
    yield break;
  }

  public static IEnumerable<(double, double, Point3d)> Intersect(Curve a, Curve b, double tolerance)
  {
    // A wrapper of Rhino.Geometry.Curve.CurveCurve(Curve curveA, Curve curveB, double overlapTolerance, double intersectionTolerance): 
    var cx = Rhino.Geometry.Intersect.Intersection.CurveCurve(a, b, tolerance, 2.0 * tolerance);
    // Returns no hits when Rhino reports nothing. Each event's point is the midpoint of the two
    // curves evaluated at their parameters.
    if (cx == null || cx.Count == 0)
      yield break;

    for (int n = 0; n < cx.Count; n++)
    {
      IntersectionEvent nx = cx[n];
      var ta = nx.ParameterA;
      var tb = nx.ParameterB;
      yield return (ta, tb, 0.5 * a.PointAt(ta) + 0.5 * b.PointAt(tb));

      if (nx.IsOverlap)
      {
        ta = nx.OverlapA.T1;
        tb = nx.OverlapB.T1;
        yield return (ta, tb, 0.5 * a.PointAt(ta) + 0.5 * b.PointAt(tb));
      }
    }
  }

  #endregion

  #region Command support

  /// <summary>
  /// Does nothing when the mode is unchanged, so re-clicking the active toggle adds no undo entry.
  /// </summary>
  void SetIntersector(bool rhino)
  {
    if (UseRhinoIntersector == rhino)
      return;

    // The undo record is added before the value changes, so undo restores the previous mode and
    // expires the solution.
    AddUndoRecord(new VerbNoun("Change", "Intersector"),
    new CustomValueAction(this, nameof(UseRhinoIntersector), Effects.ExpireSolution));

    UseRhinoIntersector = rhino;
    Expire();

    // Restarts the solution only when the component belongs to a document.
    Document?.Solution.Start(SolutionMode.Regular);
  }

  public bool UseRhinoIntersector
  {
    // Stored in CustomValues under its own name. The default of false selects the specialised
    // intersectors.
    get => CustomValues.Get(nameof(UseRhinoIntersector), false);
    set => CustomValues.Set(nameof(UseRhinoIntersector), value);
  }

  #endregion
}
