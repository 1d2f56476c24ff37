/*
 * Builds a twisted box cage spanning a bottom and a top surface. For each point of a regular nU by
 * nV grid of normalized parameters, it samples both surfaces. It then joins the two samples with a
 * four-point curve whose handles follow the surface normals. That curve is divided into nW points,
 * which become one W column of the cage. Columns are stored u-outer, v-inner, one inner array per
 * (u, v).
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
  [Author("JaneDoe")]
  [IoId("00000000-efdf-4778-8176-3c842c7bdea2")]
  public sealed class CageBetweenFaces : Component
  {
    public CageBetweenFaces() : base(
      new Nomen(
        "Cage Between Faces",
        "Create a twisted box cage between two surfaces.",
        "Transform",
        "Exotic",
        20,
        Rank.Normal))
    {
    }

    public CageBetweenFaces(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface(
        "Bottom",
        "Sb",
        "Surface for bottom face of cage.",
        Access.Item);

      inputs.AddSurface(
        "Top",
        "St",
        "Surface for top face of cage.",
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
        "Twisted box cage between surfaces.",
        Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0,
        out object face0);
      access.GetItem(1,
        out object face1);
      access.GetItem(2,
        out int degreeU);
      access.GetItem(3,
        out int degreeV);
      access.GetItem(4,
        out int degreeW);

      access.RectifyDomain(ref degreeU, (1, 7), "U Count");
      access.RectifyDomain(ref degreeV, (1, 7), "V Count");
      access.RectifyDomain(ref degreeW, (1, 7), "W Count");

      // Conversion returns a warning string and an error string; both are reported as warnings
      // here, and a failed conversion is caught only by the null check below.
      NurbsSurface srf0 = SurfaceBroker.ToNurbsSurface(
        face0,
        out string s0,
        out string e0);

      if (!string.IsNullOrWhiteSpace(s0))
        access.AddWarning(
          "First Face Warning",
          s0);

      if (!string.IsNullOrWhiteSpace(e0))
        access.AddWarning(
          "First Face Error",
          e0);

      NurbsSurface srf1 = SurfaceBroker.ToNurbsSurface(
        face1,
        out string s1,
        out string e1);

      if (!string.IsNullOrWhiteSpace(s1))
        access.AddWarning(
          "Second Face Warning",
          s1);

      if (!string.IsNullOrWhiteSpace(e1))
        access.AddWarning(
          "Second Face Error",
          e1);

      if (srf0 is null || srf1 is null)
        // Errors provided on output
        return;

      // Each direction gets degree plus one points; the minimum nU and nV of 2 keep the divisors
      // in Blend non-zero.
      int nU = degreeU + 1;
      int nV = degreeV + 1;
      int nW = degreeW + 1;

      // Both surfaces are sampled at the same normalized (u, v), so a grid index maps to
      // proportionally matching positions even when the two domains differ.
      Curve Blend(
        int u,
        int v)
      {
        double uF = u / (double)(nU - 1);
        double vF = v / (double)(nV - 1);

        double u0 = srf0.Domain(0).ParameterAt(uF);
        double v0 = srf0.Domain(1).ParameterAt(vF);
        double u1 = srf1.Domain(0).ParameterAt(uF);
        double v1 = srf1.Domain(1).ParameterAt(vF);

        Point3d pt0 = srf0.PointAt(
          u0,
          v0);

        Vector3d nm0 = srf0.NormalAt(
          u0,
          v0);

        Point3d pt1 = srf1.PointAt(
          u1,
          v1);

        Vector3d nm1 = srf1.NormalAt(
          u1,
          v1);

        double dist = pt0.DistanceTo(pt1);

        // Each normal is flipped if needed so it points toward the other surface's sample, by
        // checking whether pt + n or pt - n lies closer to the opposite point.
        if ((pt0 + nm0).DistanceTo(pt1) > (pt0 - nm0).DistanceTo(pt1))
          nm0.Reverse();

        if ((pt1 + nm1).DistanceTo(pt0) > (pt1 - nm1).DistanceTo(pt0))
          nm1.Reverse();

        // With unit normals, each handle becomes half the gap long: samples 4 units apart give
        // 2-unit handles, so the curve starts along one normal and ends along the other.
        nm0 *= dist / 2.0;
        nm1 *= dist / 2.0;

        return Curve.CreateControlPointCurve(
          new Point3d[]
          {
            pt0,
            pt0 + nm0,
            pt1 + nm1,
            pt1
          });
      }

      Point3d[][] pts = new Point3d[nU * nV][];
      int idx = 0;
      for (int u = 0; u < nU; ++u)
      {
        for (int v = 0; v < nV; ++v)
        {
          Curve c = Blend(u, v);
          // DivideByCount with nW - 1 segments and the ends included returns nW points of equal
          // spacing along the curve, with the first and last on the two surfaces.
          c.DivideByCount(
            nW - 1,
            true,
            out Point3d[] p);
          // idx advances in u-outer, v-inner order, which matches index u * nV + v.
          pts[idx++] = p;
        }
      }

      Cage cage = new Cage(
         nU,
         nV,
         nW,
         pts
        );

      access.SetItem(
        0,
        cage);
    }
  }
}
