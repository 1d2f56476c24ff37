// Stand-in for the older node editor's SDK: helpers of the script components.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Grasshopper.GUI.Script
{
  public static class GH_ScriptComponentUtilities
  {
    /// <summary>The namespaces of the assembly's public types, sorted.</summary>
    public static List<string> FindAllNameSpaces(Assembly assembly)
    {
      System.Type[] types;
      try { types = assembly.GetExportedTypes(); }
      catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
      return types.Select(t => t.Namespace).Where(n => !string.IsNullOrEmpty(n)).Distinct().OrderBy(n => n).ToList();
    }
  }
}
