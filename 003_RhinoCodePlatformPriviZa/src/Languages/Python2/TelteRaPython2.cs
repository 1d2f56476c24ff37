/*
 * Sets up an IronPython 2 language for the platform. The constructor stores the given capabilities
 * and specifiers and prepares the Python host. InitRuntime applies culture, references and
 * configs, then unpacks two embedded package archives and patches files inside the first. It then
 * sets search paths and runs an embedded prep script once with python.keepScope set. CreateCode
 * and CreateLanguageServer return this language's own code and server types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using RhinoCodePlatform.GH.Context;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.IronPython2;
using Rhino.Runtime.Code.Registry;

namespace RhinoCodePlatform.PriviZa.Languages.Python2
{
  /// <summary>
  /// TelteRa's Python2 version
  /// </summary>
  internal sealed partial class TelteRaPython2 : IronPython<TelteRaPython2Code>
  {
    /// <summary>
    /// The prep script's code object is kept after InitRuntime, which ran it with python.keepScope
    /// set.
    /// </summary>
    TelteRaPython2Code _prepCode;

    public override LanguageCapabilities Capabilities { get; }
    public override IEnumerable<ILanguageSpecifier> Specifiers { get; }

    public TelteRaPython2(
      LanguageIdentity identity,
      LanguageCapabilities capabilities,
      IEnumerable<ILanguageSpecifier> specifiers)
      : base(identity.Name, identity.Taxon.Id)
    {
      this.Capabilities = capabilities;
      this.Specifiers = specifiers;

      RuntimeSupport.PreparePythonHost();
    }

    public override TelteRaPython2Code CreateCode() => new TelteRaPython2Code(this);

    /// <summary>
    /// For example, major 2, minor 7 and Rhino major 8 give "py27-rh8". The patch number is
    /// ignored, so runtimes that differ only in patch get the same id.
    /// </summary>
    protected override string CreateRuntimeId(
      int major,
      int minor,
      int patch) => $"py{major}{minor}-rh{Rhino.RhinoApp.Version.Major}";

    protected override void InitRuntime(PythonLanguageConfigs configs)
    {
      var assembly = typeof(TelteRaPython2).Assembly;

      RuntimeSupport.ApplyCulture(this);
      RuntimeSupport.ApplyPythonRuntimeReferences(this);

      RuntimeSupport.ApplyPythonConfigs(Id, configs);

      var rhinoPythonPath = Runtime.AddPackage(
        new RuntimePackage(
          "site-rhinopython",
          assembly,
          "Languages.Resources.site-rhinopython.zip"));

      // Must come after the AddPackage call above, because it writes into the folder path that
      // call returns.
      ApplyRhinoPythonFixes(rhinoPythonPath);

      Runtime.AddPackage(
        new RuntimePackage(
          "site-rhinoghpython",
          assembly,
          "Languages.Resources.site-rhinoghpython.zip"));

      RuntimeSupport.ApplySearchPaths(this);

      _prepCode = CreateCode(ResourceSupport.GetEmbeddedSource("mcneelpy2_prep.py"));
      // False so that running the prep script skips TelteRaPythonHost.ResetEscape, which the
      // code's begin hooks otherwise call.
      _prepCode.ResetEscapeOnBegin = false;

      // prepare the scope once
      _prepCode.Run(new RunContext()
      {
        Options =
        {
          ["python.keepScope"] = true
        }
      });
    }

    protected override IronPythonLanguageServer CreateLanguageServer(
      IronPythonRuntime runtime,
      PythonLanguageSupportConfigs configs)
    {
      return new TelteRaPython2LangServer(runtime, configs);
    }

    #region one time fixes
    /// <summary>
    /// Patch rhino python files for a better experience here
    /// </summary>
    private static void ApplyRhinoPythonFixes(string path)
    {
      // A listed file that is missing from the package folder is skipped, never created. A failed
      // write is logged, and the loop moves on to the next file.
      foreach (var fix in s_overrides)
      {
        var fixPath = Path.Combine(path, fix);
        if (!File.Exists(fixPath)) continue;

        try
        {
          File.WriteAllText(
            fixPath,
            ResourceSupport.GetEmbeddedSource(fix));
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Error($"Error patching {fix} | {e}");
        }
      }
    }
    #endregion

    #region fixes
    /// <summary>
    /// Each name is both a path relative to the unpacked site-rhinopython folder and the name of
    /// the embedded source that replaces it.
    /// </summary>
    private static readonly string[] s_overrides =
    {
      "rhinocompat.py",
      "scriptcontext.py"
    };
    #endregion
  }
}
