/*
 * Tests of numeric types: tracing a vector field with a Runge–Kutta step, clipping and distance
 * fields, derivatives, refitting a polynomial, NaN propagation, statistics of distributions,
 * nested deforms, tube parameters, and a type lookup that follows base classes. Each test builds
 * one small object and checks it against a value worked out by hand.
 */
using System;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Random;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Functions, fields, distributions and shapes on plain input.</summary>
  public class FunctionsAndFieldsTests
  {
    public FunctionsAndFieldsTests() => Core.Start();

    /// <summary>dx/dt = x, so one step from x = 1 is 1 + d + d²/2 + d³/6 for a third-order method.</summary>
    sealed class GrowthField : VectorField
    {
      public override void Store(IWriter writer) { }
      public override string Name => "Growth";
      /// <summary>
      /// The vector's x component equals the point's x, so a trace solves dx/dt = x.
      /// </summary>
      public override Vector3d VectorAt(Point3d point) => new Vector3d(point.X, 0, 0);
    }

    [Fact]
    public void RungeKutta3StepIsThirdOrder()
    {
      var step = new GrowthField().Trace(new Point3d(1, 0, 0), 0.5, DifferentialSolver.RungeKutta3).First();
      // With d = 0.5 this is 1 + 0.5 + 0.125 + 0.0208…, the series for e^0.5 cut after the cubic
      // term.
      Assert.Equal(1 + 0.5 + 0.125 + 0.125 / 6, step.X, 9);
    }

    [Fact]
    public void ClippingFieldKeepsTheValueInsideTheRegion()
    {
      // A value of 1 clipped to a sphere of radius 2 centred at the origin.
      var field = new SphereClippingField(1.0, new Sphere(Point3d.Origin, 2.0), false);
      Assert.Equal(1.0, field.ScalarAt(Point3d.Origin));
      // The point (5, 0, 0) lies outside the sphere, where the value is 0.
      Assert.Equal(0.0, field.ScalarAt(new Point3d(5, 0, 0)));
    }

    [Fact]
    public void DistanceFieldToACircleCanBeStored()
    {
      // The first argument is null and there is one circle of radius 2; the test passes if Store
      // does not throw.
      var field = new DistanceField(null, true, new IPear[] { Garden.Pear(new Circle(2.0)) });
      field.Store(Node.Create("Field"));
    }

    [Fact]
    public void DecayDerivativeIsTheSlopePerUnitX()
    {
      var decay = new DecayFunction(0.0, 1.0, 2.0);
      // Halving every 2 units gives y = y0 · 2^(-x/2), so dy/dx = -ln 2 / 2 · y.
      Assert.Equal(-Math.Log(2.0) / 2.0 * decay.Y(1.0), decay.Derivative.Y(1.0), 9);
    }

    [Fact]
    public void PolynomialSamplesRefitToTheSameDegree()
    {
      var polynomial = new PolynomialFunction(0.0, -2.0, 1.0);
      // Three factors go in, so sampling and refitting must give back three factors and not a
      // higher degree.
      Assert.Equal(3, PolynomialFunction.FromPoints(polynomial.ToPoints()).Factors.Length);
    }

    [Fact]
    public void SignOfAnUndefinedValueIsNaN()
    {
      // The logarithm of -1 is undefined, so its sign must be NaN rather than 0 or ±1.
      Assert.True(double.IsNaN(new SignFunction(new LogarithmFunction()).Y(-1.0)));
    }

    [Fact]
    public void GompertzMedianHalvesTheDistribution()
    {
      var gompertz = ContinuousDistribution.CreateGompertz(2.0, 1.0);
      // Setting the distribution function to 1/2 gives ln(1 + ln 2 / 2) ≈ 0.298 for these
      // arguments.
      Assert.Equal(Math.Log(1.0 + Math.Log(2.0) / 2.0), gompertz.Median, 9);
    }

    /// <summary>
    /// Worked: 0.79788 · 0.60653 = 0.48394 and 1 - 2 · 0.15866 = 0.68269, which sum to 1.16663.
    /// </summary>
    [Fact]
    public void FoldedNormalMeanUsesTheStandardNormal()
    {
      // σ·√(2/π)·e^(-1/2) + μ·(1 - 2Φ(-1)) for μ = σ = 1.
      Assert.Equal(1.16663, ContinuousDistribution.CreateFoldedNormal(1.0, 1.0).Mean, 4);
    }

    [Fact]
    public void TransformingATransformedDeformKeepsItsCentre()
    {
      // The offset centred at the origin is moved 10 along x, and the whole deform is then scaled
      // by 2 about the origin, which doubles both its centre and its distance.
      var moved = new TransformedDeform(Transform.Translation(10, 0, 0), new OffsetDeform(Point3d.Origin, 1.0));
      var scaled = new TransformedDeform(Transform.Scale(Point3d.Origin, 2.0), moved);

      // The offset now pushes away from (20, 0, 0) by 2 units.
      var point = scaled.CreateMorph().MorphPoint(new Point3d(23, 0, 0));
      // 23 lies 3 units from the centre on +x, and a further 2 units takes it to 25.
      Assert.Equal(25.0, point.X, 9);
    }

    [Fact]
    public void PointOnTheUpperInnerConeMapsBackToItself()
    {
      // Inner radius 0 at the bottom and 1 at the top, so the inner cone runs from the apex at
      // z = 2 up to the top.
      var tube = new Tube(Plane.WorldXY, 4.0, 1.0, 3.0, 2.0);
      // The cone widens from 0 at z = 2 to 1 at z = 4, so its radius at z = 3.5 is 0.75 and this
      // point lies on it.
      var point = new Point3d(0.75, 0, 3.5);

      Assert.True(tube.ClosestParameters(point, out var around, out var along));
      // Evaluating the found parameters must return the point to within 1e-9.
      Assert.True(tube.PointAt(around, along).DistanceTo(point) < 1e-9);
    }

    [Fact]
    public void DerivedTypeIsFoundOnceItsBaseIsAdded()
    {
      var dictionary = new TypeDictionary<int>();
      // Nothing has been added yet, so the lookup fails.
      Assert.False(dictionary.TryGet(typeof(ArgumentNullException), out _));

      dictionary.Add(typeof(ArgumentException), 7);
      // ArgumentNullException derives from ArgumentException, so the value stored for the base
      // type is found for the derived type.
      Assert.True(dictionary.TryGet(typeof(ArgumentNullException), out var value));
      Assert.Equal(7, value);
    }
  }
}
