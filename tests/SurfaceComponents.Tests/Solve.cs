/*
 * Shared helpers for the SurfaceComponents tests. Start initialises the core and loads this
 * plug-in once per process, and Document calls it, adds the objects to a new inactive document,
 * solves it and asserts that the solution completed. Items, Objects and Messages then read the
 * solved state. Tests in the assembly run one at a time.
 */
using System.Linq;
using Grasshopper2;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SurfaceComponentsTests
{
  /// <summary>Starts the core and loads this plug-in as the program does, and solves documents.</summary>
  static class Solve
  {
    /// <summary>
    /// Guards started, so concurrent first calls initialise only once.
    /// </summary>
    static readonly object gate = new object();
    static bool started;

    public static void Start()
    {
      lock (gate)
      {
        if (started)
          return;
        started = true;
        Eto.Headless.Platform.Start();
        GrasshopperCorePlugin.RegisterAllIoIdTypes();
        Folders.EnsureDefaultResources();
        FleetingPlugins.ReconcileLedger();
        PluginServer.ScopeStandardPlugins();
        // Result blocks until the expression framework has loaded; false fails the assertion.
        Assert.True(Instances.LoadExpressionFramework().Result);
        PluginServer.LoadAllScopedPlugins();

        // Any type from the plug-in finds its assembly and file path.
        var assembly = typeof(SurfaceComponents.SurfaceComponentsPluginInfo).Assembly;
        Assert.True(PluginServer.ScopePlugin(assembly.Location));
        // The load failure, if any, becomes the assertion message.
        Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.ToString());
      }
    }

    /// <summary>A document holding the objects (connected beforehand or after), solved.</summary>
    public static Document Document(params IDocumentObject[] objects)
    {
      Start();
      var doc = Grasshopper2.Doc.Document.NewInactiveDocument();
      foreach (var o in objects)
        doc.Objects.Add(o);
      // StartWait blocks until the solution ends; any phase but Completed fails the test.
      Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);
      return doc;
    }

    /// <summary>
    /// The cast needs the parameter's tree to hold exactly T items; a different item type throws
    /// InvalidCastException.
    /// </summary>
    public static T[] Items<T>(IParameter parameter) => ((Tree<T>)parameter.State.Data.Tree()).AllItems.ToArray();
    public static object[] Objects(IParameter parameter) => parameter.State.Data.Tree().AllItems.ToArray();

    public static string[] Messages(IDocumentObject obj)
    {
      var messages = obj.State.Data.Messages;
      // Messages are read by index up to Count, in stored order.
      return Enumerable.Range(0, messages.Count).Select(i => messages[i].Text).ToArray();
    }
  }
}
