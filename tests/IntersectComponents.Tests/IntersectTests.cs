/*
 * These tests solve components through Solve, set raw parameters where a typed In does not fit,
 * and compare each result with a value worked out by hand, such as a circle cap, a disc area or a
 * numeric sphere integral.
 */
using System;
using System.Linq;
using IntersectComponents;
using IntersectComponents.Physical;
using IntersectComponents.Regional;
using Rhino.Geometry;

namespace IntersectComponentsTests
{
  /// <summary>Part 035's components, solved through part 006's document.</summary>
  public class IntersectTests
  {
    /// <summary>
    /// Reads an output's items as untyped objects so the caller can cast them itself, for example
    /// to Region or ScalarField.
    /// </summary>
    static object[] Items(Grasshopper2.Components.Component c, int index)
      => c.Parameters.Output(index).State.Data.Tree().AllItems.ToArray();

    [Fact]
    public void CarveRegionOrdersPointsAlongTheSliceDirection()
    {
      // A circle of radius 4 carved across the Y direction at y = 0 and y = 1.
      var c = new CarveRegion();
      c.In(1, new Point3d(2, 0, 0), new Point3d(-2, 1, 0));
      Solve.Run(c);
      var slices = Items(c, 0).Cast<Grasshopper2.Types.Shapes.Region>().ToArray();
      // Two cut points split the disc into three slices.
      Assert.Equal(3, slices.Length);
      // Half the disc is 16π/2 ≈ 25.13. The cap above y = 1 is r²·acos(d/r) − d·√(r² − d²) =
      // 16·acos(0.25) − √15 ≈ 17.22, which leaves about 7.92.
      Assert.All(slices, s => Assert.NotNull(s));
      // The middle slice lies between y = 0 and y = 1.
      Assert.Equal(16 * Math.PI / 2 - (16 * Math.Acos(0.25) - Math.Sqrt(15)), slices[1].OuterArea, 1);
    }

    [Fact]
    public void IsovistAreaFieldCountsOpenRaysAtTheFullRadius()
    {
      // One far obstacle: every ray from the origin reaches the horizon of radius 10.
      var far = new Line(new Point3d(1000, 0, 0), new Point3d(1000, 10, 0));

      var area = new IsovistField2D();
      // Input 2 is the horizon radius of 10.
      area.In(2, 10.0);
      ((Grasshopper2.Parameters.Parameter)area.Parameters.Input(3)).Set(far);
      area.In(4, (int)IsovistFieldMetric.Block);
      Solve.Run(area);
      var areaField = (Grasshopper2.Types.Fields.ScalarField)Assert.Single(Items(area, 0));
      // With every ray open, the block metric gives the full disc π·10² ≈ 314.16.
      Assert.Equal(Math.PI * 100, areaField.ScalarAt(Point3d.Origin), 6);
    }

    [Fact]
    public void IsovistVolumeFieldIntegratesTheSmoothWeightToTheHorizon()
    {
      var far = new Line(new Point3d(1000, 0, 0), new Point3d(1000, 10, 0));
      // Smooth weight in 3D: the sphere integral of s² (1 - 3u² + 2u³), u = (s - 4) / 6, up to 10.
      var volume = new IsovistField3D();
      volume.In(2, 10.0);
      ((Grasshopper2.Parameters.Parameter)volume.Parameters.Input(3)).Set(far);
      volume.In(4, (int)IsovistDomain.Sphere);
      volume.In(5, (int)IsovistFieldMetric.SmoothSum);
      // Input 6, the 4.0, is the distance where the falloff starts, matching the s − 4 in u.
      volume.In(6, 4.0);
      Solve.Run(volume);
      var volumeField = (Grasshopper2.Types.Fields.ScalarField)Assert.Single(Items(volume, 0));
      // Up to s = 4 the weight is 1, so the integral starts at ∫₀⁴ s² ds = 64/3. The loop then
      // adds the midpoint rule over [4, 10] in 10000 steps of 0.0006.
      double radial = 64.0 / 3.0, step = 6.0 / 10000;
      for (int i = 0; i < 10000; i++)
      {
        double u = (i + 0.5) / 10000, s = 4 + 6 * u;
        radial += s * s * (1 - 3 * u * u + 2 * u * u * u) * step;
      }
      // Multiplying by 4π turns the radial integral into the sphere integral; the tolerance is an
      // absolute 0.01.
      Assert.Equal(4 * Math.PI * radial, volumeField.ScalarAt(Point3d.Origin), 0.01);
    }

    [Fact]
    public void CurveRelationKeepsContainmentInASurfaceWithAHole()
    {
      var square = new Rectangle3d(Plane.WorldXY, new Interval(-5, 5), new Interval(-5, 5)).ToNurbsCurve();
      var hole = new Rectangle3d(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1)).ToNurbsCurve();
      var c = new CurveRelation();
      ((Grasshopper2.Parameters.Parameter)c.Parameters.Input(0)).Set(new Circle(new Point3d(3, 0, 0), 1));
      ((Grasshopper2.Parameters.Parameter)c.Parameters.Input(1)).Set(Brep.CreatePlanarBreps(new[] { square, hole }, 1e-6)[0]);
      Solve.Run(c);
      Assert.Equal(1, Assert.Single(c.Out<int>(0)));
    }
  }
}
