using System.IO;
using Grasshopper2.Framework;

namespace Grasshopper2Tests
{
  /// <summary>The plug-in viewer's store (GH2Plugins) as it follows the plug-in server.</summary>
  public class PluginViewerTests
  {
    public PluginViewerTests() => Core.Start();

    // Without the loaded filter there is no install row: a newly scoped plug-in goes just above the
    // operators row, which stays last.
    [Fact]
    public void ScopedPlugInIsListedAboveTheOperatorsRow()
    {
      var store = new PluginStore(true, PluginStoreFilter.ScopedPlugins | PluginStoreFilter.Operators);
      var location = Path.Combine(Path.GetTempPath(), "g2test-scoped", "Scoped.gha");
      Assert.True(PluginServer.ScopePlugin(location));
      try
      {
        Assert.Equal(location, ((Eto.Forms.TreeGridItem)store[store.Count - 2]).Values[0]);
      }
      finally
      {
        PluginServer.ForgetPlugin(location);
      }
    }
  }
}
