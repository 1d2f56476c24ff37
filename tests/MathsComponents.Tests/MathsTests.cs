/*
 * Solves single maths components on edge-case input: gamma near the top of the double range, an
 * empty interval list, nulls mixed into a list for differences, meshes that cannot be
 * interpolated, and a component left on its defaults.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Threading;
using Grasshopper2;
using Grasshopper2.Data;
using MathsComponents.Analysis;
using MathsComponents.Intervals;
using MathsComponents.Operators;
using MathsComponents.Trigonometry;
using Rhino.Geometry;

namespace MathsComponentsTests
{
  /// <summary>Part 060's components on plain input.</summary>
  public class MathsTests
  {
    [Theory]
    [InlineData(20.5)]
    [InlineData(170.5)]
    public void GammaOfNonIntegerArgumentMatchesLnGamma(double x)
    {
      var c = new Gamma();
      c.InAny(0, x);
      var o = Assert.Single(Solve.Run(c).Out<object>(0));
      // Gamma may return a BigInteger or a double, so both are converted. Comparing the ratio with
      // exp(GammaLn(x)) to 9 places tests relative error, which stays meaningful at Γ(170.5),
      // close to the largest double.
      var result = o is BigInteger b ? (double)b : (double)o;
      Assert.Equal(1.0, result / Math.Exp(Maths.GammaLn(x)), 9);
    }

    [Fact]
    public void FindIntervalInAnEmptyListGivesMinusOne()
    {
      var find = new FindInterval();
      find.In<Interval>(0);
      Solve.Run(find);
      Assert.Equal(new[] { -1 }, find.Out<int>(0));
      Assert.Equal(new[] { -1 }, find.Out<int>(1));
    }

    [Fact]
    public void DifferencesOfMixedTypesKeepNullsInPlace()
    {
      var c = new Differences();
      // A number, a null and two vectors go in and give four leaves. The last leaf is (2,2,3) −
      // (1,2,3) = (1,0,0).
      c.InAny(0, 1.0, null, new Vector3d(1, 2, 3), new Vector3d(2, 2, 3));
      var tree = Solve.Run(c).Parameters.Output(0).State.Data.Tree();
      Assert.Equal(4, tree.LeafCount);
      Assert.Equal(new Vector3d(1, 0, 0), tree.AllItems.Last());
    }

    [Fact]
    public void InterpolatingMeshesOfOtherVertexCountsFails()
    {
      var a = new Mesh();
      a.Vertices.Add(0, 0, 0); a.Vertices.Add(1, 0, 0); a.Vertices.Add(0, 1, 0);
      a.Faces.AddFace(0, 1, 2);
      var b = new Mesh();
      b.Vertices.Add(0, 0, 0); b.Vertices.Add(1, 0, 0);
      var twig = Garden.TwigFromList(new[] { a, b });
      // The two meshes have three and two vertices, so TryInterpolate must return false and set a
      // failure.
      Assert.False(Interpolate.TryInterpolate(twig, new[] { 0, 1 }, new[] { 0.5, 0.5 }, out _, out var failure, CancellationToken.None));
      Assert.NotNull(failure);
    }

    [Fact]
    public void AngleFromSpreadDefaultIsAValidAngle()
    {
      var angle = Assert.Single(Solve.Run(new AngleFromSpread()).Out<Grasshopper2.Types.Numeric.Angle>(0));
      Assert.False(double.IsNaN(angle.Radians));
    }
  }
}
