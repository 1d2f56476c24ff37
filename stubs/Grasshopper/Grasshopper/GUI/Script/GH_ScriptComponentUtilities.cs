// Stand-in for the older node editor's SDK: helpers of the script components.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Grasshopper.GUI.Script
{
  public static class GH_ScriptComponentUtilities
  {
    /// <summary>The type of <paramref name="obj"/> and its public members, one a line.</summary>
    public static string ReflectType_CS(object obj) => ReflectType_CS(obj, null);

    /// <summary>The type of <paramref name="obj"/> and its public members named <paramref name="method_name"/> (all when null), one a line.</summary>
    public static string ReflectType_CS(object obj, string method_name)
    {
      if (obj is null) return "null";
      var type = obj.GetType();
      var members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
        .Where(m => method_name is null || m.Name == method_name)
        .Select(m => "  " + m);
      return string.Join(System.Environment.NewLine, new[] { type.FullName }.Concat(members));
    }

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
