/*
 * Prepares the .NET runtime to host Rhino on Windows. Start sets serialization switches, calls
 * Init to build the lookup tables, and registers code page encodings. It then hooks the
 * load-context and AppDomain resolution events and builds ordered managed and native search folder
 * lists before handing off to RhinoWindows initialization. All handlers share the static tables,
 * caches and path lists set up in Start and Init.
 */
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using Rhino.Runtime;

namespace dotnetstart;
public static class DotNetInitialization
{
  /// <summary>
  /// Maps a simple assembly name, case-insensitively, to a file probed in the managed search paths;
  /// read by ResolveDotNetAssemblies.
  /// </summary>
  private static Dictionary<string, LibraryMapping> managedMapping;
  /// <summary>
  /// Keyed by the mapping's relative file path rather than by assembly name, so repeated resolves
  /// reuse the loaded assembly.
  /// </summary>
  private static System.Collections.Concurrent.ConcurrentDictionary<string, Assembly> managedMappingCache;
  private static Dictionary<string, LibraryMapping> nativeMapping;
  /// <summary>
  /// Also stores IntPtr.Zero for unmapped names, so a later lookup of the same name returns at once
  /// without consulting nativeMapping.
  /// </summary>
  private static System.Collections.Concurrent.ConcurrentDictionary<string, IntPtr> nativeMappingCache;

  /// <summary>
  /// Names of assemblies that receive ImportResolver when they load into a context other than this
  /// assembly's; the set uses default, case-sensitive comparison.
  /// </summary>
  private static HashSet<string> mappedAssemblies;
  /// <summary>
  /// Load context of this assembly, assigned in Start; LoadAssembly loads mapped files into it.
  /// </summary>
  private static AssemblyLoadContext? context;
  private static string baseLibraryPath;
  private static List<string> managedLibraryPaths;
  private static List<string> nativeLibraryPaths;

  private enum SourcePath
  {
    Frameworks,
    Managed,
    Native,
  }

  /// <summary>
  /// A relative file plus which search list to probe; FlatLibraryPath is an alternative file name
  /// tried in the same folder.
  /// </summary>
  private struct LibraryMapping
  {
    public SourcePath Source;
    public string LibraryPath;
    public string? FlatLibraryPath;

    public LibraryMapping(SourcePath source, string libraryPath, string? flatLibraryPath = null)
    {
      Source = source;
      LibraryPath = libraryPath;
      FlatLibraryPath = flatLibraryPath;
    }

    /// <summary>
    /// Cache hit returns first; when GetLibraryPath finds nothing, File.Exists(null) is false, so
    /// null is returned and nothing is cached, letting a later call probe again.
    /// </summary>
    public Assembly? LoadAssembly()
    {
      if (managedMappingCache.TryGetValue(LibraryPath, out var assembly))
      {
        return assembly;
      }

      var path = GetLibraryPath();
      if (File.Exists(path))
      {
        var loadedAssembly = context.LoadFromAssemblyPath(path);
        managedMappingCache[LibraryPath] = loadedAssembly;
        return loadedAssembly;
      }

      return null;
    }

    public string? GetLibraryPath()
    {
      // Frameworks, the implicit-conversion default, shares the managed list.
      IEnumerable<string> searchPaths = Source switch
      {
        SourcePath.Managed => managedLibraryPaths,
        SourcePath.Native => nativeLibraryPaths,
        _ => managedLibraryPaths,
      };

      // Folder order outranks name order: each folder tries LibraryPath then FlatLibraryPath
      // before the next folder is checked.
      foreach (var searchPath in searchPaths)
      {
        var path = Path.Combine(searchPath, LibraryPath);
        if (File.Exists(path))
        {
          return path;
        }

        if (FlatLibraryPath != null)
        {
          path = Path.Combine(searchPath, FlatLibraryPath);
          if (File.Exists(path))
          {
            return path;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Lets a bare string be assigned as a Frameworks mapping, as xammac_lib does.
    /// </summary>
    public static implicit operator LibraryMapping(string value)
    {
      return new LibraryMapping(SourcePath.Frameworks, value);
    }
  }

  static LibraryMapping xammac_lib = "libxamarin-dotnet-coreclr.dylib";

  /// <summary>
  /// Builds the mapping tables and empty caches; it must run before any resolver reads them, which
  /// Start ensures by calling it before subscribing.
  /// </summary>
  static void Init()
  {
    nativeMappingCache = new();
    nativeMapping = new Dictionary<string, LibraryMapping>(StringComparer.OrdinalIgnoreCase)
      {
          { "WebView2Loader.dll", new LibraryMapping(SourcePath.Native, "WebView2Loader.dll") },
        };

    mappedAssemblies = new HashSet<string>
      {
        // Core Rhino assemblies.
        "RhinoCommon",
          "Rhino.UI",
          "RhinoMac",
          "RhinoLinux",
          "RDK_EtoUI",

          // Main commands.
          "Commands",

          // Bundled plugins.
          "Grasshopper",
          "GrasshopperPlugin",
          "QuadRemesh",
          "export_PDF",

          "Mono.Unix",

          "WeaverBird.Core",
      };

    managedMappingCache = new System.Collections.Concurrent.ConcurrentDictionary<string, Assembly>();
    managedMapping = new Dictionary<string, LibraryMapping>(StringComparer.OrdinalIgnoreCase)
      {
        // Preload these libs since they may be referenced but not loaded (ie, no .Load calls are made).
          { "Xfinium.Pdf.Win", new LibraryMapping(SourcePath.Managed, "Xfinium.Pdf.NET.Win.dll") },
        };
  }

  public static int Start(string args)
  {
    // Rhino uses a custom binary serialization which has stopped working in net8.0.
    // This feature flip lets us use it in app contexts.
    AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
    AppContext.SetSwitch("System.Resources.Extensions.UseBinaryFormatter", true);

    Init();

    // Load Rhino's codepages given we use netcore 6.0 or higher.
    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    // Resolution events are attached to this assembly's own context, so only loads that fail there
    // reach ResolvingManagedAssembly and ResolvingUnmanagedDll.
    context = AssemblyLoadContext.GetLoadContext(typeof(DotNetInitialization).Assembly);
    context.ResolvingUnmanagedDll += ResolvingUnmanagedDll;
    context.Resolving += ResolvingManagedAssembly;
    AppDomain.CurrentDomain.AssemblyLoad += AssemblyLoaded;

    var xamarinFolderPath = Path.GetDirectoryName(typeof(DotNetInitialization).Assembly.Location);
    var rhinoFolderPath = HostUtils.RhinoAssemblyDirectory;

    baseLibraryPath = xamarinFolderPath;
    managedLibraryPaths = new List<string>();
    nativeLibraryPaths = new List<string>();

    // We may be running under x64 on arm64 machines, so prefer the specific architecture if it exists.
    // Under windows this is x86/x64/arm64, macOS is x64/arm64 and linux is x64 only.
    string architecture = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();

    // Get all the runtime version numbers we could support including net6/7/8.
    List<string> ReferenceModels = new();
    // On .NET 8 this yields net8.0, net7.0, net6.0, newest first; a major version below 6 adds
    // none, leaving only the two netcoreapp monikers.
    for (var devVersion = Environment.Version.Major; devVersion >= 6; devVersion--)
    {
      ReferenceModels.Add($"net{devVersion}.0");
    }
    ReferenceModels.Add("netcoreapp2.1");
    ReferenceModels.Add("netcoreapp2.0");

    // Folder name is fixed to win, so only Windows runtime folders are probed.
    string nativeFolderName = "win";

    // Win needs the runtimes/{arch}/native path for the native libraries.
    nativeLibraryPaths.Add(Path.Combine(baseLibraryPath, "runtimes", $"{nativeFolderName}-{architecture}", "native"));
    nativeLibraryPaths.Add(Path.Combine(baseLibraryPath, "runtimes", nativeFolderName, "native"));

    // Support for the loose rhino gh packages. Add both just in case.
    nativeLibraryPaths.Add(Path.Combine(rhinoFolderPath, "runtimes", $"{nativeFolderName}-{architecture}", "native"));
    nativeLibraryPaths.Add(Path.Combine(rhinoFolderPath, "runtimes", nativeFolderName, "native"));

    foreach (var device in ReferenceModels)
    {
      // Produces pairs such as runtimes/win-x64/lib/net8.0 then runtimes/win/lib/net8.0 for each
      // moniker, so newer frameworks and specific architectures win.
      managedLibraryPaths.Add(Path.Combine(baseLibraryPath, "runtimes", $"{nativeFolderName}-{architecture}", "lib", device));
      managedLibraryPaths.Add(Path.Combine(baseLibraryPath, "runtimes", nativeFolderName, "lib", device));
    }

    // The plain application folder and Rhino folder are searched last, after every runtimes
    // subfolder.
    managedLibraryPaths.Add(baseLibraryPath);
    managedLibraryPaths.Add(rhinoFolderPath);

    // In headless mode the core runtime folder, e.g. shared\Microsoft.NETCore.App\<version>, is
    // rewritten to shared\Microsoft.WindowsDesktop.App\<version> so desktop framework assemblies
    // can be found; it is appended only when NETCORE occurs after the first character.
    if (args != null && args.Equals("headless", StringComparison.OrdinalIgnoreCase))
    {
      string runtimeFolderPath = Path.GetDirectoryName(typeof(int).Assembly.Location);
      int netcore = runtimeFolderPath.IndexOf("NETCORE", StringComparison.OrdinalIgnoreCase);
      if (netcore > 0)
      {
        runtimeFolderPath = runtimeFolderPath.Substring(0, netcore) + "WindowsDesktop" + runtimeFolderPath.Substring(netcore + "NETCORE".Length);
        managedLibraryPaths.Add(runtimeFolderPath);
      }
    }

    // The AppDomain handler is added only when there is at least one explicit managed mapping to
    // serve.
    if (managedMapping.Count > 0)
    {
      AppDomain.CurrentDomain.AssemblyResolve += ResolveDotNetAssemblies;
    }

    try
    {
      InitializeRhino(args);
    }
    catch (Exception)
    {
      throw;
    }

    return 0;
  }

  /// <summary>
  /// Probes each managed search folder for Name.dll in list order and loads the first existing file
  /// into the context that raised the event; null lets other resolvers try.
  /// </summary>
  private static Assembly? ResolvingManagedAssembly(System.Runtime.Loader.AssemblyLoadContext arg1, System.Reflection.AssemblyName assemblyName)
  {
    // Resource assemblies are not resolved here.
    if (assemblyName.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
    {
      return null;
    }

    foreach (var nativeLibraryPath in managedLibraryPaths)
    {
      var assemblyPath = Path.Combine(nativeLibraryPath, assemblyName.Name + ".dll");
      if (File.Exists(assemblyPath))
      {
        return arg1.LoadFromAssemblyPath(assemblyPath);
      }
    }

    return null;
  }

  private static void InitializeRhino(string args)
  {
    // RhinoWindows.Runtime.Initialization.Start must be called from within
    // RhinoWindows assembly. Hence the need of a dedecated lib just to
    // initialize RhinoWindows runtime.
    RhinoWindows.Runtime.Initialization.Start(args);
  }

  private static IntPtr ResolvingUnmanagedDll(Assembly asssembly, string name)
  {
    return ImportResolver(name, asssembly, null);
  }

  /// <summary>
  /// Dynamic assemblies, names outside mappedAssemblies, and assemblies in this assembly's own
  /// context are skipped, the last because ResolvingUnmanagedDll already covers that context.
  /// </summary>
  private static void AssemblyLoaded(object sender, AssemblyLoadEventArgs args)
  {
    var libraryName = args.LoadedAssembly;

    // Mapped assemblies loaded in another load context get our native import resolver.
    if (libraryName.IsDynamic)
      return;

    var assemblyName = libraryName.GetName();
    if (!mappedAssemblies.Contains(assemblyName.Name))
      return;

    var loadContext = AssemblyLoadContext.GetLoadContext(libraryName);

    if (loadContext == context)
      return;

    NativeLibrary.SetDllImportResolver(libraryName, ImportResolver);
  }

  /// <summary>
  /// Returning IntPtr.Zero from a DllImport resolver tells the runtime to fall back to its default
  /// native probing.
  /// </summary>
  private static IntPtr ImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
  {
    if (nativeMappingCache.TryGetValue(libraryName, out var cachedHandle))
    {
      return cachedHandle;
    }

    if (nativeMapping.TryGetValue(libraryName, out var mapping))
    {
      // Loads from the first match in nativeLibraryPaths; the handle is cached so the library is
      // loaded once per name.
      var handle = NativeLibrary.Load(mapping.GetLibraryPath());
      nativeMappingCache[libraryName] = handle;
      return handle;
    }

    nativeMappingCache[libraryName] = IntPtr.Zero;
    return IntPtr.Zero;
  }

  /// <summary>
  /// Parses the display name to its simple name, e.g. "Xfinium.Pdf.Win, Version=…" becomes key
  /// Xfinium.Pdf.Win, which loads Xfinium.Pdf.NET.Win.dll from the managed folders.
  /// </summary>
  private static Assembly? ResolveDotNetAssemblies(object? sender, ResolveEventArgs args)
  {
    // Resource assemblies are not resolved here.
    if (args.Name.IndexOf(".resources", StringComparison.Ordinal) > 0)
    {
      return null;
    }

    var assemblyName = new AssemblyName(args.Name);
    if (managedMapping.TryGetValue(assemblyName.Name, out var mapping))
    {
      return mapping.LoadAssembly();
    }

    return null;
  }
}
