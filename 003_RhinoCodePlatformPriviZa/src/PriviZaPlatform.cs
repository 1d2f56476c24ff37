using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodePlatform.PriviZa.Languages;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Models;
using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePlatform.PriviZa
{
  public partial class PriviZaPlatform : Platform
  {
    protected const int WRITE_BUFFER_SIZE = 1024;
    protected const string LIBRARY_SEARCH_FILTER = "*.*";
    protected const string RHINO_PLUGIN_EXT = "rhp";
    protected const string RHINO_PLUGIN_DESC = "Rhino Plugin";
    protected const string GH1_PLUGIN_EXT = "gha";
    protected const string GH1_PLUGIN_DESC = "Grasshopper v1 Plugin";
    protected const string GH2_NAME = "Grasshopper2";
    protected const string GH2_PLUGIN_EXT = "rhp";
    protected const string GH2_PLUGIN_DESC = "Mixed Grasshopper v2 & Rhino Plugin";
    /// <summary>
    /// Determines whether .NET Framework references should be used.
    /// </summary>
    public static bool UseNETFrameworkReferences()
    {
      return RhinoCode.TargetOS == TargetOS.Windows && RhinoCode.TargetRuntime == TargetRuntime.FullFramework;
    }

    public static bool UseNETFrameworkReferences(TargetFramework framework)
    {
      // Framework references are used only on Windows .NET Framework, and only when the target
      // framework is not a modern .NET one.
      return UseNETFrameworkReferences() && framework.Kind is not TargetFrameworkKind.NETCore;
    }

    public static CultureInfo GetDefaultCulture()
    {
      return CultureInfo.InvariantCulture;
    }

    public static CultureInfo GetCurrentCulture()
    {
      // An identifier that is not a valid LCID falls back to the invariant culture and is logged
      // rather than thrown.
      int langIdentifier = Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier;
      try
      {
        return CultureInfo.GetCultureInfo(langIdentifier);
      }
      catch (Exception error) // Invalid LCID
      {
        RhinoCode.Logger.Error($"Error getting culture info for \"{langIdentifier}\" | {error}");
        return PriviZaPlatform.GetDefaultCulture();
      }
    }

    protected static readonly IStorageExtensionFilter[] s_filters
      = [new StorageExtensionFilter("Rhino Plugin (*.rhp)", RHINO_PLUGIN_EXT),
         new StorageExtensionFilter("Grasshopper v1 Plugin (*.gha)", GH1_PLUGIN_EXT)];

    static readonly Dictionary<string, string> s_extensions = new()
    {
      { ".dll", ".NET Dynamic Library" },
      { $".{RHINO_PLUGIN_EXT}", RHINO_PLUGIN_DESC },
      { $".{GH1_PLUGIN_EXT}", GH1_PLUGIN_DESC },
    };

    /// <summary>
    /// A list of regular expressions to match against the URI of a code reference.
    /// </summary>
    static readonly List<Regex> s_catchScriptErrorFilters = new()
    {
      new(@"^" + Regex.Escape(new Uri(RhinoCode.Base, "grasshopper/").ToString()))
    };

    /// <summary>
    /// Add a custom filter for script error code references. This is used to ignore errors in the code editor.
    /// </summary>
    /// <exception cref="ArgumentNullException">The filter is null.</exception>
    public static void AddCatchScriptErrorFilter(Regex filter)
    {
      if (filter is null) throw new ArgumentNullException("filter");
      lock (s_catchScriptErrorFilters) s_catchScriptErrorFilters.Add(filter);
    }


    public static Host InstanceHost { get; } = new Host("PriviZa", RhinoApp.Version);

    /// <summary>
    /// Gets the global <see cref="PriviZaPlatform"/> instance.
    /// </summary>
    public static PriviZaPlatform Instance { get; private set; }

    /// <summary>
    /// Create a new <see cref="PriviZaPlatform"/> instance. It will be assigned to <see cref="Instance"/>
    /// and handling of user interface and code services will be initialized.
    /// </summary>
    /// <returns>A value indicating success or failure.</returns>
    public static bool Create()
    {
      // Calling Create a second time is a no-op that reports success and does not attach the event
      // handlers again.
      if (Instance is not null)
        return true; // Already created

      // Create the platform instance
      try
      {
        Instance = new PriviZaPlatform();
      }
      catch (Exception eInstance)
      {
        RhinoApp.WriteLine($"Error creating PriviZa platform | {eInstance}");
        return false;
      }

      // Initialize the platform instance
      try
      {
        // OnLoaded runs here and again from the Initialized event, so the base platform must
        // tolerate being loaded twice.
        Instance.OnLoaded();

        RhinoApp.Initialized += OnRhinoAppInitialized;
        RhinoApp.Idle += OnRhinoAppIdle;
        RhinoApp.Closing += OnRhinoAppClosing;
        HostUtils.OnExceptionReport += OnRhinoErrorOccured;
      }
      catch (Exception eInit)
      {
        RhinoApp.WriteLine($"Error initializing PriviZa platform | {eInit}");
        // Status.BeginInit is called in the constructor, so a failed initialization must end it
        // with an error diagnostic to leave the status consistent.
        Instance.Status.EndInit("Error initializing PriviZa platform",
          new Diagnostic("R3D001", DiagnosticSeverity.Error, eInit.Message));
        return false;
      }

      RhinoCode.Logger.Info($"PriviZa Initialized on {RhinoCode.TargetOS} - {RhinoCode.TargetRuntime}");
      return true;
    }

    public PriviZaProjectServer ProjectServer => PriviZaProjectServer.Instance;

    /// <summary>
    /// Gets or sets a value indicating whether this platform should catch script errors.
    /// </summary>
    public bool CatchScriptErrors { get; set; } = true;

    /// <inheritdoc/>
    public override PlatformIdentity Id { get; } = new("Rhinoceros 3D", "PriviZa", Localization.LocalizeString("Rhinoceros 3D platform", 20), "priviza", "teltera.priviza.rhino", RhinoApp.Version);

    private PriviZaPlatform()
    {
      Status.BeginInit();
    }

    /// <inheritdoc/>
    public override PlatformOptions Options
    {
      get
      {
        return new()
        {
          CanAccessInternet = RhinoApp.IsInternetAccessAllowed
        };
      }
    }

    /// <inheritdoc/>
    public override void Write(string text)
    {
      RhinoApp.Write(text);
    }

    /// <inheritdoc/>
    public override void WriteError(string text)
    {
      RhinoApp.Write(text);
    }

    /// <inheritdoc/>
    public override bool InspectError(CodeReference reference, Exception exception)
    {
      if (!this.CatchScriptErrors)
        return false;

      // If the reference is a Grasshopper-based script, do not open in editor!
      string uri = reference.Uri.ToString();
      // The filter list is locked with the same object that AddCatchScriptErrorFilter locks, so
      // filters may be added from any thread while errors are being inspected.
      lock (PriviZaPlatform.s_catchScriptErrorFilters)
      {
        foreach (Regex filter in PriviZaPlatform.s_catchScriptErrorFilters)
        {
          if (filter.IsMatch(uri))
            return false;
        }
      }
      // The editor is opened asynchronously on the UI thread, so true is returned before any
      // editor is shown. True only means the error was taken over, not that it was displayed.
      Eto.Forms.Application.Instance?.AsyncInvoke(async () =>
      {
        if (!reference.Uri.IsFile)
          return; // Ignore non-file URIs

#if OTHER_VERSION // project providers (ProjectServer.GetProjectProvider) are of another version and exist nowhere in the repository
        // Check if the file belongs to a project first
        var provider = ProjectServer.GetProjectProvider(reference.Uri);
        if (provider is not null)
        {
          // A project provider that handles the error stops the fallback to the plain code editor.
          if (await provider.ShowError(reference, exception))
            return;
        }
#endif

        if (exception is ExecuteException executeException)
          await TryShowErrorInEditor(reference, executeException);
      });

      return true;
    }

    bool _pausing;

    /// <inheritdoc/>
    public override void Pause(PauseContext context)
    {
      _pausing = true;

      // The prompt loop runs on the UI thread and exits either when Proceed is chosen or when
      // _pausing is cleared. Pause itself returns at once.
      Eto.Forms.Application.Instance.AsyncInvoke(() =>
      {
        using GetOption go = new();
        go.EnableTransparentCommands(false);
        go.SetCommandPrompt(context.Message);
        int idxProceed = go.AddOption("Proceed", "P", true);
        // go.Get blocks, so clearing _pausing alone does not end the loop. Resume also sends a
        // Proceed command so that Get returns and the loop can check the flag again.
        while (_pausing)
        {
          switch (go.Get())
          {
            case GetResult.Option when go.Option().Index == idxProceed:
              return;
          }
        }
      });
    }

    /// <inheritdoc/>
    public override void Resume()
    {
      // Proceed is only sent while a command is running, which assumes that command is the pause
      // prompt.
      if (_pausing && RhinoApp.InCommand() > 0)
        RhinoApp.RunScript("Proceed", echo: false);

      _pausing = false;
    }

    /// <inheritdoc/>
    public override IPlatformDocument? ActiveDocument
    {
      get
      {
        if (RhinoDoc.ActiveDoc is null)
          return null;

        return new PriviZaDocument(RhinoDoc.ActiveDoc);
      }
    }

    /// <inheritdoc/>
    public override IDebugControls CreateDebugControls()
    {
      return new PriviZaDebugControls();
    }

    /// <inheritdoc/>
    public override bool TryGetPackage(PackageSpec pkgSpec, [NotNullWhen(true)] out PlatformPackage package)
    {
      package = null;

      // Cache the candidate names for the requested package
      string[] names = PriviZaPlatform.GetCandidateNames(pkgSpec.Id, s_filters).ToArray();

      // First pass: fast lookup in platform paths
      foreach (string platformPath in PriviZaPlatform.GetCandidatePlatformPaths())
      {
        // Platform paths are searched only at their top level, while plugin paths below are
        // searched through all subdirectories, so the slower search runs only when the fast one
        // finds nothing.
        if (PriviZaPlatform.TryGetPackage(platformPath, names, out var foundPackage))
        {
          package = foundPackage;
          return true;
        }
      }

      // Second pass: recursive lookup in plugin paths
      foreach (string pluginPath in PriviZaPlatform.GetCandidatePluginPaths())
      {
        if (PriviZaPlatform.TryGetPackageRecursive(pluginPath, names, out var foundPackage))
        {
          package = foundPackage;
          return true;
        }
      }

      return false;
    }

    /// <inheritdoc/>
    public override IEnumerable<PlatformPackage> GetPackages()
    {
      // Keep track of found packages for duplicate avoidance
      var skips = new HashSet<string>();

      // First pass: non recursive scan in platform paths
      string[] roots = [.. PriviZaPlatform.GetCandidatePlatformPaths()];
      foreach (var package in PriviZaPlatform.GetPackages(roots, skips, recursive: false))
        yield return package;

      // Second pass: recursive scan in plugin paths (except roots!)
      string[] paths = [.. PriviZaPlatform.GetCandidatePluginPaths().Except(roots)];
      foreach (var package in PriviZaPlatform.GetPackages(paths, skips, recursive: true))
        yield return package;
    }

    private static CompileGuard[] s_compileguards;

    /// <inheritdoc/>
    public override IEnumerable<CompileGuard> GetCompileGuards(TargetFramework a, BuildKind buildKind)
    {
      // The symbols are built once and cached for the process, so the framework and build kind
      // arguments never change the result.
      if (s_compileguards is null)
      {
        var cntrl = new List<CompileGuard>();
        int system = RhinoApp.Version.Major;
        // Defines one RHINO_{n}_OR_GREATER symbol for each major version from 8 up to the running
        // one, so with Rhino 9 it defines RHINO_8_OR_GREATER and RHINO_9_OR_GREATER. If the
        // running major version were below 8 the count would be negative and Enumerable.Range
        // would throw.
        foreach (int major in Enumerable.Range(8, system + 1 - 8))
          cntrl.Add(new CompileGuard($"RHINO_{major}_OR_GREATER", true));
        cntrl.Add(new CompileGuard($"RHINO_{system}_{RhinoApp.Version.Minor}", true));
        cntrl.Add(new CompileGuard($"RHINO_{system}", true));
        s_compileguards = [.. cntrl];
      }
      return s_compileguards;
    }

    /// <inheritdoc/>
    public override IEnumerable<CompileReference> GetReferences(TargetFramework framework)
    {
      bool netfxRefs = UseNETFrameworkReferences(framework);

      // Providing a base set of references suitable for content building, compiling and interpreting
      foreach (var reference in RuntimeSupport.GetCompileReferences(netfxRefs))
        yield return reference;

      // Adding Grasshopper & Mixed plugin references, if available
      foreach (var reference in Grasshopper1.GetGrasshopperReferences(framework))
        yield return reference;

      // Adding PriviZa internal references, as needed.
      foreach (var reference in PriviZaProjectServer.GetCompileReferences(netfxRefs))
        yield return reference;
    }

    /// <inheritdoc/>
    public override IEnumerable<IStorageExtensionFilter> GetReferenceFilters()
    {
      yield return new StorageExtensionFilter("Rhino Plugin (*.rhp)", "rhp");
      yield return new StorageExtensionFilter("Grasshopper Plugin (*.gha)", GH1_PLUGIN_EXT);
    }

    private static EditorLibrary[] s_libraries = null;

    /// <inheritdoc/>
    public override IEnumerable<EditorLibrary> GetEditorLibraries()
    {
      if (s_libraries is null)
        s_libraries = [.. EditorLibraryLoader.GetEditorLibraries()];

      return s_libraries;
    }

    /// <inheritdoc/>
    public override IEnumerable<IParamValueConverter> GetConverters() => Enumerable.Empty<IParamValueConverter>();

    /// <summary>
    /// Get the platform path for the current platform.
    /// </summary>
    static string GetPlatformPath()
    {
      return Path.GetDirectoryName(typeof(PriviZaPlatform).Assembly.Location);
    }

    /// <summary>
    /// Get a list of candidate paths to look for packages.
    /// </summary>
    static IEnumerable<string> GetCandidatePlatformPaths()
    {
      var paths = new HashSet<string>();
      string platform = GetPlatformPath();
      paths.Add(platform);
      if (UseNETFrameworkReferences())
      {
        // On Windows .NET Framework, the folder one level above the platform assembly is also
        // searched.
        string parent = Path.GetDirectoryName(platform);
        paths.Add(parent);
      }
      return paths.AsEnumerable();
    }

    /// <summary>
    /// Get a list of candidate paths to look for plugins.
    /// </summary>
    static IEnumerable<string> GetCandidatePluginPaths()
    {
      var candidates = new HashSet<string>();
      bool onMac = TargetOS.Mac == RhinoCode.TargetOS;
      foreach (string name in PlugIn.GetInstalledPlugInNames())
      {
        string path = Path.GetDirectoryName(PlugIn.PathFromName(name));
        if (onMac)
        {
          // On macOS only plugin folders ending in PlugIns are kept as search roots. Other install
          // locations are left out.
          if (path.EndsWith("PlugIns"))
            candidates.Add(path);
        }
        else
          candidates.Add(path);
      }
      return candidates.AsEnumerable();
    }

    static IEnumerable<string> GetCandidateNames(string name, IEnumerable<IStorageExtensionFilter> filters)
    {
      // A name that already has an extension is used exactly as given. Without one, .dll is tried
      // first and then each filter extension in order, so a .dll shadows a .rhp or .gha that has
      // the same base name.
      if (Path.HasExtension(name))
      {
        yield return name;
      }
      else
      {
        yield return string.Concat(name, ".dll");

        // Add the package name with all available extensions, for Grasshopper or other platform package types
        foreach (var filter in filters)
        {
          foreach (var ext in filter.Extensions)
          {
            yield return string.Concat(name, ".", ext);
          }
        }
      }
    }

    static IEnumerable<PlatformPackage> GetPackages(IEnumerable<string> paths, HashSet<string> collected, bool recursive)
    {
      // Reparse points are skipped so that a recursive scan does not follow links into cycles or
      // into folders outside the root.
      var options = new EnumerationOptions()
      {
        RecurseSubdirectories = recursive,
        AttributesToSkip = FileAttributes.ReparsePoint
      };

      // Framework-specific subfolders for the other runtime are skipped. On .NET Framework,
      // folders named net48 or netfx are matched, and otherwise net8.0 style or netcore folders
      // are matched.
      string fWork = RhinoCode.TargetRuntime == TargetRuntime.FullFramework ? @"(net48|netfx)" : @"(net\d\.0|netcore)";
      // The separator is part of the pattern, so only a path segment that starts with the
      // framework name matches, not a file name that merely contains it.
      var fwSkipper = new Regex(string.Concat(@"\", Path.DirectorySeparatorChar, fWork));

      // Duplicate roots are collapsed and missing directories are dropped before enumeration,
      // because Directory.GetFiles throws on a path that does not exist.
      foreach (string path in paths.ToHashSet().Where(d => Directory.Exists(d)))
      {
        foreach (string filepath in Directory.GetFiles(path, LIBRARY_SEARCH_FILTER, options))
        {
          if (fwSkipper.IsMatch(filepath))
            continue;
          var filename = Path.GetFileName(filepath);
          // The first file found under a given file name wins, and later files with the same name
          // in other folders are ignored. That is why platform paths are scanned before plugin
          // paths.
          if (!collected.Contains(filename) && TryGetFileInfo(filepath, out var version, out var description, out bool netcore))
          {
            // The name is only recorded after the file proves to be a managed library, so an
            // unmanaged file with the same name does not block a later managed one.
            collected.Add(filename);
            yield return new PriviZaLibrary(filename, version, filepath, description, netcore);
          }
        }
      }
#if OTHER_VERSION // another version, and nothing calls it
    }

    static async Task<bool> TryShowErrorInEditor(CodeReference reference, Exception exception)
    {
      // Try to focus an editor for this problem
      string path = reference.Uri.LocalPath;
      var documentsServer = DocumentsServer.Instance;

      // The loop reopens the document and the error each time the user picks Retry, and it ends
      // only on Cancel or when something other than the code editor takes the document.
      while (true)
      {
        var editorId = await documentsServer.ShowAsync(new DocumentInfo(path));
        if ("code-editor" != editorId)
          return false;

        editorId = await documentsServer.ShowAsync(reference, exception);
        if ("code-editor" != editorId)
          return false;

        var dialog = new TaskDialog()
        {
          Title = "Error",
          Text = $"Error while running {reference.Language.Name}:\n\n{exception.Message}",
          MainIcon = TaskDialogIcon.Error,
          Buttons = { new TaskDialogButton("Retry", true) },
          ShowCancel = true,
          AllowCancel = true,
          DefaultButton = 0,
        };

        var result = dialog.Show();
        if (TaskDialogResult.Cancel == result)
          break;
      }

      return true;
#endif
    }

    /// <summary>
    /// Looks for a package in the given path and, failing that, in all of its subdirectories.
    /// </summary>
    static bool TryGetPackageRecursive(string path, string[] names, out PlatformPackage package)
    {
      if (TryGetPackage(path, names, out package))
        return true;

      if (Directory.Exists(path))
      {
        foreach (string directory in Directory.GetDirectories(path, LIBRARY_SEARCH_FILTER, SearchOption.AllDirectories))
        {
          if (TryGetPackage(directory, names, out package))
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Looks for a package with one of the given file names directly in the given path.
    /// </summary>
    static bool TryGetPackage(string path, string[] names, out PlatformPackage package)
    {
      package = null;

      foreach (string name in names)
      {
        string filepath = Path.Combine(path, name);
        if (File.Exists(filepath) && TryGetFileInfo(filepath, out var version, out var description, out bool netcore))
        {
          package = new PriviZaLibrary(name, version, filepath, description, netcore);
          return true;
        }
      }

      return false;
    }

    #region PriviZaLibrary

    /// <summary>
    /// Gets the .NET runtime version and description for a managed library assembly (.dll/.rhp/.gha).
    /// </summary>
    /// <param name="filepath">The complete filepath to the library.</param>
    /// <param name="version">The output version of the assembly.</param>
    /// <param name="description">The output description of the assembly.</param>
    static bool TryGetFileInfo(string filepath, out Version version, out string description, out bool netcore)
    {
      version = default;
      description = default;
      netcore = default;

      // Make sure this is a managed assembly!
      if (!s_extensions.TryGetValue(Path.GetExtension(filepath), out var extdesc)
        || !filepath.IsManagedAssembly(out var module))
      {
        return false;
      }

      version = module.Assembly.Name.Version;
      description = string.Empty;

      // Check attribute: .NET AssemblyDescriptionAttribute
      var attribute = module.Assembly.CustomAttributes.FirstOrDefault(a
        => a.AttributeType.FullName == typeof(AssemblyDescriptionAttribute).FullName);
      description = attribute?.ConstructorArguments[0].Value as string ?? description;

      // Check attribute: PriviZa PlugInDescriptionAttribute
      attribute = module.Assembly.CustomAttributes.FirstOrDefault(a
        => a.AttributeType.FullName == typeof(PlugInDescriptionAttribute).FullName);
      // The plugin description attribute takes priority over the assembly description attribute
      // when both exist.
      description = attribute?.ConstructorArguments[0].Value as string ?? description;

      // Check for Grasshopper2 dependency
      var references = module.AssemblyReferences.Select(r => r.FullName).ToArray();
      // A Grasshopper2 reference only labels the library when neither attribute gave a
      // description.
      if (string.IsNullOrEmpty(description) && references.Any(r => r.StartsWith(GH2_NAME)))
        description = GH2_PLUGIN_DESC;

      // Use the extension description if no description is found
      description = string.IsNullOrEmpty(description) ? extdesc : description;

      // Check attribute: .NET TargetFrameworkAttribute
      attribute = module.Assembly.CustomAttributes.FirstOrDefault(a
        => a.AttributeType.FullName == typeof(TargetFrameworkAttribute).FullName);
      string framework = attribute?.ConstructorArguments[0].Value as string ?? string.Empty;

      // Any target framework other than .NETCoreApp, including no attribute at all, is treated as
      // not .NET Core.
      netcore = framework.StartsWith(".NETCoreApp");
      // The module is disposed only on this success path.
      module.Dispose();

      return true;
    }

    #endregion

    #region Platform event handling

    /// <summary>
    /// Notifies the platform that Rhino has been initialized.
    /// </summary>
    private static void OnRhinoAppInitialized(object sender, EventArgs e)
    {
      PriviZaPlatform.Instance.OnLoaded();
    }

    private static void OnRhinoAppIdle(object sender, EventArgs e)
    {
      PriviZaPlatform.Instance.OnIdle();
    }

    /// <summary>
    /// Unloads the platform when Rhino closes.
    /// </summary>
    private static void OnRhinoAppClosing(object sender, EventArgs e)
    {
      PriviZaPlatform.Instance.OnUnloaded();
    }

    /// <summary>
    /// Reports an error raised by Rhino to the platform.
    /// </summary>
    private static void OnRhinoErrorOccured(string source, Exception ex)
    {
      // Reports with an empty or whitespace source are dropped and never forwarded to the
      // platform.
      if (string.IsNullOrWhiteSpace(source))
        return;

      var errorsource = PlatformErrorSource.None;
      if (source == "DisplayConduit")
        errorsource = PlatformErrorSource.Display;

      PriviZaPlatform.Instance.OnErrored(new PlatformErrorArgs(source, errorsource, ex));
    }

    #endregion
  }
}
