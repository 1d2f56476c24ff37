/*
 * Sets up a CPython language for the platform. InitRuntime applies culture, references and
 * configs, then unpacks two embedded package archives and overwrites scriptcontext.py in the first
 * with an embedded copy. It then sets search paths and writes a matplotlibrc file and a custom
 * matplotlib backend into the runtime directory if they are absent. Next it runs a matplotlib prep
 * script that has the runtime directory filled in. Last, it runs an embedded prep script with
 * python.keepScope set and keeps its code object.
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
using Rhino.Runtime.Code.Languages.PythonNet;
using Rhino.Runtime.Code.Registry;

namespace RhinoCodePlatform.PriviZa.Languages.Python3
{
  /// <summary>
  /// TelteRa's Python3 version
  /// </summary>
  internal sealed partial class TelteRaPython : CPython<TelteRaPythonCode>
  {
    /// <summary>
    /// Code object of the final prep script, kept after InitRuntime has run it with
    /// python.keepScope set.
    /// </summary>
    TelteRaPythonCode _rcPrepCode;

    public override LanguageCapabilities Capabilities { get; }
    public override IEnumerable<ILanguageSpecifier> Specifiers { get; }

    public TelteRaPython(
      LanguageIdentity identity,
      LanguageCapabilities capabilities,
      IEnumerable<ILanguageSpecifier> specifiers)
      : base(identity.Name, identity.Taxon.Id)
    {
      this.Capabilities = capabilities;
      this.Specifiers = specifiers;

      RuntimeSupport.PreparePythonHost();
    }

    public override TelteRaPythonCode CreateCode() => new TelteRaPythonCode(this);

    /// <summary>
    /// For example, major 3, minor 9 and Rhino major 8 give "py39-rh8". The patch number is not
    /// part of the id.
    /// </summary>
    protected override string CreateRuntimeId(
      int major,
      int minor,
      int patch) => $"py{major}{minor}-rh{Rhino.RhinoApp.Version.Major}";

    protected override void InitRuntime(PythonLanguageConfigs configs)
    {
      var assembly = typeof(TelteRaPython).Assembly;

      RuntimeSupport.ApplyCulture(this);
      RuntimeSupport.ApplyPythonRuntimeReferences(this);

      RuntimeSupport.ApplyPythonConfigs(Id, configs);

      var rhinoPythonPath = Runtime.AddPackage(
        new RuntimePackage(
          "site-rhinopython",
          assembly,
          "Languages.Resources.site-rhinopython.zip"));

      // Must come after the AddPackage call above, because it patches files inside the folder that
      // call returns.
      ApplyRhinoPythonFixes(rhinoPythonPath);

      Runtime.AddPackage(
        new RuntimePackage(
          "site-rhinoghpython",
          assembly,
          "Languages.Resources.site-rhinoghpython.zip"));

      RuntimeSupport.ApplySearchPaths(this);

      //write the matplotlibrc file
      var mpRcPath = Path.Combine(m_runtime.RuntimeDirectory, "matplotlibrc");
      // Written only when absent, so an existing matplotlibrc is never replaced. The backend file
      // below follows the same rule.
      if (!File.Exists(mpRcPath))
        File.WriteAllText(mpRcPath, ResourceSupport.GetEmbeddedSource("mcneelpy3_matplotlib_configs.rc"));

      //write the custom matplotlib backend file
      var mpBackendPath = Path.Combine(
        m_runtime.RuntimeDirectory,
        "site-interop",
        "backend_eto.py");

      if (!File.Exists(mpBackendPath))
      {
        File.WriteAllText(
          mpBackendPath,
          ResourceSupport.GetEmbeddedSource("mcneelpy3_matplotlib_backend_eto.py"));
      }

      //prepare matplotlibrc path
      var matPlotLibPrepSource = ResourceSupport.GetEmbeddedSource("mcneelpy3_matplotlib_prep.py");
      // Every "{0}" is replaced with the runtime directory using Replace rather than
      // string.Format, so other braces in the Python source are left as they are.
      matPlotLibPrepSource = matPlotLibPrepSource.Replace("{0}", m_runtime.RuntimeDirectory);
      var matPlotLibPrepCode = CreateCode(matPlotLibPrepSource);
      // False so that running the prep script skips the host escape reset done by the begin hooks.
      matPlotLibPrepCode.ResetEscapeOnBegin = false;

      // prepare the scope once.
      matPlotLibPrepCode.Run(new RunContext());

      _rcPrepCode = CreateCode(ResourceSupport.GetEmbeddedSource("mcneelpy3_prep.py"));
      _rcPrepCode.ResetEscapeOnBegin = false;

      // prepare the scope once.
      _rcPrepCode.Run(new RunContext()
      {
        Options =
        {
          ["python.keepScope"] = true
        }
      });
    }

    #region one time fixes
    /// <summary>
    /// Patch rhino python files for a better experience here
    /// </summary>
    private static void ApplyRhinoPythonFixes(string path)
    {
      foreach (var fix in s_overrides)
      {
        var fixPath = Path.Combine(path, fix);
        // Only files already present in the unpacked folder are replaced. A write error is logged,
        // and the loop continues.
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
    /// Lists only scriptcontext.py; the Python 2 language also patches rhinocompat.py.
    /// </summary>
    private static readonly string[] s_overrides = { "scriptcontext.py" };
    #endregion
  }
}
