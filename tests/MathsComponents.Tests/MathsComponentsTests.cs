using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using GrasshopperIO;
using MathsComponents;
using MathsComponents.Intervals;
using Rhino.Geometry;

namespace MathsComponentsTests
{
  /// <summary>Component groups of part 060, solved through part 006's document.</summary>
  public class MathsComponentsTests
  {
    [Fact]
    public void PluginLoadsAndRegistersEveryComponent()
    {
      Solve.Start();
      var assembly = typeof(MathsComponentsPluginInfo).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      var components = assembly.ExportedTypes.Where(t => !t.IsAbstract && typeof(IDocumentObject).IsAssignableFrom(t)).ToArray();
      Assert.True(components.Length > 100);
      Assert.All(components, t => Assert.True(ObjectProxies.IsKnownId(IO.GetIoId(t)), t.Name));
    }

    [Fact]
    public void IntervalFromLimitsSortsTheAscendingInterval()
    {
      var c = new IntervalFromLimits();
      c.In(0, 5.0);
      c.In(1, 2.0);
      Solve.Run(c);
      Assert.Equal(new Interval(5, 2), Assert.Single(c.Out<Interval>(0)));
      Assert.Equal(new Interval(2, 5), Assert.Single(c.Out<Interval>(1)));
    }
  }
}
