/*
 * Sets up assembly and native library resolution for the process, then hands control to
 * Initialization.Start. Start first has Init fill the name-to-path mapping tables. It then hooks
 * resolution events on the load context that owns this assembly and on the current AppDomain. It
 * also builds ordered search-path lists under runtimes folders beside this assembly and in the
 * host assembly directory. ImportResolver loads and caches native imports named in the mapping
 * table, while managed misses are probed across the managed search list or loaded through
 * LibraryMapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using ObjCRuntime;
using Foundation;
using Rhino.Runtime;
using RhinoMac.Runtime;

namespace dotnetstart
{
	public static class DotNetInitialization
	{
		static Dictionary<string, LibraryMapping> managedMapping;
		/// <summary>
		/// Keyed by LibraryMapping.LibraryPath rather than by assembly name, so two names mapped to
		/// one file share a single load.
		/// </summary>
		static ConcurrentDictionary<string, Assembly> managedMappingCache;

		static Dictionary<string, LibraryMapping> nativeMapping;
		/// <summary>
		/// Holds one handle per requested library name, including IntPtr.Zero for unknown names, so
		/// repeat misses skip the mapping lookup.
		/// </summary>
		static ConcurrentDictionary<string, IntPtr> nativeMappingCache;

		/// <summary>
		/// Simple names, matched case-sensitively, whose DllImports get ImportResolver when they
		/// load outside this assembly's load context.
		/// </summary>
		static HashSet<string> mappedAssemblies;

		static AssemblyLoadContext context;

		static string baseLibraryPath;
		static List<string> managedLibraryPaths;
		static List<string> nativeLibraryPaths;

		/// <summary>
		/// The string converts implicitly to a Frameworks-sourced mapping, so it is searched in the
		/// app bundle's Frameworks folder.
		/// </summary>
		private static LibraryMapping xammac_lib = "libxamarin-dotnet-coreclr.dylib";

		static void Init()
		{
			nativeMappingCache = new ConcurrentDictionary<string, IntPtr>();
			// Plain string values become Frameworks-sourced mappings; the Native entry probes
			// nativeLibraryPaths instead.
			nativeMapping = new Dictionary<string, LibraryMapping>(StringComparer.OrdinalIgnoreCase)
			{
				{ "rhcommon_c", "RhCommon.framework/RhCommon" },
				{ "rhcommonrdk_c", "RhCommonRDK.framework/RhCommonRDK" },
				{ "RhinoCore", "RhCore.framework/RhCore" },
				{ "user32.dll", "RhCore.framework/RhCore" },
				{ "Mono.Unix", new LibraryMapping(SourcePath.Native, "libMono.Unix.dylib")}
			};

			mappedAssemblies = new HashSet<string>
			{
				"RhinoCommon",
				"Rhino.UI",
				"RhinoMac",
				"RDK_EtoUI",
				"Commands",
				"Grasshopper",
				"GrasshopperPlugin",
				"QuadRemesh",
				"export_PDF",
				"Mono.Unix",
				"WeaverBird.Core"
			};

			managedMappingCache = new ConcurrentDictionary<string, Assembly>();
			managedMapping = new Dictionary<string, LibraryMapping>(StringComparer.OrdinalIgnoreCase)
			{
				{ "Mono.Posix.NETStandard", new LibraryMapping(SourcePath.Managed, "Mono.Unix.dll") },
			};
		}

		public static int Start(string args)
		{
			AppContext.SetSwitch("System.Resources.Extensions.UseBinaryFormatter", true);

			// Must run before the hook-ups below, because the handlers dereference the tables Init
			// creates.
			Init();
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

			// Handlers attach to the context holding this assembly, so they fire for loads that
			// context fails to resolve.
			context = AssemblyLoadContext.GetLoadContext(typeof(DotNetInitialization).Assembly);
			context.ResolvingUnmanagedDll += ResolvingUnmanagedDll;
			context.Resolving += ResolvingManagedAssembly;

			// The ObjCRuntime assembly gets XamarinMacImportResolver; the listed assemblies get
			// ImportResolver through AssemblyLoaded.
			NativeLibrary.SetDllImportResolver(typeof(ObjCRuntime.Runtime).Assembly, XamarinMacImportResolver);
			AppDomain.CurrentDomain.AssemblyLoad += AssemblyLoaded;

			string executablePath = Path.GetDirectoryName(typeof(DotNetInitialization).Assembly.Location);
			string rhinoAssemblyPath = HostUtils.RhinoAssemblyDirectory;

			baseLibraryPath = executablePath;
			managedLibraryPaths = new List<string>();
			nativeLibraryPaths = new List<string>();

			string processArchitecture = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();

			List<string> frameWorkVersions = new List<string>();
			// Lists framework folder names newest first, down to net6.0; for example, runtime 8
			// gives net8.0, net7.0, net6.0, and a runtime below 6 leaves the list empty.
			for (int version = Environment.Version.Major; version >= 6; version--)
			{
				frameWorkVersions.Add($"net{version}.0");
			}

			//native
			var platform = "osx";
			// Order matters because the first existing file wins: architecture-specific folders
			// come before generic ones, and this assembly's folders before the host's. For
			// example, arm64 gives runtimes/osx-arm64/native.
			nativeLibraryPaths.Add(Path.Combine(executablePath, "runtimes", $"{platform}-{processArchitecture}", "native"));
			nativeLibraryPaths.Add(Path.Combine(executablePath, "runtimes", $"{platform}", "native"));
			nativeLibraryPaths.Add(Path.Combine(rhinoAssemblyPath, "runtimes", $"{platform}-{processArchitecture}", "native"));
			nativeLibraryPaths.Add(Path.Combine(rhinoAssemblyPath, "runtimes", $"{platform}", "native"));

			//managed
			foreach (var version in frameWorkVersions)
			{
				managedLibraryPaths.Add(Path.Combine(executablePath, "runtimes", $"{platform}-{processArchitecture}", "lib", version));
				managedLibraryPaths.Add(Path.Combine(executablePath, "runtimes", $"{platform}", "lib", version));
				managedLibraryPaths.Add(Path.Combine(executablePath, "runtimes", "unix", "lib", version));
			}

			// The base folder is probed last, after every runtimes lib folder.
			managedLibraryPaths.Add(baseLibraryPath);

			if (managedMapping.Count > 0)
			{
				AppDomain.CurrentDomain.AssemblyResolve += ResolveDotNetAssemblies;
			}

			// Registration filtering applies only while the host initializes; if InitializeRhino
			// throws, the exception propagates and this handler stays attached.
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

		private static Assembly ResolvingManagedAssembly(AssemblyLoadContext arg1, AssemblyName assemblyName)
		{
			// Satellite resource assemblies are not probed; returning null leaves them to other
			// handlers or to a load failure.
			if (assemblyName.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}

			var paths = managedLibraryPaths;
			foreach (var path in paths)
			{
				// Probes by simple name only, so the requested version and culture are ignored;
				// the first existing file in list order is loaded into the requesting context.
				var assemblyPath = Path.Combine(path, $"{assemblyName.Name}.dll");
				if (File.Exists(assemblyPath))
				{
					return arg1.LoadFromAssemblyPath(assemblyPath);
				}
			}

			return null;
		}

		private static void InitializeRhino(string args)
		{
			Initialization.Start(args);
		}

		private static IntPtr ResolvingUnmanagedDll(Assembly asssembly, string name)
		{
			return ImportResolver(name, asssembly, null);
		}

		static void AssemblyLoaded(object sender, AssemblyLoadEventArgs args)
		{
			var assembly = args.LoadedAssembly;

            // Dynamic assemblies and names not in mappedAssemblies are skipped.
            if (assembly.IsDynamic)
            {
	            return;
            }

			var assemblyName = assembly.GetName();

			if (!mappedAssemblies.Contains(assemblyName.Name))
			{
				return;
			}

			// Assemblies in this assembly's own context are skipped, since their misses already
			// reach ImportResolver through ResolvingUnmanagedDll.
			if (AssemblyLoadContext.GetLoadContext(assembly) == context)
            {
	            return;
            }

			NativeLibrary.SetDllImportResolver(assembly, ImportResolver);
		}

		private static void Runtime_AssemblyRegistration(object sender, AssemblyRegistrationEventArgs args)
		{
            //we don't want Xamarin.Mac to register this assembly
            var thisAssembly = typeof(DotNetInitialization).Assembly.GetName();
			// Register is false only on an exact full-name match, which includes version, culture
			// and public key token.
			args.Register = args.AssemblyName.FullName!=thisAssembly.FullName;
		}

		static IntPtr XamarinMacImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
		{
			if (libraryName == "__Internal")
			{
				// Loads the library once and keeps the handle; a null path from GetLibraryPath
				// makes NativeLibrary.Load throw.
				if (!xammac_lib_ptr.HasValue)
				{
					return (xammac_lib_ptr = NativeLibrary.Load(xammac_lib.GetLibraryPath()!)).Value;
				}

				return xammac_lib_ptr.Value;
			}

			// IntPtr.Zero lets the runtime fall back to its default probing.
			return IntPtr.Zero;
		}

		static IntPtr? xammac_lib_ptr;

		static IntPtr ImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
		{
			// Cache hits return even IntPtr.Zero, so a name that was unknown once stays unresolved
			// here.
			if (nativeMappingCache.TryGetValue(libraryName, out var ptr))
			{
				return ptr;
			}

			if (nativeMapping.TryGetValue(libraryName, out var entry))
			{
				// If a mapped file is not found, Load throws and nothing is cached for that name.
				ptr = NativeLibrary.Load(entry.GetLibraryPath()!);
				nativeMappingCache[libraryName] = ptr;

				return ptr;
			}

			nativeMappingCache[libraryName] = IntPtr.Zero;
			return IntPtr.Zero;
		}

		private static Assembly ResolveDotNetAssemblies(object sender, ResolveEventArgs args)
		{
			if (args.Name.IndexOf(".resources", StringComparison.Ordinal) > 0)
			{
				return null;
			}

			// For example, "Mono.Posix.NETStandard, Version=..." gives the simple name
			// Mono.Posix.NETStandard, which the mapping redirects to Mono.Unix.dll in the managed
			// search folders.
			var assemblyName = new AssemblyName(args.Name);

			if (managedMapping.TryGetValue(assemblyName.Name!, out var entry))
			{
				return entry.LoadAssembly();
			}

			return null;
		}

		private enum SourcePath
		{
			Frameworks,
			Managed,
			Native,
		}

		/// <summary>
		/// Pairs a file name or relative path with the folder set that GetLibraryPath searches for
		/// it.
		/// </summary>
		private struct LibraryMapping
		{
			public SourcePath Source;
			public string LibraryPath;

			public LibraryMapping(SourcePath source, string libraryPath)
			{
				this.Source = source;
				this.LibraryPath = libraryPath;
			}

			public Assembly LoadAssembly()
			{
				if (managedMappingCache.TryGetValue(this.LibraryPath, out var assembly))
				{
					return assembly;
				}

				var path = GetLibraryPath();

				if (File.Exists(path))
				{
					// Loads into this assembly's context, whichever context made the request.
					assembly = context.LoadFromAssemblyPath(path);
					managedMappingCache[this.LibraryPath] = assembly;

					return assembly;
				}

				return null;
			}

			public string GetLibraryPath()
			{
				IEnumerable<string> paths;
				switch (Source)
				{
					case SourcePath.Frameworks:
					default:
						// Takes the prefix up to the last "Frameworks" in this assembly's
						// location; for example, /A.app/Contents/Frameworks/x/y.dll gives
						// /A.app/Contents/Frameworks.
						var executingPath = typeof(Program).Assembly.Location;

						//current execution path may differ from the app bundle (Testing)
						var frameworkPathPosition = executingPath.LastIndexOf("Frameworks");
						// A match at position 0, or no match at all, falls back to the main
						// bundle's PrivateFrameworksPath.
						if (frameworkPathPosition > 0)
						{
							var frameworksPath = executingPath.Substring(0, frameworkPathPosition + "Frameworks".Length);
							paths = new[] { frameworksPath };
						}
						else
						{
							//get the Frameworks folder of the app bundle
							paths = new[] { NSBundle.MainBundle.PrivateFrameworksPath };
						}
						break;
					case SourcePath.Managed:
						paths = managedLibraryPaths;
						break;
					case SourcePath.Native:
						paths = nativeLibraryPaths;
						break;
				}

				foreach (var path in paths)
				{
					var libraryPath = Path.Combine(path, LibraryPath);

					if (File.Exists(libraryPath))
					{
						return libraryPath;
					}
				}

				// Null when no folder holds the file; LoadAssembly then returns null.
				return null;
			}

			public static implicit operator LibraryMapping(string value)
			{
				return new LibraryMapping(SourcePath.Frameworks, value);
			}
		}
	}
}
