/*
 * Tests of the graph function types: sampling a function into drawable segments, finding poles,
 * derivatives and integrals, piecewise sequences, storing and reloading, rebuilding a function
 * from its editor, and the notation and domain a function reports. The nested Spike class gives a
 * function with a known pole. The Rebuilt helper runs a function through its editor arguments and
 * returns what the editor builds.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using GrasshopperIO.DataBase;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Functions on plain input.</summary>
  public class FunctionTests
  {
    /// <summary>
    /// xUnit makes a new instance for each test, so the core is started before every test.
    /// </summary>
    public FunctionTests() => Core.Start();

    /// <summary>An even pole, 1/(x - 0.303)², which never leaves ±1e6 on a coarse grid.</summary>
    sealed class Spike : FunctionWithCaching
    {
      public Spike() : base(new Nomen("Spike", "An even pole.")) { }
      /// <summary>
      /// The denominator is zero at x = 0.303 and positive everywhere else, so the value does not
      /// change sign across the pole.
      /// </summary>
      public override double Y(double x) => 1.0 / ((x - 0.303) * (x - 0.303));
    }

    static Function Rebuilt(Function function)
    {
      var ui = function.Ui;
      // Raising the change event makes the editor build a function from its current arguments, and
      // ui.Function is read afterwards to get that result.
      ui.Arguments.OnArgumentsChanged();
      return ui.Function;
    }

    [Fact]
    public void SamplerDrawsInsideTheFrameAndReversedBoundsDoNotBreak()
    {
      // Bounds x in [10, 20] and y in [5, 15], and y = x - 5 runs from (10, 5) to (20, 15), a
      // diagonal from the bottom-left corner of the frame to its top-right corner.
      var sampler = new FunctionSampler(10, 20, 5, 15, 16, x => x - 5);
      while (sampler.Level != 1) sampler.ComputeNextSampling();
      // In a 100 by 100 rectangle with y pointing down, (10, 5) maps to (0, 100) and (20, 15) maps
      // to (100, 0).
      var segment = sampler.GraphSegments(new RectangleF(0, 0, 100, 100)).Single();
      Assert.Equal(new PointF(0, 100), segment.First());
      Assert.Equal(new PointF(100, 0), segment.Last());

      // The x bounds are given high to low, 5 then 0, once with a delegate and once with a
      // Function, and each must still give exactly one segment.
      foreach (var reversed in new[] { new FunctionSampler(5, 0, 0, 5, 16, x => x), new FunctionSampler(5, 0, 0, 5, 16, new IdentityFunction()) })
      {
        while (reversed.Level != 1) reversed.ComputeNextSampling();
        Assert.Single(reversed.GraphSegments());
      }
    }

    [Fact]
    public void EvenPoleIsFoundAtItsLocation()
    {
      // A scan over [0, 1] with y limits of ±10 and 16 samples must report a single pole, at 0.303
      // to four decimals.
      Assert.Equal(0.303, Pole.TryFindPoles(new Spike(), 0, 1, -10, 10, 16).Single().Location, 4);
    }

    [Fact]
    public void DerivativesAndIntegralsMatchTheirFunctions()
    {
      // The integral of x from 1 to 3 is (9 - 1) / 2 = 4.
      Assert.Equal(4.0, new IdentityFunction().Integrate(1, 3), 12);
      // B(0,3) = (1-x)³ has slope -3(1-x)²; B(2,4) has area 1/5 over [0, 1].
      Assert.Equal(-0.75, new BernsteinBasisFunction(3, 0).Derivative.Y(0.5), 12);
      // At x = 0.5 the slope is -3 · 0.25 = -0.75, and 6x²(1 - x)² integrates to 6/30 = 0.2 over
      // [0, 1], which is the integral's value at x = 1.
      Assert.Equal(0.2, new BernsteinBasisFunction(4, 2).Integral.Y(1.0), 12);
      // The expected slope, -2 · 3 · sin(3 · 0.7 - 0.5), is the chain rule applied with an
      // amplitude of 2 and a frequency of 3.
      Assert.Equal(-6 * Math.Sin(3 * 0.7 - 0.5), new CosineFunction(2, 3, 0.5, 1).Derivative.Y(0.7), 12);
      // 3 up to x = 2 and 0 after it, so the area over [1.5, 2.5] is 1.5.
      var threshold = new ThresholdFunction(2, 3, false).Integral;
      // Integral returns an antiderivative as a function, so the area over an interval is the
      // difference of two of its values.
      Assert.Equal(1.5, threshold.Y(2.5) - threshold.Y(1.5), 12);
    }

    [Fact]
    public void SequenceBoundaryBelongsToTheUpperPiece()
    {
      // Three boundaries split four pieces with the values 0 to 3, and the numbers in the
      // Function[] initializer convert implicitly to functions.
      var sequence = new SequenceFunction(new[] { 0.0, 1.0, 2.0 }, new Function[] { 0, 1, 2, 3 });
      // Evaluating exactly at the boundaries 0, 1 and 2 gives 1, 2 and 3, so each boundary takes
      // the piece above it.
      Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { 0.0, 1.0, 2.0 }.Select(sequence.Y));
    }

    [Fact]
    public void LoadedHyperbolaAndUndefinedGaussianKeepTheirShape()
    {
      var hyperbola = new HyperbolaFunction(new Point2d(1, 2), new Point2d(2, 4), new Point2d(3, 7));
      var node = Node.Create();
      hyperbola.Store(node);
      var loaded = new HyperbolaFunction(node);
      Assert.Equal(hyperbola.Origin, loaded.Origin);
      // The original curve's value at the reloaded intersection's x must equal that intersection's
      // y, so the reloaded curve passes through the same point.
      Assert.Equal(hyperbola.Y(loaded.Intersect.X), loaded.Intersect.Y, 9);

      // With NaN as the second argument the value must be NaN rather than a number.
      Assert.True(double.IsNaN(new GaussianFunction(0.0, double.NaN, 1.0).Y(0.0)));
    }

    [Fact]
    public void EditorsRebuildTheFunctionTheyShow()
    {
      // Rebuilding the noise function from its editor must keep a frequency of 2.
      Assert.Equal(2.0, ((SNoiseFunction)Rebuilt(new SNoiseFunction(0, 0, 2, 1, 1, 0.2, 0))).Frequency, 9);

      var samples = new[] { 0.0, 1.0, 2.0, 2.5, 1.5 };
      var fourier = new FourierFunction(false, new Point2d(1, 0), 0.5, samples);
      // The Fourier editor shows one vector per sample, with the sample as its y, and rounding to
      // 9 places removes floating error.
      Assert.Equal(samples, fourier.Ui.Arguments.AllVectors.Select(v => Math.Round(v.Location.Y, 9)));

      // Dragging a grip of a curve function without a curve must leave the shared default alone.
      var ui = new CurveFunction().Ui;
      // Moves grip 1 up by one unit.
      ui.Arguments.AdjustVectors(new Vector2d(0, 1), new[] { 1 });
      Assert.NotNull(ui.Function);
      // Grip 1 of a new instance must still sit at (1, 2).
      Assert.Equal(new Point2d(1, 2), new CurveFunction().Ui.Arguments.FindVector(1).Location);
    }

    [Fact]
    public void NotationAndDomainShowWhatIsEvaluated()
    {
      // With 0 as the first argument, the notation reduces to the constant 3.
      Assert.Equal("3", new LinearFunction(0, 3).Notation);
      // The divisor 2 must appear in the logarithm's notation.
      Assert.Contains("/2", new LogarithmFunction(Math.E, 0, 2).Notation);
      // The notation must show x shifted by 1 and then multiplied by 2.
      Assert.Contains("(x - 1)·2", new FourierFunction(false, new Point2d(1, 0), 0.5, new[] { 0.0, 1.0, 2.0 }).Notation);

      // The curve function spans x in [0, 4]; scaled by 2 about x = 1 it spans [1, 9].
      new MoveFunction(new Point2d(1, 0), new Point2d(3, 0), new CurveFunction()).DomainEstimate(out var x0, out var x1, out _, out _);
      // Comparing a tuple checks both ends of the domain in one assertion.
      Assert.Equal((1.0, 9.0), (x0, x1));
    }
  }
}
