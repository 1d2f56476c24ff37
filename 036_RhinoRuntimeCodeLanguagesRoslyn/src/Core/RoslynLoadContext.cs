/*
 * Collectible load context that resolves a script's managed references by simple name and its
 * native libraries by directory. Load looks the name up in the reference table. It loads into this
 * context when isolate is true and into the host otherwise, and falls back to the host by name.
 * Native DllImport resolution applies only to assemblies passed to BindNativeResolver, which
 * probes each reference directory.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Rhino.Runtime.Code.Execution;
using static Rhino.Runtime.Code.RhinoCode;

namespace Rhino.Runtime.Code.Languages.Roslyn.Core;

public class RoslynLoadContext
	: AssemblyLoadContext
{
	protected static readonly DllImportSearchPath s_defaultSearch = DllImportSearchPath.AssemblyDirectory
		| DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.System32 | DllImportSearchPath.SafeDirectories;

	protected readonly AssemblyLoadContext m_host;
	protected readonly Dictionary<string, CompileReference> m_refs;
	protected readonly string[] m_paths;
	protected readonly bool m_isolate;

	public RoslynLoadContext(string name, AssemblyLoadContext? host, CompileReference[] references, bool isolate)
		: base(name, isCollectible: true)
	{
		if (name is null)
			throw new ArgumentNullException(nameof(name));

		if (references is null)
			throw new ArgumentNullException(nameof(references));

		// With no host given, the default context is used for both non-isolated loads and
		// fallback.
		m_host = host ?? Default;
		m_isolate = isolate;

		m_refs = new Dictionary<string, CompileReference>(StringComparer.OrdinalIgnoreCase);
		foreach (var reference in references)
		{
			if (!string.IsNullOrEmpty(reference.Name))
			{
				// Names are compared ignoring case, references without a name are skipped, and the
				// first reference with a given name wins.
				m_refs.TryAdd(reference.Name, reference);
			}
		}

		// Precompute a search path from the known reference locations so
		// native dependency resolution can look next to managed assemblies.
		m_paths = references
				.Select(r => Path.GetDirectoryName(r.Path)!)
				.Where(r => !string.IsNullOrEmpty(r))
				.Distinct()
				.ToArray();
	}

	protected override Assembly? Load(AssemblyName assemblyName)
	{

		// A reference is used only if its file exists; otherwise resolution goes straight to the
		// host.
		if (m_refs.TryGetValue(assemblyName.Name!, out var reference) && reference.PathExists)
		{
			try
			{
				return m_isolate ? LoadFromAssemblyPath(reference.Path!) : m_host.LoadFromAssemblyPath(reference.Path!);
			}
			catch { } //Ignore load errors and instead fallback to host
		}

		// Try fallback to default; it will throw if not found
		try
		{
			return m_host.LoadFromAssemblyName(assemblyName);
		}
		catch (FileNotFoundException)
		{
			// Only a missing assembly becomes null. Other load exceptions from the host propagate.
			return null;
		}
	}

	public void BindNativeResolver(Assembly assembly)
	{
		try
		{
			// The runtime allows one resolver per assembly and throws InvalidOperationException on
			// a second registration, which is logged here.
			NativeLibrary.SetDllImportResolver(assembly, ResolveNative);
		}
		catch (InvalidOperationException)
		{
			// Resolver already registered, this is okay
			Logger.Error($"ALC ({Name}) failed to install its native dll resolver for '{assembly.GetName().Name}'.");
		}
	}

	IntPtr ResolveNative(
		string libraryName,
		Assembly assembly,
		DllImportSearchPath? searchPath)
	{
		// The caller's search flags take precedence, and the defaults apply only when none are
		// given.
		var native = searchPath ?? s_defaultSearch;
		foreach (var path in m_paths)
		{
			if (NativeLibrary.TryLoad(Path.Combine(path, libraryName), assembly, native, out var handle))
			{
				return handle;
			}
		}

		// Returning zero hands the lookup back to the runtime's default native probing.
		return IntPtr.Zero;
	}
}
