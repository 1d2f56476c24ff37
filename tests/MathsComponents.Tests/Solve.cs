using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MathsComponentsTests
{
  /// <summary>Starts the core as the host plug-in does (054) and solves one component in a document.</summary>
  static class Solve
  {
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
        PluginServer.ScopeStandardPlugins();
        PluginServer.LoadAllScopedPlugins();
      }
    }

    /// <summary>Adds the component to a new document and solves it.</summary>
    public static T Run<T>(T component) where T : Component
    {
      Start();
      var doc = Document.NewInactiveDocument();
      // No viewport here: the headless Eto platform runs AsyncInvoke at once on the solver's thread,
      // where RedrawAndReturnImmediately (not the UI thread there) calls itself without end.
      doc.Display.Enabled = false;
      doc.Objects.Add(component);
      Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);
      return component;
    }

    public static void In<T>(this Component component, int index, params T[] values)
      => ((Parameter<T>)component.Parameters.Input(index)).Set(values);

    /// <summary>Sets the values of an input that is not typed (numeric inputs).</summary>
    public static void InAny(this Component component, int index, params object[] values)
      => ((Parameter)component.Parameters.Input(index)).Set(values);

    public static T[] Out<T>(this Component component, int index)
      => component.Parameters.Output(index).State.Data.Tree().AllItems.Cast<T>().ToArray();
  }
}
