// Stand-in for the older node editor's SDK: the server of the component plug-ins (.gha) the editor loaded. It runs a
// library's start-up hooks (GH_AssemblyPriority) and keeps the assemblies it parsed; there is no component ribbon to update.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Grasshopper.Kernel
{
  public class GH_ComponentServer
  {
    readonly List<Assembly> m_assemblies = new List<Assembly>();

    /// <summary>True while plug-ins are being loaded.</summary>
    public bool IsLoading { get; private set; }

    /// <summary>The plug-in assemblies parsed so far.</summary>
    public IEnumerable<Assembly> Assemblies => m_assemblies;

    /// <summary>The object types the loaded plug-ins offer.</summary>
    public IEnumerable<IGH_ObjectProxy> ObjectProxies => GH_DocumentObjectTypes.All().Select(t => (IGH_ObjectProxy)new GH_ObjectProxy(t.Key, t.Value)).ToArray();

    /// <summary>A new object of the type with <paramref name="id"/> (null when no plug-in offers one).</summary>
    public IGH_DocumentObject EmitObject(System.Guid id) => GH_DocumentObjectTypes.Create(id);

    /// <summary>Redraws the component ribbon (there is none here).</summary>
    public static void UpdateRibbonUI() { }

    // Parses a plug-in assembly (the editor's loader calls it; so do plug-ins, by reflection).
    bool ParseGHA(Assembly assembly, string location, GH_LoadingMechanism mechanism, GH_GuidConflictSolution solution, bool silent)
    {
      IsLoading = true;
      try
      {
        // The library's start-up hooks run first; one that answers Abort keeps the library out.
        foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
          if (((GH_AssemblyPriority)System.Activator.CreateInstance(type)).PriorityLoad() == GH_LoadingInstruction.Abort)
            return false;
        if (!m_assemblies.Contains(assembly))
          m_assemblies.Add(assembly);
        return true;
      }
      finally { IsLoading = false; }
    }
  }
}
