/*
 * Provides compile references for Roslyn scripts and finds the assemblies compiled from them. The
 * references for a framework are the NuGet reference assemblies plus the assembly that defines
 * RunContext, with duplicates removed. The result is stored in a static per-framework table that
 * every call overwrites.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using static Rhino.Runtime.Code.RhinoCode;

namespace Rhino.Runtime.Code.Languages.Roslyn.Core;

public class RoslynLanguageRuntime
	: NETRuntime
{
	protected static readonly string s_dllfilter = "*.dll";
	/// <summary>
	/// Shared by all instances, and GetReferences replaces the entry for a framework each time it
	/// runs.
	/// </summary>
	protected static readonly Dictionary<TargetFramework, CompileReference[]> s_refsByFramework = [];

	public static TextWriter DefaultStandardOutput { get; } = Console.Out;
	public static TextWriter DefaultStandardError { get; } = Console.Error;

	public override CultureInfo CurrentCulture
	{
		get
		{
			return m_culture;
		}
		set
		{
			// Assigning null stores the invariant culture instead.
			m_culture = value ?? CultureInfo.InvariantCulture;
			var culture = m_culture?.ToString() ?? "None";
			Logger.Info("Setting roslyn culture to " + culture);
		}
	}
	protected CultureInfo m_culture = CultureInfo.InvariantCulture;

	/// <summary>
	/// Packages cannot be added through this runtime, and every call throws.
	/// </summary>
	public override string AddPackage(RuntimePackage package) => throw new NotSupportedException();

	public override IEnumerable<Assembly> GetGeneratedAssemblies()
	{
		foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			// Scans every assembly loaded in the current domain on each call. Compiled scripts are
			// recognized by their SourceIdentityAttribute.
			if (assembly.GetCustomAttributes(typeof(SourceIdentityAttribute)).Any())
			{
				yield return assembly;
			}
		}
	}

	public override IEnumerable<CompileReference> GetReferences(TargetFramework framework)
	{
		// ToHashSet drops duplicate references, for example if the RunContext assembly also
		// appears among the reference assemblies.
		var references = GetCompileReferences(framework).ToHashSet().ToArray();
		s_refsByFramework[framework] = references;
		return references.AsEnumerable();
	}

	static IEnumerable<CompileReference> GetCompileReferences(TargetFramework framework)
		=> GetReferenceAssemblies(framework).Select(a => CompileReference.FromPath(a));

	static IEnumerable<string> GetReferenceAssemblies(TargetFramework framework)
	{
		foreach (var refPath in NuGetEnvirons.GetNETReferenceAssemblies(framework))
		{
			yield return refPath;
		}
		
		//add this assembly in case
		var assembly = typeof(RunContext).Assembly;
		yield return assembly.Location;
	}
}
