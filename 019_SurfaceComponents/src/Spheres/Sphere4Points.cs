/*
 * Fits a sphere through four input points. Process checks each of the four triples the points can
 * form for colinearity, then calls Sphere.FitSphereToPoints. It outputs the result and adds a
 * warning when the fitted sphere is not valid.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Spheres
{
  [IoId("00000000-b758-4899-bdec-7d1d1dc49edb")]
  [Author("AlexM")]
  public sealed class Sphere4Points : Component
  {
    public Sphere4Points() : base(new Nomen("Sphere 4 Points", "Create a sphere out of four non-collinear points.", "Surface", "Primitive", 21, Rank.Normal)) { }
    public Sphere4Points(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default points lie on the sphere centred at (0.5, 0.5, 0.5) with radius about 0.866,
      // the square root of 0.75.
      inputs.AddPoint("First Point", "P1", "First point for sphere.").Set(Point3d.Origin);
      inputs.AddPoint("Second Point", "P2", "Second point for sphere.").Set(new Point3d(1, 0, 0));
      inputs.AddPoint("Third Point", "P3", "Third point for sphere.").Set(new Point3d(0, 1, 0));
      inputs.AddPoint("Fourth Point", "P4", "Fourth point for sphere.").Set(new Point3d(0, 0, 1));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSphere("Sphere", "Sp", "Sphere defined by the four points.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(FirstParam, out Point3d a);
      access.GetItem(SecondParam, out Point3d b);
      access.GetItem(ThirdParam, out Point3d c);
      access.GetItem(FourthParam, out Point3d d);

      // These four calls cover every way of choosing three of the four points, each labelled with
      // the points involved.
      access.VerifyNonColinear(a, b, c, "first point", "second point", "third point");
      access.VerifyNonColinear(a, b, d, "first point", "second point", "fourth point");
      access.VerifyNonColinear(a, c, d, "first point", "third point", "fourth point");
      access.VerifyNonColinear(b, c, d, "second point", "third point", "fourth point");

      var sphere = Sphere.FitSphereToPoints(new Point3d[] { a, b, c, d });
      // An invalid sphere is still written to the output after the warning.
      if (!sphere.IsValid) access.AddWarning("Unfittable inputs.", "Sphere could not be fitted to points.");
      access.SetItem(SphereParam, sphere);
    }

    const int FirstParam = 0;
    const int SecondParam = 1;
    const int ThirdParam = 2;
    const int FourthParam = 3;
    const int SphereParam = 0;
  }
}
