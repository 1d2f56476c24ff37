/*
 * Base for editor libraries backed by an IronPython script scope, which subclasses build through
 * CreateScope. The runtime constructor creates the first scope cache. GetScope relies on that
 * cache and replaces it with a freshly built scope whenever IsValid fails for the runtime, so
 * callers get a scope from a cache that passed the check.
 */
using Microsoft.Scripting.Hosting;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Languages.IronPython2.EditorLibs;

public abstract class IronPythonEditorLibrary : EditorLibrary
{
    protected const string PRIVATE_ATTR = "__";
    protected const string NAME_ATTR = "__name__";

    protected readonly IronPythonRuntime m_runtime;
    protected readonly ObjectOperations m_ops;
    protected readonly EditorLibraryPath m_root;
    protected IronPythonScopeCache m_scopeCache;

    public IronPythonEditorLibrary(Uri baseUri, string name) : base(baseUri)
    {
        Name = name;

        // The root path carries no URI, card or attributes, and it stays fixed for the library's
        // lifetime.
        m_root = new EditorLibraryPath(EditorLibraryKind.LibraryRoot, StorageExtensions.EmptyUri, EditorLibraryCard.Empty, EditorLibraryAttribute.None);
    }

    public IronPythonEditorLibrary(IronPythonRuntime runtime, Uri baseUri, string name) : this(baseUri, name)
    {
        m_runtime = runtime;
        m_ops = m_runtime.ScriptEngine.Operations;
        m_scopeCache = new IronPythonScopeCache(runtime, CreateScope(runtime));
    }

    public override EditorLibraryPath GetRootPath() => m_root;

    protected abstract ScriptScope CreateScope(IronPythonRuntime runtime);

    protected ScriptScope GetScope()
    {
        if (!m_scopeCache.IsValid(m_runtime))
        {
            m_scopeCache = new IronPythonScopeCache(m_runtime, CreateScope(m_runtime));
        }

        return m_scopeCache.Scope;
    }
}
