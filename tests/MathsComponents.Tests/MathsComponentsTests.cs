/*
 * Checks the maths plug-in one component at a time. Each test sets input values by index with In
 * or InAny, runs the component through Solve.Run in a fresh inactive document, and reads each
 * output back as a flat array with Out. The first test instead loads the plug-in assembly itself
 * and checks that every exported document object has an IoId the proxy registry knows. Start runs
 * only once, and Run calls it itself, so the other tests need no set-up.
 */
using System;
using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using MathsComponents;
using MathsComponents.Intervals;
using MathsComponents.Operators;
using MathsComponents.Scripting;
using MathsComponents.Sequences;
using MathsComponents.Trigonometry;
using Rhino.Geometry;
using Stats = MathsComponents.Statistics;

namespace MathsComponentsTests
{
  /// <summary>Component groups of part 060, solved through part 006's document.</summary>
  public class MathsComponentsTests
  {
    [Fact]
    public void PluginLoadsAndRegistersEveryComponent()
    {
      // Start runs once per process, so calling it here and again inside each Run is harmless. The
      // core and the standard plug-ins must be up before this assembly is scoped and loaded.
      Solve.Start();
      var assembly = typeof(MathsComponentsPluginInfo).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      // Every exported, concrete type that implements IDocumentObject counts, and more than 200
      // must be found. Passing t.Name as the message names any type whose IoId the registry lacks.
      var components = assembly.ExportedTypes.Where(t => !t.IsAbstract && typeof(IDocumentObject).IsAssignableFrom(t)).ToArray();
      Assert.True(components.Length > 200);
      Assert.All(components, t => Assert.True(ObjectProxies.IsKnownId(IO.GetIoId(t)), t.Name));
    }

    [Fact]
    public void ArithmeticOperatorsComputeTheirValues()
    {
      // Numeric inputs are untyped, hence InAny. The output must hold the single item 1.5 + 2.25 =
      // 3.75.
      var add = new Addition();
      add.InAny(0, 1.5);
      add.InAny(1, 2.25);
      Solve.Run(add);
      Assert.Equal(3.75, Assert.Single(add.Out<double>(0)));

      var sub = new Subtraction();
      sub.InAny(0, 7.5);
      sub.InAny(1, 2.25);
      Solve.Run(sub);
      Assert.Equal(5.25, Assert.Single(sub.Out<double>(0)));

      var abs = new Absolute();
      // Two items on one input give two outputs in the same order: −4.5 becomes 4.5 and 3.0 stays.
      abs.InAny(0, -4.5, 3.0);
      Solve.Run(abs);
      Assert.Equal(new[] { 4.5, 3.0 }, abs.Out<double>(0));

      var max = new Maximum();
      max.InAny(0, 3.0);
      max.InAny(1, 8.0);
      Solve.Run(max);
      Assert.Equal(8.0, Assert.Single(max.Out<double>(0)));

      // 6!/3! = 4·5·6.
      var factorial = new Factorial();
      factorial.In(0, 6);
      factorial.In(1, 3);
      Solve.Run(factorial);
      // The output is read as object and converted, so the check holds whatever integral type
      // carries the 120.
      Assert.Equal(120, Convert.ToInt32(Assert.Single(factorial.Out<object>(0))));
    }

    [Fact]
    public void TrigonometrySolvesAnglesAndTriangles()
    {
      var sine = new SineFunction();
      sine.InAny(0, Angle.FromDegrees(30));
      Solve.Run(sine);
      Assert.Equal(0.5, Assert.Single(sine.Out<double>(0)), 12);

      var acos = new ArcCosineFunction();
      acos.InAny(0, 0.5);
      Solve.Run(acos);
      Assert.Equal(60.0, Assert.Single(acos.Out<Angle>(0)).Degrees, 9);

      // The 3-4-5 triangle: BC = 3 lies opposite A, CA = 4 opposite B, AB = 5 opposite the right
      // angle at C; sin A = 3/5.
      var triangle = new TriangleTrig();
      // Input 3 takes AB = 5, input 4 takes BC = 3 and input 5 takes CA = 4. Outputs 0, 1 and 2
      // are the angles at A, B and C.
      triangle.In(3, 5.0);
      triangle.In(4, 3.0);
      triangle.In(5, 4.0);
      Solve.Run(triangle);
      // asin 0.6 ≈ 36.87° and asin 0.8 ≈ 53.13°, which sum with the 90° at C to 180°.
      Assert.Equal(Math.Asin(0.6) * 180 / Math.PI, Assert.Single(triangle.Out<Angle>(0)).Degrees, 9);
      Assert.Equal(Math.Asin(0.8) * 180 / Math.PI, Assert.Single(triangle.Out<Angle>(1)).Degrees, 9);
      Assert.Equal(90.0, Assert.Single(triangle.Out<Angle>(2)).Degrees, 9);

      // 350° and 30° lie 40° apart across north: both means are 10°, not the plain average 190°.
      var mean = new MeanAngle();
      mean.In(0, Angle.FromDegrees(350), Angle.FromDegrees(30));
      Solve.Run(mean);
      Assert.Equal(10.0, Assert.Single(mean.Out<Angle>(0)).Degrees, 9);
      Assert.Equal(10.0, Assert.Single(mean.Out<Angle>(1)).Degrees, 9);
    }

    [Fact]
    public void DomainsAreBuiltAndSorted()
    {
      var limits = new IntervalFromLimits();
      limits.In(0, 5.0);
      limits.In(1, 2.0);
      Solve.Run(limits);
      // The limits are given as 5 then 2. Output 0 keeps that decreasing order, and output 1 runs
      // from 2 to 5.
      Assert.Equal(new Interval(5, 2), Assert.Single(limits.Out<Interval>(0)));
      Assert.Equal(new Interval(2, 5), Assert.Single(limits.Out<Interval>(1)));

      var sort = new SortIntervals();
      sort.In(0, new Interval(3, 5), new Interval(1, 4), new Interval(1, 2));
      // The rule goes in as its integer value. Starts 1, 1 and 3 put [3,5] last, and the tie
      // between [1,4] and [1,2] goes to the shorter one, length 1 before 3.
      sort.In(1, (int)IntervalSortingRule.FirstStartThenLength);
      Solve.Run(sort);
      Assert.Equal(new[] { new Interval(1, 2), new Interval(1, 4), new Interval(3, 5) }, sort.Out<Interval>(0));
      // Output 1 gives each sorted interval's index in the input: [1,2] was at 2, [1,4] at 1 and
      // [3,5] at 0.
      Assert.Equal(new[] { 2, 1, 0 }, sort.Out<int>(1));

      // The None rule keeps the input order.
      var keep = new SortIntervals();
      keep.In(0, new Interval(3, 5), new Interval(1, 4));
      keep.In(1, (int)IntervalSortingRule.None);
      Solve.Run(keep);
      Assert.Equal(new[] { new Interval(3, 5), new Interval(1, 4) }, keep.Out<Interval>(0));
      Assert.Equal(new[] { 0, 1 }, keep.Out<int>(1));
    }

    [Fact]
    public void ExpressionsEvaluateTheirArguments()
    {
      var evaluate = new EvaluateExpression();
      // Input 0 is the expression text, and inputs 1 and 2 supply x and y: pow(3, 2) + 1 = 10.
      evaluate.In(0, "pow(x, 2) + y");
      evaluate.InAny(1, 3.0);
      evaluate.InAny(2, 1.0);
      Solve.Run(evaluate);
      Assert.Equal(10.0, Convert.ToDouble(Assert.Single(evaluate.Out<object>(0))), 12);

      // Here the expression is set through Code rather than through an input, so inputs 0 and 1
      // are x and y: 6 × 7 = 42.
      var edit = new ExpressionComponent { Code = "x * y" };
      edit.InAny(0, 6.0);
      edit.InAny(1, 7.0);
      Solve.Run(edit);
      Assert.Equal(42.0, Convert.ToDouble(Assert.Single(edit.Out<object>(0))), 12);
    }

    [Fact]
    public void SeriesAndRandomNumbersFollowTheirRules()
    {
      var range = new RangeFromLimits();
      range.InAny(0, 0.0);
      range.InAny(1, 1.0);
      // A count of 4 gives four steps and so five values 0.25 apart, both limits included. Output
      // 1 carries the range as text.
      range.In(2, 4);
      Solve.Run(range);
      Assert.Equal(new[] { 0.0, 0.25, 0.5, 0.75, 1.0 }, range.Out<double>(0));
      Assert.Equal("0..1..#4", Assert.Single(range.Out<string>(1)));

      // Angle limits are stepped in their own unit.
      var angles = new RangeFromLimits();
      angles.InAny(0, Angle.FromDegrees(0));
      angles.InAny(1, Angle.FromDegrees(90));
      angles.In(2, 2);
      Solve.Run(angles);
      Assert.Equal(new[] { 0.0, 45.0, 90.0 }, angles.Out<Angle>(0).Select(a => a.Degrees));

      var fibonacci = new NumberSequence();
      fibonacci.In(0, "S[n-1] + S[n-2]");
      // Input 0 is the recurrence, input 1 the two seeds and input 2 the length. From 1, 1 each
      // term adds the two before it.
      fibonacci.InAny(1, 1, 1);
      fibonacci.In(2, 8);
      Solve.Run(fibonacci);
      Assert.Equal(new[] { 1, 1, 2, 3, 5, 8, 13, 21 }, fibonacci.Out<object>(0).Select(Convert.ToInt32));

      // Every number keeps at least 0.3 from the one before it.
      var avoid = new MathsComponents.Random.RandomAvoidance();
      avoid.In(0, 50);
      avoid.In(1, new Interval(0, 1));
      // The inputs ask for fifty values in [0, 1] with a gap of at least 0.3 between neighbours.
      // The asserts check the count, the range and all 49 adjacent pairs.
      avoid.In(2, 0.3);
      Solve.Run(avoid);
      var series = avoid.Out<double>(0);
      Assert.Equal(50, series.Length);
      Assert.All(series, v => Assert.InRange(v, 0.0, 1.0));
      Assert.All(Enumerable.Range(1, 49), i => Assert.True(Math.Abs(series[i] - series[i - 1]) >= 0.3));
      Assert.Equal(0, Assert.Single(avoid.Out<int>(2)));
    }

    [Fact]
    public void NthPrimeCountsFromTwoAsTheFirstPrime()
    {
      var prime = new MathsComponents.NumberTheory.NthPrime();
      // Indices start at 1: the first prime is 2 and the tenth is 29 (2, 3, 5, 7, 11, 13, 17, 19,
      // 23, 29).
      prime.In(0, 1, 10);
      Solve.Run(prime);
      Assert.Equal(new[] { 2, 29 }, prime.Out<int>(0));
    }

    [Fact]
    public void StatisticsDescribeAndTruncateCollections()
    {
      // Mean 20/5 = 4; sorted 1 2 3 4 10 has median 3; squared deviations 9+4+1+0+36 = 50 give a
      // sample deviation of √(50/4); the densest half 1 2 3 has its mode at 2.
      var stats = new Stats.NumberStatistics();
      stats.In(0, 1.0, 2.0, 3.0, 4.0, 10.0);
      Solve.Run(stats);
      // Outputs 0 to 3 are checked as mean, mode, median and sample deviation (√12.5 ≈ 3.536).
      Assert.Equal(4.0, Assert.Single(stats.Out<double>(0)), 12);
      Assert.Equal(2.0, Assert.Single(stats.Out<double>(1)), 12);
      Assert.Equal(3.0, Assert.Single(stats.Out<double>(2)), 12);
      Assert.Equal(Math.Sqrt(12.5), Assert.Single(stats.Out<double>(3)), 12);

      var quartiles = new Stats.Quartiles();
      // The values 1 to 9 go in shuffled. Outputs 0 to 4 each hold one value: 1, 3, 5, 7 and 9.
      quartiles.In(0, 9.0, 1.0, 8.0, 2.0, 7.0, 3.0, 6.0, 4.0, 5.0);
      Solve.Run(quartiles);
      Assert.Equal(new[] { 1.0, 3.0, 5.0, 7.0, 9.0 }, Enumerable.Range(0, 5).Select(i => Assert.Single(quartiles.Out<double>(i))));

      // Tukey's fences: Q1 = 2, Q3 = 4, IQR = 2, so [-1, 7] keeps all but 100.
      var truncate = new Stats.Truncate();
      truncate.InAny(0, 1.0, 2.0, 3.0, 4.0, 100.0);
      truncate.In(1, (int)Stats.TruncationMethod.Tukey);
      Solve.Run(truncate);
      Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, truncate.Out<double>(0));
      Assert.Equal(new[] { 4 }, truncate.Out<int>(1));
    }
  }
}
