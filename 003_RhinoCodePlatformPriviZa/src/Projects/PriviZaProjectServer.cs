/*
 * Serves packaged plug-in projects to Rhino through string endpoints that TryInvoke dispatches:
 * reading project data out of plug-in assemblies, running a command's code, setting up Grasshopper
 * components and rendering their SVG icons to bitmaps. A command run builds a Code object once per
 * project item and caches it under that item's Guid. Each run gets a RunContext whose inputs carry
 * the command, document, run mode, an interactive flag and an optional AI token, and whose result
 * output is read back afterwards. TryPreview shadow-copies a built .rhp and .gha into a temp
 * folder and loads them through a proxy plug-in, along with any sibling .rui toolbar file.
 * Changing the active document expires cached Grasshopper codes, and every previewed .rui is
 * unloaded before the window layout file is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper.Kernel;
using Mono.Cecil;
using RhinoCodeEditor.UI;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.Projects.UI;
using RhinoCodePlatform.PriviZa.Languages;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Testing;
using Rhino.UI.Internal.TabPanels;
using RhinoCodeProxy;
using Rhino.Runtime.Code.Editor.Models;
using Point = Rhino.Geometry.Point;
using Bitmap = Rhino.Runtime.Code.Display.Bitmap;
using LoadPlugInResult = Rhino.PlugIns.LoadPlugInResult;
using Result = Rhino.Commands.Result;

namespace RhinoCodePlatform.PriviZa.Projects;

/// <summary>
/// The constructor subscribes to two static Rhino events, so every instance created, not only
/// Instance, receives them.
/// </summary>
public sealed class PriviZaProjectServer : BasePriviZaProjectServer
{
  /// <summary>
  /// Built Code per project item Guid, reused by TryRun across runs; ExpireCachedCodes empties it
  /// after a new .rhp is bound, while a document change expires only its Grasshopper entries and
  /// keeps them in the dictionary.
  /// </summary>
  Dictionary<Guid, Code> _cachedCodes;

  /// <summary>
  /// Names of the inputs and the output that PrepareContextParams sets on a RunContext;
  /// GetArguments advertises the same names as Params so script code can refer to them.
  /// </summary>
  public const string RHINO_COMMAND_ARGNAME = "__rhino_command__";
  public const string RHINO_COMMAND_RESULT_ARGNAME = "__rhino_command_result__";
  public const string RHINO_DOCUMENT_ARGNAME = "__rhino_doc__";
  public const string RHINO_RUNMODE_ARGNAME = "__rhino_runmode__";
  public const string RHINO_ISINTERACTIVE_ARGNAME = "__is_interactive__";
  public const string RHINO_AI_TOKEN_ARGNAME = "__ai_token__";

  private static readonly Param s_rhinoCommandParam = new Param(RHINO_COMMAND_ARGNAME, typeof(Command), true);
  private static readonly Param s_rhinoDocParam = new Param(RHINO_DOCUMENT_ARGNAME, typeof(RhinoDoc), true);
  private static readonly Param s_rhinoRunModeParam = new Param(RHINO_RUNMODE_ARGNAME, typeof(RunMode), true);
  /// <summary>
  /// Carries the bool interactive flag, which is true only when the run mode is
  /// RunMode.Interactive.
  /// </summary>
  private static readonly Param s_rhinoRunModeZeroCommand = new Param(RHINO_ISINTERACTIVE_ARGNAME, typeof(bool), true);
  private static readonly Param s_rhinoCommandResultParam = new Param(RHINO_COMMAND_RESULT_ARGNAME, typeof(Result), true);
  /// <summary>
  /// Both stay null until TryRegisterAIToken succeeds; while they are null, GetArguments,
  /// GetCompileReferences and PrepareContextParams leave the token out.
  /// </summary>
  private static Param s_aiTokenParam = null;
  private static object s_aiToken = null;

  /// <summary>
  /// Attempts to get an 'AI Token' from Rhino, which is then used to register RhinoCode as an 'AI' plugin.
  /// The AI token (if extracted) can be passed on as a compile reference that RhinoCommon code can use.
  /// <example>
  /// <code>
  /// using Rhino.AI.PlugIns;
  /// var plugin = aiToken as IAIPlugIn;
  /// if (plugin != null)
  /// {
  ///   var agent = plugin.Agent;
  /// }
  /// </code>
  /// </example>
  /// </summary>
  /// <returns>True if an AI token was extracted, false otherwise.</returns>
  public static bool TryRegisterAIToken()
  {
    // Loaded assemblies are scanned for the first one defining the registry type, and its
    // parameterless static Register is called; any missing step yields null through the
    // null-conditional chain instead of throwing.
    try
    {
      // This is equivalent of call to `Rhino.AI.PlugIns.PlugInRegistry.Register();`
      // Due to Rhino's strategy of assembly loading, we need to extract the token via reflection.
      var token = AppDomain.CurrentDomain.GetAssemblies()
        .Select(a => a.GetType("Rhino.AI.PlugIns.PlugInRegistry", false))
        .FirstOrDefault(t => t != null)?
        .GetMethod("Register", Type.EmptyTypes)?
        .Invoke(null, null);
      if (token != null)
      {
        s_aiToken = token;
        // The parameter's type is the token's runtime type, so scripts see the concrete type
        // rather than object.
        s_aiTokenParam = new Param(RHINO_AI_TOKEN_ARGNAME, token.GetType(), true);
        RhinoCode.Logger.Info("RhinoCode is registered as AI plugin");
        return true;
      }
      // Reached when no loaded assembly has the type, the type has no parameterless Register, or
      // Register returned null.
      RhinoCode.Logger.Warn("Error registering RhinoCode as AI plugin. "
        +"Missing 'Rhino.AI.PlugIns.PlugInRegistry' or '.Register' returned no tokens.");
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error registering RhinoCode as AI plugin | {e}");
      s_aiToken = null;
    }
    return false;
  }

  public static IEnumerable<CompileReference> GetCompileReferences(bool netfxRefs)
  {
    // The token's assembly is yielded only for non-.NET Framework references and only after a
    // token was registered; otherwise the sequence is empty.
    if (!netfxRefs && s_aiToken != null) yield return CompileReference.FromAssembly(s_aiToken.GetType());
  }

  /// <summary>
  /// Renders the SVG through GetIcon at size by size pixels, encodes it as PNG in memory and wraps
  /// the bytes in a Bitmap; it returns false when the PNG stream is empty.
  /// </summary>
  public static bool TryRenderSvg(Svg svg, int size, out Bitmap bitmap)
  {
    bitmap = null;
    var icon = GetIcon(svg, size);
    using var data = new MemoryStream();
    icon.Save(data, System.Drawing.Imaging.ImageFormat.Png);
    var bytes = data.ToArray();
    if (bytes.Length > 0)
    {
      bitmap = new Bitmap(bytes, size);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Project data is first read from an already loaded assembly whose location matches the path,
  /// then from the file itself through Mono.Cecil. The first string found goes to
  /// PriviZaProject.DecryptProject, and any exception from that call reaches the caller.
  /// </summary>
  public static bool TryExtractProject(string dotnetModule, out IProject project)
  {
    project = null;
    if (TryExtractProjectData(dotnetModule, out var projectData) ||
        TryExtractProjectDataFromResource(dotnetModule, out projectData))
    {
      project = PriviZaProject.DecryptProject<PriviZaProject>(projectData);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Runs the same lookup as the IProject overload but returns the text from PriviZaProject.Decrypt
  /// instead of a project object.
  /// </summary>
  public static bool TryExtractProject(string dotnetModule, out string project)
  {
    project = null;
    if (TryExtractProjectData(dotnetModule, out var projectData) ||
        TryExtractProjectDataFromResource(dotnetModule, out projectData))
    {
      project = PriviZaProject.Decrypt(projectData);
      return true;
    }
    return false;
  }

  /// <summary>
  /// The project data of a plug-in assembly that is already loaded in this process, read from its
  /// manifest resource without reading the file again.
  /// </summary>
  private static bool TryExtractProjectData(string dotnetModule, out string projectData)
  {
    projectData = null;
    // Matching is by file location, ignoring case, and dynamic assemblies are skipped because they
    // have no file behind them.
    var assembly = AppDomain.CurrentDomain.GetAssemblies()
      .FirstOrDefault(a => !a.IsDynamic && string.Equals(a.Location, dotnetModule, StringComparison.OrdinalIgnoreCase));
    // A missing assembly and a missing resource both give a null stream, so the method returns
    // false before any reader is created.
    using var stream = assembly?.GetManifestResourceStream("Plugin.Data.resources");
    if (stream is null) return false;
    using var reader = new ResourceReader(stream);
    // Entries are scanned in order; the first PROJECT-DATA entry holding a string wins, and one
    // holding another type is passed over.
    foreach (System.Collections.DictionaryEntry entry in reader)
    {
      if ((string)entry.Key == "PROJECT-DATA" && entry.Value is string pdat)
      {
        projectData = pdat;
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Reads the module file directly with Mono.Cecil, so it also covers assemblies not loaded in
  /// this process; any failure, including an unreadable file, ends in false.
  /// </summary>
  private static bool TryExtractProjectDataFromResource(string dotnetModule, out string projectData)
  {
    projectData = null;
    try
    {
      using var module = ModuleDefinition.ReadModule(dotnetModule);
      var resource = module
        .Resources.OfType<EmbeddedResource>()
        .FirstOrDefault(r => r.Name == "Plugin.Data.resources");
      if (resource == null) return false;
      using var stream = resource.GetResourceStream();
      using var reader = new ResourceReader(stream);
      foreach (System.Collections.DictionaryEntry entry in reader)
      {
        if ((string)entry.Key != "PROJECT-DATA") continue;
        if (!(entry.Value is string pdat)) continue;
        projectData = pdat;
        return true;
      }
    }
    catch
    {
      // ignored
    }
    return false;
  }

  /// <summary>
  /// Shared instance, created when the class is first used; that first use also runs the
  /// constructor's event subscriptions.
  /// </summary>
  public static PriviZaProjectServer Instance { get; } = new PriviZaProjectServer();

  /// <summary>
  /// Command object used as the command input when a run has none of its own: script commands
  /// without a command, stored tests and the TryPrepareContext overloads.
  /// </summary>
  public static Command MockCommand { get; } = new PriviZa.Projects.Plugin.ProjectCommand_00000000();

  /// <summary>
  /// Paths of .rui files loaded by TryPreview; RemoveLoadedRuis unloads and clears them before the
  /// window layout file is written.
  /// </summary>
  private readonly HashSet<string> _proxyRUIs;
  /// <summary>
  /// Registered by the first TryPreview call; until then it is null and IsProxyCommand answers
  /// false.
  /// </summary>
  private ProxyPlugin _proxyPlugin;

  public PriviZaProjectServer()
  {
    _cachedCodes = new Dictionary<Guid, Code>();
    _proxyRUIs = new HashSet<string>();
    // Routes the projects UI localizer through Rhino's LocalizeString.
    RhinoCodePlatform.Projects.UI.Localization.Localizer = new LocalizeString(Rhino.UI.Localization.LocalizeString);
    RhinoDoc.ActiveDocumentChanged += OnRhinoActiveDocChanged;
    WindowLayoutFile.OnBeforeWriteFile += RemoveLoadedRuis;
  }

  public override IPlatform Platform => PriviZaPlatform.Instance;

  public override IProject CreateProject()
  {
    return new PriviZaProjectEditable();
  }

  /// <summary>
  /// Unknown endpoints return false. Both Grasshopper icon endpoints share one handler and differ
  /// only in pixel size.
  /// </summary>
  public override bool TryInvoke(string endpoint, InvokeContext context)
  {
    return endpoint switch
    {
      "plugins/v1/deserialize"         => TryDeserializeProject(context),
      "plugins/v1/run"                 => TryRun(context),
      "plugins/v1/gh/deserialize"      => TryDeserializeGHScript(context),
      "plugins/v1/gh/dispose"          => TryDisposeGHScript(context),
      "plugins/v1/icon/gh/assembly"    => TryGetGH1Icon(context, PriviZaProject.RhinoAssemblyIconSize),
      "plugins/v1/icon/gh/category"    => TryGetGH1Icon(context, PriviZaProject.GH1CategoryIconSize),
      "plugins/v1/icon/gh/script"      => TryGetGH1ScriptIcon(context),
      _                                => false
    };
  }

  /// <summary>
  /// Every context built here restores packages, never resets streams, reports progress through
  /// Rhino's progress bar and skips document undo recording.
  /// </summary>
  public RunContext CreateContext(string name = null)
  {
    var context = new RunContext(name, true, true)
    {
      RestorePackages = true,
      ResetStreamsPolicy = ResetStreamPolicy.Never,
      ProgressReporter = new RhinoProgressBarRestoreReporter(),
      RecordDocumentUndo = false
    };
    // tag the run context to note that it is run from a command
    context.Options["grasshopper.runner.asCommand"] = true;
    return context;
  }

  /// <summary>
  /// AutoApplyParams is set only on this overload, after the Rhino inputs are in place.
  /// </summary>
  public RunContext CreateContext(Command command, RhinoDoc doc, RunMode mode, string name = null)
  {
    var ctx = CreateContext(name);
    PrepareContextParams(ctx, command, doc, mode);
    ctx.AutoApplyParams = true;
    return ctx;
  }

  /// <summary>
  /// Falls back to MockCommand and the active document when the script command has none. Each other
  /// registered project server can then add its own inputs for the script's language; the count
  /// check skips that loop when one or no server is registered.
  /// </summary>
  public void PrepareContext(RunContext context, IScriptCommand cmdScript)
  {
    PrepareContextParams(context,
      cmdScript.Command ?? MockCommand,
      cmdScript.Document ?? RhinoDoc.ActiveDoc,
      cmdScript.Mode);
    if (RhinoCode.ProjectServers.Count() <= 1) return;
    foreach (var projectServer in RhinoCode.ProjectServers.Query())
    {
      if (projectServer is PriviZaProjectServer)
        continue;
      projectServer.TryPrepareContext(cmdScript.LanguageSpec, context);
    }
  }

  /// <summary>
  /// Both overloads ignore their arguments, so every language and code item gets the same Rhino
  /// parameter list.
  /// </summary>
  public override IEnumerable<Param> GetArguments(LanguageSpec languageSpec)
  {
    return GetArguments();
  }

  public override IEnumerable<Param> GetArguments(IProject project, Code code)
  {
    return GetArguments();
  }

  /// <summary>
  /// Every overload here fills the context with MockCommand, the active document and interactive
  /// mode, and tags it as a command run.
  /// </summary>
  public override bool TryPrepareContext(LanguageSpec languageSpec, RunContext context)
  {
    return TryPrepareContext(context);
  }

  public override bool TryPrepareContext(IProject project, Code code, RunContext context)
  {
    return TryPrepareContext(context);
  }

  /// <summary>
  /// Tests get the same Rhino inputs, but unlike the other overloads the as-command option is not
  /// set.
  /// </summary>
  public override bool TryPrepareContext(IStoredTestsLibrary tests, StoredTest test, RunContext context)
  {
    PrepareContextParams(context, MockCommand, RhinoDoc.ActiveDoc, RunMode.Interactive);
    return true;
  }

  public bool IsProxyCommand(string name) => _proxyPlugin?.IsProxyCommand(name) ?? false;
  /// <summary>
  /// The proxy plug-in is registered once, then both files are shadow-copied into one folder named
  /// by a fresh Guid. A path that does not exist counts as loaded. For example, a missing .rhp plus
  /// a .gha that loads returns true, while an existing file that fails to copy or load makes the
  /// result false.
  /// </summary>
  public bool TryPreview(string rhpPath, string ghaPath)
  {
    if (_proxyPlugin is null && !TryRegisterProxy(out _proxyPlugin))
      return false;
    var id = Guid.NewGuid();
    var rhpSuccess = File.Exists(rhpPath);
    bool rhpLoaded = !rhpSuccess;
    if (rhpSuccess && TryShadow(id, rhpPath, out var rhpShadow) &&
        _proxyPlugin.TryBind(rhpShadow))
    {
      rhpLoaded = true;
      if (TryGetRUI(rhpPath, out var ruiPath))
      {
        // The .rui is tracked for later unloading only if it loaded; a .rui that fails turns the
        // .rhp result false even though the binding succeeded.
        rhpLoaded &= TryPreviewRUI(ruiPath);
        if (rhpLoaded)
        {
          _proxyRUIs.Add(ruiPath);
        }
      }

      // After a new .rhp is bound, every cached Code is expired and dropped, so the next TryRun
      // builds it again.
      ExpireCachedCodes();
    }
    var ghaSuccess = File.Exists(ghaPath);
    bool ghaLoaded = !ghaSuccess;
    Assembly assembly = null;
    if (ghaSuccess && TryShadow(id, ghaPath, out var ghaShadow) &&
        _proxyPlugin.TryLoad(ghaShadow, out assembly))
    {
      // Grasshopper components whose Guid already exists are replaced by the ones from the new
      // assembly.
      Grasshopper1.TryLoadGHA(assembly, GH_GuidConflictSolution.ReplaceOld);
      ghaLoaded = true;
    }
    return rhpLoaded & ghaLoaded;
  }

  /// <summary>
  /// Copies the assembly, plus its .pdb when one sits beside it, into the temp folder under
  /// RhinoCodeProxy and the id as 32 hex digits without dashes, overwriting earlier copies.
  /// </summary>
  private static bool TryShadow(Guid id, string assemblyPath, out string assemblyShadow)
  {
    assemblyShadow = null;
    try
    {
      var shadowDir = Path.Combine(Path.GetTempPath(), "RhinoCodeProxy", id.ToString("N"));
      Directory.CreateDirectory(shadowDir);

      assemblyShadow = Path.Combine(shadowDir, Path.GetFileName(assemblyPath));
      File.Copy(assemblyPath, assemblyShadow, true);
      var assemblyPdbUser = Path.ChangeExtension(assemblyPath, ".pdb");
      if (File.Exists(assemblyPdbUser))
      {
        var assemblyPdbProxy = Path.ChangeExtension(assemblyShadow, ".pdb");
        File.Copy(assemblyPdbUser, assemblyPdbProxy, true);
      }
      return true;
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Failed to shadow-copy from {assemblyPath}: {e}");
    }
    return false;
  }

  /// <summary>
  /// The toolbar file must sit beside the .rhp with the same base name; for example, out/MyPlug.rhp
  /// maps to out/MyPlug.rui.
  /// </summary>
  private static bool TryGetRUI(string rhpPath, out string ruiPath)
  {
    ruiPath = null;
    var dir = Path.GetDirectoryName(rhpPath);
    var rhp = Path.GetFileNameWithoutExtension(rhpPath);
    var ruiFile = Path.Combine(dir, $"{rhp}.rui");
    if (File.Exists(ruiFile))
    {
      ruiPath = ruiFile;
      return true;
    }
    return false;
  }

  /// <summary>
  /// A path already in the global RUI cache is reloaded; any other path is loaded fresh.
  /// </summary>
  private static bool TryPreviewRUI(string ruiPath)
  {
    return RuiCache.GlobalInstance.TryGetRuiFile(ruiPath, out _)
      ? TryReloadRUI(ruiPath)
      : TryLoadRUI(ruiPath);
  }

  private static bool TryLoadRUI(string ruiPath)
  {
    if (!AssembledSerialization.TryDeserialize(ruiPath, out var rui).IsSuccess)
      return false;
    if (!RuiCache.GlobalInstance.TryAddRuiFile(rui))
      return false;
    // If Rhino refuses the file, the cache entry just added is removed again, so the cache holds
    // no file that Rhino lacks.
    if (!rui.AddRuiFile())
    {
      RuiCache.GlobalInstance.TryRemoveRuiFile(rui, true);
      return false;
    }
    rui.RestoreContainersFromRui();
    return true;
  }

  /// <summary>
  /// The cached copy is removed before the file is read again, so a failed read leaves the path out
  /// of the cache.
  /// </summary>
  private static bool TryReloadRUI(string ruiPath)
  {
    if (!RuiCache.GlobalInstance.TryGetRuiFile(ruiPath, out var other))
      return false;
    if (!RuiCache.GlobalInstance.TryRemoveRuiFile(other, true))
      return false;
    if (!AssembledSerialization.TryDeserialize(ruiPath, out var rui).IsSuccess)
      return false;
    if (!RuiCache.GlobalInstance.TryAddRuiFile(rui))
      return false;
    rui.SyncRuiFile();
    rui.ForceShowAll();
    return true;
  }

  /// <summary>
  /// Saves a snapshot for the given document serial, then removes the file from the cache and
  /// passes the path to OldCodeExtensions.DeleteRuiFile; the snapshot is taken even if the removal
  /// then fails.
  /// </summary>
  private static bool TryUnloadRUI(string ruiPath, uint docSerialNumber)
  {
    if (!RuiCache.GlobalInstance.TryGetRuiFile(ruiPath, out var other))
      return false;
    other.SaveSnapshot(docSerialNumber);
    if (!RuiCache.GlobalInstance.TryRemoveRuiFile(other, true))
      return false;
    OldCodeExtensions.DeleteRuiFile(ruiPath);
    return true;
  }

  /// <summary>
  /// Loads the assembly holding ProxyPlugin as a Rhino plug-in, and an already loaded plug-in
  /// counts as success. Other load results are logged and return false, while an exception is
  /// logged and rethrown to the caller of TryPreview.
  /// </summary>
  private static bool TryRegisterProxy(out ProxyPlugin proxy)
  {
    proxy = null;
    try
    {
      var proxyAssembly = typeof(ProxyPlugin).Assembly;
      var loadResult = PlugIn.LoadPlugIn(proxyAssembly.Location, out _);
      switch (loadResult)
      {
        case LoadPlugInResult.SuccessAlreadyLoaded:
        case LoadPlugInResult.Success:
          proxy = PlugIn.Find(proxyAssembly) as ProxyPlugin;
          break;
        default:
          RhinoCode.Logger.Error("Failed loading proxy plugin.");
          break;
      }
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Failed registering proxy plugin | {e}");
      throw;
    }
    return proxy != null;
  }

  /// <summary>
  /// The order is fixed: command, document, run mode, interactive flag, AI token when registered,
  /// then command result.
  /// </summary>
  private static IEnumerable<Param> GetArguments()
  {
    yield return s_rhinoCommandParam;
    yield return s_rhinoDocParam;
    yield return s_rhinoRunModeParam;
    yield return s_rhinoRunModeZeroCommand;
    if (s_aiTokenParam != null) yield return s_aiTokenParam;
    yield return s_rhinoCommandResultParam;
  }

  private static bool TryPrepareContext(RunContext context)
  {
    PrepareContextParams(context, MockCommand, RhinoDoc.ActiveDoc, RunMode.Interactive);
    context.Options["grasshopper.runner.asCommand"] = true;
    return true;
  }

  /// <summary>
  /// The command result output starts as Success, so a script that never sets it reports success.
  /// </summary>
  private static void PrepareContextParams(RunContext context, Command command, RhinoDoc doc, RunMode mode)
  {
    context.Inputs.Set(RHINO_COMMAND_ARGNAME, command);
    context.Inputs.Set(RHINO_DOCUMENT_ARGNAME, doc);
    context.Inputs.Set(RHINO_RUNMODE_ARGNAME, mode);
    context.Inputs.Set(RHINO_ISINTERACTIVE_ARGNAME, mode == RunMode.Interactive);
    if (s_aiToken != null) context.Inputs.Set(RHINO_AI_TOKEN_ARGNAME, s_aiToken);
    context.Outputs.Set(RHINO_COMMAND_RESULT_ARGNAME, Result.Success, true, true);
  }

  /// <summary>
  /// All five inputs must be present with the expected types, or the endpoint returns false.
  /// </summary>
  private bool TryRun(InvokeContext invokeCtx)
  {
    if (!invokeCtx.Inputs.TryGet("command", out Command command) ||
        !invokeCtx.Inputs.TryGet("project", out PriviZaProject project) ||
        !invokeCtx.Inputs.TryGet("projectId", out Guid projectId) ||
        !invokeCtx.Inputs.TryGet("doc", out RhinoDoc doc) ||
        !invokeCtx.Inputs.TryGet("runMode", out RunMode runMode))
    {
      return false;
    }

    try
    {
      // On a cache miss, code is built once for the item: staging and storing are switched off,
      // the command's assembly and every project reference that loads are added, and the library
      // build path and language libraries are set before the code is cached under projectId.
      if (!_cachedCodes.TryGetValue(projectId, out Code code))
      {
        if (project.Find(projectId) is PriviZaProjectCode fetched)
        {
          code = fetched.CreateCode();
          code.Permissions.AllowStage = false;
          code.Permissions.AllowStore = false;
          var command_type = command.GetType();
          code.References.Add(CompileReference.FromAssembly(command_type));
          foreach (var reference in project.GetAssemblyReferences(command_type))
          {
            if (!reference.TryLoad()) continue;
            code.References.Add(reference);
          }
          code.Libraries.BuildPath = project.GetLibraryBuildPath(command_type);
          foreach (var library in project.Libraries.GetLanguageLibraries()) 
            code.Libraries.Add(library);
          _cachedCodes[projectId] = code;
        }
        else
        {
          RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString(
            "Can not find command \"{0}\"", 70), projectId));
          return false;
        }
      }

      var runCtx = CreateContext(command, doc, runMode);

      // Code whose exec specs ask for async is started without being awaited, so this returns true
      // before that code finishes and its result reaches invokeCtx later.
      if (code.Text.GetExecSpecs().GetAsyncOrDefault(false))
        RunAsyncAndReport(command, project, code, runCtx, invokeCtx);
      else
        RunAndReport(command, project, code, runCtx, invokeCtx);
      return true;
    }
    catch (Exception e)
    {
      // Only failures while building the code or starting the run land here; failures inside the
      // run are handled by RunAndReport or RunAsyncAndReport.
      RhinoCode.Logger.Error($"Error executing command \"{command.EnglishName}\" of project \"{project.Identity}\" | {e}");
      RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString(
        "Error occurred running command \"{0}\" | {1}", 71), projectId, e));
    }
    return false;
  }

  /// <summary>
  /// Each Code gets ExpireCache before the dictionary is emptied.
  /// </summary>
  private void ExpireCachedCodes()
  {
    foreach (var cachedCode in _cachedCodes.Values)
    {
      cachedCode.ExpireCache();
    }
    _cachedCodes.Clear();
  }

  /// <summary>
  /// Every scripting language is started first. The project data is then turned into an editable
  /// project with library events off and returned as the project output; projectAssembly and
  /// projectId only feed the error messages.
  /// </summary>
  private static bool TryDeserializeProject(InvokeContext context)
  {
    Registrar.StartScriptingLanguages(LanguageSpec.Any, true);

    if (!context.Inputs.TryGet("projectAssembly", out Assembly projectAssembly) ||
        !context.Inputs.TryGet("projectId", out Guid projectId) ||
        !context.Inputs.TryGet("projectData", out string projectData))
    {
      return false;
    }

    try
    {
      PriviZaProjectEditable project = PriviZaProject.DecryptProject<PriviZaProjectEditable>(projectData);
      project.Libraries.Events = false;
      context.Outputs["project"] = project;
      return true;
    }
    catch (LoadLibraryException ex)
    {
      RhinoCode.Logger.Error($"Error loading priviza plugin resource | {ex}");
      RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString("Error loading plugin {0} ({1}) | {2}", 33), projectAssembly.GetName().Name, projectId, ex));
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error loading priviza plugin | {ex}");
      RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString("Error loading plugin {0} ({1}) | {2}", 34), projectAssembly.GetName().Name, projectId, ex));
    }
    return false;
  }

  /// <summary>
  /// An ExitException's exit code is cast directly to Result and set as commandResult; any other
  /// error is logged and printed and leaves commandResult unset.
  /// </summary>
  private static async Task RunAsyncAndReport(Command command, IProject project, Code code, RunContext runCtx, InvokeContext invokeCtx)
  {
    try
    {
      await code.RunAsync(runCtx);
      CaptureAndReport(command, project, runCtx, invokeCtx, true);
    }
    catch (ExitException ex)
    {
      invokeCtx.Outputs.Set("commandResult", (Result)ex.ExitCode, true, true);
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error executing command \"{command.EnglishName}\" of project \"{project.Identity}\" | {e}");
      RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString(
        "Error occurred running command \"{0}\" | {1}", 71), code.Id, e));
    }
  }

  /// <summary>
  /// Synchronous twin of RunAsyncAndReport, with the same handling of exit codes and errors.
  /// </summary>
  private static void RunAndReport(Command command, IProject project, Code code, RunContext runCtx, InvokeContext invokeCtx)
  {
    try
    {
      code.Run(runCtx);
      CaptureAndReport(command, project, runCtx, invokeCtx, false);
    }
    catch (ExitException ex)
    {
      invokeCtx.Outputs.Set("commandResult", (Result)ex.ExitCode, true, true);
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error executing command \"{command.EnglishName}\" of project \"{project.Identity}\" | {e}");
      RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString(
        "Error occurred running command \"{0}\" | {1}", 71), code.Id, e));
    }
  }

  /// <summary>
  /// The script's command result output is copied to the invoke outputs when present; when it is
  /// absent, the log line shows default(Result).
  /// </summary>
  private static void CaptureAndReport(Command command, IProject project, RunContext runCtx, InvokeContext invokeCtx, bool isAsync)
  {
    if (runCtx.Outputs.TryGet(RHINO_COMMAND_RESULT_ARGNAME, out Result result))
    {
      invokeCtx.Outputs.Set("commandResult", result, true, true);
    }
      
    string asyncLabel = isAsync ? "async " : string.Empty;
    RhinoCode.Logger.Info($"Executed {asyncLabel}command \"{command.EnglishName}\" of project \"{project.Identity}\" ({result})");
  }

  /// <summary>
  /// The decoded script is prepared against the component's type before being returned as the
  /// script output.
  /// </summary>
  private static bool TryDeserializeGHScript(InvokeContext context)
  {
    if (!context.Inputs.TryGet("component", out GH_Component component) ||
        !context.Inputs.TryGet("project", out PriviZaProject project) ||
        !context.Inputs.TryGet("scriptData", out string scriptData))
    {
      return false;
    }

    try
    {
      var script = PriviZaProject.DecryptProject<IGrasshopper1Script>(scriptData);
      PrepareScript(project, script, component);
      context.Outputs["script"] = script;
      return true;
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error loading grasshopper3d plugin component | {ex}");
      RhinoApp.WriteLine(string.Format(
        Rhino.UI.Localization.LocalizeString("Error loading Grasshopper component | {0}", 72), ex));
    }
    return false;
  }

  private static bool TryDisposeGHScript(InvokeContext context)
  {
    if (!context.Inputs.TryGet("component", out GH_Component component) ||
        !context.Inputs.TryGet("project", out PriviZaProject project) ||
        !context.Inputs.TryGet("script", out IGrasshopper1Script script))
    {
      return false;
    }

    try
    {
      script.Dispose();
      return true;
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error disposing grasshopper3d plugin component | {ex}");
      RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString("Error unloading Grasshopper component | {0}", 4), ex));
    }
    return false;
  }

  /// <summary>
  /// References that load and the language libraries are attached before Prepare runs; inputs,
  /// outputs and attributes are registered on the component after it.
  /// </summary>
  private static void PrepareScript(PriviZaProject project, IGrasshopper1Script script, GH_Component component)
  {
    var t = component.GetType();
    foreach (var reference in project.GetAssemblyReferences(t))
    {
      if (!reference.TryLoad()) continue;
      script.References.Add(reference);
    }
    script.LibraryBuildPath = project.GetLibraryBuildPath(t);
    foreach (var language in project.Libraries.GetLanguageLibraries())
      script.Libraries.Add(language);
    script.Prepare();
    script.RegisterInputs(component);
    script.RegisterOutputs(component);
    script.CreateAttributes(component);
  }

  /// <summary>
  /// Returns null for a null svg; otherwise it renders the light appearance into a square of the
  /// given size and converts the Eto bitmap to System.Drawing.
  /// </summary>
  private static System.Drawing.Bitmap GetIcon(Svg svg, int size)
  {
    if (svg is null)
      return null;
    return svg.ToEtoBitmap(new Size(size, size), Appearance.Light).ToSD();
  }

  /// <summary>
  /// Succeeds only when the decoded ImageSet has an Svg as its Light image; a missing iconData
  /// input or any other image returns false.
  /// </summary>
  private static bool TryGetGH1Icon(InvokeContext context, int size)
  {
    if (context.Inputs.TryGet("iconData", out string data))
    {
      try
      {
        if (PriviZaProject.DecryptProject<ImageSet>(data) is { Light: Svg svg })
        {
          context.Outputs["icon"] = GetIcon(svg, size);
          return true;
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error deserializing bitmap | {e}");
        RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString(
          "Error loading Grasshopper icon | {0}", 73), e));
      }
    }
    return false;
  }

  /// <summary>
  /// A script input takes precedence over iconData; when a script is given but its light image is
  /// not an Svg, iconData is not tried.
  /// </summary>
  private static bool TryGetGH1ScriptIcon(InvokeContext context)
  {
    if (context.Inputs.TryGet("script", out IGrasshopper1Script script))
    {
      try
      {
        if (script.Image.Light is Svg svg)
        {
          context.Outputs["icon"] = GetIcon(svg, PriviZaProject.RhinoCommandIconSize);
          return true;
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error converting svg to bitmap | {e}");
        RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString(
          "Error loading Grasshopper component icon | {0}", 75), e));
      }
    }
    else if (context.Inputs.TryGet("iconData", out string data))
    {
      try
      {
        if (PriviZaProject.DecryptProject<ImageSet>(data).Light is Svg svg)
        {
          context.Outputs["icon"] = GetIcon(svg, PriviZaProject.RhinoCommandIconSize);
          return true;
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error converting svg to bitmap | {e}");
        RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString(
          "Error loading Grasshopper component icon | {0}", 75), e));
      }
    }
    return false;
  }

  /// <summary>
  /// Only Grasshopper1Code entries are expired, and all entries stay in the cache.
  /// </summary>
  private void OnRhinoActiveDocChanged(object sender, DocumentEventArgs e)
  {
    foreach (var code in _cachedCodes.Values.OfType<Grasshopper1Code>())
    {
      code.ExpireCache();
    }
  }

  /// <summary>
  /// Takes the sender's serial when it is a RhinoDoc, otherwise the active document's, otherwise 0.
  /// It then unloads every previewed .rui and forgets all of them, whether or not each unload
  /// succeeded.
  /// </summary>
  private void RemoveLoadedRuis(object sender, EventArgs e)
  {
    var serial = (sender as RhinoDoc)?.RuntimeSerialNumber ?? RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0;
    foreach (var ruiPath in _proxyRUIs) TryUnloadRUI(ruiPath, serial);
    _proxyRUIs.Clear();
  }
}
