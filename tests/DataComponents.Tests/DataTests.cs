/*
 * Solves single data components on small inputs and checks their outputs. Each test builds a
 * component, sets inputs by index, runs it through Solve.Run and reads one output tree as a flat
 * array.
 */
using DataComponents.List;
using DataComponents.Sets;
using DataComponents.Tree;
using DataComponents.Tuples;
using Grasshopper2.Parameters;
using Grasshopper2.Types;

namespace DataComponentsTests
{
  /// <summary>Part 058's components on plain input.</summary>
  public class DataTests
  {
    /// <summary>
    /// Goes through the untyped Parameter, so values of mixed kinds, or null, can be passed as
    /// objects.
    /// </summary>
    static void In(Grasshopper2.Components.Component c, int index, params object[] values)
      => ((Parameter)c.Parameters.Input(index)).Set(values);

    /// <summary>
    /// Goes through the typed integer parameter; enum options are passed as their int values.
    /// </summary>
    static void Ints(Grasshopper2.Components.Component c, int index, params int[] values)
      => ((Grasshopper2.Parameters.Standard.IntegerParameter)c.Parameters.Input(index)).Set(values);

    [Fact]
    public void FragmentListBetweenIndicesKeepsTheFirstItemForIndexMinusOne()
    {
      var c = new FragmentList();
      // Input 0 keeps what the component already holds; only the indices and the method are set.
      Ints(c, 1, -1, 3);
      Ints(c, 2, (int)FragmentationMethod.BetweenIndices);
      Assert.Equal(new[] { "Apricot", "Banana", "Cherry", "Eggplant", "Orange", "Lemon", "Lime" }, Solve.Run(c).Out<string>(0));
    }

    [Fact]
    public void RepeatListOverstepStopsAtAnExactMultiple()
    {
      var c = new RepeatList();
      Ints(c, 1, 6);
      Ints(c, 2, (int)RepeatRule.OverStep);
      Assert.Equal(6, Solve.Run(c).Out<string>(0).Length);
    }

    [Fact]
    public void CartesianProductPairsEveryAWithEveryB()
    {
      var c = new CartesianProduct();
      In(c, 0, "a", "b");
      In(c, 1, "x", "y", "z");
      // Two items in A and three in B give 2 × 3 = 6 tuples.
      Assert.Equal(6, Solve.Run(c).Out<NTuple>(0).Length);
    }

    [Fact]
    public void SetMajorityKeepsAValueSharedByBAndCOnly()
    {
      var c = new SetMajority();
      In(c, 0, "a");
      In(c, 1, "b");
      // "b" is in two of the three sets and "a" in one, so only "b" should remain.
      In(c, 2, "b");
      Assert.Equal(new object[] { "b" }, Solve.Run(c).Parameters.Output(0).State.Data.Tree().AllItems);
    }

    [Fact]
    public void CleanTreeCountsRemovedItemsAsPositive()
    {
      var c = new CleanTree();
      // Two of the four items are null, so output 2 should hold the single count 2.
      In(c, 0, "a", null, "b", null);
      Assert.Equal(new[] { 2 }, Solve.Run(c).Out<int>(2));
    }

    [Fact]
    public void DissolveTupleBalanceBeforeAnySolutionDoesNothing()
    {
      // Starts the core but solves nothing, so BalanceOutputs runs on a component that was never
      // solved.
      Solve.Start();
      Assert.False(new DissolveTuple().BalanceOutputs(out _, out _));
    }
  }
}
