/*
 * Hosts an IronPython engine inside Rhino and manages its deployed files and package environments.
 * The constructor reads `config.json` and builds the DLR `ScriptRuntime` and Python engine, but
 * nothing is usable until `InitRuntime` runs through `Access.Run` keyed by `Language.RuntimeId`.
 * When a config matches, `InitRuntime` reuses the deployed directory; otherwise it clears it,
 * extracts the bundled standard library, installs setuptools and pip, and saves the config.
 * `m_searchPaths` is the master copy of the engine's search paths: `PrependSearchPaths` reapplies
 * it after each insert, and `Reload` reapplies it to the new engine. `IsReady` gates most members
 * through `EnsureReady`, and package queries and changes are handed to `Environs`.
 */
using IronPython;
using IronPython.Hosting;
using IronPython.Compiler;
using IronPython.Runtime;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Storage;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
  public class IronPythonRuntime : Runtime
  {
    /// <summary>
    /// Static initializers run in textual order, so this field must stay above the `GetScript`
    /// fields that read resources from it.
    /// </summary>
    protected static readonly Assembly s_assembly = typeof(IronPythonRuntime).Assembly;
    /// <summary>
    /// Loaded once, when the type is initialized; if a resource is missing, `StreamReader` receives
    /// a null stream and the type initializer throws.
    /// </summary>
    protected static readonly string s_fix_locales = GetScript("fix_locales.py");
    protected static readonly string s_trace_begin = GetScript("trace_begin.py");
    protected static readonly string s_trace_end = GetScript("trace_end.py");
    protected static readonly string s_compile_library = GetScript("compile_library.py");
    /// <summary>
    /// Filled in the constructor from the engine's defaults; new entries go to the front, and the
    /// whole list is reapplied to the engine after every change and after `Reload`.
    /// </summary>
    protected readonly List<string> m_searchPaths;
    /// <summary>
    /// Null until `InitUtilityScripts` runs, so `CompileLibrary` calls `EnsureReady` before using
    /// it.
    /// </summary>
    protected CompiledCode m_compileLibCode;
    protected CultureInfo m_culture = CultureInfo.InvariantCulture;

    #region Constants

    public const string TRACE_FUNCTION = "__ironpy_tracefunc__";

    public const int PythonMajorVersion = 2;

    public const int PythonMinorVersion = 7;

    public const int PythonPatchVersion = 12;

    /// <summary>
    /// Written to the config and compared in `LoadConfigs`; changing it makes an existing
    /// deployment count as unconfigured, so the next first `InitRuntime` redeploys.
    /// </summary>
    public const int RuntimePatchNumber = 3;

    #endregion

    #region Properties

    /// <summary>
    /// Overwritten by every `InitScriptRuntime`, so with several instances or after `Reload` it
    /// holds the latest engine's streams.
    /// </summary>
    public static Stream DefaultOutputStream { get; private set; }

    public static Stream DefaultErrorStream { get; private set; }

    /// <summary>
    /// Replaced on each `Reload`, which lets `IronPythonScopeCache` detect scopes created under an
    /// earlier engine.
    /// </summary>
    public Guid Id { get; private set; } = Guid.NewGuid();

    public IIronPython Language { get; }

    public string RuntimeDirectory { get; }

    public string ConfigFile { get; }

    /// <summary>
    /// `IsConfigured` only means a matching config file was found; `IsReady` is set once
    /// environments and utility scripts are initialized as well.
    /// </summary>
    public bool IsConfigured { get; private set; }

    public bool IsReady { get; private set; }

    public IronPythonRuntimeConfigs Configs { get; private set; }

    public ScriptRuntime ScriptRuntime { get; private set; }

    public ScriptEngine ScriptEngine { get; private set; }

    public IEnumerable<string> SearchPaths => m_searchPaths;

    public IronPythonEnvirons Environs { get; private set; }

    public CompiledCode BeginTraceCode { get; private set; }

    public CompiledCode EndTraceCode { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Creates the engine but deploys nothing, so `IsReady` stays false until `InitRuntime`
    /// succeeds.
    /// </summary>
    public IronPythonRuntime(IIronPython ipyLang)
    {
      Language = ipyLang;

      RuntimeDirectory = Path.Combine(RhinoCode.Directory, ipyLang.RuntimeId);
      RuntimeDirectory.EnsureDirectory();

      ConfigFile = Path.Combine(RuntimeDirectory, "config.json");
      IsConfigured = LoadConfigs();

      InitScriptRuntime();
      m_searchPaths = new List<string>(ScriptEngine.GetSearchPaths());
    }

    #endregion

    #region Methods

    public void InitRuntime(IronPythonStartupSteps startup, out bool wasFirst)
    {
      // `wasFirst` receives the `isFirst` value the lambda returns; if the lambda throws, the
      // exception propagates instead.
      wasFirst = Access.Run(Language.RuntimeId, (isFirst, wasAbandoned) =>
      {
        startup.BeginStep(IronPythonStartupSteps.CreatingPythonEnvionment);
        RhinoCode.Logger.Info($"Loading IronPython {Language.Id.Version}/{RuntimePatchNumber} runtime");

        try
        {
          // Re-reads the config inside `Access.Run`, so the check reflects the file at this point
          // rather than at construction.
          IsConfigured = LoadConfigs();

          // Only the first caller may deploy; a later caller with no matching config, or whose
          // predecessor was abandoned, fails instead of redeploying.
          if (!isFirst)
          {
            if (wasAbandoned)
              throw new LanguageException("Error initializing IronPython runtime | " +
                "Previous process failed before finishing deployment");

            if (!IsConfigured)
              throw new LanguageException("Error initializing IronPython runtime | " +
                "Previous process failed to deploy runtime");
          }

          if (IsConfigured)
          {
            InitEnvironments(startup);
            InitUtilityScripts(startup);
            IsReady = true;
            return isFirst;
          }

          RhinoCode.Logger.Info($"Deploying IronPython {Language.Id.Version}/{RuntimePatchNumber} runtime");
          ConfigureDeployment(startup);

          // Extracts the embedded `stdlib.zip` into `RuntimeDirectory/Lib` and puts that directory
          // at the front of the search paths.
          var libPkg = new RuntimePackage("Lib", typeof(IronPythonRuntime).Assembly, "stdlib.zip", 0);
          DeployRuntimePackage(startup, libPkg, true);
          InitEnvironments(startup);
          InitUtilityScripts(startup);

          // The wheels come from the `Lib` tree just extracted, and `AddPackage` needs `Environs`,
          // so these steps must follow the deployment and `InitEnvironments`.
          var bundledDir = Path.Combine(RuntimeDirectory, "Lib", "ensurepip", "_bundled");
          var setuptools = Path.Combine(bundledDir, "setuptools-41.2.0-py2.py3-none-any.whl");
          var setuptoolsSpec = new IronPythonPackageSpec("setuptools", "41.2.0", setuptools);
          Environs.SitePackages.AddPackage(setuptoolsSpec, null);

          var pip = Path.Combine(bundledDir, "pip-19.2.3-py2.py3-none-any.whl");
          var pipSpec = new IronPythonPackageSpec("pip", "19.2.3", pip);
          Environs.SitePackages.AddPackage(pipSpec, null);

          // The config is saved only after every step has succeeded, so a failure leaves no
          // matching config and the next first caller deploys again.
          IsReady = true;
          SaveConfigs();

          return isFirst;
        }
        catch (Exception)
        {
          // Leaves an empty compiled script in both trace properties and `IronPythonEnvirons.None`
          // in `Environs`, so they have values even though the runtime is not ready.
          IsReady = false;
          BeginTraceCode = ScriptEngine.CreateScriptSourceFromString(string.Empty, SourceCodeKind.Statements).Compile();
          EndTraceCode = BeginTraceCode;
          Environs = IronPythonEnvirons.None;
          throw;
        }
      });
    }

    /// <summary>
    /// Installs the trace function through both `sys.settrace` and `threading.settrace`; the
    /// `threading` hook covers threads started after this call.
    /// </summary>
    public void SetTracing(dynamic tracefunc)
    {
      ScriptScope sys = Python.GetSysModule(ScriptEngine);
      ScriptEngine.Operations.Invoke((object)sys.GetVariable("settrace"), tracefunc);

      ScriptScope thread = Python.ImportModule(ScriptEngine, "threading");
      ScriptEngine.Operations.Invoke((object)thread.GetVariable("settrace"), tracefunc);
    }

    /// <summary>
    /// Converts the culture to a locale tag and runs the `fix_locales` script with it as input
    /// `__pylocale__`; for example, invariant gives `"C"` and `en-US` gives `"en_US"`. The result
    /// of `TryRun` is ignored.
    /// </summary>
    private void SetCulture(CultureInfo cultureInfo)
    {
      var tag = (cultureInfo == CultureInfo.InvariantCulture)
        ? "C"
        : cultureInfo.ToString().Replace('-', '_');

      RhinoCode.Logger.Info("Setting ironpython locale to " + tag);

      var code = (IronPythonCode) Language.CreateCode(s_fix_locales);
      code.Inputs.Add("__pylocale__");

      // Runs the script without caching, document undo records or automatic parameter application.
      var runcontext = new RunContext(false, false);
      runcontext.CachePolicy = CachePolicy.None;
      runcontext.RecordDocumentUndo = false;
      runcontext.AutoApplyParams = false;
      runcontext.Inputs["__pylocale__"] = tag;

      code.TryRun(runcontext);
    }

    /// <summary>
    /// Does nothing when the runtime is not ready or the sequence is empty; `m_searchPaths` is not
    /// updated, so `Reload` and `PrependSearchPaths` later apply that list again.
    /// </summary>
    public void SetSearchPaths(IEnumerable<string> paths)
    {
      if (IsReady && paths.Any())
        ScriptEngine.SetSearchPaths(new List<string>(paths));
    }

    public bool TryReloadModule(string name)
    {
      if (!IsReady)
        return false;

      // The name is pasted into source unquoted, so it must be an importable module name, not a
      // string.
      var builder = new StringBuilder();
      // For name `foo` the generated source is `import foo`, then `reload(foo)` on the next line.
      builder.Append("import ");
      builder.AppendLine(name);
      builder.Append("reload(");
      builder.Append(name);
      builder.AppendLine(")");

      try
      {
        ScriptEngine.CreateScriptSourceFromString(builder.ToString(), SourceCodeKind.Statements).Compile().Execute();
        return true;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format("Failed reloading IronPython module \"{0}\" | {1}", name, e));
        return false;
      }
    }

    /// <summary>
    /// Communicates with the `compile_library` script through a fresh scope: it sets
    /// `__buildpath__` and `__library__`, then reads `__dllpath__`, which the script must set.
    /// </summary>
    public CompileReference CompileLibrary(ILanguageLibrary library, LibraryBuildOptions options)
    {
      if (!options.HasBuildPath)
        throw new LanguageException("Build path must be provided to build ironpython library");

      EnsureReady();

      var scope = ScriptEngine.CreateScope();
      scope.SetVariable("__buildpath__", options.BuildPath);
      scope.SetVariable("__library__", library);

      m_compileLibCode.Execute(scope);

      return CompileReference.FromPath(scope.GetVariable("__dllpath__"));
    }

    public override System.Globalization.CultureInfo CurrentCulture
    {
      get => m_culture;
      set
      {
        EnsureReady();
        // A null culture falls back to invariant, which `SetCulture` sends to Python as `"C"`.
        m_culture = value ?? CultureInfo.InvariantCulture;
        SetCulture(m_culture);
      }
    }

    /// <summary>
    /// Brings the package's directory up to date and returns its path. Config entries with the same
    /// `Id` but a different version are removed. If the same version is recorded and its directory
    /// exists, only the search path is added; otherwise the directory is deleted, extracted again,
    /// recorded and the config stored.
    /// </summary>
    public override string AddPackage(RuntimePackage package)
    {
      EnsureReady();
      return Access.Run(Language.RuntimeId, (_1, _2) =>
      {
        var dest = Path.Combine(RuntimeDirectory, package.Id);

        var versions = Configs.Packages.Where(p => p.Id == package.Id).ToArray();
        var alreadyDeployed = versions.Any(p => p.Equals(package)) &&
          Directory.Exists(dest);

        foreach (var old in versions.Where(p => !p.Equals(package)))
          Configs.Packages.Remove(old);

        if (!alreadyDeployed)
        {
          DeleteRuntimePackage(package);
          // `addToSys` is false because both branches prepend `dest` below.
          DeployRuntimePackage(package, addToSys: false);
          Configs.Packages.Add(new RuntimePackageInfo(package));
          IronPythonRuntimeConfigs.TryStoreConfigs(Configs);
        }

        PrependSearchPaths(dest);
        return dest;
      });
    }

    /// <summary>
    /// Shuts down the old runtime, collects garbage, builds a new engine with the saved search
    /// paths and issues a new `Id`.
    /// </summary>
    public override void Reload()
    {
      EnsureReady();
      ScriptRuntime.Shutdown();
      GC.Collect();
      InitScriptRuntime();
      ScriptEngine.SetSearchPaths(m_searchPaths);
      Id = Guid.NewGuid();
    }

    public override void Reset()
    {
      // Deleting the config makes the next `InitRuntime` find no matching config, so the first
      // caller redeploys.
      Access.Run(Language.RuntimeId, (_1, _2) => { File.Delete(ConfigFile); IsReady = false;  });
    }

    public override IEnumerable<Assembly> GetGeneratedAssemblies()
    {
      return Enumerable.Empty<Assembly>();
    }

    public override IEnumerable<PackageSpec> GetPackageDependencies(PackageSpec pkgSpec)
    {
      // After a failed `InitRuntime` these forwarders use `IronPythonEnvirons.None`.
      return Environs.GetPackageDependencies(pkgSpec);
    }

    public override IEnumerable<string> GetPackageLibraries(PackageSpec pkgSpec, TargetFramework framework, TargetArchitecture architecture)
    {
      return Environs.GetPackageLibraries(pkgSpec, framework, architecture);
    }

    public override IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec)
    {
      return Environs.GetPackageFiles(pkgSpec);
    }

    public override IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec, string path)
    {
      return Environs.GetPackageFiles(pkgSpec, path);
    }

    public override PackageSiteState SiteState => Environs.Shared.SiteState;

    public override bool Contains(PackageSpec pkgSpec)
    {
      return Environs.Contains(pkgSpec);
    }

    public override IPackage QueryPackage(PackageSpec pkgSpec)
    {
      return Environs.QueryPackage(pkgSpec);
    }

    public override IEnumerable<IPackage> QueryPackages()
    {
      return Environs.QueryPackages();
    }

    public override IEnumerable<IPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs)
    {
      return Environs.AddPackages(pkgSpecs);
    }

    public override IEnumerable<IPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
    {
      return Environs.AddPackages(pkgSpecs, progress);
    }

    public override IEnumerable<IPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs)
    {
      return Environs.RemovePackages(pkgSpecs);
    }

    public override IEnumerable<IPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
    {
      return Environs.RemovePackages(pkgSpecs, progress);
    }

    /// <summary>
    /// Under `RhinoCode.Directory`, any folder whose name starts with `RuntimeId` is emptied but
    /// kept, and any starting with `python2.` is deleted. Because this is a prefix match, other ids
    /// that begin with the same text are emptied too. The config is then recreated only in memory.
    /// </summary>
    private void ConfigureDeployment(IronPythonStartupSteps startup)
    {
      startup.BeginOptionalStep(new Step("Clearing Existing IronPython Runtime"));
      foreach (var dir in Directory.GetDirectories(RhinoCode.Directory))
      {
        var name = Path.GetFileName(dir);
        
        if (name.StartsWith(Language.RuntimeId))
          dir.DeleteContents(true);
        else if (name.StartsWith("python2."))
          Directory.Delete(dir, true);   // delete old ipy2.7 packages
      }

      RuntimeDirectory.EnsureDirectory();
      InitConfigs();
    }

    private void DeployRuntimePackage(IronPythonStartupSteps startup, RuntimePackage package, bool addToSys = true)
    {
      startup.BeginOptionalStep(IronPythonStartupSteps.DeployingPythonRuntime);
      DeployRuntimePackage(package, addToSys);
    }

    private void DeployRuntimePackage(RuntimePackage package, bool addToSys = true)
    {
      var packageDir = Path.Combine(RuntimeDirectory, package.Id);

      // The path is added before the existence check, so an already extracted package is still put
      // on the search path.
      if (addToSys)
        PrependSearchPaths(packageDir);

      // An existing directory is never re-extracted, whatever its contents; `AddPackage` deletes
      // it first when a new version is needed.
      if (Directory.Exists(packageDir))
        return;

      packageDir.EnsureDirectory();
      var did = package.ExtractZipTo(packageDir, overwrite: true);
      // A failed extraction is only logged, so deployment continues.
      if (did.Failure)
        RhinoCode.Logger.Error("Error deploying IronPython 2 runtime | " + did);

      // Waits up to 200 ms for the directory to appear.
      packageDir.WaitPathExists(TimeSpan.FromMilliseconds(200));
    }

    private void DeleteRuntimePackage(RuntimePackage package)
    {
      var packageDir = Path.Combine(RuntimeDirectory, package.Id);

      if (Directory.Exists(packageDir))
      {
        Directory.Delete(packageDir, true);
        // Waits up to 200 ms for the directory to disappear before it is extracted again.
        packageDir.WaitPathNotExists(TimeSpan.FromMilliseconds(200));
      }
    }

    private void InitScriptRuntime()
    {
      // No engine options are set, so the engine uses its defaults.
      var setup = Python.CreateRuntimeSetup(new Dictionary<string, object>()
      {
        // IronPython 3 always divides the "new" (true division) way and has no DivisionOptions.
      });

      ScriptRuntime = new ScriptRuntime(setup);
      ScriptEngine = ScriptRuntime.GetEngine("py");

      DefaultOutputStream = ScriptRuntime.IO.OutputStream;
      DefaultErrorStream = ScriptRuntime.IO.ErrorStream;
    }

    private void InitEnvironments(IronPythonStartupSteps startup)
    {
      startup.BeginStep(IronPythonStartupSteps.InitializingEnvironments);
      Environs = new IronPythonEnvirons(this);

      // Both paths are prepended, so the parent of site-packages ends up ahead of site-packages
      // itself.
      PrependSearchPaths(Environs.SitePackages.Location);
      PrependSearchPaths(Path.GetDirectoryName(Environs.SitePackages.Location));
    }

    private void InitUtilityScripts(IronPythonStartupSteps startup)
    {
      startup.BeginStep(IronPythonStartupSteps.InitializingUtilityScripts);

      var opts = (PythonCompilerOptions) ScriptEngine.GetCompilerOptions();
      // The trace scripts are compiled with `Optimized` off, while the library script below uses
      // the default options.
      opts.Optimized = false;

      var beginScript = ScriptEngine.CreateScriptSourceFromString(s_trace_begin, SourceCodeKind.Statements);
      BeginTraceCode = beginScript.Compile(opts);

      var endScript = ScriptEngine.CreateScriptSourceFromString(s_trace_end, SourceCodeKind.Statements);
      EndTraceCode = endScript.Compile(opts);

      var libScript = ScriptEngine.CreateScriptSourceFromString(s_compile_library, SourceCodeKind.Statements);
      m_compileLibCode = libScript.Compile();
    }

    private void PrependSearchPaths(string path)
    {
      // Duplicates are found by exact string comparison, so the same folder spelled differently is
      // added twice.
      if (m_searchPaths.Contains(path))
        return;

      m_searchPaths.Insert(0, path);
      ScriptEngine.SetSearchPaths(m_searchPaths);
    }

    /// <summary>
    /// A config counts only if both its architecture and its patch match; otherwise `Configs` keeps
    /// its previous value and the method returns false.
    /// </summary>
    private bool LoadConfigs()
    {
      var configs = IronPythonRuntimeConfigs.LoadConfigs(ConfigFile);
      if (configs is object)
      {
        var arch = configs.RuntimeInfo.Architecture;
        var patch = configs.RuntimeInfo.Patch;

        if (arch == RhinoCode.TargetArchitecture && patch == RuntimePatchNumber)
        {
          RhinoCode.Logger.Info($"Using existing runtime: {configs.RuntimeInfo}");
          Configs = configs;
          return true;
        }
        
        RhinoCode.Logger.Info($"Skipping runtime created on {arch} architecure");
      }

      return false;
    }

    private void InitConfigs()
    {
      RhinoCode.Logger.Info("Configuring IronPython runtime for the " +
          $"first time on {System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture}");
      // Only in memory until `SaveConfigs` or `TryStoreConfigs` writes it.
      Configs = new IronPythonRuntimeConfigs(ConfigFile, RuntimePatchNumber);
    }

    private void SaveConfigs()
    {
      IronPythonRuntimeConfigs.TryStoreConfigs(Configs);
    }

    private void EnsureReady()
    {
      // Guards members that need deployed environments or compiled utility scripts.
      if (!IsReady)
        throw new LanguageException("IronPython runtime has failed initialization.");
    }

    private static string GetScript(string name)
    {
      // The resource name is the assembly's simple name, a dot, then the file name; for an
      // assembly named `A`, this gives `A.trace_begin.py`.
      var manifest = s_assembly.GetName().Name + "." + name;
      using (var stream = s_assembly.GetManifestResourceStream(manifest))
      {
        var reader = new StreamReader(stream);
        return reader.ReadToEnd();
      }
    }
    #endregion
  }
}
