using System;
using System.Linq;
using DisplayComponents;
using DisplayComponents.Colours;
using DisplayComponents.Time;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Types.Colour;
using GrasshopperIO;

namespace DisplayComponentsTests
{
  /// <summary>One test per component group of part 026, solved through part 006's document.</summary>
  public class DisplayComponentsTests
  {
    [Fact]
    public void PluginLoadsAndRegistersEveryComponent()
    {
      Solve.Start();
      var assembly = typeof(DisplayComponentsPluginInfo).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      var components = assembly.ExportedTypes.Where(t => !t.IsAbstract && typeof(IDocumentObject).IsAssignableFrom(t)).ToArray();
      Assert.True(components.Length > 40);
      Assert.All(components, t => Assert.True(ObjectProxies.IsKnownId(IO.GetIoId(t)), t.Name));
    }

    [Fact]
    public void TimeFromHoursMinutesSeconds()
    {
      var c = new TimeFromHMS();
      c.In(0, 13);
      c.In(1, 5);
      c.In(2, 30);
      Assert.Equal(new TimeSpan(13, 5, 30), Assert.Single(Solve.Run(c).Out<TimeSpan>(0)));
    }

    [Fact]
    public void ColourFromRgbChannels()
    {
      var c = new ColourFromRgb();
      c.In(0, 1.0);
      c.In(1, 0.5);
      c.In(2, 0.0);
      Assert.Equal(Colour.FromRgb(1.0, 0.5, 0.0), Assert.Single(Solve.Run(c).Out<Colour>(0)));
    }
  }
}
