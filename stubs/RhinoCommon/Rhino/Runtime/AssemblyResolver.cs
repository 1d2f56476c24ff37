// Stand-in for the host SDK: Rhino.Runtime.AssemblyResolver, which finds assemblies the runtime could not
// find in the folders added to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Rhino.Runtime
{
  public static class AssemblyResolver
  {
    static readonly List<string> g_folders = new List<string>();

    public static void AddSearchFolder(string folder)
    {
      if (string.IsNullOrWhiteSpace(folder))
        return;
      lock (g_folders)
      {
        if (g_folders.Count == 0)
          AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        if (!g_folders.Exists(f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase)))
          g_folders.Add(folder);
      }
    }

    static Assembly Resolve(object sender, ResolveEventArgs args)
    {
      var name = new AssemblyName(args.Name).Name + ".dll";
      lock (g_folders)
        foreach (var folder in g_folders)
        {
          var path = Path.Combine(folder, name);
          if (File.Exists(path))
            return Assembly.LoadFrom(path);
        }
      return null;
    }
  }
}
