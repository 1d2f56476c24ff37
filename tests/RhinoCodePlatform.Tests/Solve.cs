using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using ScriptComponents;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RhinoCodePlatformTests;

/// <summary>Starts the node editor's core as the host plug-in does (054), loads part 062's plug-in as 006 loads a
/// component plug-in, and solves documents.</summary>
static class Solve
{
  static readonly object s_gate = new object();
  static bool s_started;

  // The node editor and the scripting platform keep their settings under the user's folders: the tests get folders of
  // their own, as a new user has.
  [ModuleInitializer]
  internal static void IsolateSettings()
  {
    var folder = Directory.CreateTempSubdirectory("gh2-scripts-").FullName;
    System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
    System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
  }

  public static void Start()
  {
    lock (s_gate)
    {
      if (s_started)
        return;
      s_started = true;
      Eto.Headless.Platform.Start();
      GrasshopperCorePlugin.RegisterAllIoIdTypes();
      Folders.EnsureDefaultResources();
      PluginServer.ScopeStandardPlugins();
      PluginServer.LoadAllScopedPlugins();
      var assembly = typeof(ScriptComponentsPluginInfo).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);
    }
  }

  /// <summary>A new document that solves without a viewport.</summary>
  public static Document NewDocument()
  {
    Start();
    var doc = Document.NewInactiveDocument();
    // No viewport here: the headless Eto platform runs AsyncInvoke at once on the solver's thread,
    // where RedrawAndReturnImmediately (not the UI thread there) calls itself without end.
    doc.Display.Enabled = false;
    return doc;
  }

  public static void Run(Document doc) => Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);

  public static object[] Out(this Component component, int index)
    => component.Parameters.Output(index).State.Data.Tree().AllItems.Cast<object>().ToArray();

  public static string[] Errors(this Component component)
    => component.State.Data.Messages.Errors.Select(m => m.Text).ToArray();
}
