/*
 * Keeps a compiled script assembly together with the collectible load context it was loaded into,
 * and declares the sync and async ways of running it. The context is attached after construction
 * through BindLoadContext. Disposal unloads it before base disposal runs.
 */
using System.Reflection;
using System.Runtime.Loader;
using Microsoft.CodeAnalysis;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.Roslyn;
using Rhino.Runtime.Code.Servers;

namespace Rhino.Runtime.Code.Languages.Roslyn.Core;

public abstract class RoslynCompileCache
	: CompileCache<Assembly>
{
	protected AssemblyLoadContext? m_loadContext;

	public void BindLoadContext(
		AssemblyLoadContext loadContext)
	{
		m_loadContext = loadContext;
	}

	public abstract void RunScript(
		IThisCode code,
		RunContext context);

	public abstract Task RunScriptAsync(
		IThisCode code,
		RunContext context);

	public bool IsAsyncRunScript { get; protected set; }

	protected RoslynCompileCache(
		Code code,
		Assembly assembly,
		TargetFramework framework,
		BuildKind buildKind)
		: base(code, assembly, framework, buildKind)
	{ }

	protected override void Dispose(
		bool disposing)
	{
		// Unloading and then nulling the field means a second Dispose call finds no context and
		// does not unload again.
		m_loadContext?.Unload();
		m_loadContext = null;
		base.Dispose(disposing);
	}
}
