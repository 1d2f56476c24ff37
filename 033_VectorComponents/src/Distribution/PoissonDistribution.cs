/*
 * Fills a rectangle with points kept at least a field-given radius apart. Sampling runs in the
 * rectangle's own plane coordinates, between the corners of its X and Y intervals. The results are
 * then mapped to world space through a plane-to-plane transform. Constant scalar and vector fields
 * supply one fixed radius, while any other field is queried per point through fh.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using static Grasshopper2.Maths;
using Grasshopper2.Types.Fields.Standard;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace VectorComponents.Distribution;

[IoId("00000000-1A97-45F8-80AE-6EBD8AA5FFA7")]
[Author("ObleDor")]
public sealed class PoissonDistribution : Component
{
  public PoissonDistribution()
    : base(new Nomen("Poisson Distribution", "Generate a two-dimensional Poisson distribution of points.", "Vector", "Spread", 11, Rank.Obscure))
  {
  }

  public PoissonDistribution(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs) {
    _ = inputs.AddRectangle("Region", "Rg", "Distribution boundary.").Set(new[] { new Rectangle3d(Plane.WorldXY, 20.0, 10.0) });
    _ = inputs.AddField("Radius", "Rd", "Radius field specifying the minimum distance between points.", new UiNumber(2, 1.0M, 0.1M, 100.0M));
    _ = inputs.AddRandom();
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    _ = outputs.AddPoint("Points", "Pt", "Point distribution within region.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    _ = access.GetItem(0, out Rectangle3d region);
    _ = access.GetItem(1, out Field f);
    _ = access.GetItem(2, out RandomEngine random);
    // p0 and p1 are in the rectangle's plane coordinates, so the generator works in an
    // axis-aligned box regardless of how the plane is oriented.
    var p0 = new Point2d(region.X.Min, region.Y.Min);
    var p1 = new Point2d(region.X.Max, region.Y.Max);
    var map = Transform.PlaneToPlane(Plane.WorldXY, region.Plane);
    Point2d[] pts;
    // Constant fields are sampled once, at the world origin, and that single value becomes the
    // radius for the whole point set.
    switch (f)
    {
      case ConstantScalarField cs:
      {
        double r = cs.ScalarAt(Point3d.Origin);
        var args = new PseudoRandom.PoissonSetup(p0, p1, r)
        {
          Token = access.Solution.Token,
        };
        pts = PseudoRandom.Poisson2D(random.CreateInstance(), args);
        break;
      }
      case ConstantVectorField cv:
      {
        double r = cv.ScalarAt(Point3d.Origin);
        var args = new PseudoRandom.PoissonSetup(p0, p1, r)
        {
          Token = access.Solution.Token,
        };
        pts = PseudoRandom.Poisson2D(random.CreateInstance(), args);
        break;
      }
      default:
      {
        // For other fields the setup radius is 1.0, and the callback supplies a radius for each
        // local point through fh.
        var args = new PseudoRandom.PoissonSetup(p0, p1, 1.0)
        {
          Token = access.Solution.Token,
        };
        pts = PseudoRandom.Poisson2D(random.CreateInstance(), args, localPoint =>
        {
          return fh(f, map, localPoint);
        });
        break;
      }
    }
    var output = new Point3d[pts.Length];
    for (int i = 0; i < pts.Length; i++)
    {
      // Generated points are local planar coordinates, and setting Z to 0 before mapping places
      // them on the region plane.
      var p = new Point3d(pts[i].X, pts[i].Y, 0.0);
      p.Transform(map);
      output[i] = p;
    }
    access.SetTwig(0, output);
  }

  /// <summary>
  /// Converts a local 2D point into world space through the region transform before sampling, so
  /// the field is evaluated where that point will finally lie.
  /// </summary>
  internal static double fh(Field localField, Transform localMap, Point2d localPoint)
  {
    var p = new Point3d(localPoint.X, localPoint.Y, 0.0);
    p.Transform(localMap);
    return localField.ScalarAt(p);
  }
}
