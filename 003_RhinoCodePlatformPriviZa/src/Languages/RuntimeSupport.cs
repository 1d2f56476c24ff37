using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodePlatform.PriviZa.Languages
{
  public static partial class RuntimeSupport
  {
    /// <summary>
    /// Sets scriptcontext for a Grasshopper run; ghdoc must already be defined in the script scope.
    /// </summary>
    public static readonly string BeginGHContextScript = @"
import scriptcontext
scriptcontext.id = 2
scriptcontext.doc = ghdoc
";

    /// <summary>
    /// Restores scriptcontext to its non-Grasshopper state after a run.
    /// </summary>
    public static readonly string EndGHContextScript = @"
import scriptcontext
scriptcontext.id = 0
scriptcontext.doc = None
";

    public const string PYTHON_KEEP_SCOPE_FLAG = "python.keepScope";

    // Flags that control GHPythonScript component execution behavior
    public const string GRASSHOPPER_RUN_AS_COMMAND_FLAG = "grasshopper.runner.asCommand";
    public const string GRASSHOPPER_RUN_EXPIRE_ALL = "grasshopper.runner.expireAll";
    public const string GRASSHOPPER_RUN_SKIP_ERRORS = "grasshopper.runner.skipErrors";
    public const string GRASSHOPPER_RUN_WARNINGS_ARE_ERRORS = "grasshopper.runner.warningsAreErrors";
    public const string GRASSHOPPER_RUN_EXTRACT_DOC = "grasshopper.runner.extractDoc";

    /// <summary>
    /// Null means the runtime culture is left as it is.
    /// </summary>
    private static bool? s_useHostCulture;

    /// <summary>
    /// Hacky.. but sometimes we want to sneak out of the current UI culture
    /// </summary>
    public static bool? UseHostCulture
    {
      get => s_useHostCulture;
      set => s_useHostCulture = value;
    }

    public static void ApplyCulture(ILanguage language)
    {
      // True picks the host's current culture, false the default one; null changes nothing.
      if (UseHostCulture.HasValue)
      {
        language.Runtime.CurrentCulture = UseHostCulture.Value
          ? PriviZaPlatform.GetCurrentCulture()
          : PriviZaPlatform.GetDefaultCulture();
      }
    }

    public static void ApplyPythonRuntimeReferences(ILanguage language)
    {
      foreach (var compileReference in GetPythonReferences())
      {
        language.Runtime.AddReference(compileReference);
      }
    }

    /// <summary>
    /// Shared registrar configs are applied first, then completion modules are added.
    /// </summary>
    public static void ApplyPythonConfigs(LanguageSpec spec, PythonLanguageConfigs configs)
    {
      Registrar.ApplyPythonConfigs(spec, configs);
      configs.Server.Completion.Modules.Add("rhinoscriptsyntax");
      configs.Server.Completion.Modules.Add("scriptcontext");
      configs.Server.Completion.Modules.Add("ghpythonlib");
      configs.Server.Completion.Modules.Add("Rhino");
      configs.Server.Completion.Modules.Add("System");
      configs.Server.Completion.Modules.Add("Eto");

      // The rhinocode module is offered for completion only for Python 3.
      if (LanguageSpec.Python3.Matches(spec))
        configs.Server.Completion.Modules.Add("rhinocode");
    }

    public static void PreparePythonHost()
    {
      // Make sure to invoke this as soon as the app is idling next!
      // (Could have a left over set from running code in another instance)
      Application.Instance?.InvokeAsync(TelteRaPythonHost.ResetEscape);
    }

    /// <summary>
    /// netfxRefs switches Rhino assemblies to copies one folder above their loaded location.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<CompileReference> GetCompileReferences(bool netfxRefs)
    {
      yield return CompileReference.FromAssembly(typeof(Eto.Drawing.Color));
      yield return CompileReference.FromAssembly(typeof(Eto.Forms.Application));
      yield return GetCompileReferenceFor(typeof(Rhino.RhinoApp), netfxRefs);
      yield return GetCompileReferenceFor(typeof(Rhino.UI.RhinoEtoApp), netfxRefs);
      yield return GetCompileReferenceFor(typeof(RuntimeSupport), netfxRefs);
    }

    public static System.Collections.Generic.IEnumerable<CompileReference> GetPythonReferences()
    {
      yield return CompileReference.FromAssembly(typeof(System.Threading.Tasks.Parallel));
#if WINFORMS
      yield return CompileReference.FromAssembly(typeof(System.Windows.Forms.CheckBox));
#endif
      yield return CompileReference.FromAssembly(typeof(System.Drawing.Color));
      yield return CompileReference.FromAssembly(typeof(System.Drawing.Bitmap));
    }

    /// <summary>
    /// AppData paths come first, so user scripts are found before the default search paths.
    /// </summary>
    public static void ApplySearchPaths(ILanguage language)
    {
      var spec = language.Id;
      var searchPaths = new System.Collections.Generic.List<string>();
      searchPaths.AddRange(GetAppDataSearchPaths(spec));
      searchPaths.AddRange(SearchPaths.Default.GetSearchPaths(spec).Select(sp => sp.Path));
      language.Environs.SetSearchPaths(searchPaths);
    }

    /// <summary>
    /// User folder is yielded before the system folder; a missing folder adds nothing and is not
    /// created.
    /// </summary>
    private static IEnumerable<string> GetAppDataSearchPaths(LanguageSpec spec)
    {
      // User AppData
      string dataDir = Rhino.RhinoApp.GetDataDirectory(userData: true, createIfMissing: false);
      string userScriptsDir = Path.Combine(dataDir, "scripts");
      if (Directory.Exists(userScriptsDir))
      {
        RhinoCode.Logger.Info($"Added {spec} search path: {userScriptsDir}");
        yield return userScriptsDir;
        foreach (var path in
          SearchPaths.Default.GetSearchPaths(spec, userScriptsDir).Select(sp => sp.Path))
        {
          RhinoCode.Logger.Info($"Added {spec} search path: {path}");
          yield return path;
        }
      }

      // System AppData
      dataDir = Rhino.RhinoApp.GetDataDirectory(userData: false, createIfMissing: false);
      string sysScriptsDir = Path.Combine(dataDir, "scripts");
      if (Directory.Exists(sysScriptsDir))
      {
        RhinoCode.Logger.Info($"Added {spec} search path: {sysScriptsDir}");
        yield return sysScriptsDir;
        foreach (var path in
          SearchPaths.Default.GetSearchPaths(spec, sysScriptsDir).Select(sp => sp.Path))
        {
          RhinoCode.Logger.Info($"Added {spec} search path: {path}");
          yield return path;
        }
      }
    }

    /// <summary>
    /// With netfxRef, uses the same file name in the parent of the assembly's directory.
    /// </summary>
    private static CompileReference GetCompileReferenceFor(Type type, bool netfxRef)
    {
      if (netfxRef)
      {
        var rhinoCommonLocation = type.Assembly.Location;
        var rhinoCommonFileName = System.IO.Path.GetFileName(rhinoCommonLocation);
        return CompileReference.FromPath(
          System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(
              System.IO.Path.GetDirectoryName(rhinoCommonLocation)
            ),
            rhinoCommonFileName)
        );
      }

      return CompileReference.FromAssembly(type.Assembly);
    }
  }
}
