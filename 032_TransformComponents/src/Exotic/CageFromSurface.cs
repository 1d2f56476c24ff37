/*
 * Builds a deformation cage lying on a patch of one surface. The input surface is trimmed to the
 * given U and V intervals, then offset by the height to give a second layer. Each grid point on
 * the patch is joined to the matching point on the offset by a four-point curve along the normals.
 * That curve is divided into nW points, which form one cage column.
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
  [Author("JohnRoe")]
  [IoId("00000000-9E8D-4909-90FA-78E37D0791CE")]
  public sealed class CageFromSurface : Component
  {
    public CageFromSurface() : base(
      new Nomen(
        "Cage From Surface",
        "Create a deformation cage on a single-face surface.",
        "Transform",
        "Exotic",
        20,
        Rank.Normal,
        null))
    {
    }

    public CageFromSurface(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default input is a 3 by 3, degree-2 surface that is flat except for its last row of
      // control points, which rises; this lets the component produce a cage with no connected
      // input.
      inputs.AddSurface(
        "Surface",
        "Sf",
        "Surface to create cage on.",
        Access.Item)

        .Set(
          NurbsSurface.CreateFromPoints(
            new Point3d[]
            {
              new Point3d(5.0,-5.0, 0.0), new Point3d(0.0,-5.0, 0.0), new Point3d(-5.0,-5.0, 0.0),
              new Point3d(5.0, 0.0, 0.0), new Point3d(0.0, 0.0, 0.0), new Point3d(-5.0, 0.0, 0.0),
              new Point3d(5.0, 5.0, 0.0), new Point3d(0.0, 5.0, 5.0), new Point3d(-5.0, 5.0, 10.0)
            },
            3,
            3,
            2,
            2));

      // The intervals go straight to Surface.Trim, so they are read in the surface's own parameter
      // space, not as fractions of it.
      inputs.AddInterval(
        "U Interval",
        "Iu",
        "U interval for the subsurface to create the cage on.",
        Access.Item)
        .Set(
          new Interval(0.1, 0.9));

      inputs.AddInterval(
        "V Interval",
        "Iv",
        "V interval for the subsurface to create the cage on.",
        Access.Item)
        .Set(
          new Interval(0.1, 0.9));

      inputs.AddNumber(
        "Height",
        "Hg",
        "Height of surface cage.",
        Access.Item)
        .Set(
          1.0);

      // A default degree of 3 in every direction gives a 4 by 4 by 4 cage of 64 points.
      inputs.AddInteger(
        "Degree U",
        "Du",
        "Degree in cage U direction, between 1 and 7.",
        new UiInteger(3, 1, 7),
        Access.Item);

      inputs.AddInteger(
        "Degree V",
        "Dv",
        "Degree in cage V direction, between 1 and 7.",
        new UiInteger(3, 1, 7),
        Access.Item);

      inputs.AddInteger(
        "Degree W",
        "Dw",
        "Degree in cage W direction, between 1 and 7.",
        new UiInteger(3, 1, 7),
        Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCage(
        "Cage",
        "Cg",
        "Deformation cage on surface.",
        Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0,
        out object face);
      access.GetItem(1,
        out Interval u);
      access.GetItem(2,
        out Interval v);
      access.GetItem(3,
        out double height);
      access.GetItem(4,
        out int degreeU);
      access.GetItem(5,
        out int degreeV);
      access.GetItem(6,
        out int degreeW);

      access.RectifyDomain(ref degreeU, (1, 7), "U degree");
      access.RectifyDomain(ref degreeV, (1, 7), "V degree");
      access.RectifyDomain(ref degreeW, (1, 7), "W degree");

      // Initial surface
      Surface surface = SurfaceBroker.ToSurface(
        face,
        out string err);

      // Subsurface
      if (surface is not null)
      {
        // If trimming yields nothing, the method returns with no output and no message; a null
        // input surface also leaves the output unset.
        Surface srf0 = surface.Trim(u, v);
        if (srf0 is null)
          return;
        // The top layer is the patch offset by height along its normal, so a negative height
        // places it on the other side; the normal flip in Blend handles either side.
        Surface srf1 = srf0.Offset(height, 0.0);

        int nU = degreeU + 1;
        int nV = degreeV + 1;
        int nW = degreeW + 1;

        // Inside Blend, the parameters u and v shadow the interval locals of the same names, which
        // is why the loops below use x and y.
        Curve Blend(
          int u,
          int v)
        {
          // Each fraction is mapped through each surface's own domain, so the patch and its offset
          // are sampled at matching positions even if their domains differ.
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

          // The normal flip and half-gap scaling follow the rule used for two faces: with height 1
          // and unit normals, each handle is about 0.5 long.
          double dist = pt0.DistanceTo(pt1);

          if ((pt0 + nm0).DistanceTo(pt1) > (pt0 - nm0).DistanceTo(pt1))
            nm0.Reverse();

          if ((pt1 + nm1).DistanceTo(pt0) > (pt1 - nm1).DistanceTo(pt0))
            nm1.Reverse();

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
        for (int x = 0; x < nU; ++x)
        {
          for (int y = 0; y < nV; ++y)
          {
            Curve c = Blend(x, y);
            // Dividing into nW - 1 segments with the ends included puts the first and last column
            // points on the patch and on its offset.
            c.DivideByCount(
              nW - 1,
              true,
              out Point3d[] p);
            // Columns fill in x-outer, y-inner order, which matches index x * nV + y.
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
}
