/*
 * Boots the .NET side of a macOS host: Program.Start turns a native command-line pointer into a
 * string and passes it to DotNetInitialization.Start. That method sets serialization switches,
 * fills the static name-to-path tables, and hooks resolvers on the startup load context, the app
 * domain and the Xamarin runtime assembly. It then builds the ordered probe directories and calls
 * the RhinoMac initializer. Every resolver reads the same static tables, caches, path lists and
 * load context, all of which Start populates before InitializeRhino runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using ObjCRuntime;
using Rhino.Runtime;
using RhinoMac.Runtime;

namespace dotnetstart
{
  class Program
  {
    public static void Main(string[] args)
    {
    }

    /// <summary>
    /// A zero pointer gives an empty command line. The result comes from
    /// DotNetInitialization.Start, which returns 0 once Rhino initialization returns.
    /// </summary>
    public static int Start(IntPtr arg, int argLength)
    {
      string cmdLine = string.Empty;
      if (arg != IntPtr.Zero)
      {
        cmdLine = Marshal.PtrToStringAuto(arg);
      }
      return DotNetInitialization.Start(cmdLine);
    }
  }

  public static class DotNetInitialization
  {
    /// <summary>
    /// Chooses the directories GetLibraryPath searches: Managed uses managedLibraryPaths, Native
    /// uses nativeLibraryPaths, and Frameworks (the default) derives a framework directory from the
    /// assembly location.
    /// </summary>
    enum SourcePath
    {
      Frameworks,
      Managed,
      Native
    }

    /// <summary>
    /// Keys are requested assembly simple names, compared case-insensitively; only
    /// ResolveDotNetAssemblies consults it.
    /// </summary>
    static Dictionary<string, LibraryMapping> managedMapping;
    /// <summary>
    /// Keyed by the mapping's LibraryPath, not the requested name, so two names mapped to one file
    /// share an entry.
    /// </summary>
    static ConcurrentDictionary<string, System.Reflection.Assembly> managedMappingCache;
    /// <summary>
    /// Keys are DllImport library names, compared case-insensitively.
    /// </summary>
    static Dictionary<string, LibraryMapping> nativeMapping;
    /// <summary>
    /// Also stores IntPtr.Zero for names with no mapping, so repeated misses skip the lookup.
    /// </summary>
    static ConcurrentDictionary<string, IntPtr> nativeMappingCache;
    /// <summary>
    /// Simple names whose DllImports are redirected to ImportResolver when they load in another
    /// context.
    /// </summary>
    static HashSet<string> mappedAssemblies;
    static AssemblyLoadContext context;
    static string baseLibraryPath;
    /// <summary>
    /// Both lists are searched in order, and the first existing file wins.
    /// </summary>
    static List<string> managedLibraryPaths;
    static List<string> nativeLibraryPaths;

    /// <summary>
    /// Recreates every table on each call, replacing earlier contents. Start calls it before
    /// hooking any resolver.
    /// </summary>
    static void Init()
    {

      nativeMappingCache = new ConcurrentDictionary<string, IntPtr>();
      // Each entry gives a framework-relative binary and, optionally, a flat dylib name that is
      // tried in the same directory when the framework path is absent; "RhinoCore" and
      // "user32.dll" resolve to the same binary.
      nativeMapping = new Dictionary<string, LibraryMapping>(StringComparer.OrdinalIgnoreCase)
      {
        { "rhcommon_c", new LibraryMapping(SourcePath.Frameworks, "RhCommon.framework/RhCommon", "librhcommon_c.dylib") },
        { "rhcommonrdk_c", new LibraryMapping(SourcePath.Frameworks, "RhCommonRDK.framework/RhCommonRDK", "librhcommonrdk_c.dylib") },
        { "RhinoCore", new LibraryMapping(SourcePath.Frameworks, "RhCore.framework/RhCore", "libRhinoCore.dylib") },
        { "user32.dll", new LibraryMapping(SourcePath.Frameworks, "RhCore.framework/RhCore", "libRhinoCore.dylib") },
        { "Mono.Unix", new LibraryMapping(SourcePath.Native, "libMono.Unix.dylib") },
      };

      mappedAssemblies = new HashSet<string>
      {
        "RhinoCommon",
        "Rhino.UI",
        "RhinoMac",
        "RhinoLinux",
        "RDK_EtoUI",
        "Commands",
        "Grasshopper",
        "GrasshopperPlugin",
        "QuadRemesh",
        "export_PDF",
        "Mono.Unix",
        "WeaverBird.Core",
      };

      managedMappingCache = new ConcurrentDictionary<string, System.Reflection.Assembly>();
      managedMapping = new Dictionary<string, LibraryMapping>(StringComparer.OrdinalIgnoreCase)
      {
        { "Mono.Posix.NETStandard", new LibraryMapping(SourcePath.Managed, "Mono.Unix.dll") },
      };
    }

    /// <summary>
    /// Built through the implicit string conversion, so it is searched as a Frameworks source with
    /// no flat fallback.
    /// </summary>
    static LibraryMapping xammac_lib = "libxamarin-dotnet-coreclr.dylib";

    struct LibraryMapping
    {
      public LibraryMapping(SourcePath source, string libraryPath, string flatLibraryPath = null)
      {
        Source = source;
        LibraryPath = libraryPath;
        FlatLibraryPath = flatLibraryPath;
      }

      /// <summary>
      /// A cache hit skips the file check. If GetLibraryPath returns null, File.Exists(null) is
      /// false and null is returned without caching.
      /// </summary>
      public Assembly LoadAssembly()
      {
        if (managedMappingCache.TryGetValue(LibraryPath, out var value))
        {
          return value;
        }
        var mappedPath = GetLibraryPath();
        if (File.Exists(mappedPath))
        {
          var assembly = context.LoadFromAssemblyPath(mappedPath);
          managedMappingCache[LibraryPath] = assembly;
          return assembly;
        }
        return null;
      }

      /// <summary>
      /// Example: location /X.app/Contents/Frameworks/a/dotnetstart.dll gives base
      /// /X.app/Contents/Frameworks. A "Frameworks" match at index 0 is treated as no match.
      /// Without a match, libRhinoCore.dylib beside the assembly selects managedLibraryPaths;
      /// otherwise the main bundle's private frameworks path is used.
      /// </summary>
      public string GetLibraryPath()
      {
        IEnumerable<string> basePaths;
        switch (Source)
        {
          case SourcePath.Managed:
            basePaths = managedLibraryPaths;
            break;
          case SourcePath.Native:
            basePaths = nativeLibraryPaths;
            break;
          case SourcePath.Frameworks:
          default:
            string assemblyLocation = typeof(Program).Assembly.Location;
            int frameworkPos = assemblyLocation.LastIndexOf("Frameworks");
            if (frameworkPos > 0)
            {
              string frameworkDirectory = assemblyLocation.Substring(0, frameworkPos + "Frameworks".Length);
              basePaths = new[] { frameworkDirectory };
            }
            else
            {
              var assemblyDir = Path.GetDirectoryName(assemblyLocation) ?? "";
              var coreLibPath = Path.Combine(assemblyDir, "libRhinoCore.dylib");
              if (File.Exists(coreLibPath))
                basePaths = managedLibraryPaths;
              else
                basePaths = new[] { Foundation.NSBundle.MainBundle.PrivateFrameworksPath };
            }
            break;
        }

        // Per base directory, the framework-relative path is tried before the flat name. Null
        // means nothing matched.
        foreach (var basePath in basePaths)
        {
          string path = Path.Combine(basePath, LibraryPath);

          if (File.Exists(path))
          {
            return path;
          }

          if (FlatLibraryPath != null)
          {
            path = Path.Combine(basePath, FlatLibraryPath);

            if (File.Exists(path))
            {
              return path;
            }
          }
        }

        return null;
      }

      /// <summary>
      /// Lets a bare relative path stand in for a Frameworks mapping.
      /// </summary>
      public static implicit operator LibraryMapping(string value)
      {
        return new LibraryMapping(SourcePath.Frameworks, value);
      }

      public SourcePath Source;
      public string LibraryPath;
      public string FlatLibraryPath;
    }

    public static int Start(string args)
    {
        // .NET 10 serialization switches to enable serialization code paths (used by WeaverBird and other plugins)
        AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
        AppContext.SetSwitch("System.Resources.Extensions.UseBinaryFormatter", true);
        
        // Must precede the hooks below, since each resolver reads these tables.
        Init();

        // Register additional encoding providers (e.g. CodePages for Asian encodings like Shift_JIS)
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      
        // Resolving and ResolvingUnmanagedDll fire only after default probing in this context
        // fails.
        context = AssemblyLoadContext.GetLoadContext(typeof(DotNetInitialization).Assembly);
        context.ResolvingUnmanagedDll += ResolvingUnmanagedDll;
        context.Resolving += ResolvingManagedAssembly;
        // Gives the Xamarin runtime assembly its "__Internal" imports; other names fall through.
        NativeLibrary.SetDllImportResolver(typeof(ObjCRuntime.Runtime).Assembly, XamarinMacImportResolver);

        // Lets mapped assemblies loaded later, in other contexts, get ImportResolver.
        AppDomain.CurrentDomain.AssemblyLoad += AssemblyLoaded;

        var startupAssemblyDir = Path.GetDirectoryName(typeof(DotNetInitialization).Assembly.Location);
        var rhinoAssemblyDir = HostUtils.RhinoAssemblyDirectory;
        baseLibraryPath = startupAssemblyDir;

        managedLibraryPaths = new List<string>();
        nativeLibraryPaths = new List<string>();

        var pa = RuntimeInformation.ProcessArchitecture;
        var arch = pa.ToString().ToLowerInvariant();

        var desiredNetVersions = new List<string>();
        // Example: on runtime major 8 this yields net8.0, net7.0, net6.0, then the two netcoreapp
        // fallbacks.
        for (int ver = System.Environment.Version.Major; ver >= 6; ver--)
            desiredNetVersions.Add($"net{ver}.0");
        desiredNetVersions.Add("netcoreapp2.1");
        desiredNetVersions.Add("netcoreapp2.0");

        var platform = "osx";
        // Architecture-specific folders (e.g. osx-arm64) come before the generic osx folder, and
        // startup-directory folders before Rhino-directory folders.
        nativeLibraryPaths.Add(Path.Combine(startupAssemblyDir, "runtimes", $"{platform}-{arch}", "native"));
        nativeLibraryPaths.Add(Path.Combine(startupAssemblyDir, "runtimes", platform, "native"));
        nativeLibraryPaths.Add(Path.Combine(rhinoAssemblyDir, "runtimes", $"{platform}-{arch}", "native"));
        nativeLibraryPaths.Add(Path.Combine(rhinoAssemblyDir, "runtimes", platform, "native"));

        // All startup-directory entries, for every version, precede any Rhino-directory entry.
        // Within each version the order is arch-specific, then osx, then unix.
        foreach (var version in desiredNetVersions)
        {
          // Fat runtimes
          managedLibraryPaths.Add(Path.Combine(startupAssemblyDir, "runtimes", $"{platform}-{arch}", "lib", version));
          managedLibraryPaths.Add(Path.Combine(startupAssemblyDir, "runtimes", platform, "lib", version));
          managedLibraryPaths.Add(Path.Combine(startupAssemblyDir, "runtimes", "unix", "lib", version));
        }
        foreach (var version in desiredNetVersions)
        {
          managedLibraryPaths.Add(Path.Combine(rhinoAssemblyDir, "runtimes", $"{platform}-{arch}", "lib", version));
          managedLibraryPaths.Add(Path.Combine(rhinoAssemblyDir, "runtimes", platform, "lib", version));
          managedLibraryPaths.Add(Path.Combine(rhinoAssemblyDir, "runtimes", "unix", "lib", version));
        }
        // The startup directory itself is probed last.
        managedLibraryPaths.Add(baseLibraryPath);

        // Init always adds one entry, so with the shown tables this handler is always attached.
        if (managedMapping.Count > 0)
          AppDomain.CurrentDomain.AssemblyResolve += ResolveDotNetAssemblies;

        // Active only while InitializeRhino runs and detached once it returns normally.
        ObjCRuntime.Runtime.AssemblyRegistration += Runtime_AssemblyRegistration;
        try
        {
          InitializeRhino(args);
        }
        catch (Exception)
        {
          throw;
        }
        ObjCRuntime.Runtime.AssemblyRegistration -= Runtime_AssemblyRegistration;

        return 0;
      }

    /// <summary>
    /// Satellite resource names return null at once. Others probe managedLibraryPaths for Name.dll
    /// and load into the context that raised the event.
    /// </summary>
    static Assembly ResolvingManagedAssembly(AssemblyLoadContext arg1, AssemblyName assemblyName)
    {
      if (assemblyName.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase)) {
        return null;
      }
      foreach (var basePath in managedLibraryPaths)
      {
        var path = Path.Combine(basePath, assemblyName.Name + ".dll");
        if (File.Exists(path))
        {
          return arg1.LoadFromAssemblyPath(path);
        }
      }
      return null;
    }

    static void InitializeRhino(string args)
    {
      RhinoMac.Runtime.Initialization.Start(args);
    }

    /// <summary>
    /// Routes the startup context's native lookups through the same mapping and cache as redirected
    /// assemblies.
    /// </summary>
    static IntPtr ResolvingUnmanagedDll(Assembly asssembly, string name)
    {
      return ImportResolver(name, asssembly, null);
    }

    /// <summary>
    /// Dynamic, unlisted and same-context assemblies are left alone. SetDllImportResolver throws if
    /// the assembly already has a resolver.
    /// </summary>
    static void AssemblyLoaded(object sender, AssemblyLoadEventArgs args)
    {
      var assembly = args.LoadedAssembly;
      if (assembly.IsDynamic)
        return;

      var assemblyName = assembly.GetName();
      if (!mappedAssemblies.Contains(assemblyName.Name))
        return;

      // only change DllResolvers for assemblies outside this load context
      var assemblyContext = AssemblyLoadContext.GetLoadContext(assembly);
      if (assemblyContext == context)
        return;

      var startupAssemblyDir = Path.GetDirectoryName(typeof(DotNetInitialization).Assembly.Location);
      var currentAssemblyDir = Path.GetDirectoryName(assembly.Location);

      NativeLibrary.SetDllImportResolver(assembly, ImportResolver);
    }

    /// <summary>
    /// Only the startup assembly, matched by full name, is marked not to register; every other
    /// assembly registers.
    /// </summary>
    static void Runtime_AssemblyRegistration(object sender, AssemblyRegistrationEventArgs args)
    {
      var name = typeof(DotNetInitialization).Assembly.GetName();
      args.Register = args.AssemblyName.FullName != name.FullName;
    }

    /// <summary>
    /// The first "__Internal" request loads the dylib and stores its handle. Later requests reuse
    /// it, and other names return zero so default probing continues.
    /// </summary>
    static IntPtr XamarinMacImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
      if (libraryName == "__Internal")
      {
        return (xammac_lib_ptr ?? (xammac_lib_ptr = NativeLibrary.Load(xammac_lib.GetLibraryPath()))).GetValueOrDefault();
      }

      return IntPtr.Zero;
    }

    static IntPtr? xammac_lib_ptr;

    /// <summary>
    /// Order: cache, then mapping, else a cached zero. A zero return lets the runtime fall back to
    /// default probing. If Load throws, nothing is cached, so a later request tries again.
    /// </summary>
    static IntPtr ImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
      if (nativeMappingCache.TryGetValue(libraryName, out var value))
      {
        return value;
      }

      if (nativeMapping.TryGetValue(libraryName, out var mapping))
      {
        value = NativeLibrary.Load(mapping.GetLibraryPath());
        nativeMappingCache[libraryName] = value;
        return value;
      }

      nativeMappingCache[libraryName] = IntPtr.Zero;
      return IntPtr.Zero;
    }

    /// <summary>
    /// Example: "Mono.Posix.NETStandard, Version=…" parses to that simple name and maps to
    /// Mono.Unix.dll, searched in managedLibraryPaths. Names containing ".resources" after index 0
    /// return null.
    /// </summary>
    static Assembly ResolveDotNetAssemblies(object sender, ResolveEventArgs args)
    {
      if (args.Name.IndexOf(".resources", StringComparison.Ordinal) > 0) {
        return null;
      }

      var name = new AssemblyName(args.Name);
      
      if (managedMapping.TryGetValue(name.Name, out var mapping))
      {
        return mapping.LoadAssembly();
      }
      
      return null;
    }
  }

}
