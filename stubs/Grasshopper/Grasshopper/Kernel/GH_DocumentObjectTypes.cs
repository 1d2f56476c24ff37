// Stand-in for the older node editor's SDK: the object types the editor knows, found by their
// ComponentGuid among the loaded assemblies that build on this SDK (the editor's own objects and those
// of the loaded libraries), so that a document read from an archive can create its objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Grasshopper.Kernel
{
  internal static class GH_DocumentObjectTypes
  {
    private static readonly Dictionary<Guid, Type> s_types = new Dictionary<Guid, Type>();
    private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();

    /// <summary>A new object of the type with this ComponentGuid, or null when no loaded assembly has one.</summary>
    public static IGH_DocumentObject Create(Guid componentGuid)
    {
      Type type;
      lock (s_types)
      {
        if (!s_types.TryGetValue(componentGuid, out type))
        {
          Scan();
          s_types.TryGetValue(componentGuid, out type);
        }
      }
      return type is null ? null : (IGH_DocumentObject)Activator.CreateInstance(type);
    }

    /// <summary>The object types of the loaded assemblies that build on the SDK, by component id.</summary>
    public static KeyValuePair<Guid, Type>[] All()
    {
      lock (s_types)
      {
        Scan();
        return s_types.ToArray();
      }
    }

    private static void Scan()
    {
      var sdk = typeof(IGH_DocumentObject).Assembly;
      foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        if (!s_scanned.Add(assembly) || assembly.IsDynamic)
          continue;
        if (assembly != sdk && !assembly.GetReferencedAssemblies().Any(a => a.Name == sdk.GetName().Name))
          continue;
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t is object).ToArray(); }
        foreach (var type in types)
        {
          if (type.IsAbstract || !typeof(IGH_DocumentObject).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) is null)
            continue;
          try
          {
            var id = ((IGH_DocumentObject)Activator.CreateInstance(type)).ComponentGuid;
            if (!s_types.ContainsKey(id))
              s_types.Add(id, type);
          }
          catch (Exception) { } // an object that cannot be made cannot be read either
        }
      }
    }
  }
}
