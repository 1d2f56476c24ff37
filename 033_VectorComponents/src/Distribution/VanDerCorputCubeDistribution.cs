/*
 * Fills a box with a three-dimensional van der Corput point sequence. Process reads the count and
 * the box, passes the count through RectifyNonNegative, and outputs an empty twig when the count
 * is zero or less. Otherwise it asks PseudoRandom for coordinates in the unit cube and builds one
 * transform that stretches the unit cube to the box's edge lengths and moves it onto the box's
 * plane. Every sample is mapped with that single transform.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Distribution
{
  [IoId("00000000-2cd0-44f6-8a26-b829492e73fb")]
  [Author("AlexK")]
  [Obsolete]
  public sealed class VanDerCorputCubeDistribution : Component
  {
    public VanDerCorputCubeDistribution() : base(new Nomen("Van-der-Corput Cube", "Generate a three-dimensional van-der-Corput distribution of points in a cube.", "Vector", "Spread", 11, Rank.Hidden)) {}
    #region I/O
    public VanDerCorputCubeDistribution(IReader reader) : base(reader) {}

    protected override void AddInputs(InputAdder inputs)
    {
      _ = inputs.AddInteger("Count", "N", "Sample count.", new UiInteger(100, 1, 1000));
      // The default is the unit cube on the world XY plane, so without user input the sample
      // coordinates pass through unchanged.
      _ = inputs.AddBox("Cube", "C", "Box like region to fill.").Set(new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1))).Display = Grasshopper2.Doc.ObjectDisplay.Hidden;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      _ = outputs.AddPoint("Points", "Pt", "Point distribution in the cube.", Grasshopper2.Parameters.Access.Twig);
      }
    #endregion

    #region Processing

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out int n);
      _ = access.GetItem(1, out Box cube);

      access.RectifyNonNegative(ref n, "n");

      if (n <= 0)
      {
        access.SetTwig(0, Garden.TwigEmpty<int>());
        return;
      }

      PseudoRandom.VanDerCorputUnitCube(n, out double[] x, out double[] y, out double[] z);

      // Rhino evaluates Box.PointAt with normalized parameters, so (0,0,0) is a corner of the box;
      // moving the base plane there makes unit-cube coordinate (0,0,0) land on that corner rather
      // than on the old plane origin.
      cube.RepositionBasePlane(cube.PointAt(0, 0, 0));
      var destination = Rhino.Geometry.Transform.Scale(Plane.WorldXY, cube.X.Length, cube.Y.Length, cube.Z.Length);
      // The product applies the scale first and the plane change second; for a box with edges 2, 3
      // and 4, sample (0.5, 0.5, 0.5) scales to (1, 1.5, 2) and is then carried into the box
      // plane.
      var xform = Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, cube.Plane) * destination;
      var rs = new Point3d[n];
      for (int i = 0; i < n; i++)
      {
        var p = new Point3d(x[i], y[i], z[i]);
        p.Transform(xform);
        rs[i] = p;
      }

      access.SetTwig(0, rs);
    }
    #endregion
  }
}
