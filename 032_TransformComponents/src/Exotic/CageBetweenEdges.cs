/*
 * Builds a twisted box cage from four curves that run in the cage's W direction. Each edge is
 * divided into one station per W layer, and each station becomes a plane whose normal follows the
 * edge tangent there. The four planes at the same W index are joined by connecting curves into a
 * four-sided slice surface. Each slice is then sampled on a regular nU by nV grid. The samples are
 * stored per (u, v) column, with one point per W layer, in the layout passed to the Cage
 * constructor.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Plane = Rhino.Geometry.Plane;

namespace TransformComponents.Exotic
{
  [Author("JaneDoe")]
  [IoId("00000000-1eea-47e0-bfae-bc79a12bf580")]
  public sealed class CageBetweenEdges : Component
  {
    public CageBetweenEdges() : base(
      new Nomen(
        "Cage Between Edges",
        "Create a twisted box cage between four edges.",
        "Transform",
        "Exotic",
        20,
        Rank.Normal))
    {
    }

    public CageBetweenEdges(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve(
        "Front Left Edge",
        "Fl",
        "Edge in cage W direction at $(u,v)$ = (0,0).",
        Access.Item);

      inputs.AddCurve(
        "Front Right Edge",
        "Fr",
        "Edge in cage W direction at $(u,v)$ = (1,0)",
        Access.Item);

      inputs.AddCurve(
        "Back Left Edge",
        "Bl",
        "Edge in cage W direction at $(u,v)$ = (0,1)",
        Access.Item);

      inputs.AddCurve(
        "Back Right Edge",
        "Br",
        "Edge in cage W direction at $(u,v)$ = (1,1)",
        Access.Item);

      inputs.AddInteger(
        "Degree U",
        "Du",
        "Degree in cage U direction, between 1 and 7.",
        new UiInteger(1, 1, 7),
        Access.Item);

      inputs.AddInteger(
        "Degree V",
        "Dv",
        "Degree in cage V direction, between 1 and 7.",
        new UiInteger(1, 1, 7),
        Access.Item);

      inputs.AddInteger(
        "Degree W",
        "Dw",
        "Degree in cage W direction, between 1 and 7.",
        new UiInteger(1, 1, 7),
        Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCage(
        "Cage",
        "Cg",
        "Twisted box cage between edges.",
        Access.Item);
    }

    /// <summary>
    /// The edges must arrive in front-left, front-right, back-left, back-right order, because
    /// ConnectPlanes pairs them by index to form each slice boundary.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0,
        out object edge0);
      access.GetItem(1,
        out object edge1);
      access.GetItem(2,
        out object edge2);
      access.GetItem(3,
        out object edge3);
      access.GetItem(4,
        out int degreeU);
      access.GetItem(5,
        out int degreeV);
      access.GetItem(6,
        out int degreeW);

      access.RectifyDomain(ref degreeU, (1, 7), "U Count");
      access.RectifyDomain(ref degreeV, (1, 7), "V Count");
      access.RectifyDomain(ref degreeW, (1, 7), "W Count");

      // All four edges are converted first. The checks that follow stop at the first failing edge,
      // so only one error is reported per run.
      Curve curve0 = CurveBroker.ToRhinoCurve(edge0);
      Curve curve1 = CurveBroker.ToRhinoCurve(edge1);
      Curve curve2 = CurveBroker.ToRhinoCurve(edge2);
      Curve curve3 = CurveBroker.ToRhinoCurve(edge3);

      if (curve0 is null)
      {
        access.AddError(
          "Invalid Input",
          "Front left edge is not a valid curve.");
        return;
      }

      if (curve1 is null)
      {
        access.AddError(
          "Invalid Input",
          "Front right edge is not a valid curve.");
        return;
      }

      if (curve2 is null)
      {
        access.AddError(
          "Invalid Input",
          "Back left edge is not a valid curve.");
        return;
      }

      if (curve3 is null)
      {
        access.AddError(
          "Invalid Input",
          "Back right edge is not a valid curve.");
        return;
      }

      // Each direction gets degree plus one control layers, so degree 3 gives 4. The smallest
      // degree, 1, gives 2, which keeps the nU - 1 and nV - 1 divisors in PointAtSlice non-zero.
      int nU = degreeU + 1;
      int nV = degreeV + 1;
      int nW = degreeW + 1;

      // Every edge uses the same nW, so the four plane arrays have matching lengths and index i
      // refers to the same W layer on each edge.
      Plane[] planes0 = DivideCurve(curve0, nW);
      Plane[] planes1 = DivideCurve(curve1, nW);
      Plane[] planes2 = DivideCurve(curve2, nW);
      Plane[] planes3 = DivideCurve(curve3, nW);

      Surface[] slices = new Surface[nW];
      for (int i = 0; i < nW; ++i)
      {
        slices[i] = ConnectPlanes(
          planes0[i],
          planes1[i],
          planes2[i],
          planes3[i]);
      }

      // The outer index is u * nV + v and the inner index is w; with nV = 3, the sample at u = 1,
      // v = 2 goes to column 5.
      Point3d[][] points = new Point3d[nU * nV][];
      for (int p = 0; p < points.Length; ++p)
        points[p] = new Point3d[nW];

      for (int w = 0; w < nW; ++w)
      {
        for (int u = 0; u < nU; ++u)
        {
          for (int v = 0; v < nV; ++v)
          {
            Point3d p = PointAtSlice(
              slices[w],
              u,
              v,
              nU,
              nV);

            points[u * nV + v][w] = p;
          }
        }
      }

      Cage cage = new Cage(
        nU,
        nV,
        nW,
        points);

      access.SetItem(
        0,
        cage);
    }

    /// <summary>
    /// Returns count planes for the curve; DivideByCount with count - 1 segments and the ends
    /// included yields count points, so count 4 gives 4 points.
    /// </summary>
    private static Plane[] DivideCurve(
      Curve curve,
      int count)
    {
      double[] t = curve.DivideByCount(
        count - 1,
        true,
        out Point3d[] points);

      // A NURBS curve is built from the division points, and the loop below nudges its interior
      // control points so the curve's Greville points move toward the division points.
      NurbsCurve nc = Cage.ToSingleSpanNurbs(points);
      double[] lambdas = new double[8]
      {
          1.0,
          0.9,
          0.8,
          0.7,
          0.6,
          0.5,
          0.4,
          0.3
      };
      // Each pass measures, for every interior index, the gap between the division point and the
      // current Greville point, then moves that control point by lambda times the gap. The step
      // shrinks from 1.0 to 0.3 over eight passes. End control points never move, and with count 2
      // there are no interior points, so the loops do nothing.
      foreach (double lambda in lambdas)
      {
        // All offsets in a pass are computed before any control point moves, so every Greville
        // point in that pass is measured on the same curve.
        Vector3d[] dirs = new Vector3d[points.Length];
        for (int i = 1; i < points.Length - 1; ++i)
        {
          Point3d initial = nc.GrevillePoint(i);
          Vector3d offset = points[i] - initial;
          dirs[i] = offset * lambda;
        }

        for (int i = 1; i < points.Length - 1; ++i)
        {
          nc.Points.GetPoint(i, out Point3d p);
          nc.Points.SetPoint(
            i,
            p + dirs[i]);
        }
      }

      // The adjusted interior control points overwrite the division points, so the interior plane
      // origins below are control points rather than points on the input curve; the two ends keep
      // their division points.
      for (int i = 1; i < points.Length - 1; ++i)
      {
        nc.Points.GetPoint(i, out Point3d p);
        points[i] = p;
      }

      Plane[] planes = new Plane[t.Length];
      for (int i = 0; i < t.Length; ++i)
      {
        Point3d origin = points[i];
        // The normal is the input curve's tangent at the division parameter, so each slice plane
        // cuts across the edge.
        Vector3d tangent = curve.TangentAt(t[i]);

        Plane plane = new Plane(
          origin,
          tangent);

        planes[i] = plane;
      }

      return planes;
    }

    /// <summary>
    /// The boundary runs p0 to p1 to p3 to p2 and back, a closed loop of front-left, front-right,
    /// back-right, back-left. Only the first surface of the resulting Brep is returned.
    /// </summary>
    private static Surface ConnectPlanes(
      Plane p0,
      Plane p1,
      Plane p2,
      Plane p3)
    {
      Curve c0 = ConnectPlanes(p0, p1);
      Curve c1 = ConnectPlanes(p1, p3);
      Curve c2 = ConnectPlanes(p3, p2);
      Curve c3 = ConnectPlanes(p2, p0);

      Curve[] collection = new[]
      {
        c0,
        c1,
        c2,
        c3
      };

      Brep b = Brep.CreateEdgeSurface(collection);

      return b.Surfaces[0];
    }

    /// <summary>
    /// Each inner control point lies half way from one origin toward the other origin's projection
    /// onto its own plane, so both inner points stay in their planes. For example, if b's origin
    /// projects 4 units from a's origin within plane a, control0 sits 2 units out.
    /// </summary>
    private static Curve ConnectPlanes(
      Plane a,
      Plane b)
    {
      Point3d origin0 = a.Origin;
      Point3d origin1 = b.Origin;

      Vector3d toB = a.ClosestPoint(origin1) - origin0;
      Vector3d fromA = b.ClosestPoint(origin0) - origin1;

      Point3d control0 = origin0 + (toB / 2);
      Point3d control1 = origin1 + (fromA / 2);

      return Cage.ToSingleSpanNurbs(
        origin0,
        control0,
        control1,
        origin1);
    }

    /// <summary>
    /// A grid index becomes a fraction and then a parameter in the slice's own domain; with nU = 3,
    /// u = 1 gives 0.5, which ParameterAt maps to the domain's midpoint.
    /// </summary>
    private static Point3d PointAtSlice(
      Surface slice,
      int u,
      int v,
      int nU,
      int nV)
    {
      double uPar = u / (nU - 1.0);
      double vPar = v / (nV - 1.0);

      uPar = slice.Domain(0).ParameterAt(uPar);
      vPar = slice.Domain(1).ParameterAt(vPar);

      return slice.PointAt(
        uPar,
        vPar);
    }
  }
}
