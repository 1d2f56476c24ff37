/*
 * Checks Arithmetic's fallbacks between doubles, integers and complex numbers, and the edge cases
 * of KeyedLists, PriorityQueueIntDouble and DualArray. Each test uses a value small enough to
 * trace by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Grasshopper2;
using Grasshopper2.Collections;

namespace Grasshopper2Tests
{
  /// <summary>Arithmetic fallbacks and rounding, and the small collections of the core.</summary>
  public class CollectionsAndArithmeticTests
  {
    public CollectionsAndArithmeticTests() => Core.Start();

    [Fact]
    public void RoundingToSixteenDigitsKeepsTheValue()
    {
      // 16 digits is one more than the 15 that Math.Round accepts for a double. Rounding 1.25 must
      // still return 1.25.
      Assert.Equal(1.25, (double)Arithmetic.Apply(Arithmetic.Binary.Round, 1.25, 16));
    }

    [Fact]
    public void DividingAnIntegerByZeroGivesInfinity()
    {
      // Integer division by zero is expected to return positive infinity rather than throw.
      Assert.Equal(double.PositiveInfinity, Arithmetic.SmartIntegerDivision(1, 0));
    }

    [Fact]
    public void AComplexValueWithAPlainNumberKeepsItsImaginaryPart()
    {
      // The real parts give max(1, 3) = 3, and the imaginary part 5 is carried over, giving 3 +
      // 5i.
      Assert.Equal(new Complex(3, 5), Arithmetic.Apply(Arithmetic.Binary.Max, new Complex(1, 5), 3));
      // Two complex values with no function of their own still come to an end.
      Assert.Equal(3.0, (double)Arithmetic.Apply(Arithmetic.Binary.Log, new Complex(8, 0), new Complex(2, 0)), 12);
    }

    [Fact]
    public void ATernaryFunctionWithNoBehaviourThrows()
    {
      // Clip with no behaviour for these arguments must fail with an ArgumentException.
      Assert.Throws<ArgumentException>(() => Arithmetic.Apply(Arithmetic.Ternary.Clip, 1.0, 0.0, 2.0));
    }

    [Fact]
    public void IndicesOfAValueListEachPlaceOnce()
    {
      var lists = new KeyedLists<string, int>();
      lists.AddRange("a", new[] { 7, 1, 7 });

      // 7 sits at indices 0 and 2. Take(3) would expose a third, repeated index if one came back.
      var found = lists.Indices(7).Take(3).Select(t => t.Item2).ToArray();
      Assert.Equal(new[] { 0, 2 }, found);
    }

    [Fact]
    public void RemovingFromAnEmptyQueueDoesNotThrow()
    {
      var queue = new PriorityQueueIntDouble();
      // Removing from a queue that has never held anything must leave it empty and must not throw.
      queue.RemoveElements(new HashSet<int> { 1 });
      Assert.Equal(0, queue.Count);
    }

    [Fact]
    public void WritesThroughAnAccessorAfterTrimmingReachTheArray()
    {
      var pairs = new DualArray<int, string>();
      pairs.Add(1, "one");
      Assert.Equal(1, pairs.A[0]);

      // Trimming can replace the backing array. The write through A afterwards must reach the
      // array that ToAArray reads.
      pairs.TrimExcess();
      pairs.A[0] = 5;
      Assert.Equal(5, pairs.ToAArray()[0]);
    }

    [Fact]
    public void ContainsSkipsNullElements()
    {
      var pairs = new DualArray<string, string>();
      // A pair of nulls must not make either Contains call fail when it compares against "x".
      pairs.Add(null, null);
      Assert.False(pairs.ContainsA("x"));
      Assert.False(pairs.ContainsB("x"));
    }
  }
}
