/*
 * Starts the core once for the whole test process: the headless Eto platform, IO type ids, default
 * resources, the plug-in ledger and scopes, the expression framework, and finally loading the
 * scoped plug-ins. Every test class calls Start from its constructor.
 */
using Grasshopper2;
using Grasshopper2.Framework;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Grasshopper2Tests
{
  /// <summary>Starts the core as the host plug-in's OnLoad and the GH2 command do (054).</summary>
  static class Core
  {
    /// <summary>
    /// gate guards started, so two constructors running at once cannot both run the startup.
    /// </summary>
    static readonly object gate = new object();
    static bool started;

    public static void Start()
    {
      lock (gate)
      {
        if (started)
          return;
        // started is set before the steps run. A step that throws is therefore not retried by
        // later calls.
        started = true;
        Eto.Headless.Platform.Start();
        GrasshopperCorePlugin.RegisterAllIoIdTypes();
        Folders.EnsureDefaultResources();
        FleetingPlugins.ReconcileLedger();
        // All three scopes are set before LoadAllScopedPlugins runs.
        PluginServer.ScopeStandardPlugins();
        PluginServer.ScopeYakPlugins();
        PluginServer.ScopeCustomPlugins();
        // Startup stops here with a failed assertion if the expression framework does not load.
        Assert.True(Instances.LoadExpressionFramework().Result);
        PluginServer.LoadAllScopedPlugins();
      }
    }
  }
}
