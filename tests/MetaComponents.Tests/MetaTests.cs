/*
 * Meta data component tests. One loads the plug-in and creates a component from its IoId. The
 * others solve merge, explode and nullness components on literal meta data and check the values,
 * order and messages they produce.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using MetaComponents;
using MetaComponents.Extract;
using MetaComponents.Inspect;
using MetaComponents.Modify;

namespace MetaComponentsTests
{
  public class MetaTests
  {
    [Fact]
    public void PluginLoadsAndCreatesMetaDatum()
    {
      Solve.Start();
      var assembly = typeof(MetaComponentsPluginInfo).Assembly;
      PluginServer.ScopePlugin(assembly.Location);
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      // Create Meta Datum, made by its IoId as a document does.
      var create = ObjectProxies.TryEmit<Component>(new Guid("00000000-99D5-41E2-977C-791930E6B776"));
      create.In(0, new MetaName("Colour"));
      // Input 0 takes the key as a MetaName, and input 1, which is untyped, takes the value 7
      // stored under that key.
      create.InAny(1, 7);
      var datum = Solve.Run(create).Out<MetaData>(0).Single();
      Assert.Equal(7, datum[new MetaName("Colour")].IntendedData);
    }

    [Fact]
    public void ModifyMergeKeepsEarlierValueAndWarnsOfCollision()
    {
      var merge = new MergeMetaData();
      // Key a is in both inputs and the first input's 1 wins over 5. Keys b and c each come from
      // one input, and the collision leaves one message.
      merge.In(0, new MetaData((new MetaName("a"), (MetaValue)1), (new MetaName("b"), (MetaValue)2)));
      merge.In(1, new MetaData((new MetaName("a"), (MetaValue)5), (new MetaName("c"), (MetaValue)3)));
      var merged = Solve.Run(merge).Out<MetaData>(0).Single();
      Assert.Equal(new object[] { 1, 2, 3 }, new[] { "a", "b", "c" }.Select(n => merged[new MetaName(n)].IntendedData));
      Assert.Single(merge.Errors());
    }

    [Fact]
    public void ExtractExplodesNamesAndValuesInOrder()
    {
      var explode = new ExplodeMetaData();
      explode.In(0, new MetaData((new MetaName("x"), (MetaValue)1.5), (new MetaName("y"), (MetaValue)true)));
      Solve.Run(explode);
      Assert.Equal(new[] { "x", "y" }, explode.Out<MetaName>(0).Select(n => n.ToString()));
      // Names and values come out on separate outputs, in the order they were given.
      Assert.Equal(new object[] { 1.5, true }, explode.Out<object>(1));
    }

    [Fact]
    public void InspectNullnessGivesOneFlagPerItem()
    {
      var nullness = new InspectNullness();
      // Two non-null items give two false flags.
      nullness.InAny(0, 1, "two");
      Assert.Equal(new[] { false, false }, Solve.Run(nullness).Out<bool>(0));
    }
  }
}
