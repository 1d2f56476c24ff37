/*
 * Loads a compiled plugin assembly into its own collectible AssemblyLoadContext. Each concrete
 * Command type in it is exposed through one ProxyCommand per English name, registered with Rhino.
 * Bind first unbinds the previous load, then rebinds proxies whose names were seen before and
 * registers new ones for the rest. Unbind detaches every proxy and unloads the context, so proxies
 * outlive any single load. TryBind wraps Bind and reports failure as false.
 */
using System.Reflection;
using System.Runtime.Loader;

using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeProxy;

public class ProxyPlugin : PlugIn
{
    public static ProxyPlugin Instance { get; private set; }
    protected AssemblyLoadContext? m_alc;
    protected Assembly? m_inner;


    /// <summary>
    /// Keyed by English name, ignoring case. Entries are never removed, so a command missing from a
    /// later build keeps an unbound proxy that cancels when run.
    /// </summary>
    private readonly Dictionary<string, ProxyCommand> _proxies =
      new(StringComparer.OrdinalIgnoreCase);

    public ProxyPlugin()
    {
#pragma warning disable RhinoExperimental001
        Instance = this;
#pragma warning restore RhinoExperimental001
    }

    public bool IsProxyCommand(string name) => _proxies.ContainsKey(name);

    public bool TryBind(string rhpPath)
    {
        try
        {
            Bind(rhpPath);
            return true;
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Failed to load '{rhpPath}' in plugin proxy: {ex}");
            return false;
        }
    }

    public void Bind(string rhpPath)
    {
        if (string.IsNullOrEmpty(rhpPath) || !File.Exists(rhpPath))
            throw new FileNotFoundException(rhpPath);

        Unbind();
        var name = Path.GetFileNameWithoutExtension(rhpPath);
        // Collectible so Unload can release it; the name carries the file name, e.g.
        // "ProxyPlugin[MyTools]" for MyTools.rhp.
        m_alc = new AssemblyLoadContext("ProxyPlugin[" + name + "]", isCollectible: true);
        m_inner = m_alc.LoadFromAssemblyPath(rhpPath);

        var baseT = typeof(Command);
        foreach (var t in SafeGetExportedTypes(m_inner))
        {
            if (!baseT.IsAssignableFrom(t) || t.IsAbstract)
                continue;

            Command inner;
            try
            {
                inner = (Command)Activator.CreateInstance(t)!;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Failed to construct published plugin command '{t.FullName}': {ex}");
                continue;
            }

            string rawName = inner.EnglishName;
            // Because matching ignores case, a command renamed only in case rebinds the old proxy
            // and keeps the name it was first registered under.
            if (_proxies.TryGetValue(rawName, out var existing))
            {
                existing.Bind(inner);
                RhinoApp.WriteLine($"Registered Updated Commmand: '{rawName}'");
            }
            else
            {
                var proxy = new ProxyCommand(Guid.NewGuid(), rawName, inner);
                // A registration failure throws and ends the loop, leaving the commands handled so
                // far bound and the context loaded.
                if (!RegisterCommand(proxy))
                {
                    throw new ProjectPreviewException($"Error registering proxy command: \"{rawName}\"");
                }
                _proxies[rawName] = proxy;
                RhinoApp.WriteLine($"Registered Commmand: '{rawName}'");
            }
        }
    }

    public void Unbind()
    {
        // Proxies are cleared even when no context is loaded, so calling this twice does no harm.
        foreach (var proxy in _proxies.Values)
            proxy.Unbind();

        if (m_alc is null)
            return;

        m_inner = null;
        m_alc.Unload();
        m_alc = null;
    }

    public bool TryLoad(string assemblyPath, out Assembly assembly)
    {
        // With no context loaded this yields null and false; otherwise the path is loaded into the
        // current plugin's context.
        assembly = m_alc?.LoadFromAssemblyPath(assemblyPath)!;
        return assembly is not null;
    }

    protected static IEnumerable<Type> SafeGetExportedTypes(Assembly asm)
    {
        try
        {
            return asm.GetExportedTypes();
        }
        catch (ReflectionTypeLoadException rex)
        {
            // Only ReflectionTypeLoadException is caught. Its loader messages are joined with ';'
            // and Bind goes on with no commands from this assembly.
            string errors = string.Join(";", rex.LoaderExceptions.Select(e => e.Message));
            RhinoCode.Logger.Error($"Error getting plugin exported types | {errors}");
            return Enumerable.Empty<Type>();
        }
    }
}
