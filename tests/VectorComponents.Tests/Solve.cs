/*
 * Starts the core once for the whole test run, then solves a single component in a fresh inactive
 * document and reads its parameters in a typed form. `Start` changes process-wide state, so it is
 * guarded by a lock and a flag. That same shared state is why the assembly attribute makes the
 * tests in this assembly run one at a time.
 */
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VectorComponentsTests
{
  /// <summary>Starts the core as the host plug-in does (054) and solves one component in a document.</summary>
  static class Solve
  {
    static readonly object gate = new object();
    static bool started;

    public static void Start()
    {
      // Tests can call `Start` at any moment, so the lock and flag make the setup run only once.
      lock (gate)
      {
        if (started)
          return;
        started = true;
        // The order matters: the headless UI platform, then the IO id types, then the default
        // resources, and only then are the standard plug-ins scoped and loaded.
        Eto.Headless.Platform.Start();
        GrasshopperCorePlugin.RegisterAllIoIdTypes();
        Folders.EnsureDefaultResources();
        PluginServer.ScopeStandardPlugins();
        PluginServer.LoadAllScopedPlugins();
      }
    }

    /// <summary>Adds the component to a new document and solves it.</summary>
    public static T Run<T>(T component) where T : Component
    {
      Start();
      var doc = Document.NewInactiveDocument();
      doc.Objects.Add(component);
      // The call waits for the solution and requires it to reach the Completed phase, so a
      // solution that fails or stops early fails the test here.
      Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);
      return component;
    }

    public static void In<T>(this Component component, int index, params T[] values)
      => ((Parameter<T>)component.Parameters.Input(index)).Set(values);

    public static T[] Out<T>(this Component component, int index)
      => ((Tree<T>)component.Parameters.Output(index).State.Data.Tree()).AllItems.ToArray();

    public static string[] Messages(this Component component)
      => Enumerable.Range(0, component.State.Data.Messages.Count).Select(i => component.State.Data.Messages[i].Text).ToArray();
  }
}
