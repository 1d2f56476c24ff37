using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.IronPython2;
using Rhino.Runtime.Code.Languages.PythonNet;
using Rhino.Runtime.Code;

namespace RhinoCodePlatform.PriviZa.Languages;

public static partial class RuntimeSupport
{
  private static IEnumerable<CompileReference> yieldGuiRefs(bool netfxRefs)
  {
    yield return CompileReference.FromAssembly(typeof(Eto.Drawing.Color));
    yield return CompileReference.FromAssembly(typeof(Eto.Forms.Application));
    // These assemblies go through GetCompileReferenceFor so the netfx flag can pick a matching
    // reference; the Eto ones above are taken straight from the loaded assembly.
    yield return GetCompileReferenceFor(typeof(Rhino.RhinoApp), netfxRefs);
    yield return GetCompileReferenceFor(typeof(Rhino.UI.RhinoEtoApp), netfxRefs);
    yield return GetCompileReferenceFor(typeof(RuntimeSupport), netfxRefs);
  }

  private static IEnumerable<string> yieldScriptPaths(string spec)
  {
    // User-specific data folder first, so its scripts take precedence over the shared folder
    // searched below.
    var dataDir = Rhino.RhinoApp.GetDataDirectory(true, false);
    var scriptsDir = Path.Combine(dataDir, "scripts");

    // A missing scripts folder is skipped silently, together with every search path derived from
    // it.
    if (Directory.Exists(scriptsDir))
    {
      RhinoCode.Logger.Info($"Added {spec} search path: {scriptsDir}");
      yield return scriptsDir;

      // Each scripts folder is yielded before its derived paths, so the folder itself is searched
      // ahead of them.
      foreach (var path in SearchPaths.Default.GetSearchPaths(new Rhino.Runtime.Code.Languages.LanguageSpec(spec), scriptsDir)
                                      .Select(sp => sp.Path))
      {
        RhinoCode.Logger.Info($"Added {spec} search path: {path}");
        yield return path;
      }
    }

    // Second pass over the shared data folder, using the same steps as the user folder above.
    dataDir = Rhino.RhinoApp.GetDataDirectory(false, false);
    scriptsDir = Path.Combine(dataDir, "scripts");
    if (Directory.Exists(scriptsDir))
    {
      RhinoCode.Logger.Info($"Added {spec} search path: {scriptsDir}");
      yield return scriptsDir;

      foreach (var path in SearchPaths.Default.GetSearchPaths(new Rhino.Runtime.Code.Languages.LanguageSpec(spec), scriptsDir)
                                      .Select(sp => sp.Path))
      {
        RhinoCode.Logger.Info($"Added {spec} search path: {path}");
        yield return path;
      }
    }
  }

  private static IEnumerable<CompileReference> coreCompileReferences(bool netfxRefs)
  {
    // The netfx flag is ignored here; these references always come from the loaded assemblies.
    yield return CompileReference.FromAssembly(typeof(System.Threading.Tasks.Parallel));
#if WINFORMS
    yield return CompileReference.FromAssembly(typeof(System.Windows.Forms.CheckBox));
#endif
    yield return CompileReference.FromAssembly(typeof(System.Drawing.Color));
    yield return CompileReference.FromAssembly(typeof(System.Drawing.Bitmap));
  }
}
