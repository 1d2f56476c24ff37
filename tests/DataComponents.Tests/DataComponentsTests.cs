/*
 * Tests list, order and tree components. Most solve a component with its default inputs through
 * Solve.Run and compare the output with exact values. One test loads the plug-in through
 * PluginServer and checks that the plug-in viewer's grid lists it.
 */
using System.Linq;
using DataComponents.List;
using DataComponents.Order;
using DataComponents.Tree;
using Grasshopper2.Framework;

namespace DataComponentsTests
{
  public class DataComponentsTests
  {
    [Fact]
    public void ListLengthCountsTheDefaultList()
    {
      var c = new ListLength();
      // The default list holds three items.
      Assert.Equal(new[] { 3 }, Solve.Run(c).Out<int>(0));
    }

    [Fact]
    public void ReverseListReversesItems()
    {
      var c = new ReverseList();
      Assert.Equal(new[] { "Lime", "Banana", "Apricot" }, Solve.Run(c).Out<string>(0));
    }

    [Fact]
    public void PermutationsGivesEveryOrderingOnce()
    {
      var c = Solve.Run(new Permutations());
      // Each ordering is four items long, so the flat output is cut into chunks of 4. 4! = 24
      // orderings, and all of them differ.
      var orderings = c.Out<string>(0).Chunk(4).Select(o => string.Join(",", o)).ToArray();
      Assert.Equal(new[] { 24 }, c.Out<int>(1));
      Assert.Equal(24, orderings.Distinct().Count());
    }

    // The plug-in viewer (GH2Plugins) draws the icon of each object of a loaded plug-in; Entwine's
    // input has no name, so its icon is a lettered disc with no letters to take.
    [Fact]
    public void PluginViewerListsThePlugInWithAnUnnamedObject()
    {
      // The plug-in must be scoped and loaded before it appears in LoadedPlugins and in the
      // viewer.
      Solve.Start();
      var assembly = typeof(EntwineInput).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      var plugin = PluginServer.State.LoadedPlugins.Single(p => p.Assembly == assembly);
      var store = new PluginServerGridView(false).Store;
      // Column 0 of some row in the viewer's store must hold the plug-in's name.
      Assert.Contains(Enumerable.Range(0, store.Count), i => (string)((Eto.Forms.TreeGridItem)store[i]).Values[0] == plugin.Name);
    }

    [Fact]
    public void CombineIndexMapsAppliesFirstMapThenSecond()
    {
      var c = new CombineIndexMaps();
      ((Grasshopper2.Parameters.Standard.IntegerParameter)c.Parameters.Input(0)).Set(1, 2, 0);
      ((Grasshopper2.Parameters.Standard.IntegerParameter)c.Parameters.Input(1)).Set(0, 2, 1);
      // The result takes result[i] = first[second[i]]: with second = (0,2,1), that is first[0]=1,
      // first[2]=0, first[1]=2, giving (1,0,2).
      Assert.Equal(new[] { 1, 0, 2 }, Solve.Run(c).Out<int>(0));
    }
  }
}
