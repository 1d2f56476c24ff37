/*
 * Sets up a Roslyn-based language and its runtime and language server. If the .NET Core and .NET
 * Framework reference assemblies are already present, the constructor starts at once. Otherwise it
 * asks a yes/no question and starts only on a yes. Start installs three reference-assembly
 * packages, either downloaded or extracted from embedded fallbacks. It then resolves references
 * for the preferred framework and creates the language server, reporting progress through
 * m_status. A failure ends initialization with error code m_errPrefix + "001", and declining ends
 * it with "002".
 */
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Servers;
using static Rhino.Runtime.Code.RhinoCode;

namespace Rhino.Runtime.Code.Languages.Roslyn.Core;

public abstract class RoslynLanguage<TCode, TLangVersion>
	: Language<TCode>
	where TCode : RoslynCode<TLangVersion>
{
	protected readonly string m_errPrefix;

	/// <summary>
	/// Both fields start as no-op placeholders. m_server is replaced only after Start succeeds, so
	/// after a failure or a refusal Support still returns NoSupport.None.
	/// </summary>
	protected IRuntime m_runtime = NoRuntime.None;
	protected ISupport m_server = NoSupport.None;

	public sealed override LanguageIdentity Id { get; }
	public sealed override IRuntime Runtime	=> m_runtime;

	//default nuget environments for most languages, override if not
	public override IEnvirons Environs => NuGetEnvirons.User; 

	public sealed override ISupport Support => m_server;

	protected abstract RoslynLanguageServer<TCode, TLangVersion> CreateLanguageServer();
	protected abstract RuntimePackage GetNETCoreFallbackPackage(TargetFramework framework);
	protected abstract RuntimePackage GetWindowsDesktopFallbackPackage(TargetFramework framework);
	protected abstract RuntimePackage GetNETFrameworkFallbackPackage(TargetFramework framework);

	protected RoslynLanguage(string name, string taxonomy, Version version, string errorPrefix)
	{
		m_errPrefix = errorPrefix;
		Id = new(name, taxonomy, version);
		m_runtime = new RoslynLanguageRuntime();

		// The Windows Desktop pack is not part of this check, but Start still installs it when it
		// is missing.
		if (NuGetEnvirons.HasNETReferenceAssemblies(PreferredNETCoreFramework)
			&& NuGetEnvirons.HasNETReferenceAssemblies(TargetFramework.LatestNETFramework))
		{
			Start();
		}
		else
		{
			var progressQuery = new QueryYesNo($"Initialize {Id.Name} Runtime?", OnInitializeQueryAnswered);
			m_status.BeginQuery(progressQuery);
		}
	}

	void Start()
	{
		try
		{
			// Checked once, so all three packages come from the same source: either the web or the
			// embedded fallbacks.
			bool download = IsWebAccessible();

			var netFrameworkPrefTF = PreferredNETCoreFramework;
			var netFramework = NuGetEnvirons.GetNETCoreAssembliesSpec(netFrameworkPrefTF.Major, netFrameworkPrefTF.Minor, netFrameworkPrefTF.Patch);
			var nupkg = GetNETCoreFallbackPackage(netFrameworkPrefTF);
			InstallRefAssemblyPackage(netFramework, nupkg, $"Installing .NET Core Reference Assemblies v{netFrameworkPrefTF.Major}.{netFrameworkPrefTF.Minor}.{netFrameworkPrefTF.Patch}", .1f, download);

			var winDesktopTF = PreferredNETCoreFramework;
			var winDesktop = NuGetEnvirons.GetWindowsDesktopAssembliesSpec(winDesktopTF.Major, winDesktopTF.Minor, winDesktopTF.Patch);
			nupkg = GetWindowsDesktopFallbackPackage(netFrameworkPrefTF);
			InstallRefAssemblyPackage(winDesktop, nupkg, $"Installing Windows Desktop Reference Assemblies v{winDesktopTF.Major}.{winDesktopTF.Minor}.{winDesktopTF.Patch}", .2f, download);

			var netTF = TargetFramework.LatestNETFramework;
			var netFrameworkSpec = NuGetEnvirons.GetNETFrameworkAssembliesSpec(netTF.Major, netTF.Minor);
			nupkg = GetNETFrameworkFallbackPackage(netTF);
			InstallRefAssemblyPackage(netFrameworkSpec, nupkg, $"Installing .NET Framework Reference Assemblies v{netTF.Major}.{netTF.Minor}", .3f, download);

			// The install steps report .1, .2 and .3 only for packages that were missing, so
			// progress can jump straight to .5.
			m_status.BeginStep($"Initializing {Id.Name} Runtime", .5f);
			m_runtime.GetReferences(GetPreferredTargetFramework());

			m_status.BeginStep($"Starting {Id.Name} Language Server", .75f);
			m_server = CreateLanguageServer();
			m_status.EndInit();
		}
		catch (Exception ex)
		{
			// Any exception from the installs, the reference lookup or server creation ends up
			// here, and m_server keeps its placeholder.
			m_status.EndInit($"Error Initializing {Id.Name}", new RuntimeInitError(m_errPrefix + "001", Id, ex));
			Logger.Error($"Error Initializing {Id.Name} | {ex.Message}\n{ex.StackTrace}");
		}
	}

	private void InstallRefAssemblyPackage(PackageSpec spec, RuntimePackage nupkg, string message, float progress, bool download)
	{
		// A package already in the user environment is skipped without starting a progress step.
		if (NuGetEnvirons.User.Contains(spec)) 
			return; 

		m_status.BeginStep(message, progress);
		Logger.Info($"Installing {spec.Id}");
		if (download)
		{			
			Logger.Info($"Installing {spec.Id} from internet");
			NuGetEnvirons.User.AddPackage(spec);
		}
		else
		{
			Logger.Info($"Installing {nupkg.Id} from embedded");
			// A failed extraction throws, and Start catches it and ends initialization with the
			// "001" error.
			var result = nupkg.Extract();
			if (result.Failure)
			{
				throw new Exception($"Error extracting {nupkg}");
			}
			NuGetEnvirons.User.AddPackage(result.Value);
		}
	}

	/// <summary>
	/// Called with the user's answer to the query raised in the constructor.
	/// </summary>
	private void OnInitializeQueryAnswered(QueryChoiceYesNo choice)
	{
		if (choice.IsYes)
		{
			Start();
		}
		else
		{
			m_status.EndInit($"Cancelled Initializing {Id.Name}", new RuntimeInitCancelledError(m_errPrefix + "002", Id));
		}
	}
}
